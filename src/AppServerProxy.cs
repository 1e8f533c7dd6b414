/*
 * Exposes to COM clients a proxy that forwards each call over a WCF channel to a remote
 * application service. Along the way it turns COM argument shapes (DBNull, single values, object
 * arrays) into the object[] arrays the service contract expects. Set_Appserver must run before any
 * other call, since it builds the channel held in com and saves the server and service names,
 * while ProgramLogin saves its own input. When a call hits a CommunicationException, several
 * methods go through InicializaServer, which rebuilds the channel from those saved values, replays
 * the saved login and repeats the call once. Other failures reach the COM caller as a COMException
 * carrying the service fault message or the exception type name.
 */
namespace KactusBridge
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Midas;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Registered for COM with a dual class interface, so both late-bound and early-bound clients
    /// can call the members; the ProgId is the name clients use to create the object.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    //Aquí colocamos el guid de la capa media
    [GuidAttribute("FD32A946-EBD5-4ACB-9D1F-4EA3068AA5AD")] // el guid solo  va aquí y en la capa de los objetos midas
    [ProgId("KBpMzrceBD.KBpMzrce")]
    public class AppServerProxy : IAppServerProxy, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the remote service; it stays null until Set_Appserver runs, and is replaced
        /// by every later call to Set_Appserver and by each reconnect.
        /// </summary>
        ServiceReference.IAppServerService com;

        /// <summary>
        /// The server and service names and the last login input are kept so InicializaServer can
        /// rebuild the session; g_data_out and g_Txterror only receive the replayed login's
        /// outputs.
        /// </summary>
        private object g_data_in; private object g_data_out; private string g_Txterror; private string g_servidor; private string g_servicio;

        /// <summary>
        /// Appended to the exception type name for timeouts and for lost connections that are not
        /// retried; in the AS_ methods the two run together with no separator, while the later
        /// methods put two spaces between them.
        /// </summary>
        string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the channel and logs in again with the input of the last ProgramLogin, because
        /// the contract requires sessions and a new channel starts a new one. Only a login result
        /// of 1 becomes a COMException with the server's error text; ProgramLogin returns 0 for its
        /// own connection and timeout errors, so those do not throw here.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_servicio);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Creates no channel; COM activation through the ProgId needs this parameterless
        /// constructor, and the caller must then call Set_Appserver.
        /// </summary>
        public AppServerProxy()
        {
        }


        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object varTemporal;
            try
            {
                varTemporal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is returned as DBNull.Value, which COM receives as a null variant.
                if (varTemporal == null)
                    return DBNull.Value;
                return varTemporal;
            }
            catch (FaultException MyEx)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // before the next one, or server faults would trigger a reconnect and a second
                // send.
                throw new COMException(MyEx.Message);
            }
            catch (CommunicationException)
            {
                // The connection dropped before a reply, so the session is rebuilt and the update
                // is sent once more; a failure of this second attempt is not caught here and
                // reaches the caller as the raw exception.
                InicializaServer();

                varTemporal = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (varTemporal == null)
                    return DBNull.Value;
                return varTemporal;
            }
            catch (TimeoutException MyEx)
            {
                // The server may already have applied the delta, so it is not sent again.
                throw new COMException(MyEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception MyEx)
            {
                // Anything else, such as the null channel left when Set_Appserver was never
                // called, is reported with its type name joined directly to its message.
                throw new COMException(MyEx.GetType().FullName + MyEx.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // nota 1 si el commandtext llegara null como es un parametro de entrada y COM no recibe null debemos inicializarlo
            if (CommandText == null)
                CommandText = "";
            // si Params fuera dbnull COM no recibe ese tipo debemos inicializarlo
            if (Params is DBNull)
                Params = "";

            // The service takes Params as object[]: an array passes through unchanged and any
            // other value is wrapped, so DBNull becomes "" above and then the array {""}, and 5
            // becomes {5}.
            object[] varTempVB;

            if ((Params is object[]) && !(Params is DBNull))
                varTempVB = (object[])Params;
            else
            {
                varTempVB = new object[1];
                varTempVB[0] = Params;
            };

            object varTemporal;
            try
            {
                varTemporal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varTempVB, ref OwnerData);
                // Params is always handed back to the caller as "", whatever the server wrote into
                // varTempVB.
                Params = "";
                return varTemporal;
            }
            catch (FaultException MyEx)
            {
                throw new COMException(MyEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();

                varTemporal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varTempVB, ref OwnerData);
                Params = "";

                return varTemporal;
            }
            catch (TimeoutException)
            {
                // Unlike AS_ApplyUpdates and EjecutarSQL, a timeout here also rebuilds the session
                // and repeats the request once.
                InicializaServer();

                varTemporal = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref varTempVB, ref OwnerData);
                Params = "";
                return varTemporal;
            }
            catch (Exception MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MyEx.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {   //nota 2 en COM viene llegando un Data como DBNull lo conviertomos a vacio
            // Data must be DBNull or an object[]; the cast runs outside the try, so any other
            // value fails with an InvalidCastException that is not wrapped in a COMException.
            object[] varTempVB;
            if (!(Data is DBNull))
                varTempVB = (object[])Data;
            else
            {
                varTempVB = new object[1];
                varTempVB[0] = "";
            };

            try
            {
                // The result is returned as the service sends it, with no DBNull mapping.
                return com.AS_DataRequest(ProviderName, varTempVB);
            }
            catch (FaultException MyEx)
            {
                throw new COMException(MyEx.Message);
            }
            catch (CommunicationException)
            {
                // Same single reconnect and retry as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, varTempVB);
            }
            catch (TimeoutException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MyEx.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException MyEx)
            {
                throw new COMException(MyEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MyEx.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException MyEx)
            {
                throw new COMException(MyEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MyEx.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException MyEx)
            {
                throw new COMException(MyEx.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MyEx.Message);
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException MyEx)
            {
                throw new COMException(MyEx.Message);
            }
            catch (CommunicationException MyEx)
            {
                // AS_Execute is never repeated: a lost connection is reported with its message and
                // the channel is not rebuilt.
                throw new COMException(MyEx.Message);
            }
            catch (TimeoutException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MensajeInactividad);
            }
            catch (Exception MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + MyEx.Message);
            }
        }


        //Fin de los Metodos requeridos por OBJETO MIDAS

        // las función que nos migraron


        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, even if the login then fails, so every later
                // reconnect replays this latest login.
                g_data_in = p_data_in;

                // p_data_in must be an object[]; any other type throws an InvalidCastException,
                // which the last catch reports as a COMException.
                object[] parData = (object[])p_data_in;

                object[] parTemp;
                int funValue = com.ProgramLogin(parData, out parTemp, out p_txtError);
                p_data_out = parTemp;

                return funValue;
            }

            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException MyEx)
            {
                // Connection and timeout errors are not thrown but returned as result 0, with the
                // message in p_txtError and a boxed 0 in p_data_out.
                p_data_out = 0;
                p_txtError = MyEx.Message;
                return 0;
            }
            catch (TimeoutException MyEx)
            {
                p_data_out = 0;
                p_txtError = MyEx.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }



        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] pDataIN_Converted;

            // DBNull becomes the one-element array {""}; any other value must already be an
            // object[], because this cast sits outside the try.
            if (pDataIN is System.DBNull)    //para que llegue sin errores a la capa de negocios
            {
                pDataIN_Converted = new object[1];
                pDataIN_Converted[0] = "";
            }
            else
                pDataIN_Converted = (object[])pDataIN;

            try
            {
                object[] pData;
                int funValue;
                funValue = com.Generic(pDataIN_Converted, out pData);
                pDataOUT = pData;

                return funValue;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException MyEx)
            {
                // Generic is not retried after a lost connection; the channel is left as it is and
                // the caller gets the inactivity message.
                throw new COMException(MyEx.GetType().FullName + MensajeInactividad);

            }
            catch (TimeoutException MyEx)
            {

                throw new COMException(MyEx.GetType().FullName + MensajeInactividad);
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
            catch (CommunicationException MyEx)
            {
                // From here on the text is the full type name, two spaces, then the message.
                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException MyEx)
            {

                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);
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
            catch (CommunicationException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);

            }
            catch (TimeoutException MyEx)
            {

                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);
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
                // pArrPrograma must be an object[]; the service's output array is passed back
                // through pDataOUT.
                object[] parData = (object[])pArrPrograma;

                object[] parTemp;
                com.BuscarPathProgramaArreglo(parData, pStParams, pStTipUsua, pStCodUsua, out parTemp);
                pDataOUT = parTemp;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);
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
                object[] parData = (object[])pDataIN;
                return com.GenerarRMT(parData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);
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
                object[] parData = (object[])pDataIN;
                com.AsignaEmpresa(parData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (TimeoutException MyEx)
            {
                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);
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
                // The result code, output array and error text all come straight from the service.
                object[] parData = (object[])pDataIN;

                object[] parTemp;

                int funValue = com.EjecutarSQL(parData, out parTemp, out pStError);

                pDataOUT = parTemp;

                return funValue;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // After the session is rebuilt the statement is sent once more with the same casts
                // as above; a failure of this second attempt is not caught.
                InicializaServer();

                object[] parData = (object[])pDataIN;

                object[] parTemp;

                int funValue = com.EjecutarSQL(parData, out parTemp, out pStError);

                pDataOUT = parTemp;

                return funValue;
            }
            catch (TimeoutException MyEx)
            {
                // The server may already have run the statement, so it is not sent again.
                throw new COMException(MyEx.GetType().FullName + "  " + MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Saves the connection values for reconnects, aborts the old channel and builds a new one.
        /// </summary>
        public void Set_Appserver(string servidor, string servicio)
        {
            // The names are saved before the channel is built, so InicializaServer can rebuild
            // with them later.
            g_servidor = servidor; g_servicio = servicio;
            // Abort drops the old channel at once and also works when the channel is faulted,
            // where Close would throw.
            if (com != null)
                ((IClientChannel)com).Abort();
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerService>(servidor, servicio).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted channel throws, so a faulted one is aborted, while any other
                // state is closed normally; nothing happens if Set_Appserver was never called.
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
