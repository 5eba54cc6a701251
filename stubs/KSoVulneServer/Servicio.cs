// Stand-in for the Kactus application server's service: signs users in and gives back what each call receives.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using KSoVulneBD.ServiceReference;

namespace KSoVulneServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servicio : IKSoVulneWCF
    {
        private string usuario;
        private List<string> proveedores = new List<string>();

        private void Verificar()
        {
            if (usuario == null)
            {
                throw new FaultException("No ha iniciado sesión en el servidor");
            }
        }

        private string Proveedor(string ProviderName)
        {
            Verificar();
            if (!proveedores.Contains(ProviderName))
            {
                proveedores.Add(ProviderName);
            }
            return ProviderName;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string[] usuarios = ((Servidor)OperationContext.Current.Host).Usuarios;
            if (Array.IndexOf(usuarios, pDataIN[0] + ":" + pDataIN[1]) < 0)
            {
                pDataOUT = null;
                pStError = "El usuario o la contraseña no son válidos";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Proveedor(ProviderName);
            ErrorCount = 0;
            OwnerData = Delta;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            RecsOut = Count;
            return Proveedor(ProviderName) + "|" + CommandText.Trim() + "|" + string.Join("|", Params);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Proveedor(ProviderName) + "|" + string.Join("|", Data);
        }

        public object AS_GetProviderNames()
        {
            Verificar();
            return string.Join(",", proveedores);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Proveedor(ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Proveedor(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = Proveedor(ProviderName) + "|" + CommandText;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            Verificar();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Verificar();
            Console.WriteLine("ActualizarSalidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Verificar();
            pDataOUT = new object[pArrPrograma.Length + 1];
            pArrPrograma.CopyTo(pDataOUT, 0);
            pDataOUT[pArrPrograma.Length] = pStParams + "|" + pStTipUsua + "|" + pStCodUsua;
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Verificar();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Verificar();
            Console.WriteLine("AsignaEmpresa: " + string.Join("|", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Verificar();
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
