/*
 * Exposes a WCF service to COM callers. KNmEpkap forwards each call to the IKNmEpkapWCF channel
 * held in com, reshapes COM-style arguments (DBNull, untyped objects) into the object arrays the
 * contract expects, and rewraps service errors as COMException. Set_Appserver must run first,
 * because it builds the channel and stores the host and port; until then com is null. ProgramLogin
 * records its input, so some calls that hit a CommunicationException or TimeoutException can have
 * InicializaServer rebuild the channel, replay the login and retry once. Which calls retry, and
 * which report the fixed re-login text instead, differs per method, so check each catch block
 * before changing one.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmEpkapBD
{
    /// <summary>
    /// Lists the operations COM callers reach under this fixed GUID besides the IAppServer ones;
    /// every member except Set_Appserver maps onto one operation of the WCF contract.
    /// </summary>
    [Guid("97FD5B62-74F5-4DE9-8E15-B5B76AFC1A2E"), ComVisibleAttribute(true)]
    public interface IAppServerClient
    {
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// Holds one WCF channel per instance; with ClassInterfaceType.AutoDual, all its public
    /// members, including the IAppServer ones, are visible to COM under this ProgId.
    /// </summary>
    [Guid("1CA50735-57FD-41EB-8C37-5963D396D086"), ProgId("KNmEpkapBD.KNmEpkap"), ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.AutoDual)]
    public class KNmEpkap : IAppServerClient, Midas.IAppServer, IDisposable
    {
        // -------- CONFIGURAR SERVICIO -----------

        ServiceReference.IKNmEpkapWCF com;

        //--------------------------------------
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login; the replay only checks the return code and
        /// ignores it.
        /// </summary>
        private object g_data_out;
        /// <summary>
        /// Error text from a replayed login, thrown as the COMException message when that login
        /// returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Endpoint last passed to Set_Appserver; InicializaServer reuses it, so a reconnect
        /// targets the same server.
        /// </summary>
        private String g_host;
        private String g_port;

        /// <summary>
        /// This user-facing text is sent in place of the real exception message when a lost
        /// connection or a timeout is not retried. It tells the user to log in again.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves com null, so Set_Appserver must be called before any other member; otherwise the
        /// call dereferences a null channel.
        /// </summary>
        public KNmEpkap()
        {

        }
        /// <summary>
        /// The contract requires sessions, and a new channel is a new session, so rebuilding the
        /// channel is always followed by a fresh login before any retried call.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // The login is replayed with the input saved by the last ProgramLogin call. If
            // ProgramLogin has never been called on this instance, g_data_in is null and the replay
            // cannot restore the session. A return value of 1 is treated as a failed login, and
            // the server's or the connection's error text becomes the COM error.
            if (ProgramLogin(g_data_in, out  g_data_out, out g_Txterror) == 1)
            {
                // Raised from inside a caller's catch block, so it replaces the original
                // communication error and the caller's retry never runs.
                throw new COMException(g_Txterror);
            }
        }
        

        #region Members of IAppServerClient

        /// <summary>
        /// These values are kept so that InicializaServer can rebuild the channel after a fault.
        /// Each call aborts the previous channel before replacing it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            // Stored before the channel is built, so they are kept even if building the new
            // channel throws.
            g_host = host;
            g_port = port;

            // Abort drops the old session at once without a closing exchange and does not throw on
            // a faulted channel; the cast requires the channel object to implement IClientChannel.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // com is reassigned only after construction succeeds; if it throws, com still refers
            // to the aborted channel.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmEpkapWCF>(host,port).Channel;
        }
        #endregion

        #region Members of IAppServer
        /// <summary>
        /// Retries once, after a reconnect, on both a lost connection and a timeout. A null result
        /// is returned as DBNull.Value, so the COM caller receives a database-null variant rather
        /// than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object RS;
            try
            {

                RS = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (RS == null)
                    return System.DBNull.Value;
                else
                    return RS;
            }
            catch (System.ServiceModel.FaultException exp)
            {
                // FaultException derives from CommunicationException, so this clause must stay
                // before the CommunicationException one; server faults are reported with their own
                // text and never retried.
                throw new COMException(exp.Message);
            }
            catch (CommunicationException)
            {
                // The retry below sits outside the try, so a second failure reaches the COM caller
                // as the raw WCF exception, not as a COMException.
                InicializaServer();

                RS = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (RS == null)
                    return System.DBNull.Value;
                else
                    return RS;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                RS = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (RS == null)
                    return System.DBNull.Value;
                else
                    return RS;
            }
            catch (Exception exp)
            {
                // Other errors keep their type name, joined to the message with no separator, e.g.
                // System.InvalidCastException followed directly by its text.
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }
        /// <summary>
        /// Normalises the COM arguments into the object[] the contract requires. It retries once
        /// after a reconnect on a lost connection or a timeout.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params becomes an empty string, which the next step wraps, so the service
            // receives a one-element array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }

            // An array from the caller is passed as is; any other value is wrapped, e.g. Params =
            // 5 gives arr = {5}.
            System.Object[] arr;
            if (Params is object[] && (!(Params is DBNull))) // ERROR SI LO DETECTA COMO DBNULL
            {
                arr = (object[])Params;
            }
            else
            {
                arr = new object[1];
                arr[0] = Params;
            }

            object ret;
            try
            {
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                // On success Params goes back to the caller as an empty string; whatever the
                // service writes into arr through ref is not copied into it.
                Params = "";
                return ret;
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and replays the login, then repeats the request with the same
                // arguments; a failure of the repeat is not caught here.
                InicializaServer();

                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return ret;
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }
        /// <summary>
        /// Only a lost connection is retried; a timeout is reported with the fixed re-login text.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            System.Object[] arr;

            // The cast runs before the try, so a Data value that is neither DBNull nor an object[]
            // fails with an InvalidCastException that is not turned into a COMException.
            if (!(Data is DBNull))
            {
                arr = (object[])Data;
            }
            else
            {
                // DBNull is sent as a one-element array holding an empty string.
                arr = new object[1];
                arr[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (TimeoutException exp)
            {
                // The exception's own message is dropped. Only its type name and the re-login text
                // reach the caller, e.g. System.TimeoutException followed directly by that text.
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: one reconnect-and-retry on a lost connection, and no
        /// retry on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }
        /// <summary>
        /// OwnerData goes by ref straight through to the service, so whatever the service returns
        /// in it reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }
        /// <summary>
        /// Forwards Row unchanged, unlike AS_DataRequest, so a DBNull value is not rewritten; it
        /// retries once, and only on a lost connection.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }
        /// <summary>
        /// Never retries. A lost connection is reported with the WCF message itself, and a timeout
        /// with the re-login text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }
        #endregion

        #region Funciones de KNmEpkapBD

        /// <summary>
        /// Returns the service's login code. A lost connection or a timeout does not throw: it
        /// returns 1, sets p_data_out to 0 and puts the exception message in p_txtError.
        /// InicializaServer relies on this to turn a failed reconnect into its own COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so even an input that then fails is what
                // InicializaServer will replay.
                g_data_in = p_data_in;
                // The cast is inside the try, so a non-array input surfaces as a COMException
                // carrying only the cast error message.
                object[] DataIN = (object[])p_data_in;
                object[] pDataOUT;
                int login = com.ProgramLogin(DataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return login;
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 1;
            }
            catch (TimeoutException exp)
            {
                p_data_out = 0;
                p_txtError = exp.Message;
                return 1;
            }
            catch (Exception exp)
            {
                throw new COMException(exp.Message);
            }
        }

        /// <summary>
        /// Not retried: both a lost connection and a timeout are reported with the type name and
        /// the re-login text.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] DataIN;

            // DBNull becomes {""}. This branch and the cast run before the try, so a wrong input
            // type escapes as an unwrapped InvalidCastException.
            if (pDataIN is DBNull)
            {
                DataIN = new object[1];
                DataIN[0] = "";
            }
            else
            {
                DataIN = (object[])pDataIN;
            }

            try
            {
                object[] RDataset;

                int ret = com.Generic(DataIN, out RDataset);

                pDataOUT = RDataset;

                return ret;
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + exp.Message);
            }
        }

        /// <summary>
        /// The methods from here to AsignaEmpresa share one pattern: no retry, and errors given as
        /// the type name, two spaces, then the re-login text for connection and timeout failures or
        /// the exception message otherwise. Server faults still give only their message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast is inside the try, so a wrong argument type becomes a COMException
                // prefixed with System.InvalidCastException.
                object[] DataIN = (object[])pArrPrograma;
                object[] pDataout;
                com.BuscarPathProgramaArreglo(DataIN, pStParams, pStTipUsua, pStCodUsua, out pDataout);
                // pDataOUT is assigned only on success; every failure path throws, so callers
                // never receive a partial result.
                pDataOUT = pDataout;
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                return com.GenerarRMT(DataIN);
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                com.AsignaEmpresa(DataIN);
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + Message);
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        /// <summary>
        /// Unlike its neighbours, it retries once after a reconnect on both a lost connection and a
        /// timeout, repeating the cast and the call in full. pStError is filled only by the
        /// service, because no catch here sets it.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;
                int ret = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return ret;
            }
            catch (System.ServiceModel.FaultException exp)
            {
                throw new COMException(exp.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;
                int ret = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return ret;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;
                int ret = com.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return ret;
            }
            catch (Exception exp)
            {
                throw new COMException(exp.GetType().FullName + "  " + exp.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted channel would throw, so a faulted channel is aborted instead; while
        /// com is still null, as before Set_Appserver, nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }


        #endregion

    }
}
