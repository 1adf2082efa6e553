/*
 * Exposes a session-based WCF service to COM clients, including through the Midas IAppServer
 * interface, by forwarding each call to a single channel held in com. COM variants arrive as
 * object, are cast or wrapped into object[] where the contract needs arrays, and the service's
 * outputs are handed back as object. Service faults, communication errors, timeouts and other
 * exceptions are turned into COMException, except that ProgramLogin and Procesar report a timeout
 * through a -1 return. The caller must run Set_Appserver and then ProgramLogin first, because
 * those store the host, port and login data that InicializaServer replays to rebuild the channel.
 * Most AS_ methods use that replay to reconnect and retry once after a CommunicationException.
 */
using System;
using KactusDiscovery;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace KNmPsegvBD
{
    /// <summary>
    /// COM clients bind to this interface by its fixed GUID and by the order of its members, so
    /// renaming, reordering or changing the GUID changes what existing COM callers see.
    /// </summary>
    [ComVisible(true)]
    [Guid("06B98103-4AF7-464B-9115-252D91AF7EBD")]
    public interface IAppServerCom
    {
        void Set_Appserver(string valueA, string valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out String p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes a class interface carrying the public members for early- and late-bound
    /// COM callers, and the ProgId lets scripts create the object by name.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("1C453FC1-C663-487E-A5CD-DA942F9D248A")]
    [ProgId("KNmPsegvBD.KNmPsegv")]
    public class KNmPsegv : IAppServerCom, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// COM activation needs this public parameterless constructor, and it leaves com null, so
        /// every service call before Set_Appserver ends in the generic Exception catch as a
        /// COMException.
        /// </summary>
        public KNmPsegv()
        {
        }

        /// <summary>
        /// This session-expired text is appended after the exception type name in timeout errors
        /// and, outside the AS_ methods, in communication errors, so the user is told to log in
        /// again.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        #region "Variables Globales"

        /// <summary>
        /// The only service channel, replaced on each Set_Appserver; it is cast to IClientChannel
        /// to read its state and to close or abort it.
        /// </summary>
        ServiceReference.IKNmPsegvWCF com = null;
        /// <summary>
        /// The last input given to ProgramLogin, kept so that InicializaServer can replay the same
        /// login on a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// This field and g_Txterror only receive the outputs of the replayed login, and g_Txterror
        /// supplies the message if that login fails.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// The host and port from the last Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        string g_servidor;
        string g_puerto;

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored data; any return other than 0 is
        /// treated as failure. For example, a timeout during the replayed login makes ProgramLogin
        /// return -1 with the timeout text, which is then thrown here as a COMException.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_servidor, g_puerto);
            int retorno = this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror);
            if (retorno != 0) { throw new COMException(g_Txterror); }
        }

        #endregion

        #region "Metodos para aceder a los datos de Midas"
        /// <summary>
        /// Forwards a Midas delta to the service; if the channel has failed, it reconnects and
        /// sends the same arguments once more.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object objeto =
                   com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value so the COM caller gets a Null variant
                // instead of an Empty one.
                return (objeto == null) ? System.DBNull.Value : objeto;
            }
            catch (FaultException x)
            {
                // A FaultException carries the error raised by the service, so only its message is
                // passed on.
                throw new System.Runtime.InteropServices.COMException(x.Message);
            }
            catch (CommunicationException)
            {
                // The retry runs outside the try, so an exception from the reconnect or the second
                // call reaches the COM caller untranslated.
                this.InicializaServer();
                object objeto =
                   com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (objeto == null) ? System.DBNull.Value : objeto;
            }
            catch (TimeoutException e)
            {
                // Timeouts are not retried; the message joins the exception type name and the
                // session-expired text with two spaces.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                // The catch-all also covers a NullReferenceException from an unset channel, and it
                // joins the type name and message with no separator.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Converts COM Params into the object[] the contract needs before the call, then resets it
        /// to an empty string afterwards.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options,
          string CommandText, ref Object Params, ref object OwnerData)
        {
            // A null CommandText is sent as an empty string.
            if (CommandText == null) { CommandText = ""; }
            // A DBNull Params becomes "", which the next step wraps as {""}. An object[] passes
            // through unchanged, and any other value, such as 5 or null, is wrapped as a
            // one-element array like {5}.
            if (Params is DBNull) { Params = ""; }
            Object[] objParams;
            if ((Params is Object[]) && !(Params is DBNull)) { objParams = (object[])Params; }
            else { objParams = new object[1] { Params }; }
            try
            {
                object objDato = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                // The values the service returns in objParams are not copied back; the caller's
                // Params always comes back as an empty string after a successful call.
                Params = "";
                return objDato;
            }
            catch (FaultException x)
            {
                throw new System.Runtime.InteropServices.COMException(x.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                object objDato = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref objParams, ref OwnerData);
                Params = "";
                return objDato;
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data is cast to object[] before the try, so a value that is neither DBNull nor an array
        /// throws InvalidCastException without being turned into a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] objData;
            if (!(Data is DBNull)) { objData = (object[])Data; }
            else { objData = new object[1] { "" }; }
            try
            {
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException x)
            {
                throw new System.Runtime.InteropServices.COMException(x.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern as the other AS_ methods: a fault passes its message on, a
        /// communication failure brings one reconnect and retry, and anything else is thrown as a
        /// COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException x)
            {
                throw new System.Runtime.InteropServices.COMException(x.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference to the service, so the value the service writes back
        /// reaches the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new System.Runtime.InteropServices.COMException(x.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is sent as it is, with no DBNull or array conversion.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new System.Runtime.InteropServices.COMException(x.Message);
            }
            catch (CommunicationException)
            {
                this.InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other AS_ methods, a communication failure here is not retried; it is thrown
        /// at once with the channel's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException x)
            {
                throw new System.Runtime.InteropServices.COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// The input is stored before any cast or call, so even a failed login becomes the data
        /// that InicializaServer replays later.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException inside the try, which the
                // catch-all turns into a COMException carrying only the message.
                object[] data = (object[])p_data_in;

                object[] out_param;
                // A return of 0 means the login succeeded, which is the value InicializaServer
                // checks for.
                int retorno = com.ProgramLogin(data, out out_param, out p_txtError);

                p_data_out = out_param;
                return retorno;
            }
            catch (FaultException x)
            {
                throw new System.Runtime.InteropServices.COMException(x.Message);
            }
            catch (CommunicationException x)
            {
                // Whatever the channel state, a communication failure surfaces as a COMException
                // with its message, and there is no reconnect, because InicializaServer itself
                // calls this method.
                if (((IClientChannel)com).State != CommunicationState.Opened)
                {
                    throw new System.Runtime.InteropServices.COMException(x.Message);
                }
                throw new System.Runtime.InteropServices.COMException(x.Message);
            }
            catch (TimeoutException t)
            {
                // A timeout here returns -1 with the message in p_txtError instead of throwing.
                // p_data_out is then a boxed int, not an array.
                p_data_out = 0;
                p_txtError = t.Message;
                return -1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as {""}, and any other value must be an object[], or the cast
        /// throws before the try.
        /// </summary>
        public int Generic(
          object pDataIN,
          out object pDataOUT)
        {
            Object[] objData;
            if (pDataIN is DBNull) { objData = new object[1] { "" }; }
            else { objData = (object[])pDataIN; }
            try
            {
                object[] out_param;
                int retorno = com.Generic(objData, out out_param);

                pDataOUT = out_param;

                return retorno;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                // Communication errors are not retried here, and the message shows the exception
                // type and the session-expired text, not the channel's own message.
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the date and time reported by the service, unchanged.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException x)
            {
                // From here on, errors that are not faults join the type name and the text with
                // two spaces.
                throw new COMException(x.Message );
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message );
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message );
            }
        }

        public void ActualizarSalidas(String pStCodProg)
        {
            try
            {
                // Sends the program code to the service, which returns no result.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message );
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // This cast is inside the try, so a non-array input becomes a COMException that
                // names InvalidCastException.
                object[] arr = (object[])pArrPrograma;

                object[] out_param;
                com.BuscarPathProgramaArreglo(arr, pStParams, pStTipUsua, pStCodUsua, out out_param);

                // The array the service returns is handed back as an object, which COM clients see
                // as a variant array.
                pDataOUT = out_param;

            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(Object pDataIN)
        {
            try
            {
                object[] data = (object[])pDataIN;
                // The service's integer result is returned unchanged, with no check on its value.
                return com.GenerarRMT(data);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(Object pDataIN)
        {
            try
            {
                // The caller must pass an array, because the cast rejects DBNull and scalar
                // values.
                object[] arr = (object[])pDataIN;
                com.AsignaEmpresa(arr);
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int EjecutarSQL(Object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arr = (object[])pDataIN;
                object[] out_param;
                // The return code, the output array and the error text are all passed through as
                // the service produced them.
                int retorno=com.EjecutarSQL(arr,out out_param,out pStError);

                pDataOUT  = out_param;
                return retorno;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                // Any non-array input, including DBNull, fails the cast and is reported as a
                // COMException.
                object[] arr = (object[])pDataIn;
                object[] out_param;
                int retorno = com.Procesar(arr, out out_param, out pStError);

                pDataOut = out_param;
                return retorno;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException t)
            {
                // As with ProgramLogin, a timeout is reported through the return value -1 and
                // pStError, and pDataOut becomes a boxed int rather than an array.
                pDataOut = 0;
                pStError = t.Message;
                return -1;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Unlike Procesar, a timeout here is thrown as a COMException instead of being returned as
        /// -1.
        /// </summary>
        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] arr = (object[])pDataIn;
                object[] out_param;
                int retorno = com.Progreso(arr, out out_param, out pStError);

                pDataOut = out_param;
                return retorno;
            }
            catch (FaultException x)
            {
                throw new COMException(x.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + this.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + this.Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// The server's host (valueA) and port (valueB) are kept for InicializaServer. Each call
        /// replaces the channel, and the service contract requires a session, so ProgramLogin must
        /// follow on the new channel.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            this.g_servidor = valueA;
            this.g_puerto = valueB;
            // The previous channel, if any, is aborted so its connection and server session end.
            if (com != null) ((IClientChannel)com).Abort();
            com = new ServiceWrapper<ServiceReference.IKNmPsegvWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted WCF channel must be aborted, because Close on it throws; a channel in any
        /// other state is closed so the server session ends normally.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }
    }
}
