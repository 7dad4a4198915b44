/*
 * Exposes to COM a client object that relays calls from COM code to a WCF bridge service through
 * the single channel held in com, covering both the Midas.IAppServer provider methods and the
 * IKSoHicli operations. Set_Appserver has to run before any other call. ProgramLogin keeps its
 * input so InicializaServer can rebuild the channel and log in again after a communication or
 * timeout failure. Each method reshapes variant-style arguments, such as DBNull or a lone value,
 * into the object[] the contract wants, and turns every exception into a COMException. After a
 * dropped connection, some methods retry once, some only reconnect and throw, and others just
 * throw.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;

namespace KSoHicliBD
{
    [ComVisible(true)]
    [Guid("079F3903-26D1-451F-A381-E28C2E8CE901")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KSoHicliBD.KSoHicli")]
    public class KSoHicli : IKSoHicli, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// WCF channel that every call goes through. It is null until Set_Appserver runs, so an
        /// earlier call fails with a NullReferenceException that the method's catch-all turns into
        /// a COMException. It is cast to IClientChannel to abort or close it.
        /// </summary>
        ServiceReference.IBridgeService com;

        /// <summary>
        /// Last login input, saved by ProgramLogin and replayed by InicializaServer. It holds
        /// whatever the caller passed, even if the later cast to object[] failed.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the replayed login's output and error text. g_Txterror becomes the message of
        /// the COMException that InicializaServer throws.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint remembered by Set_Appserver so InicializaServer can build a new channel to the
        /// same host and port.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Spanish text saying the inactivity time was exceeded and the user must log in again. It
        /// is appended straight after the exception type name, with no separator in the AS_ methods
        /// and Generic, and with two spaces in the later methods.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// The parameterless constructor lets COM create the object through its ProgId. It opens no
        /// channel, so Set_Appserver must follow.
        /// </summary>
        public KSoHicli()
        {
        }

        /// <summary>
        /// Builds a new channel and repeats the last login. A login result of 1 is treated as a
        /// failure and throws with the server's error text. A communication or timeout failure
        /// makes ProgramLogin return 0 with the data 0; that case throws with the WCF message.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // InicializaServer runs inside catch blocks, so if the repeated login fails, its
            // COMException replaces the error the caller was handling. The int test catches
            // ProgramLogin's fallback data of 0, since a server reply is an object[] or null.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Each call aborts the old channel and replaces it, so only one connection stays open.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            if (com != null)
                ((IClientChannel)com).Abort();
            // The casts to IClientChannel, in the line above and in Dispose, need the wrapper's
            // Channel to implement that interface.
            com = new ServiceWrapper<ServiceReference.IBridgeService>(host, port).Channel;
        }

        /// <summary>
        /// A CommunicationException or TimeoutException reconnects and reports the inactivity
        /// message. The delta is not sent again, because the server may have applied it already.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object Result;
            try
            {
                // OwnerData travels by ref, so the server's value reaches the COM caller.
                Result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null reply becomes DBNull.Value, which COM interop hands to the caller as a
                // Null variant rather than an Empty one.
                if (Result == null)
                    return DBNull.Value;

                return Result;
            }
            catch (FaultException e)
            {
                // A FaultException carries an error raised by the service itself, so only its
                // message is passed on and no reconnect happens; every method handles faults this
                // way.
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                // Any other exception keeps its type name as a prefix of the COM error text.
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Retries once after reconnecting, on both communication and timeout failures. The
        /// repeated call sits inside the catch block, so a second failure leaves the method as the
        /// raw WCF exception instead of a COMException.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";

            // A DBNull argument becomes "", which the next step wraps, so the server receives { ""
            // }.
            if (Params is DBNull)
                Params = "";

            // The contract needs an object[]. A scalar value is wrapped: 5 becomes { 5 }.
            object[] Para;
            if (Params is object[])
                Para = (object[])Params;
            else
                Para = new object[] { Params };

            object Result;
            try
            {
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Para, ref OwnerData);
                // Params is reset to "" after the call, so whatever the server wrote back into
                // Para never reaches the caller. Only the return value, RecsOut and OwnerData
                // carry results out.
                Params = "";
                return Result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Para, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                Result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref Para, ref OwnerData);
                Params = "";
                return Result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object[]. The cast runs before the try, so any other type
        /// raises InvalidCastException directly instead of a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            Object[] Para;
            if (Data is DBNull)
                Para = new object[] { "" };
            else
                Para = (Object[])Data;

            try
            {
                return com.AS_DataRequest(ProviderName, Para);
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // Only a communication failure is retried, once, on the new channel. A timeout is
                // reported without reconnecting.
                return com.AS_DataRequest(ProviderName, Para);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Same single retry after a communication failure as AS_DataRequest. A second
                // failure escapes unconverted.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by ref on both attempts, so the caller sees the value from whichever
        /// call returned.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row goes to the service as given, without the DBNull or array reshaping that other
        /// methods apply.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never reconnects. A communication error surfaces with only the WCF message, without the
        /// type name or the inactivity text. Params and OwnerData return whatever the service wrote
        /// back.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            object[] Para;
            int Result;

            try
            {
                // Saved before the cast so InicializaServer can replay exactly what the caller
                // sent.
                g_data_in = p_data_in;
                // p_data_in must be an object[]. Otherwise the cast throws InvalidCastException,
                // which the final handler reports as a COMException carrying only the message.
                Para = (object[])p_data_in;

                object[] ParaRet;

                Result = com.ProgramLogin(Para, out ParaRet, out p_txtError);
                p_data_out = ParaRet;
                return Result;
            }
            catch (System.ServiceModel.FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                // No reconnect is tried here. InicializaServer calls this method itself and treats
                // the int data 0 as a failed login.
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }

        }

        /// <summary>
        /// DBNull input becomes { "" }. Any other non-array fails in the cast before the try, with
        /// an unconverted InvalidCastException. Communication and timeout failures never reconnect.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            Object[] Para;
            if (pDataIN is DBNull)
                Para = new Object[] { "" };
            else
                Para = (Object[])pDataIN;

            try
            {
                Object[] ParaRet;
                int Result = com.Generic(Para, out ParaRet);
                pDataOUT = ParaRet;
                return Result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. Failures never reconnect and are reported with two
        /// spaces between the type name and the text.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Passes the program code straight to the service, with no result and no retry.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array input surfaces as a COMException
                // naming InvalidCastException. pDataOUT gets the server's array as returned, which
                // may be null.
                Object[] Para = (object[])pArrPrograma;
                Object[] ParaRet;
                com.BuscarPathProgramaArreglo(Para, pStParams, pStTipUsua, pStCodUsua, out ParaRet);
                pDataOUT = ParaRet;

            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast rule as BuscarPathProgramaArreglo; the service's int result is
                // returned unchanged.
                Object[] Para = (Object[])pDataIN;
                return com.GenerarRMT(Para);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same cast rule. The service sends no reply, so success is only the absence of an
                // exception.
                Object[] Para = (Object[])pDataIN;
                com.AsignaEmpresa(Para);
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Communication and timeout failures reconnect and report the inactivity message. The SQL
        /// is not run again, because the first attempt may have reached the server.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] Para;
            object[] ParaRet;
            int Result;

            try
            {
                // The out values come only from the service. On any failure the method throws, so
                // the COM caller receives neither.
                Para = (object[])pDataIN;
                Result = com.EjecutarSQL(Para, out ParaRet, out pStError);
                pDataOUT = ParaRet;
                return Result;
            }
            catch (FaultException e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }


        public void Dispose()
        {
            if (com != null)
            {
                // A faulted channel has to be aborted, because calling Close on it throws. A
                // healthy channel is closed normally. com keeps its reference afterwards.
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
