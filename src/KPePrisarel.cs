/*
 * Exposes a COM-callable class that relays each call to a remote service over a WCF channel and
 * turns failures into COMException for COM clients. Set_Appserver must run first, because it
 * creates the channel held in server. ProgramLogin then keeps its input in g_data_in, so
 * InicializaServer can rebuild the channel and replay that same login. Some methods answer a
 * communication error, and a few also a timeout, by calling InicializaServer and repeating the
 * call once. The rest throw at once, most with the inactivity message. Dispose ends the channel by
 * closing or aborting it.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KPePrisarelBD.ServiceReference;
using System.ServiceModel;


namespace KPePrisarelBD
{
    /// <summary>
    /// The fixed Guid identifies this interface to COM clients. Changing it, or reordering members,
    /// breaks clients already compiled against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("F800A48C-D34B-4F21-A413-AD91C1259079")]
    public interface IKPePrisarel
    {
        /// <summary>
        /// Must come before any other member, since every call goes through the channel created
        /// here.
        /// </summary>
        void Set_Appserver(string host, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// AutoDual builds a class interface from the public members, so COM clients can bind early
    /// through it or late by name through the ProgId.
    /// </summary>
    [Guid("7A7F2261-718A-4FF7-9290-3576047A9591")]
    [ProgId("KPePrisarelBD.KPePrisarel")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class KPePrisarel : IKPePrisarel, IAppServer, IDisposable
    {
        /// <summary>
        /// Put after the exception type name when a communication or timeout error is reported
        /// instead of retried. COM callers receive it as the COMException message.
        /// </summary>
        string InactivityMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Leaves server null. Until Set_Appserver runs, each relayed call fails on the null
        /// channel, and the general handler reports that as a COMException.
        /// </summary>
        public KPePrisarel()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the saved host and port, then replays the last login input,
        /// overwriting g_data_out and g_Txterror. When called from a catch block, its COMException
        /// leaves that block and reaches the COM caller as it is.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);
            // A return of 1 is a failed login: refused, or lost on a communication or timeout error.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Keeps both values so InicializaServer can open an equal channel later. Every call
        /// aborts the previous channel, which may be broken, and replaces it.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (this.server != null)
            {
                ((IClientChannel)server).Abort();
            }
            // The channel is later cast to IClientChannel, both above and in Dispose, so it must
            // be a WCF client proxy implementing both interfaces.
            this.server = new ServiceWrapper<IKPePrisarelWCF>(host, port).Channel;
        }

        /// <summary>
        /// Retries once after InicializaServer on both communication and timeout errors. An
        /// exception from the retry is thrown inside the catch block, so the sibling handlers below
        /// do not wrap it.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            try
            {
                object result = server.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    // A null result goes back as DBNull.Value, which COM receives as a Variant
                    // null rather than an empty Variant.
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException faultEx)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // first. Faults reported by the service pass through with their message and never
                // cause a reconnect.
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object r = server.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (r == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return r;
                }
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                object r = server.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (r == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return r;
                }
            }
            catch (Exception e)
            {
                // The type name is joined straight to the message with no separator, e.g.
                // "System.InvalidCastException" immediately followed by the message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Also retries once on communication and timeout errors, reusing the same nParams and
        /// CommandText.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is DBNull)
            {
                Params = "";
            }
            // The service always receives an array. DBNull becomes {""}, a single value 5 becomes
            // {5}, and an object[] passes through unchanged.
            object[] nParams;
            if (Params is object[])
            {
                nParams = (object[])Params;
            }
            else
            {
                nParams = new object[1];
                nParams[0] = Params;
            }
            try
            {
                object result = server.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref nParams, ref OwnerData);
                // The caller gets Params back as an empty string, not the array the service may
                // have returned through nParams.
                Params = "";
                return result;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object result = server.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref nParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {

                this.InicializaServer();
                object result = server.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref nParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull, which is sent as {""}, or an object[]. This cast runs before the
        /// try block, so its failure is not wrapped in a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] nData;
            if (!(Data is DBNull))
            {
                nData = (object[])Data;
            }
            else
            {
                nData = new object[1];
                nData[0] = "";
            }
            try
            {
                return server.AS_DataRequest(ProviderName, nData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the request once. Any exception from the repeat leaves
                // this block unwrapped.
                this.InicializaServer();
                return server.AS_DataRequest(ProviderName, nData);
            }
            catch (TimeoutException e)
            {
                // Unlike a communication error, a timeout here is not retried; it is reported with
                // the inactivity message.
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern: one reconnect and retry on communication errors, no retry on timeouts.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return server.AS_GetProviderNames();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return server.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so the caller sees whatever the service writes back.
        /// The retry passes it again.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return server.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return server.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and RequestType go to the service unchanged. Only a communication error triggers the
        /// single reconnect.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return server.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return server.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// The only AS_ member that never reconnects. Communication errors pass on with their own
        /// message, timeouts with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                server.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Calling Close on a faulted channel throws, so a faulted channel is aborted instead. A
        /// null server, when Set_Appserver never ran, is skipped.
        /// </summary>
        public void Dispose()
        {
            if (this.server != null)
            {
                IClientChannel channel = (IClientChannel)server;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

        /// <summary>
        /// Created by Set_Appserver and replaced on every reconnect. Each relayed call uses it.
        /// </summary>
        private IKPePrisarelWCF server;
        /// <summary>
        /// Last login input, replayed by InicializaServer after a reconnect.
        /// </summary>
        private Object g_data_in;
        /// <summary>
        /// Output of the replayed login; InicializaServer stores it here and nothing else reads it.
        /// </summary>
        private Object g_data_out;
        /// <summary>
        /// Error text of the replayed login, used as the message of the COMException
        /// InicializaServer throws.
        /// </summary>
        private String g_Txterror;
        /// <summary>
        /// Saved by Set_Appserver so InicializaServer can open a channel to the same endpoint.
        /// </summary>
        private String g_host;
        private String g_port;

        /// <summary>
        /// Stores the raw input before casting it, so even a login that then fails leaves this
        /// input for InicializaServer to replay. p_data_in must be an object[]. A failed cast or
        /// other unexpected error becomes a COMException with the message alone, without the type
        /// name.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out String p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;
                Object[] dataIn = (Object[])p_data_in;
                Object[] dataOut;
                int rep = server.ProgramLogin(dataIn, out dataOut, out p_txtError);
                p_data_out = dataOut;
                return rep;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException ce)
            {
                // Connection and timeout errors do not throw. They return 1, as a refused login
                // does, with 0 as the output data and the exception text as the error.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 1;
            }
            catch (TimeoutException trex)
            {
                p_data_out = 0;
                p_txtError = trex.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}, and any other value must be an object[]; this cast is
        /// outside the try. Neither communication nor timeout errors are retried, and both report
        /// the inactivity message after the type name.
        /// </summary>
        public int Generic(Object pDataIN, out Object pDataOUT)
        {
            Object[] nDataIN;
            if (pDataIN is DBNull)
            {
                nDataIN = new Object[1];
                nDataIN[0] = "";
            }
            else
            {
                nDataIN = (Object[])pDataIN;
            }
            try
            {
                Object[] dataOut;
                int res = server.Generic(nDataIN, out dataOut);
                pDataOUT = dataOut;
                return res;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + InactivityMessage);
            }
            catch (TimeoutException trex)
            {
                throw new COMException(trex.GetType().FullName + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// No error here is retried. Messages are type name, two spaces, then text, unlike the
        /// single-string form of the AS_ members.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return server.BuscarFechaServidor();
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException trex)
            {
                throw new COMException(trex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pStCodProg is passed through unchanged. Errors follow the same non-retrying, two-space
        /// format as BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                server.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException trex)
            {
                throw new COMException(trex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast is inside the try, so a wrong type becomes a
        /// COMException. The service's array result is returned through pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT)
        {
            try
            {
                Object[] nPrograma = (Object[])pArrPrograma;
                Object[] res;
                server.BuscarPathProgramaArreglo(nPrograma, pStParams, pStTipUsua, pStCodUsua, out res);
                pDataOUT = res;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException trex)
            {
                throw new COMException(trex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The service's integer result is returned as is. pDataIN must be an object[], otherwise
        /// the cast raises an exception that is wrapped as a COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                Object[] nDataIN = (Object[])pDataIN;
                return server.GenerarRMT(nDataIN);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException trex)
            {
                throw new COMException(trex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the array and returns nothing. Communication and timeout errors are reported, not
        /// retried.
        /// </summary>
        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                Object[] nDataIN = (Object[])pDataIN;
                server.AsignaEmpresa(nDataIN);
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + InactivityMessage);
            }
            catch (TimeoutException trex)
            {
                throw new COMException(trex.GetType().FullName + "  " + InactivityMessage);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Retries once on communication and timeout errors. nDataIN is cast again in each handler
        /// because the variable from the try block is out of scope there. pStError is set only by
        /// the service call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                Object[] nDataIN = (Object[])pDataIN;
                Object[] datOut;
                int error = server.EjecutarSQL(nDataIN, out datOut, out pStError);
                pDataOUT = datOut;
                return error;
            }
            catch (FaultException faultEx)
            {
                throw new COMException(faultEx.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                Object[] nDataIN = (Object[])pDataIN;
                Object[] datOut;
                int d = server.EjecutarSQL(nDataIN, out datOut, out pStError);
                pDataOUT = datOut;
                return d;
            }
            catch (TimeoutException)
            {
                this.InicializaServer();
                Object[] nDataIN = (Object[])pDataIN;
                Object[] datOut;
                int d = server.EjecutarSQL(nDataIN, out datOut, out pStError);
                pDataOUT = datOut;
                return d;
            }
            catch (Exception e)
            {
                // Non-WCF errors, such as a failed cast of pDataIN, end here with type name and
                // message.
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
    }
}
