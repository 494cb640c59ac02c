/*
 * Exposes a session-based WCF service to COM clients: each public method converts COM variants to
 * the object arrays the contract expects, calls the channel held in com and turns failures into
 * COMException. Set_Appserver must run first to build the channel, then ProgramLogin and usually
 * AsignaEmpresa, whose inputs are kept in fields. On a lost connection, and in some methods a
 * timeout, the AS_ methods other than AS_Execute, as well as EjecutarSQL, call InicializaServer to
 * build a new channel and replay the saved login and company, then repeat the call once. Other
 * failures become COMException, except that ProgramLogin reports transport failures in its
 * results.
 */
using KactusDiscovery;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;

using KactusComBridge.ServiceReference;

namespace KactusComBridge
{
    /// <summary>
    /// AutoDual publishes the public methods through a dual class interface, and the ProgId lets
    /// COM clients create the object by name; the Guid is the class identifier registered clients
    /// use, so it must stay fixed.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("58169F69-DA74-4C04-8AC1-A7319122EDB2")]
    [ProgId("KNmFaConBD.KNmFaCon")]
    public class ComBridge : IComBridge, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; a call made before that fails with a
        /// NullReferenceException, which the general catch clause turns into a COMException.
        /// </summary>
        IKNmFaConWCF com;

        /// <summary>
        /// Used in place of the transport's text when a timeout or lost connection is not retried,
        /// appended right after the exception's type name.
        /// </summary>
        String SessionExpiredMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #region Servidor
        /// <summary>
        /// Last login input, the last company assigned and the connection values, kept so
        /// InicializaServer can rebuild the session without the client's help.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// Written and read only by InicializaServer, as the out target of the replayed login.
        /// </summary>
        object g_data_out;
        /// <summary>
        /// Stays null until AsignaEmpresa first succeeds; while it is null, InicializaServer skips
        /// the company step.
        /// </summary>
        object g_empresa_in;
        /// <summary>
        /// Like g_data_out, used only by InicializaServer: it receives the replayed login's error
        /// text, which is then thrown.
        /// </summary>
        string g_Txterror;
        /// <summary>
        /// Stored by Set_Appserver before the channel is built, so a replay uses these values even
        /// if building the channel threw.
        /// </summary>
        string g_valueA;
        string g_valueB;
        #endregion Servidor

        /// <summary>
        /// Leaves com null; no channel exists until Set_Appserver is called.
        /// </summary>
        public ComBridge()
        {
           
        }

        #region Servidor

