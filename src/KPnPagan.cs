/*
 * Exposes to COM clients a proxy that forwards data-provider calls (the IAppServer members) and a
 * set of custom operations to a session-bound WCF service. On the way in it turns variant
 * arguments into object[]; on the way out it turns service faults into COMException. Set_Appserver
 * must run first, because the channel field stays null until it builds one. ProgramLogin should
 * follow, since the input it stores is what InicializaServer replays when a method rebuilds the
 * channel after a transport failure. Retry rules differ by method: some reconnect and call once
 * more, some report the failure, and ProgramLogin returns 1.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;

namespace KPnPaganBD
{
    /// <summary>
    /// Apart from Set_Appserver, each member matches an operation of the WCF contract, but arrays
    /// arrive here as plain object (COM variants) and the implementation casts them to object[].
    /// </summary>
    [Guid("567F74D2-016F-4cc7-8CF8-8B10DA3D971A")]
    [ComVisible(true)]
    public interface IKPnPagan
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
    /// The AutoDual class interface lets COM clients reach both the IKPnPagan members and the
    /// IAppServer members on one object, and Dispose ends the service session.
    /// </summary>
    [Guid("2786C29F-223B-4225-ACCC-7F1967109AD8")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KPnPaganBD.KPnPagan")]
    public class KPnPagan : IKPnPagan, IAppServer, IDisposable
    {
        /// <summary>
        /// Text appended to the exception type name on timeouts and, in several custom methods, on
        /// transport errors; it asks the user to log in again after inactivity.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        public KPnPagan() { }

        /// <summary>
        /// Session channel to the service; null until Set_Appserver runs and replaced on each
        /// reconnect, so a call made before Set_Appserver fails with a NullReferenceException that
        /// the generic handler reports as a COMException.
        /// </summary>
        ServiceReference.IKPnPaganWCF com;

        /// <summary>
        /// Last login input and its outputs: InicializaServer replays g_data_in and writes the
        /// results into the other two, raising g_Txterror if the replay fails.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Endpoint kept by Set_Appserver so that InicializaServer can rebuild the channel with the
        /// same host and port.
        /// </summary>
        string g_host;
        string g_port;

        /// <summary>
        /// Reconnects by rebuilding the channel from the stored endpoint and then replaying the
        /// last login, so the new session is authenticated before the caller repeats its operation.
        /// </summary>
        void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            int result = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            // ProgramLogin returns 1 for a rejected login or a failed transport; the error text
            // is raised to the COM client, so no retry follows on a channel without a session.
            if (result == 1)
            {
                throw (new COMException(g_Txterror));
            }
        }

        /// <summary>
        /// Stores the endpoint values for later reconnects and replaces the channel. The previous
        /// channel, often faulted, is aborted.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKPnPaganWCF>(host, port).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close would throw on a faulted channel, so that state is aborted instead, while a
        /// healthy channel is closed so the session ends normally; nothing happens if Set_Appserver
        /// never ran.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }

        #region IAppServer Members

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object rowResp;
            try
            {
                rowResp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, so the COM caller receives a null variant
                // rather than an empty one.
                if (rowResp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return rowResp;
                }
            }
            catch (FaultException ex)
            {
                // Service-side faults pass their own message to the caller unchanged, with no
                // reconnect.
                throw new COMException(ex.Message);
            }
            catch (CommunicationObjectFaultedException ex)
            {
                // A channel that had already faulted (a dropped session) never sent the delta: the
                // channel is rebuilt and the login replayed, then the call is retried exactly once.
                // A failure on the retry escapes this method unwrapped, since it is thrown outside
                // the try block. Other transport errors and timeouts may come after the server
                // applied the delta, so they are not retried.
                InicializaServer();
                rowResp = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (rowResp == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return rowResp;
                }
            }
            catch (TimeoutException ex)
            {
                // Example: a timeout yields the text System.TimeoutException followed directly by
                // Message, with no separator.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Transport errors other than an already faulted channel end up here, reported as
                // the type name followed by the message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object[] arrParams;

            // Arguments are normalised first, so the service gets a non-null command text and an
            // object[] parameter list.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A null variant becomes an empty string, which the next step wraps: DBNull yields
            // {""}, a single value such as 5 yields {5}, and an existing array passes through as
            // is.
            if (Params is DBNull)
            {
                Params = "";
            }

            if (Params is object[] && Params != DBNull.Value)
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                // The ref Params handed back to the caller is reset to an empty string; any values
                // the service wrote back into arrParams are dropped.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Here any transport error, not only a faulted channel, leads to a reconnect and
                // one more call, and so does a timeout below; a failure on that second call
                // escapes unwrapped.
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }


        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            // A null variant becomes {""}; any other value must already be an object[], and since
            // the cast runs outside the try, an InvalidCastException reaches the caller unwrapped.
            if (Data is DBNull)
            {
                arrData = new object[1];
                arrData[0] = "";
            }
            else
            {
                arrData = (object[])Data;
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport errors reconnect and retry once, while timeouts are only reported.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Same reconnect-and-retry-once rule as AS_DataRequest; a second failure is not
                // caught.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport errors reconnect and repeat the call once, passing the same OwnerData
                // reference.
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {           
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
                 
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }

        /// <summary>
        /// Executes a provider command without any retry path.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport errors are reported with their own message and no reconnect, so this
                // method never sends a command twice.
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region IKPnPagan Members

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast so that InicializaServer replays exactly this input; it
                // is kept even when the service rejects the login.
                g_data_in = p_data_in;
                int iResp;
                object[] arrDataOut;
                // The cast sits inside the try, so a non-array input is reported as a COMException
                // carrying only the cast message.
                object[] arrDataIn = (object[])p_data_in;
                iResp = com.ProgramLogin(arrDataIn, out arrDataOut, out p_txtError);
                p_data_out = arrDataOut;
                return iResp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures and timeouts are returned rather than thrown: code 1,
                // p_data_out set to 0 and the exception text as the error, which is how
                // InicializaServer detects a failed replay.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {

                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] arrDataIn;
            // DBNull becomes {""}; other input is cast outside the try, so a non-array value fails
            // with an unwrapped InvalidCastException.
            if (pDataIN is DBNull)
            {
                arrDataIn = new object[1];
                arrDataIn[0] = "";
            }
            else
            {
                arrDataIn = (object[])pDataIN;
            }

            try
            {
                int iResp;
                object[] arrDataOut;
                iResp = com.Generic(arrDataIn, out arrDataOut);
                pDataOUT = arrDataOut;
                return iResp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry: transport errors and timeouts both yield the type name followed
                // directly by Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                // From here on, the type name and the text are separated by two spaces, e.g.
                // System.ServiceModel.CommunicationException, two spaces, then Message.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {

                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrData;
                // The cast is inside the try, so a non-array program argument is reported as an
                // InvalidCastException with its type name and message.
                object[] arrPrograma = (object[])pArrPrograma;

                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrData);
                pDataOUT = arrData;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }

            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }

            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The input must be an object[]; anything else is reported by the generic handler
                // with its type name.
                object[] arrData = (object[])pDataIN;
                return com.GenerarRMT(arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Like GenerarRMT, this casts inside the try and has no reconnect path.
                object[] arrData = (object[])pDataIN;
                com.AsignaEmpresa(arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrData = (object[])pDataIN;
                object[] arrDataOut;
                int iResp = com.EjecutarSQL(arrData, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return iResp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationObjectFaultedException ex)
            {
                // EjecutarSQL is the only custom method that reconnects and retries, and only when
                // the channel had already faulted, so the statement never reached the server. Other
                // transport errors and timeouts may come after the server ran it: no retry.
                InicializaServer();
                // The retry casts the input again and takes pStError and the output array from the
                // second call only.
                object[] arrData = (object[])pDataIN;
                object[] arrDataOut;
                int iResp = com.EjecutarSQL(arrData, out arrDataOut, out pStError);
                pDataOUT = arrDataOut;
                return iResp;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {

                // Transport errors other than a faulted channel reach this handler and are
                // reported with their own message rather than the inactivity text.
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
    }
}
