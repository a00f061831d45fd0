/*
 * Exposes a COM object that forwards each call to a sessionful WCF service and turns failures into
 * COMException for the COM caller. Set_Appserver has to run first: it saves the host and port and
 * creates the channel that every member calls through. ProgramLogin saves its input so
 * InicializaServer can rebuild the channel and log in again. AS_ApplyUpdates, AS_GetRecords and
 * EjecutarSQL do this after a communication error or a timeout, and four more IAppServer members
 * only after a communication error; each then repeats the call once. Other members report those
 * errors as a COMException, and ProgramLogin returns 0 for them.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmIccusBD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("8CA442CD-08B3-4D42-90B6-97DEDFB06224"), ProgId("KNmIccusBD.KNmIccus")]
    public class KNmIccus : IKNmIccus, Midas.IAppServer, IDisposable
    {

        // Mensaje a mostrar cuando se bota la conexión o se bota el canal de comunicación.
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        //Creo una variable de canal Com
        private ServiceReference.IKNmIccusWCF com;

        /// <summary>
        /// Input of the last ProgramLogin call, replayed by InicializaServer to log in again on a
        /// new channel; it stays null until ProgramLogin has run.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the replayed login's outputs; only g_Txterror is read afterwards, as the
        /// COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer to rebuild
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        // Este método se encarga de reconectarse al servidor, en caso de pérdida de conexión.
        private void InicializaServer()
        {
            // Set_Appserver releases the current channel, aborting it if faulted, and builds a new
            // one from the saved host and port.
            Set_Appserver(g_host, g_port);

            // The saved login is sent again because the contract requires a session and a new
            // channel starts a new one. Only a result of 1 throws; ProgramLogin returns 0 on a
            // communication error or timeout, and the caller then goes on to its repeat.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
        }

        #region IAppServer Members

        /// <summary>
        /// Forwards a batch of updates; a communication error or timeout triggers one reconnect and
        /// one repeat, while any other failure becomes a COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                var v_AS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply is turned into DBNull.Value so the COM caller receives a null
                // variant rather than an empty one.
                if (v_AS_ApplyUpdates == null)
                    return System.DBNull.Value;
                else
                    return v_AS_ApplyUpdates;
            }
            catch (FaultException ex)
            {
                // Caught ahead of CommunicationException, from which FaultException derives, so an
                // error reported by the service passes on with its message and causes no
                // reconnect.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // If this repeat throws, the exception leaves the method unwrapped, because
                // sibling catch clauses do not handle exceptions thrown inside another catch
                // block.
                var v_AS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (v_AS_ApplyUpdates == null)
                    return System.DBNull.Value;
                else
                    return v_AS_ApplyUpdates;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                var v_AS_ApplyUpdates = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (v_AS_ApplyUpdates == null)
                    return System.DBNull.Value;
                else
                    return v_AS_ApplyUpdates;
            }
            catch (Exception e)
            {
                // The text is the full type name followed directly by the message, with no
                // separator, e.g. "System.NullReferenceException" and its message when
                // Set_Appserver has not been called yet.
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Fetches records; Params is normalised to the object array the contract needs, and after
        /// a successful call the caller's Params is set to the empty string.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes the empty string, so the next step wraps it as the
            // one-element array [""].
            if (Params is System.DBNull) Params = "";

            object[] v_Params;

            // An object[] is passed through unchanged; any other value, such as 7, is wrapped as
            // [7].
            if (Params is object[] && !(Params is System.DBNull))
                v_Params = (object[])Params;
            else
            {
                v_Params = new object[1];
                v_Params[0] = Params;
            }

            try
            {
                // v_Params is passed by reference, so the service may replace it, but that array
                // is not copied back into Params.
                object v_result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_Params, ref OwnerData);
                Params = "";

                return v_result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Same call after reconnecting, using the already normalised v_Params; a second
                // failure propagates unwrapped.
                object v_result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_Params, ref OwnerData);
                Params = "";

                return v_result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object v_result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref v_Params, ref OwnerData);
                Params = "";

                return v_result;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Requests data from a provider; only a communication error leads to a reconnect and
        /// repeat, while a timeout becomes a COMException with the inactivity message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] v_DataIn;

            // DBNull is sent as [""]; any other value must already be an object[]. That cast runs
            // outside the try block, so a wrong type raises InvalidCastException without
            // COMException wrapping.
            if (!(Data is System.DBNull))
                v_DataIn = (object[])Data;
            else
            {
                v_DataIn = new object[1];
                v_DataIn[0] = "";
            }

            try { return com.AS_DataRequest(ProviderName, v_DataIn); }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, v_DataIn);
            }
            catch (TimeoutException exe) { throw new System.Runtime.InteropServices.COMException(exe.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try { return com.AS_GetProviderNames(); }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // AS_GetProviderNames, AS_GetParams and AS_RowRequest share this pattern:
                // reconnect and repeat once on a communication error, but never on a timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException exe) { throw new System.Runtime.InteropServices.COMException(exe.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try { return com.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException exe) { throw new System.Runtime.InteropServices.COMException(exe.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try { return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException exe) { throw new System.Runtime.InteropServices.COMException(exe.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Executes a provider command; unlike the other IAppServer members it never reconnects,
        /// and a communication error becomes a COMException carrying only its message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try { com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException exe) { throw new System.Runtime.InteropServices.COMException(exe.GetType().FullName + Message); }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        #endregion

        #region IRemote REGION



        /// <summary>
        /// Creates no channel; Set_Appserver must be called first, or each service member fails on
        /// the null channel.
        /// </summary>
        public KNmIccus()
        {
        }

        //Esta función inicia la llamada del Appserver 

        public void Set_Appserver(string valueA, string valueB)
        {
            // Saved so InicializaServer can rebuild the channel later with the same endpoint.
            g_host = valueA;
            g_port = valueB;

            // The previous channel, if any, is released before it is replaced.
            Dispose();
            // The channel is taken from a ServiceWrapper created with the host and port; every
            // member of this class calls the service through it.
            com = new ServiceWrapper<KNmIccusBD.ServiceReference.IKNmIccusWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, System.EventArgs e)
        {
        }
        //Libera el canal de comunicación con el AppServer
        public void Dispose()
        {
            // Does nothing before the first Set_Appserver. com is not cleared afterwards, so it
            // keeps referencing the closed channel.
            if (com != null)
            {
                // A faulted channel is aborted rather than closed, because Close on a faulted WCF
                // channel throws; Abort releases it without the closing handshake.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

        /// <summary>
        /// Sends login data and returns the service's result code; a communication error or timeout
        /// does not throw but returns 0, sets p_data_out to a boxed 0 and puts the exception
        /// message in p_txtError.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and call so InicializaServer can replay it, even if this
                // login then fails.
                g_data_in = p_data_in;

                // The cast is inside the try block, so a non-array input ends in the final catch
                // as a COMException with only the message.
                object[] v_data_in = (object[])p_data_in;
                var result = com.ProgramLogin(v_data_in, out var v_data_out, out p_txtError);
                p_data_out = v_data_out;

                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                p_data_out = new int();
                p_txtError = ex.Message;
                return 0;
            }
            //esta excepción solo se genera cuando pasa el doble del tiempo de espera al llamar a un método de negocio, es porque el server se cayó
            catch (TimeoutException exe)
            {
                p_data_out = new int();
                p_txtError = exe.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }


        #endregion

        #region apis nuevas

        /// <summary>
        /// Runs a request with an object-array payload; no error here leads to a reconnect, and
        /// each is reported as a COMException.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] v_data_in;
            // DBNull is sent as [""]; any other value is cast to object[] outside the try block,
            // so a wrong type raises InvalidCastException unwrapped.
            if (pDataIN is DBNull)
            {
                v_data_in = new object[1];
                v_data_in[0] = "";
            }
            else
                v_data_in = (object[])pDataIN;

            try
            {
                int result = com.Generic(v_data_in, out var v_data_out);
                pDataOUT = v_data_out;

                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // The text is the type name followed directly by the inactivity message; the
                // original exception message is dropped.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            //esta excepción solo se genera cuando pasa el doble del tiempo de espera al llamar a un método de negocio, es porque el server se cayó
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time; from here on the members put two spaces between the
        /// type name and the message in their COMException text.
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
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            //esta excepción solo se genera cuando pasa el doble del tiempo de espera al llamar a un método de negocio, es porque el server se cayó
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {

            try { com.ActualizarSalidas(pStCodProg); }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            //esta excepción solo se genera cuando pasa el doble del tiempo de espera al llamar a un método de negocio, es porque el server se cayó
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Passes a program array and three strings and hands back the service's output array; the
        /// same four catch clauses apply, with no reconnect.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Cast inside the try block: a non-array or DBNull input ends as a COMException
                // reading "System.InvalidCastException  " plus the message.
                object[] v_data_in = (object[])pArrPrograma;

                com.BuscarPathProgramaArreglo(v_data_in, pStParams, pStTipUsua, pStCodUsua, out var v_data_out);

                pDataOUT = v_data_out;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            //esta excepción solo se genera cuando pasa el doble del tiempo de espera al llamar a un método de negocio, es porque el server se cayó
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result; the input cast and error handling match
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] v_data_in = (object[])pDataIN;

                return com.GenerarRMT(v_data_in);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            //esta excepción solo se genera cuando pasa el doble del tiempo de espera al llamar a un método de negocio, es porque el server se cayó
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // As in GenerarRMT, a DBNull or non-array input fails this cast and surfaces as a
                // COMException.
                object[] v_data_in = (object[])pDataIN;
                com.AsignaEmpresa(v_data_in);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            //esta excepción solo se genera cuando pasa el doble del tiempo de espera al llamar a un método de negocio, es porque el server se cayó
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the result code, output array and error text; like AS_ApplyUpdates it reconnects
        /// and repeats once on both a communication error and a timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] v_data_in = (object[])pDataIN;

                int result = com.EjecutarSQL(v_data_in, out var v_data_out, out pStError);

                pDataOUT = v_data_out;

                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // After InicializaServer the input is cast again, since v_data_in from the try
                // block is not in scope here; if the repeat fails, its exception leaves the method
                // unwrapped.
                InicializaServer();

                object[] v_data_in = (object[])pDataIN;

                int result = com.EjecutarSQL(v_data_in, out var v_data_out, out pStError);

                pDataOUT = v_data_out;

                return result;
            }
            //esta excepción solo se genera cuando pasa el doble del tiempo de espera al llamar a un método de negocio, es porque el server se cayó
            catch (TimeoutException)
            {
                InicializaServer();

                object[] v_data_in = (object[])pDataIN;

                int result = com.EjecutarSQL(v_data_in, out var v_data_out, out pStError);

                pDataOUT = v_data_out;

                return result;
            }
            catch (Exception ex)
            {
                // Covers any other failure of the first attempt, such as an InvalidCastException
                // from a non-array pDataIN.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion
    }
}
