/*
 * Exposes a COM object that passes each call, both the data-provider AS_ methods and the program
 * operations, to a WCF channel held in com, and turns service errors into COMException.
 * Set_Appserver must run first to build the channel, and ProgramLogin should follow. Both store
 * the server, port and login data that InicializaServer replays to build a fresh channel and log
 * in again. Some methods react to a CommunicationException by reconnecting and retrying once;
 * others only rethrow. Dispose closes or aborts the channel depending on its state.
 */
using ValreviaDiscovery;
using System;
using System.ServiceModel;
using KNmRenovBD.ServiceReference;
using System.Runtime.InteropServices;
using System.ServiceModel.Security;

namespace KNmRenovBD
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("04D5E39E-FFE7-4856-9313-46069D37C872"), ProgId("KNmRenovBD.KNmRenov")]
    public class KNmRenov : IKNmRenov, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// com is null until Set_Appserver runs, so any forwarding method called before it fails
        /// inside its try and reaches the general catch as a COMException naming
        /// NullReferenceException. Message is appended to the exception type name on timeouts:
        /// directly after "System.TimeoutException" in the AS_ methods, or after two spaces in the
        /// later methods.
        /// </summary>
        IKNmRenovWCF com; String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Creates no channel; the COM client has to call Set_Appserver before anything else.
        /// </summary>
        public KNmRenov() { }

        /// <summary>
        /// Rebuilds the connection after a transport failure: it makes a new channel from the saved
        /// server and port, then logs in again with the saved input. Only a login result of 1
        /// throws. ProgramLogin returns 0 when the login itself hits a communication or timeout
        /// error, so in that case the caller's retry still runs against the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        /// <summary>
        /// The login input and output and the connection settings are kept here so InicializaServer
        /// can repeat Set_Appserver and ProgramLogin without the caller. g_data_out and g_Txterror
        /// only receive the results of that replayed login.
        /// </summary>
        object g_data_in;
        object g_data_out;
        String g_Txterror;
        String g_servidor;
        String g_puerto;
        
        /// <summary>
        /// Saves the server and port for later reconnects and replaces com with the Channel of a
        /// new ServiceWrapper, so every call after this goes to that endpoint.
        /// </summary>
        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            com = new ServiceWrapper<IKNmRenovWCF>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) { }

        /// <summary>
        /// FaultException derives from CommunicationException, so it has to be caught first. That
        /// keeps service faults off the reconnect path and sends their message straight to the
        /// caller, and the same catch order repeats in every method below.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object _object;
            try
            {
                _object = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop hands to the caller as a
                // Null variant instead of an empty one.
                if (_object == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return _object;
                }
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                // Reconnect and retry once. An exception from this retry, or from
                // InicializaServer, leaves the method unwrapped, because sibling catch blocks do
                // not catch it.
                InicializaServer();
                _object = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_object == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return _object;
                }
            }
            catch (System.TimeoutException tOut)
            {
                // The channel is rebuilt, but the call is not repeated; the caller gets the
                // timeout text and has to issue the update again.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) { CommandText = ""; }
            if (Params is System.DBNull) { Params = ""; }

            object[] o;
            // The contract takes Params as object[]: an array passes as it is, and any other value
            // is wrapped as a one-element array. For example, DBNull first becomes "" at the line
            // above and then arrives as { "" }.
            if (!(Params is System.DBNull) && Params is object[]) { o = (object[])Params; } else { o = new object[] { Params }; }

            try
            {
                object _object = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                // Whatever the service writes back into o is discarded; the COM caller's Params is
                // always reset to "" after a successful call, on the retry paths too.
                Params = "";
                return _object;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                InicializaServer();
                object _object = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                Params = "";
                return _object;
            }
            catch (System.TimeoutException tOut)
            {
                // Unlike the other AS_ methods, a timeout here reconnects and retries the read
                // once, just like a communication failure.
                InicializaServer();
                object _object = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref o, ref OwnerData);
                Params = "";
                return _object;
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] o;
            // The cast runs before the try block, so Data that is neither DBNull nor an object[]
            // fails with an InvalidCastException that is not turned into a COMException; DBNull is
            // sent as { "" }.
            if (!(Data is System.DBNull))
            {
                o = (object[])Data;
            }
            else
            {
                o = new object[] { "" };
            }

            try
            {
                return com.AS_DataRequest(ProviderName, o);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, o);
            }
            catch (System.TimeoutException tOut)
            {
                // Here, as in AS_GetProviderNames, AS_GetParams and AS_RowRequest, a timeout is
                // reported without rebuilding the channel; only communication failures reconnect
                // and retry.
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// OwnerData is passed by reference, so the service's changes to it reach the COM caller,
        /// on the retry as well.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// No reconnect here: a communication failure reaches the caller as a COMException carrying
        /// only its message, so the command is never re-sent automatically.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                throw new System.Runtime.InteropServices.COMException(comExc.Message);
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Records the input before calling the service, so a later InicializaServer replays this
        /// exact login even when this attempt failed. Transport problems do not throw: they return
        /// 0 with p_data_out set to 0 and the error text in p_txtError, so a return of 0 alone does
        /// not show that the login reached the service.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;

                object[] pD;

                // The cast throws InvalidCastException for a non-array input, and the last catch
                // turns that into a COMException holding only its message.
                int er = com.ProgramLogin((object[])p_data_in, out pD, out p_txtError);
                p_data_out = pD;
                return er;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                p_data_out = 0;
                p_txtError = comExc.Message;
                return (0);
            }
            catch (System.TimeoutException tOut)
            {
                p_data_out = 0;
                p_txtError = tOut.Message;
                return (0);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.Message); }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] o;
            // DBNull input is sent as { "" }. Any other value is cast outside the try, so a
            // non-array input throws an InvalidCastException that is not wrapped.
            if (pDataIN is System.DBNull) { o = new object[] { "" }; } else { o = (object[])pDataIN; }

            try
            {
                int _int = com.Generic(o, out object [] pD);
                pDataOUT = pD;
                return _int;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                // Generic never reconnects; both transport errors end as a COMException of the
                // type name followed by the Message text.
                throw new System.Runtime.InteropServices.COMException(comExc.GetType().FullName + Message);
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// From here through AsignaEmpresa no method reconnects. Communication and timeout errors
        /// both become a COMException of the type name, two spaces and Message, and other errors
        /// carry their own message after the type name.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                throw new System.Runtime.InteropServices.COMException(comExc.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                throw new System.Runtime.InteropServices.COMException(comExc.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// The cast sits inside the try, so a non-array pArrPrograma ends as a COMException naming
        /// InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] a;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out a);
                pDataOUT = a;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                throw new System.Runtime.InteropServices.COMException(comExc.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public int GenerarRMT(object pDataIN)
        { 
            try
            {
                // As in AsignaEmpresa and EjecutarSQL, the cast is inside the try, so a wrong
                // input type also ends as a COMException.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                throw new System.Runtime.InteropServices.COMException(comExc.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                throw new System.Runtime.InteropServices.COMException(comExc.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException tOut)
            {
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Communication failures reconnect and re-run the statement once. A timeout reconnects but
        /// throws, which leaves the choice to send the statement again to the caller.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] c;
                var b = com.EjecutarSQL((object[])pDataIN, out c, out pStError); 
                pDataOUT = c;
                return b;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException comExc)
            {
                InicializaServer();
                // The retry declares its own c, because the try block's variable is out of scope
                // here.
                object[] c;
                var b = com.EjecutarSQL((object[])pDataIN, out c, out pStError);
                pDataOUT = c;
                return b;
            }
            catch (System.TimeoutException tOut)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(tOut.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            { throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message); }
        }
        
        /// <summary>
        /// A faulted WCF channel throws if it is closed, so it is aborted instead; a channel in any
        /// other state gets a normal Close.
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
    }
}
