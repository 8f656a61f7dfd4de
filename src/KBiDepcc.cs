/*
 * Exposes a COM-visible object that forwards each call from a COM client to a WCF service channel
 * held in com, and turns failures into COMException errors. Set_Appserver must run first to open
 * the channel. ProgramLogin then logs in and keeps its input, so InicializaServer can rebuild the
 * channel and log in again with the same address values and data. All AS_ methods except
 * AS_Execute, plus EjecutarSQL, call InicializaServer after a CommunicationException and retry
 * once. AS_GetRecords also retries after a timeout, and the remaining methods only wrap the error.
 * Dispose closes the channel, or aborts it if it has faulted or the close fails.
 */
using System;
using System.Runtime.InteropServices;
using KBiDepccBD.ServiceReference;
using KactusDiscovery;
using System.ServiceModel;

namespace KBiDepccBD
{
    /// <summary>
    /// COM interface for the non-AS_ calls. Array-like arguments are typed object so COM clients
    /// can pass them as variants, and the class casts them to object[] before calling the service,
    /// whose contract takes object[].
    /// </summary>
    [ComVisible(true)]
    [Guid("327C3A30-11D5-41F0-9452-0004A9E0BF71")]
    public interface IKBiDepcc
    {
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

    // AutoDual generates a dual class interface covering all public members, so COM clients reach
    // the AS_ methods of Midas.IAppServer and the IKBiDepcc methods through this ProgId.
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("03BBB568-01D2-4120-B910-8881A1CE5E62")]
    [ProgId("KBiDepccBD.KBiDepcc")]

#pragma warning disable 0618
    public class KBiDepcc : Midas.IAppServer, IKBiDepcc, IDisposable

#pragma warning restore 0618
    {
        /// <summary>
        /// Service channel used by every call. It is null until Set_Appserver runs, so a call made
        /// before that raises a NullReferenceException inside the try block, which the general
        /// catch turns into a COMException.
        /// </summary>
        IDepositService com;

        /// <summary>
        /// Fixed text appended after the exception type name. The AS_ methods and Generic add it
        /// with no separator, so a timeout reads "System.TimeoutException" followed directly by
        /// this text. The methods from BuscarFechaServidor on put two spaces between them.
        /// </summary>
        readonly string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input and last login results. ProgramLogin sets g_data_in, InicializaServer
        /// replays it, and that replay also overwrites g_data_out and g_Txterror.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Address values from the last Set_Appserver call, kept so InicializaServer can rebuild
        /// the channel with the same ones.
        /// </summary>
        string g_valueA, g_valueB;

        public KBiDepcc()
        {

        }

        /// <summary>
        /// Depends on Set_Appserver and ProgramLogin having both run before. A login result of 1
        /// becomes a COMException carrying the server's error text. A transport failure or timeout
        /// during this login is turned by ProgramLogin into a result of 0, so nothing is thrown
        /// here and the caller's retry goes ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_valueA, g_valueB);

            int liRes = ProgramLogin(g_data_in, out g_data_out, out g_Txterror);

            if (liRes == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        #region implementacion

        public void Set_Appserver(string valueA, string valueB)
        {
            // Both values are stored before the channel is built, so a later reconnect reuses them
            // even if building fails.
            g_valueA = valueA;
            g_valueB = valueB;

            ServiceWrapper<IDepositService> wrapper = new ServiceWrapper<IDepositService>(valueA, valueB);

            // The channel being replaced, left broken by a reconnect, is released first.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = wrapper.Channel;

        }

        /// <summary>
        /// Calls the service and hands the result back to the COM client. On a transport failure it
        /// reconnects and tries once more. A failure in that second attempt is not caught here. A
        /// timeout is not retried, as the server may already have applied the delta.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object AS_ApplyUpdatesRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is handed to COM as DBNull.Value rather than as a null reference.
                if (AS_ApplyUpdatesRet == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return AS_ApplyUpdatesRet;
                }

            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this handler must stay
                // ahead of the next one. Otherwise faults reported by the service would trigger a
                // reconnect and retry instead of being passed on.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object AS_ApplyUpdatesRet = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (AS_ApplyUpdatesRet == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return AS_ApplyUpdatesRet;
                }
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + exe.Message);
            }

        }

        /// <summary>
        /// Params arrives as a plain object from COM but the contract takes ref object[], so it is
        /// normalized to an array before the call.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                // A null command text is sent as an empty string.
                CommandText = "";
            }
            if (Params is DBNull)
            {
                // DBNull becomes "", which is not an array and is wrapped below, so the service
                // receives the one-element array {""}.
                Params = "";
            }

            object[] LarParams;

            // An object[] passes through unchanged. Any other value, for example the scalar 5, is
            // wrapped as {5}.
            if ((Params is object[]) && ((Params is DBNull) == false))
            {
                LarParams = (object[])Params;
            }
            else
            {

                LarParams = new object[1];
                LarParams[0] = Params;
            }

            try
            {

                object AS_GetRecordsRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LarParams, ref OwnerData);

                // The caller's Params is reset to "" after the call, so values the service writes
                // back into LarParams are not returned to the caller.
                Params = "";

                return AS_GetRecordsRet;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object AS_GetRecordsRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LarParams, ref OwnerData);

                Params = "";

                return AS_GetRecordsRet;
            }
            catch (TimeoutException)
            {
                // Unlike the other AS_ methods, a timeout here also leads to a reconnect and one
                // more attempt, reusing the same LarParams.
                InicializaServer();
                object AS_GetRecordsRet = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref LarParams, ref OwnerData);

                Params = "";

                return AS_GetRecordsRet;
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + exe.Message);
            }

        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] L_Data;

            // This cast runs before the try block. A non-array Data therefore raises an
            // InvalidCastException that is not wrapped as a COMException. A null Data is not
            // DBNull and passes through as a null array.
            if ((!(Data is DBNull)))
            {
                L_Data = (object[])Data;
            }
            else
            {
                // DBNull is sent as the one-element array {""}.
                L_Data = new object[1];
                L_Data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, L_Data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, L_Data);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + exe.Message);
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
            catch (CommunicationException)
            {
                InicializaServer();
                // The call takes no input, so the retry simply repeats it on the rebuilt channel.
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + exe.Message);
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
            catch (CommunicationException)
            {
                InicializaServer();
                // OwnerData is passed by reference through to the service, so on retry the service
                // gets whatever value the variable holds at that point.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + exe.Message);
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
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + exe.Message);
            }
        }
        
        /// <summary>
        /// Alone among the AS_ methods, AS_Execute never reconnects. A transport failure is
        /// reported as a COMException carrying only its own message.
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
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + exe.Message);
            }

        }

        #endregion implementacion

        #region ArchivoAdicional

        /// <summary>
        /// Stores the raw input in g_data_in before the cast, so InicializaServer can repeat this
        /// login later. Transport failures and timeouts do not throw. They return 0, put the error
        /// text in p_txtError and a boxed 0 in p_data_out. Faults and any other error, including a
        /// non-array input, become a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] L_Data = (object[])p_data_in;
                object[] p_data_outWCF;
                int liRes = com.ProgramLogin(L_Data, out p_data_outWCF, out p_txtError);
                p_data_out = p_data_outWCF;

                return liRes;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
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
            catch (Exception exe)
            {
                // This catch wraps only the message, without the exception type name that the
                // other methods prepend.
                throw new COMException(exe.Message);
            }

        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] L_Data;

            // DBNull input becomes {""}. Any other value is cast before the try block, so a
            // non-array input throws an InvalidCastException that is not wrapped.
            if (pDataIN is DBNull)
            {
                L_Data = new object[1];
                L_Data[0] = "";
            }
            else
            {
                L_Data = (object[])pDataIN;
            }

            try
            {
                object[] pDataOUTWCF;
                int liRes = com.Generic(L_Data, out pDataOUTWCF);
                pDataOUT = pDataOUTWCF;
                return liRes;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                // Generic makes a single attempt. Transport failures and timeouts both become the
                // fixed text after the type name.
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + exe.Message);
            }

        }

        /// <summary>
        /// This method and the ones after it, up to AsignaEmpresa, make a single attempt. They
        /// report transport failures and timeouts with the fixed text after two spaces.
        /// </summary>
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
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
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
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {

            try
            {
                // The cast sits inside the try block, so a non-array argument is reported as a
                // COMException naming System.InvalidCastException.
                object[] LarPrograma = (object[])pArrPrograma;
                object[] pDataOUTWCF;
                com.BuscarPathProgramaArreglo(LarPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOUTWCF);
                pDataOUT = pDataOUTWCF;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }

        }

        public int GenerarRMT(object pDataIN)
        {

            try
            {
                // A non-array input fails this cast and reaches the general catch, which reports
                // it with its type name.
                object[] L_Data = (object[])pDataIN;
                return com.GenerarRMT(L_Data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }

        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // The service returns nothing here, so success is only the absence of an
                // exception.
                object[] L_Data = (object[])pDataIN;
                com.AsignaEmpresa(L_Data);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {

                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }

        }

        /// <summary>
        /// Unlike the other methods in this region, EjecutarSQL reconnects and retries once after a
        /// transport failure. A timeout is not retried, as the server may already have run the
        /// statement.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] pDataOUTWCF; object[] L_Data; int liRes;
                L_Data = (object[])pDataIN;
                // pStError is set by the service. Only a successful call fills it in, because
                // every failure path throws.
                liRes = com.EjecutarSQL(L_Data, out pDataOUTWCF, out pStError);
                pDataOUT = pDataOUTWCF;
                return liRes;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] pDataOUTWCF; object[] L_Data; int liRes;
                // The input is cast again because variables declared in the try block are out of
                // scope in this handler.
                L_Data = (object[])pDataIN;
                liRes = com.EjecutarSQL(L_Data, out pDataOUTWCF, out pStError);
                pDataOUT = pDataOUTWCF;
                return liRes;
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception exe)
            {
                throw new COMException(exe.GetType().FullName + "  " + exe.Message);
            }

        }

        #endregion

        #region funcionesgenericas

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel cannot be closed normally, so it is aborted right away. Otherwise
        /// Close is tried first so the session can end normally. The com field keeps its reference
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();//aborta en el caso de una falla del canal
                else
                {
                    // A Close that fails leaves the channel open, so it is aborted instead.
                    try
                    {
                        // Close can throw either exception caught below. Both lead to Abort, and
                        // any other exception propagates to the caller.
                        channel.Close();
                    }
                    catch (CommunicationException)
                    {
                        channel.Abort();
                    }
                    catch (TimeoutException)
                    {
                        channel.Abort();
                    }
                }

            }
        }
        #endregion
    }    
}
