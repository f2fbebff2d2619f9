/*
 * Exposes a COM object that forwards each call to a WCF service channel and turns the service's
 * failures into COMException for COM callers. Set_Appserver must run first to build the channel,
 * then ProgramLogin; until a channel exists, calls that use it fail with a COMException.
 * Set_Appserver and ProgramLogin keep the host, port and login input in fields. InicializaServer
 * replays them to open a fresh channel and log in again. Several methods call it after a lost
 * connection or timeout and then repeat the failed call once; the rest report the failure straight
 * away.
 */
namespace KNmPrecrBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using KactusDiscovery;

    /// <summary>
    /// AutoDual makes COM see the public members of the class itself, so the AS_ methods and
    /// Dispose are callable alongside the IKNmPrecr members. The ProgId and Guid are the identity
    /// COM clients create it by, so changing them breaks clients registered against it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true), ProgId("KNmPrecrBD.KNmPrecr"), Guid("C7696D35-8644-4408-A06F-124788773876")]
    public class KNmPrecr : IKNmPrecr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Service channel: null until the first Set_Appserver, and replaced rather than reused on
        /// each reconnect.
        /// </summary>
        private ServiceReference.IKNmPrecrWCF com;
        /// <summary>
        /// Input of the last ProgramLogin call, which InicializaServer replays to log in again on a
        /// new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Output and error text of the login that InicializaServer replays; the error text becomes
        /// the COMException message when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Text sent to COM callers after a timeout, and by some methods after a lost connection,
        /// appended to the exception's type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Retries once after either a lost connection or a timeout, after InicializaServer has
        /// rebuilt the channel and logged in again. A null result is replaced by DBNull.Value, so
        /// the COM caller receives a null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException exception)
            {
                // FaultException must be caught first because it derives from
                // CommunicationException; the server's own fault text is passed through unchanged.
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                // The retried call sits inside the catch block, so an exception it throws, or the
                // COMException from a failed replayed login, reaches the caller as it is.
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (Exception exception)
            {
                // Anything else becomes a COMException whose text is the exception type name run
                // straight into the message, with no separator.
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objArray;
            // The contract takes object[], so a DBNull from COM is sent as a one-element array
            // holding an empty string. Any other value that is not an array makes the cast throw
            // InvalidCastException here, before the try, so it is not wrapped in COMException.
            if (Data is DBNull)
            {
                objArray = new object[] { "" };
            }
            else
            {
                objArray = (object[]) Data;
            }
            try
            {
                return this.com.AS_DataRequest(ProviderName, objArray);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, objArray);
            }
            catch (TimeoutException exception)
            {
                // Unlike AS_ApplyUpdates, a timeout is not retried here; the caller gets the type
                // name followed directly by Message.
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Never reconnects: a lost connection is reported with the transport's own message. Params
        /// and OwnerData come back by ref as the service returned them.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                this.com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: a lost connection triggers one reconnect and retry, a
        /// timeout does not.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries only after a lost connection, as AS_GetParams does.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return this.com.AS_GetProviderNames();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_GetProviderNames();
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Retries after a lost connection or a timeout, like AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Params must reach the service as object[]. DBNull is first turned into an empty
            // string, and any value that is not already an array is wrapped in a one-element
            // array, so DBNull goes out as {""} and a single 5 as {5}.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] objArray;
            if (Params is object[])
            {
                objArray = (object[]) Params;
            }
            else
            {
                objArray = new object[] { Params };
            }
            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                // The array the service returns through ref objArray is not handed back; on
                // success the COM caller's Params is always reset to an empty string.
                Params = "";
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objArray, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries only after a lost connection, as AS_GetParams does.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Makes no reconnect attempt. Lost connections and timeouts both report Message, and every
        /// COMException text here separates the type name from the rest with two spaces, e.g.
        /// "System.TimeoutException  " followed by Message.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                this.com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a pDataIN that is not an object[] is reported as
                // a COMException beginning "System.InvalidCastException  ".
                this.com.AsignaEmpresa((object[]) pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The service returns object[], but a C# out argument must match its parameter
                // type exactly, so the result goes through a local before being stored in the
                // object out parameter.
                object[] dataOut;
                this.com.BuscarPathProgramaArreglo((object[]) pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out dataOut);
                pDataOUT = dataOut;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Returns the service's DateTime; failures are never retried and use the two-space format
        /// of ActualizarSalidas.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return this.com.BuscarFechaServidor();
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Retries once after a lost connection or timeout, recasting pDataIN so the same array is
        /// sent again. pStError is whatever the service set; only a thrown exception becomes a
        /// COMException.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] dataOut;
                int result = this.com.EjecutarSQL((object[]) pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object[] dataOut;
                int result = this.com.EjecutarSQL((object[]) pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object[] dataOut;
                int result = this.com.EjecutarSQL((object[]) pDataIN, out dataOut, out pStError);
                pDataOUT = dataOut;
                return result;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objArray;
            // DBNull input becomes {""} as in AS_DataRequest, and other non-array input throws
            // InvalidCastException before the try.
            if (pDataIN is DBNull)
            {
                objArray = new object[] { "" };
            }
            else
            {
                objArray = (object[]) pDataIN;
            }
            try
            {
                object[] dataOut;
                int result = this.com.Generic(objArray, out dataOut);
                pDataOUT = dataOut;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // No reconnect here: lost connections and timeouts both report the type name
                // followed directly by Message, with no separator.
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Returns the service's integer unchanged; failures are never retried and use the
                // two-space format of ActualizarSalidas.
                return this.com.GenerarRMT((object[]) pDataIN);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        /// <summary>
        /// Rebuilds the channel from the saved host and port, then replays the saved login input on
        /// it. The contract requires a session, so a new channel is a new session and the login is
        /// repeated there. A result of 1 stops the retry by throwing a COMException with the
        /// login's error text; any other result lets the caller repeat its call. If the replayed
        /// login itself loses the connection, ProgramLogin returns 1, so the transport message ends
        /// up in that exception.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_host, this.g_port);
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns the service's result code; InicializaServer treats 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, so even a login that fails is replayed with this input on
                // the next reconnect.
                this.g_data_in = p_data_in;
                object[] dataOut;
                int result = this.com.ProgramLogin((object[]) p_data_in, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // A lost connection or timeout during login does not throw here; it returns 1, a
                // failed login, with the exception text in p_txtError, so InicializaServer throws it
                // instead of going on to the retried call.
                p_data_out = 0;
                p_txtError = exception.Message;
                return 1;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 1;
            }
            catch (Exception exception)
            {
                // Other errors, including a p_data_in that is not an object[], become a
                // COMException carrying only the message, without the type name.
                throw new COMException(exception.Message);
            }
        }

        /// <summary>
        /// A faulted channel must be aborted, because Close on a faulted channel throws.
        /// Set_Appserver aborts the channel it replaces; only the current one is released here.
        /// </summary>
        public void Dispose()
        {
            // If Set_Appserver never ran, there is no channel and nothing to release.
            if (this.com != null)
            {
                if (((IClientChannel) this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel) this.com).Abort();
                }
                else
                {
                    ((IClientChannel) this.com).Close();
                }
            }
        }

        /// <summary>
        /// valueA is the server's host name and valueB its TCP port. Both are kept so
        /// InicializaServer can rebuild the channel later. Each call aborts the old channel,
        /// which may be faulted, and opens a new one.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            if (this.com != null)
            {
                ((IClientChannel) this.com).Abort();
            }
            this.g_host = valueA;
            this.g_port = valueB;
            // The channel is cast to IClientChannel here and in Dispose, so the object Channel
            // returns must also implement it, or those casts throw InvalidCastException.
            this.com = new ServiceWrapper<ServiceReference.IKNmPrecrWCF>(valueA, valueB).Channel;
        }
    }
}
