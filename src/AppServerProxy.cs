/*
 * Exposes a COM-creatable object that forwards a client's data-provider and application calls to a
 * remote service over a session-based WCF channel. It converts COM variants into the object arrays
 * the contract expects and turns WCF failures into COMExceptions. Set_Appserver builds the channel
 * and keeps the server and service values, and ProgramLogin keeps the login input.
 * InicializaServer uses that shared state to rebuild the channel and log in again. Some calls
 * react to a communication failure or timeout by doing that and retrying the call once, while
 * others only report the failure.
 */
using System;
using System.Runtime.InteropServices;
using KNmRcpfsBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace KNmRcpfsBD
{
    /// <summary>
    /// The fixed Guid and ProgId let COM clients create the class by name. AutoDual generates a
    /// dual class interface from the public members, so changing their order or signatures changes
    /// what existing COM clients bind to.
    /// </summary>
    [Guid("6C687315-9548-46FD-812D-6DC334E16CD9"),
    ProgId("KNmRcpfsBD.KNmRcpfs"),
    ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class AppServerProxy : IAppServerProxy, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed user-facing text about an exceeded inactivity time. Several timeout and
        /// communication-failure paths put it after the exception's type name in place of the
        /// exception's own message.
        /// </summary>
        String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Channel to the remote service, cast to IClientChannel for Abort, Close and State. It is
        /// null until Set_Appserver runs, so a remote call before that throws
        /// NullReferenceException, which the generic catch blocks wrap into a COMException.
        /// </summary>
        private IAppServerWcf com;
        /// <summary>
        /// Login input from the last ProgramLogin call, replayed by InicializaServer; g_data_out
        /// and g_Txterror receive the results of that replay.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_server;
        private string g_service;

        /// <summary>
        /// Leaves the channel unset: a client must call Set_Appserver before any remote call, and
        /// ProgramLogin before a reconnect can log in again.
        /// </summary>
        public AppServerProxy()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the stored server and service values, then logs in again with
        /// the stored input. A login result of 1 becomes a COMException carrying the server's error
        /// text. A communication failure or timeout inside ProgramLogin returns 0, so nothing is
        /// thrown here and the caller goes on to retry on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_server, g_service);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;

            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, so a COM client receives a null
                // variant rather than an empty one.
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // first: a fault raised by the service is reported to the client instead of
                // triggering a reconnect.
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // The channel is rebuilt and the call repeated once. This retry runs inside the
                // catch block, so a second failure reaches the client as the raw exception, not as
                // a COMException.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                    return System.DBNull.Value;
                else
                    return result;
            }
            catch (Exception e)
            {
                // Any other exception is reported as its full type name directly followed by its
                // message, with no separator.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // The contract needs a non-null string and an object array, so null text becomes empty
            // and a DBNull parameter becomes an empty string, which the next step wraps.
            if (CommandText == null)
                CommandText = "";

            if (Params is System.DBNull)
                Params = "";

            object[] arr;
            // Example: Params = DBNull becomes "" and then arr = {""}; Params = {1, 2} is passed
            // as that same array; a single non-array value v becomes {v}.
            if (Params is object[] && !(Params is System.DBNull))
                arr = (object[])Params;
            else
            {
                arr = new object[1];
                arr[0] = Params;
            }

            try
            {
                object p_Reg = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                // After a successful call the caller's Params always comes back as an empty
                // string; values the service placed into arr are not copied back to it.
                Params = "";
                return p_Reg;

            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                object p_Reg = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return p_Reg;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object p_Reg = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arr, ref OwnerData);
                Params = "";
                return p_Reg;
            }           
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arr;

            // Any non-DBNull value must be an object array, and DBNull is sent as {""}. The cast
            // runs before the try, so another type surfaces as an InvalidCastException rather than
            // a COMException.
            if (!(Data is System.DBNull))
                arr = (object[])Data;
            else
            {
                arr = new object[1];
                arr[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Only a communication failure reconnects and retries here; a timeout is reported
                // with the fixed inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arr);
            }
            catch (System.TimeoutException exTimeOut)
            {
                throw new System.Runtime.InteropServices.COMException(exTimeOut.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same handling as AS_DataRequest: a communication failure reconnects and retries
                // once, and a timeout does not.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException exTimeOut)
            {
                throw new System.Runtime.InteropServices.COMException(exTimeOut.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Same single reconnect-and-retry as the other provider calls; OwnerData is passed
                // by ref on the retry too, so the caller receives whatever the successful call
                // returned in it.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException exTimeOut)
            {
                throw new System.Runtime.InteropServices.COMException(exTimeOut.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry reuses the caller's Row and RequestType unchanged on the rebuilt
                // channel.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException exTimeOut)
            {
                throw new System.Runtime.InteropServices.COMException(exTimeOut.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException comExcepcion)
            {
                // Unlike the data-request calls, a communication failure here is not retried; only
                // the exception's message is passed on.
                throw new System.Runtime.InteropServices.COMException(comExcepcion.Message);
            }
            catch (System.TimeoutException exTimeOut)
            {
                throw new System.Runtime.InteropServices.COMException(exTimeOut.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call so that InicializaServer can replay this login even if
                // the call below fails.
                g_data_in = p_data_in;
                object[] l_dataOut;
                // p_data_in must be an object array. The cast is inside the try, so another type
                // ends in the generic catch as a COMException carrying only the message.
                int a_resultado = com.ProgramLogin(((object[])p_data_in), out l_dataOut, out p_txtError);
                p_data_out = l_dataOut;
                return a_resultado;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException cex)
            {
                // Communication failures and timeouts do not throw. The method returns 0, with
                // p_data_out set to a boxed 0 and the failure text in p_txtError, which lets
                // InicializaServer continue after a failed re-login.
                p_data_out = 0;
                p_txtError = cex.Message;
                return 0;
            }
            catch (System.TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] l_arr;
            // DBNull is sent as {""}; any other value is cast to an object array outside the try,
            // as in AS_DataRequest.
            if (pDataIN is System.DBNull)
            {
                l_arr = new object[1];
                l_arr[0] = "";
            }
            else
                l_arr = (object[])pDataIN;
    
            try
            {
                object[] l_dataOut;
                int a_resultado = com.Generic(l_arr, out l_dataOut);
                pDataOUT = l_dataOut;
                return a_resultado;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException wex)
            {
                // No reconnect here: communication failures and timeouts are both reported as the
                // type name followed by the fixed message.
                throw new System.Runtime.InteropServices.COMException(wex.GetType().FullName + Message);
            }
            catch (System.TimeoutException ext)
            {
                throw new System.Runtime.InteropServices.COMException(ext.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);

            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException wex)
            {
                // From this method on, the type name and the text are separated by two spaces, and
                // none of these calls reconnects.
                throw new System.Runtime.InteropServices.COMException(wex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ext)
            {
                throw new System.Runtime.InteropServices.COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {        
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException wex)
            {
                throw new System.Runtime.InteropServices.COMException(wex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ext)
            {
                throw new System.Runtime.InteropServices.COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array argument becomes a COMException
                // naming InvalidCastException.
                object[] l_arr = ((object[])pArrPrograma);
                object[] l_dataOut;
                com.BuscarPathProgramaArreglo(l_arr, pStParams, pStTipUsua, pStCodUsua, out l_dataOut);
                pDataOUT = l_dataOut;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException wex)
            {
                throw new System.Runtime.InteropServices.COMException(wex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ext)
            {
                throw new System.Runtime.InteropServices.COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // pDataIN must be an object array; a failed cast is wrapped by the generic catch.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException wex)
            {
                throw new System.Runtime.InteropServices.COMException(wex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ext)
            {
                throw new System.Runtime.InteropServices.COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The argument is cast the same way as in GenerarRMT; nothing is returned, so
                // success is only the absence of an exception.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException wex)
            {
                throw new System.Runtime.InteropServices.COMException(wex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ext)
            {
                throw new System.Runtime.InteropServices.COMException(ext.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] l_arr = (object[])pDataIN;
                object[] l_dataOut;
                int a_resultado = com.EjecutarSQL(l_arr, out l_dataOut, out pStError);
                pDataOUT = l_dataOut;
                return a_resultado;
            }
            catch (System.ServiceModel.FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Like AS_ApplyUpdates, both communication failures and timeouts reconnect and
                // retry once. The input is cast again because l_arr is scoped to the try block.
                InicializaServer();
                object[] arrayObj = (object[])pDataIN;
                object[] l_dataOut;
                int a_resultado = com.EjecutarSQL(arrayObj, out l_dataOut, out pStError);
                pDataOUT = l_dataOut;
                return a_resultado;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object[] arrayObj = (object[])pDataIN;
                object[] l_dataOut;
                int a_resultado = com.EjecutarSQL(arrayObj, out l_dataOut, out pStError);
                pDataOUT = l_dataOut;
                return a_resultado;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);

            }
        }

        /// <summary>
        /// Keeps both values so InicializaServer can rebuild the channel after a failure. Each call
        /// aborts the old channel before replacing it.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_server = valueA;
            g_service = valueB;

            // The new wrapper is built before the old channel is aborted, so if construction
            // throws, the previous channel stays in use.
            ServiceWrapper<IAppServerWcf> wrapper = new ServiceWrapper<IAppServerWcf>(valueA, valueB);
            if (com != null)
                ((IClientChannel)com).Abort();
            // OnChannelFaulted takes no action, so recovery happens only through the catch blocks
            // that call InicializaServer.
            com = wrapper.Channel;
            ((IClientChannel)com).Faulted += OnChannelFaulted;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            // Close on a faulted channel throws, so a faulted channel is aborted instead;
            // otherwise Close ends the session normally.
            if (com != null)
                if (((IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
        }
    }
}
