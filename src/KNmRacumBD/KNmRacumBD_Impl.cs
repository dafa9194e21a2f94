/*
 * Exposes a WCF service to COM clients by forwarding each call to a channel proxy held in `com`,
 * first turning COM-style arguments (DBNull, single values) into the `object[]` shapes the service
 * contract expects. Every WCF failure reaches the caller as a COMException. `Set_Appserver` must
 * run before any other call, because it creates the channel and saves the server and port.
 * `ProgramLogin` saves its input so `InicializaServer` can later rebuild the channel and log in
 * again with the same data. Some methods reconnect and retry once after a communication or timeout
 * failure; the others report it with the inactivity text. `Dispose` closes or aborts the channel
 * depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KNmRacumBD.ServiceReference;
using System.ServiceModel;

namespace KNmRacumBD
{
    /// <summary>
    /// COM interface for the non-IAppServer operations; each method maps one to one onto an
    /// operation of the WCF contract.
    /// </summary>
    [ComVisible(true), Guid("75C45899-3C63-4C67-BE39-31F7F7845C50")]
    public interface IKNmRacum
    {
        /// <summary>
        /// Must be called before any other member, since it is the only place the service channel
        /// is created.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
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
    /// AutoDual exposes the class's own members to COM as well as the interface. The class
    /// implements both the IAppServer provider calls and the operations of IKNmRacum.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("8447BC5D-7C64-4C53-8658-FF67A3E5C51A"), ProgId("KNmRacumBD.KNmRacum")]
    public class KNmRacum : IKNmRacum, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until `Set_Appserver` runs; each later call to `Set_Appserver` or
        /// `InicializaServer` replaces it with a new channel.
        /// </summary>
        private IKNmRacumWCF com;
        /// <summary>
        /// Appended after the exception type name, with no separator, in several catch blocks when
        /// a call times out or the connection fails.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
     
        #region IAppServer Members
        public KNmRacum()
        {
        }

        /// <summary>
        /// A null result is returned as DBNull.Value so the COM caller gets a variant rather than a
        /// null reference. Communication and timeout failures cause one reconnect and retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, Int32 MaxErrors, out Int32 ErrorCount, ref object OwnerData)
        {
            object result;

            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
				// Rebuilds the channel and logs in again with the saved data, then repeats the
				// call. An exception thrown by the retry leaves this catch block unwrapped, not as
				// a COMException.
				InicializaServer();

                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch (TimeoutException)
            {
				InicializaServer();

                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (result == null)
                {
                    return DBNull.Value;
                }

                return result;
            }
            catch(Exception e)
            {
                // The type name and message are joined with no space, e.g.
                // "System.InvalidOperationException" followed directly by the message text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Normalizes CommandText and Params before the call, because the contract takes `Params`
        /// as `ref object[]`.
        /// </summary>
        public object AS_GetRecords(string ProviderName, Int32 Count, out Int32 RecsOut, Int32 Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object result;

            // A null string becomes "" before it is passed to the service.
            if (CommandText == null) CommandText = "";

            // DBNull is first replaced by "", so the wrap below sends the one-element array {""}.
            if (Params is DBNull) Params = "";
            object[] p_arrParams;
            // An `object[]` is passed as it is; any other value, for example 5, is wrapped as {5}.
            if (Params is object[])
                p_arrParams = (object[])Params;
            else
            {
                p_arrParams = new object[1];
                p_arrParams[0] = Params;
            }
            
            try
            {
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_arrParams, ref OwnerData);
                // The caller's Params is reset to "" after the call. Whatever the service returns
                // through the `ref` array stays in `p_arrParams` and is not copied back.
                Params = "";
                return result;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();

                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_arrParams, ref OwnerData);
                Params = "";
                
                return result;
            }
            catch (TimeoutException)
            {
				InicializaServer();

                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p_arrParams, ref OwnerData);
                Params = "";
                
                return result;
            }
            catch(Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Any non-DBNull Data must already be an `object[]`. The cast runs before the try, so
        /// other types escape as a raw InvalidCastException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p_arrData;
            if (!(Data is DBNull))
                p_arrData = (object[])Data;
            else
            {
                p_arrData = new object[1];
                p_arrData[0] = "";
            }
            
            try
            {
                return com.AS_DataRequest(ProviderName, p_arrData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
				// Only communication failures are retried here; a timeout below is reported, not
				// retried.
				InicializaServer();

                return com.AS_DataRequest(ProviderName, p_arrData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch(Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Reconnects and retries once on a communication failure; a timeout is reported with the
        /// inactivity text.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch(Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as `AS_GetProviderNames`: one retry after a communication failure, and no
        /// retry after a timeout.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch(Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Same pattern as `AS_GetParams`, with one retry after a communication failure only.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, Int32 RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName,Row,RequestType,ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
				InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch(Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retries; a communication failure is passed on with only its own message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName,CommandText,ref Params,ref OwnerData);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException commfault)
            {
                throw new COMException(commfault.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch(Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
		#endregion

        /// <summary>
        /// Input of the last `ProgramLogin` call, kept for re-login by `InicializaServer`; the two
        /// fields below receive that re-login's output and error text.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Saved by `Set_Appserver` so `InicializaServer` can reconnect to the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Recreates the channel and logs in with the saved input. `ProgramLogin` returns 1 instead
        /// of throwing on communication or timeout failures, so a failed reconnect becomes a
        /// COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_servidor, g_puerto);

            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }


        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;

            // The new channel replaces the current one. `Dispose` casts it to IClientChannel, so
            // the proxy this returns must implement that interface.
            com = new ServiceWrapper<IKNmRacumWCF>(pStServidor, pStPuerto).Channel;
        }

        
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns 1, with the exception message in `p_txtError`, on communication or timeout
        /// failures. `InicializaServer` relies on this instead of catching exceptions.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so even a failed login leaves this input for
                // a later reconnect.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here, which the last catch reports
                // as a COMException with the message only.
                object[] p_arrData = (object[])p_data_in;
                object[] p_arrDataOut;
                int p_intRet; 
                p_intRet = com.ProgramLogin(p_arrData, out p_arrDataOut, out p_txtError);
                p_data_out = p_arrDataOut;
                
                return p_intRet;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                // On failure the out value is the integer 0, not an array.
                p_data_out = 0;
                p_txtError = ce.Message;
                return 1;
            }
            catch (TimeoutException te)
            {
                p_data_out = 0;
                p_txtError = te.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input is sent as {""}. Any other input must be an `object[]`, and that cast runs
        /// outside the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] p_arrData;
            if (pDataIN is DBNull)
            {
                p_arrData = new object[1];
                p_arrData[0] = "";
            }
            else
            {
                p_arrData = (object[])pDataIN;
            }

            try
            {
                object[] p_arrDataOut;
                int p_intRet;
                p_intRet = com.Generic(p_arrData, out p_arrDataOut);
                pDataOUT = p_arrDataOut;

                return p_intRet;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                // Unlike the provider calls, a communication failure is not retried here; it is
                // reported with the inactivity text.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// From here on, the type name and the message are separated by two spaces. None of these
        /// methods retries.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
            
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
           object[] p_getDataOut;

            try
            {
                // The cast sits inside the try, so a non-array argument is reported through the
                // last catch as a COMException.
                object[] p_dataProg = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(p_dataProg, pStParams, pStTipUsua, pStCodUsua, out p_getDataOut);
                pDataOUT = p_getDataOut;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] p_dataIN = (object[])pDataIN;
                return com.GenerarRMT(p_dataIN);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
            
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] p_dataIN = (object[])pDataIN;
                com.AsignaEmpresa(p_dataIN);
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }  
        
        /// <summary>
        /// Reconnects and retries once after a communication or timeout failure. The cast is
        /// repeated in each path because the retry sits in its own catch block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] p_dataIN;
            object[] p_dataOUT;
            int p_intRet;

            try
            {
                p_dataIN = (object[])pDataIN;
                p_intRet = com.EjecutarSQL(p_dataIN, out p_dataOUT, out pStError);
                pDataOUT = p_dataOUT;

                return p_intRet;
            }
            catch (FaultException fault)
            {
                throw new COMException(fault.Message);
            }
            catch (CommunicationException)
            {
                // If the reconnect's login fails, `InicializaServer` throws a COMException and the
                // call is not repeated.
                InicializaServer();

                p_dataIN = (object[])pDataIN;
                p_intRet = com.EjecutarSQL(p_dataIN, out p_dataOUT, out pStError);
                pDataOUT = p_dataOUT;

                return p_intRet;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                p_dataIN = (object[])pDataIN;
                p_intRet = com.EjecutarSQL(p_dataIN, out p_dataOUT, out pStError);
                pDataOUT = p_dataOUT;

                return p_intRet;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }   

       /// <summary>
       /// A faulted WCF channel must be aborted because Close on it throws; a channel in any other
       /// state is closed normally. Does nothing if `Set_Appserver` was never called.
       /// </summary>
       public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if(channel.State==CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }

   }
}
