/*
 * Exposes a remote WCF service to COM clients. KNmProrr forwards each IKNmProrr and IAppServer
 * call to the channel proxy held in com, and it turns failures into COMException. Set_Appserver
 * must run first, because it creates the channel and records the host and port. ProgramLogin then
 * stores its input so that InicializaServer can rebuild the channel and log in again. Several
 * calls handle a CommunicationException by reconnecting through InicializaServer and repeating the
 * request once. The other calls, and most timeouts, report the failure with the Message text, and
 * Dispose closes the channel or aborts it when it is faulted.
 */
namespace KNmProrrBD
{
    using KactusDiscovery;
    using KNmProrrBD.ServiceReference;
    using Midas;
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    /// <summary>
    /// COM-visible interface with a fixed GUID, listing the operations beyond the IAppServer ones
    /// that a COM client can call through it.
    /// </summary>
    [ComVisible(true), Guid("98FEB27E-67BF-488C-9F74-9A2F302CC25D")]
    public interface IKNmProrr
    {
        /// <summary>
        /// Must be called before any other method, because until then com is null and every
        /// forwarding call ends in a COMException.
        /// </summary>
        void Set_Appserver(string valueA, string valueB);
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
    /// AutoDual generates a class interface that covers all public members, so the IAppServer
    /// methods are reachable from COM as well; the ProgId and GUID are the registered identity.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), ProgId("KNmProrrBD.KNmProrr"), Guid("7D78267C-0C50-421C-A3A2-76844E47FEC2")]
    public class KNmProrr : IKNmProrr, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy channel created by Set_Appserver; it is replaced on every reconnect and is cast to
        /// IClientChannel so it can be aborted or closed.
        /// </summary>
        private IProrrateoService com;
        /// <summary>
        /// Input of the last ProgramLogin call, which InicializaServer replays to log in again on a
        /// new channel.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These receive the output and error text of that replayed login, and g_Txterror becomes
        /// the COMException message when the login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The host and port passed to Set_Appserver, kept so that InicializaServer can build a new
        /// channel from them.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Appended to the exception type name when a call fails on the connection or times out.
        /// Some methods join the two with two spaces and others with none, so
        /// "System.TimeoutException" can be followed directly by this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Retries once after a connection failure. After a timeout the server may already have
        /// applied Delta, so it reconnects and reports the timeout with Message without resending.
        /// A failure in the retried call is not caught here and leaves with its own exception type.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so it is caught first here and
            // in every method; a fault raised by the server is reported with its own message and
            // never triggers a reconnect.
            try
            {
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM interop marshals as a null variant
                // instead of an empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object result = this.com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                return result;
            }
            catch (TimeoutException exception)
            {
                this.InicializaServer();
                throw new COMException(exception.GetType().FullName + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        /// <summary>
        /// Forwards without any retry. Connection failures and timeouts both report Message after
        /// the type name and two spaces, and the channel is left as it is.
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

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] data;
            // A DBNull Data is sent as a one-element array holding an empty string, and any other
            // value must be an object array. The cast runs before the try, so an
            // InvalidCastException reaches the caller without being wrapped.
            if (!(Data is DBNull))
            {
                data = (object[]) Data;
            }
            else
            {
                data = new object[] { "" };
            }
            // A connection failure reconnects and resends the same array once, while a timeout is
            // only reported.
            try
            {
                return this.com.AS_DataRequest(ProviderName, data);
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return this.com.AS_DataRequest(ProviderName, data);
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
        /// Unlike the other AS_ methods, this one neither reconnects nor retries on a
        /// CommunicationException and passes on only its message. Params and OwnerData go to the
        /// service by reference, so values returned in them reach the COM caller.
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            // Reconnects and repeats the request once after a connection failure, and only reports
            // a timeout.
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

        public object AS_GetProviderNames()
        {
            // Follows the same pattern: one reconnect and repeat on a connection failure, with a
            // timeout only reported.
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

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Params is normalised into the object array the contract needs. DBNull becomes "" and
            // then { "" }, an existing array is sent as it is, and any other value is wrapped, so
            // 5 becomes { 5 }.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] data;
            if (Params is object[])
            {
                data = (object[]) Params;
            }
            else
            {
                data = new object[] { Params };
            }
            try
            {
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                // Params is set to "" on every successful path, so values the service puts back
                // into data are not passed on to the COM caller.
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
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here also reconnects and
                // repeats the read once.
                this.InicializaServer();
                object result = this.com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + exception.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            // Retries once after a connection failure, as AS_GetParams does, and Row goes to the
            // service unchanged, with no DBNull or array conversion.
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

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The cast sits inside the try, so a pDataIN that is not an object array surfaces
                // as a COMException naming InvalidCastException. No reconnect is attempted on any
                // failure.
                object[] data = (object[])pDataIN;
                this.com.AsignaEmpresa(data);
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
                object[] data = (object[])pArrPrograma;
                object[] dataOUT;
                // The service fills dataOUT, which is copied to pDataOUT only after the call
                // succeeds; every catch throws, so the method never returns with pDataOUT
                // unassigned.
                this.com.BuscarPathProgramaArreglo(data, pStParams, pStTipUsua, pStCodUsua, out dataOUT);
                pDataOUT = dataOUT;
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

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the date and time the service reports, and no reconnect is attempted on
                // failure.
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

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] data;
            // DBNull is sent as { "" }, and other values are cast outside the try, so a non-array
            // input throws InvalidCastException directly.
            if (pDataIN is DBNull)
            {
                data = new object[] { "" };
            }
            else
            {
                data = (object[]) pDataIN;
            }
            try
            {
                object[] dataOUT;
                int result = this.com.Generic(data, out dataOUT);
                pDataOUT = dataOUT;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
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
                // Passes on the service's integer result. The cast is inside the try, as in
                // AsignaEmpresa, and nothing is retried.
                object[] data = (object[]) pDataIN;
                return this.com.GenerarRMT(data);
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
        /// Retries once after a connection failure, re-sending the same pDataIN. After a timeout the
        /// server may already have run it, so it reconnects and reports the timeout with Message
        /// without resending. pStError is filled by the service on every successful path.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] dataOUT;
            try
            {
                object[] data = (object[])pDataIN;
                int result = this.com.EjecutarSQL(data, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                // The retry casts pDataIN again because data was declared inside the try block and
                // is not in scope here.
                int result = this.com.EjecutarSQL((object[])pDataIN, out dataOUT, out pStError);
                pDataOUT = dataOUT;
                return result;
            }
            catch (TimeoutException exception)
            {
                this.InicializaServer();
                throw new COMException(exception.GetType().FullName + "  " + this.Message);
            }
            catch (Exception exception)
            {
                throw new COMException(exception.GetType().FullName + "  " + exception.Message);
            }
        }

        private void InicializaServer()
        {
            // Rebuilds the channel from the stored host and port, then repeats the last login with
            // g_data_in.
            this.Set_Appserver(this.g_host, this.g_port);
            // A result of 1 throws g_Txterror. ProgramLogin returns 0 on its own connection or
            // timeout failure, so such a failure does not throw here, and the caller's repeated
            // request then runs on the new channel.
            if (this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror) == 1)
            {
                throw new COMException(this.g_Txterror);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so a later reconnect can replay this login even when
                // this attempt fails.
                this.g_data_in = p_data_in;
                object[] inValues = (object[]) p_data_in;
                object[] outValues;
                int result = this.com.ProgramLogin(inValues, out outValues, out p_txtError);
                p_data_out = outValues;
                return result;
            }
            catch (FaultException exception)
            {
                throw new COMException(exception.Message);
            }
            catch (CommunicationException exception)
            {
                // Connection failures and timeouts do not throw here. The method returns 0, puts
                // the exception message in p_txtError and the number 0 in p_data_out, so the
                // caller sees the failure only through these values.
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (TimeoutException exception)
            {
                p_data_out = 0;
                p_txtError = exception.Message;
                return 0;
            }
            catch (Exception exception)
            {
                throw new COMException(exception.Message);
            }
        }

        /// <summary>
        /// Each call builds a new channel, aborts the previous one and replaces it in com.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_host = valueA;
            this.g_port = valueB;
            ServiceWrapper<IProrrateoService> wrapper = new ServiceWrapper<IProrrateoService>(valueA, valueB);
            // The new wrapper is created before the old channel is touched, so if its construction
            // throws, com still holds the old channel. The old one is aborted rather than closed,
            // which ends it at once without a closing exchange with the server.
            if (this.com != null)
            {
                ((IClientChannel)this.com).Abort();
            }
            this.com = wrapper.Channel;
        }

        public void Dispose()
        {
            // Close on a faulted WCF channel throws, so a faulted channel is aborted instead. A
            // null com, left when Set_Appserver never ran, is skipped.
            if (this.com != null)
            {
                if (((IClientChannel)this.com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)this.com).Abort();
                }
                else
                {
                    ((IClientChannel)this.com).Close();
                }
            }
        }
    }
}
