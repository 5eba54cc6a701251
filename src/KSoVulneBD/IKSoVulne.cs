/*
 * Declares the COM-visible contract, under a fixed GUID, through which COM clients reach the
 * application server: endpoint setup, login, generic requests, the server date, SQL execution and
 * related program operations.
 */
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KSoVulneBD
{
    [Guid("0BCC871A-5578-4F58-899D-55920E6B349F")]
    [ComVisible(true)]
    public interface IKSoVulne
    {
        /// <summary>
        /// Must be called before the other members, because it creates the channel they all use.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(Object pDataIN, out Object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError);
    }
}
