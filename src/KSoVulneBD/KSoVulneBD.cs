/*
 * Exposes a COM object that forwards each IKSoVulne and Midas.IAppServer call to a WCF channel
 * held in com, and turns service errors into COMException for the COM caller. Set_Appserver must
 * run first to build the channel, and ProgramLogin next, because they store the server, port and
 * login payload that InicializaServer replays. On a CommunicationException, most provider calls
 * and EjecutarSQL rebuild the channel, log in again and retry once. The other calls only report
 * the error. Dispose ends the channel, aborting it when it is faulted.
 */
using Microsoft.Win32;
using System;
using KSoVulneBD.ServiceReference;
using KactusDiscovery;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KSoVulneBD
{
    /// <summary>
    /// The fixed GUID and ProgId let COM clients create the class by name. AutoDual also exposes
    /// the class's own public methods through a dual interface.
    /// </summary>
    [Guid("25F33B09-2E4C-4487-9249-9A2AB09A1F8A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [ProgId("KSoVulneBD.KSoVulne")] 

    public class KSoVulne: IKSoVulne, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Channel built by Set_Appserver and null until then. Calls made inside a try before that
        /// fail with NullReferenceException, which the catch-all handlers wrap in a COMException.
        /// </summary>
        private IKSoVulneWCF com;
        /// <summary>
        /// Login payload kept by ProgramLogin so that InicializaServer can repeat the same login
        /// after a reconnect.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Output and error text of the replayed login. The error text becomes the COMException
        /// message when that login returns 1.
        /// </summary>
        private Object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint kept by Set_Appserver so that a reconnect can rebuild the channel without the
        /// caller.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Inactivity-timeout text appended after the exception type name when a timeout or lost
        /// connection is reported.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public KSoVulne()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored endpoint and repeats the stored login, so it
        /// requires Set_Appserver and ProgramLogin to have run. A login result of 1 stops the retry
        /// with the server's error text. The 0 that ProgramLogin returns on a connection failure
        /// lets the retry go ahead anyway.
        /// </summary>
        private void InicializaServer()
        {

            Set_Appserver(g_servidor, g_puerto);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

      
        
        /// <summary>
        /// Stores the endpoint before creating the channel, so that later reconnects reuse the same
        /// server and port.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;

            com = new ServiceWrapper<IKSoVulneWCF>(servidor, puerto).Channel;



        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sends a batch of updates. A null service result is returned as DBNull.Value, which COM
        /// clients receive as a null variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ret;
            try
            {
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return DBNull.Value;
                }
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // This handler sits before the CommunicationException one because FaultException
                // derives from it. Otherwise a service fault would trigger a reconnect instead of
                // being reported with its message.
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Reconnect and replay once. If the repeated call fails too, its exception leaves
                // the method unwrapped, because sibling catch clauses do not cover code inside a
                // handler.
                InicializaServer();
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (ret == null)
                {
                    return DBNull.Value;
                }
                return ret;
            }
            catch (System.TimeoutException ex)
            {
                // Example message: "System.TimeoutException" followed directly by the inactivity
                // text, with no separator.
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalises inputs for the channel, which takes parameters as object[]. A null
        /// CommandText becomes empty, DBNull Params becomes an empty string, and a single non-array
        /// value is wrapped. For example, Params = 5 is sent as {5} and DBNull as {""}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] Parametro;
            if (Params is object[] && !(Params is DBNull))
            {
                Parametro = (object[])Params;
            }
            else
            {
                Parametro = new object[] { Params };
            }
            try
            {
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametro, ref OwnerData);
                // Params is reset to an empty string on return, so values the service writes into
                // Parametro are not passed back to the caller.
                Params = "";
                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametro, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (System.TimeoutException)
            {
                // Unlike the other provider calls, a timeout here is handled like a lost
                // connection: reconnect and retry once.
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Parametro, ref OwnerData);
                Params = "";
                return ret;
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }



        /// <summary>
        /// A non-DBNull Data must be an object[]. Because the cast sits outside the try, any other
        /// value raises InvalidCastException rather than COMException. DBNull is sent as {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametro;

            if (!(Data is DBNull))
            {
                parametro = (object[])Data;
            }
            else
            {
                parametro = new object[] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, parametro);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametro);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the provider names the service reports. It reconnects and retries once on a lost
        /// connection.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData travels by reference both ways. It is replayed unchanged if the call is
        /// retried after a reconnect.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row and RequestType are passed through untouched. Only a lost connection leads to a
        /// reconnect and retry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }


        }

        /// <summary>
        /// Unlike the other provider calls, AS_Execute does not reconnect. A lost connection is
        /// reported at once as a COMException carrying the original message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Keeps p_data_in before the cast so that InicializaServer can replay it. Returns the
        /// service result, where InicializaServer treats 1 as failure. Connection loss and timeouts
        /// are not thrown: they return 0, with p_data_out set to the integer 0 and the exception
        /// message in p_txtError.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            object[] data_out;

            try
            {
                this.g_data_in = p_data_in;
                // A non-array payload throws InvalidCastException here. The last handler turns it
                // into a COMException carrying only its message.
                object[] data_in = (object[])p_data_in;
                int ret = com.ProgramLogin(data_in, out data_out, out p_txtError);

                p_data_out = data_out;

                return ret;

            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }

            catch (System.TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }


            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }


        /// <summary>
        /// DBNull input is sent as {""}. Other input must be an object[]; the cast happens before
        /// the try, so a wrong type escapes as InvalidCastException. Errors are reported without
        /// reconnecting.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            object[] data_out;
            object[] data_in;
            if (pDataIN is DBNull)
            {
                data_in = new object[] { "" };
            }
            else
            {
                data_in = (object[])pDataIN;
            }

            try
            {

                int ret = com.Generic(data_in, out data_out);


                pDataOUT = data_out;

                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // A lost connection is reported with the inactivity text instead of the
                // exception's own message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. Errors are reported without a retry, with two spaces
        /// between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code unchanged. Every failure, including a lost connection,
        /// surfaces as a COMException.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The program array is cast inside the try, so a wrong type is reported as a COMException.
        /// The output is copied to pDataOUT only when the call succeeds.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {

            try
            {
                object[] data_in = (object[])pArrPrograma;
                object[] data_out;
                com.BuscarPathProgramaArreglo(data_in, pStParams, pStTipUsua, pStCodUsua, out data_out);
                pDataOUT = data_out;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Input must be an object[]. The service's integer result is returned unchanged, and there
        /// is no reconnect on failure.
        /// </summary>
        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                return com.GenerarRMT(data_in);
            }

            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Input must be an object[]. A lost connection is reported with the inactivity text rather
        /// than retried.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                object[] data_in = (object[])pDataIN;

                com.AsignaEmpresa(data_in);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// The only non-provider call that reconnects and retries once on a lost connection. The
        /// error text in pStError comes straight from the service.
        /// </summary>
        public int EjecutarSQL(Object pDataIN, out Object pDataOUT, out string pStError)
        {
            object[] data_out;
            try
            {
                object[] data_in = (object[])pDataIN;

                int ret = com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return ret;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The input is cast again because data_in from the try block is out of scope in
                // this handler.
                object[] data_in = (object[])pDataIN;

                int ret = com.EjecutarSQL(data_in, out data_out, out pStError);

                pDataOUT = data_out;

                return ret;
            }

            catch (System.TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Closes the channel, or aborts it when it is faulted, because Close on a faulted WCF
        /// channel throws. Does nothing if Set_Appserver never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {

                if (((IClientChannel)com).State == CommunicationState.Faulted)
                { ((IClientChannel)com).Abort(); }
                else
                { ((IClientChannel)com).Close(); }


            }
        }



    }
}