        /// <summary>
        /// Rebuilds the channel from the saved connection values, then replays the last
        /// ProgramLogin input and the last AsignaEmpresa input on it. The service contract requires
        /// a session, so a new channel starts logged out and without a company, and both must
        /// come before the retried call. It must run only after Set_Appserver and ProgramLogin
        /// have each been called once.
        /// </summary>
        private void InicializaServer()
        {
            // Building a new channel also aborts the failed one, so the repeated call never goes
            // to the channel that just threw.
            Set_Appserver(g_valueA, g_valueB);
            // A return of 1 means the service refused the login and g_Txterror holds its text. If
            // this login itself hits a communication failure or timeout, ProgramLogin returns 0
            // with g_data_out = 0 and the failure's text in g_Txterror, so that is thrown too
            // instead of retrying on a channel that is not logged in.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                // This COMException replaces the failure that started the retry, so the caller
                // sees the login's text instead.
                throw new COMException(g_Txterror);
            }
            // Null when no AsignaEmpresa call has succeeded, so the new session is left without a
            // company, like the one it replaces.
            if (g_empresa_in != null)
            {
                // AsignaEmpresa stores the same input again; if it throws, its COMException leaves
                // the retrying method and the call is not repeated.
                AsignaEmpresa(g_empresa_in);
            }
        }

        /// <summary>
        /// Each call starts a new session on a new channel, so ProgramLogin and AsignaEmpresa must
        /// follow it again; if building the channel throws, com keeps the previous channel and
        /// nothing is aborted.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Replaces the channel, then aborts the previous one, which may be faulted or lost.
            IKNmFaConWCF previous = com;
            com = new ServiceWrapper<IKNmFaConWCF>(valueA, valueB).Channel;
            // Null on the first call, when there is no channel to abort.
            if (previous != null)
            {
                ((IClientChannel)previous).Abort();
            }
        }

        #endregion Servidor

        #region Set_Appserver COM

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }
        public void Dispose()
        {
            // If the channel is faulted call Abort(), otherwise Close().
            if (com != null)
            {
                // Checked first because Close on a faulted WCF channel throws, while Abort ends a
                // channel in any state.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }


        #endregion Set_Appserver COM

        /// <summary>
        /// Repeated once after InicializaServer on a lost connection or a timeout; an exception
        /// from InicializaServer or from the repeated call reaches the COM caller as thrown, since
        /// the later catch clauses do not cover code inside a catch block.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is returned as DBNull.Value, which COM receives as a null variant
                // rather than an empty one.
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (FaultException ex)
            {
                // Listed before CommunicationException, which FaultException derives from: a fault
                // means the service did answer, so the session is kept and only the fault message
                // is passed on.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // ErrorCount and OwnerData come from this second call; the same Delta and
                // MaxErrors are sent again.
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                object result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The type name and message are joined with no separator, unlike
                // BuscarFechaServidor and the methods after it, which put two spaces between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the arguments before sending: a null CommandText becomes an empty string, and
        /// Params is always sent as an object[] because the contract types it that way.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // DBNull is replaced before wrapping, so a null variant is sent as a one-element array
            // holding an empty string.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] array;
            // Example: Params = 5 is sent as { 5 }; a Params that is already an object[] is sent
            // as it is.
            if (Params is object[])
            {
                array = Params as object[];
            }
            else
            {
                array = new object[1];
                array[0] = Params;
            }
            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
                // The caller's Params is set to an empty string after each successful call; the
                // array the service filled through ref is not copied back to it.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                // RecsOut and OwnerData come from this repeated call, and the already converted
                // array and CommandText are reused.
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
                Params = "";
                return result;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref array, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Data other than DBNull is cast to object[] before the try block, so a scalar variant
        /// leaves as an InvalidCastException rather than a COMException; DBNull is sent as a
        /// one-element array holding an empty string. Only a lost connection is retried; a timeout
        /// gives the session message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] array;
            if (!(Data is DBNull))
            {
                array = (object[])Data;
            }
            else
            {
                array = new object[1];
                array[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, array);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, array);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Takes no input, so the repeat after a lost connection sends exactly the same request; a
        /// timeout is not repeated.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref to each attempt, so after a repeat the caller gets the value
        /// from the second call.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Row is sent as given, with no conversion to an array; retried like AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Never repeated: a lost connection is reported with the transport's own message, and the
        /// channel is not rebuilt here.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Saves the input in g_data_in before the cast and the call, so InicializaServer later
        /// replays this input even when this login failed or was refused. Transport failures do not
        /// throw; they return 0.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input fails this cast and reaches the last catch clause, which
                // reports only the message.
                object[] array = (object[])p_data_in;
                object[] output;
                int Ret_Value = com.ProgramLogin(array, out output, out p_txtError);
                p_data_out = output;
                return Ret_Value;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {

                // The return value is then 0; only the boxed int in p_data_out and the text in
                // p_txtError show that the transport failed.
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// A DBNull input is sent as a one-element array holding an empty string; any other input
        /// is cast to object[] before the try, so a wrong type leaves as an InvalidCastException.
        /// Lost connections and timeouts are not repeated and give the session message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] mDataIN;
            if (pDataIN is DBNull)
            {
                mDataIN = new object[1];
                mDataIN[0] = "";
            }
            else
            {
                mDataIN = (object[])pDataIN;
            }
            try
            {
                object[] output;
                var Ret_Value = com.Generic(mDataIN, out output);
                pDataOUT = output;
                return Ret_Value;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Not repeated: a lost connection or timeout gives the type name, two spaces and the
        /// session message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards pStCodProg unchanged and returns nothing, so a COMException is the only sign of
        /// failure.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]; otherwise the cast fails inside the try and the last
        /// clause reports it. The array the service returns is handed back whole, as one variant,
        /// in pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] array = (object[])pArrPrograma;
                object[] output;
                com.BuscarPathProgramaArreglo(array, pStParams, pStTipUsua, pStCodUsua, out output);
                pDataOUT = output;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's int unchanged; failures are reported as in BuscarFechaServidor.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] array = (object[])pDataIN;
                return com.GenerarRMT(array);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pDataIN must be an object[]. Not retried. Once the service accepts it, it is saved so
        /// InicializaServer can assign the company again on a new session.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] array = (object[])pDataIN;
                com.AsignaEmpresa(array);
                // Saved only after the service accepts it, so a rejected company never replaces
                // the one InicializaServer replays.
                g_empresa_in = pDataIN;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + SessionExpiredMessage);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retried once after re-login on a lost connection or timeout. The re-login replays the
        /// last login and the company set through AsignaEmpresa.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] array = (object[])pDataIN;
                object[] output;
                // Every path that returns assigns both out parameters from a service call; the
                // catch clauses for failures either repeat the call or throw.
                int Ret_Value = com.EjecutarSQL(array, out output, out pStError);
                pDataOUT = output;
                return Ret_Value;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                InicializaServer();

                // Cast again because array from the try block is out of scope here; it cannot
                // fail, since a failed cast in the try goes to the last clause instead.
                object[] array = (object[])pDataIN;
                object[] output;
                int Ret_Value = com.EjecutarSQL(array, out output, out pStError);
                pDataOUT = output;
                return Ret_Value;
            }
            catch (System.TimeoutException ex)
            {
                InicializaServer();

                object[] array = (object[])pDataIN;
                object[] output;
                int Ret_Value = com.EjecutarSQL(array, out output, out pStError);
                pDataOUT = output;
                return Ret_Value;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
