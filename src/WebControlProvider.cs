using System;
using Framework.Interfaces.CommonDataStructures;
using Modules.ProviderBase;
using ValreNex.ION.IONDefinitions;
using ValreNex.ION.ProgramServices;
using ValreNex.ION.Types;

namespace WebReach.Provider
{
    /// <summary>
    /// A basic provider class, with methods exposing some basic functionality
    /// </summary>
    /// <remarks>All functions defined in this class should be thread-safe, being that the Program Service may it several times simultaneously under loaded usage conditions</remarks>
    public class WebControlProvider : ProviderCommonBase
    {
        private const string LOCATION = "Web Control Provider";
        private const string EXCEPTION_MESSAGE = "ION Request: {0} against ({1} {2} {3}) finished with exceptions: {4}";
        private const string ERROR_CHANGE_SETTINGS = "no setup changes in online state";
        private const string ERROR_MODULE_ONLINE = "caught not off-line while executing";
        /// <summary>
        /// This must stay equal to the helper's SECURITY_STATUS_REGISTER, which treats cause 9 on
        /// this handle as normal.
        /// </summary>
        private const int SECURITY_STATUS_REGISTER = 23602;

        ///<summary>
        ///Returns Common Data Structures monitored values list for a control type registers.
        ///</summary>
        ///<param name="creq">IONWebRequest data which contains device parameters to communicate with the device and read back corresponding response.</param>
        [ProviderMethod("3704D820-7727-4087-B043-3F1C1A6A8643")]
        [ProviderResultCache(Enable = false, AllowConfiguration = false)]
        [ProviderMethodTypeHint(typeof(IONWebRequest))]
        [ProviderMethodTypeHint(typeof(IONWebResponse))]
        [ProviderMethodTypeHint(typeof(ResponseExceptionType))]
        [ProviderMethodTypeHint(typeof(System.Collections.Generic.List<ResponseExceptionType>))]
        public IONWebResponse WriteControlRequest(IONWebRequest creq)
        {
            return ExecuteIONRequest(creq, (int)Method.Write);
        }

        ///<summary>
        ///Returns Common Data Structures monitored values list for a register read request.
        ///</summary>
        ///<param name="creq">IONWebRequest data which contains the request parameters to communicate with the device and read back corresponding response.</param>
        [ProviderMethod("3D21E293-346F-40BD-A0C7-101337658A30", InitialCacheDurationMinutes = 0)]
        [ProviderResultCache(Enable = false, AllowConfiguration = false)]
        [ProviderMethodTypeHint(typeof(IONWebRequest))]
        [ProviderMethodTypeHint(typeof(IONWebResponse))]
        [ProviderMethodTypeHint(typeof(ResponseExceptionType))]
        [ProviderMethodTypeHint(typeof(System.Collections.Generic.List<ResponseExceptionType>))]
        public IONWebResponse ReadRegisterRequest(IONWebRequest creq)
        {
            return this.ExecuteIONRequest(creq, (int)Method.Read);
        }

        /// <summary>
        /// Runs one read or write and falls back to a key-protected write when the device refuses
        /// changes. Every failure is reported here and nothing is rethrown. The response returned
        /// is whatever was built when the failure happened.
        /// </summary>
        private IONWebResponse ExecuteIONRequest(IONWebRequest request, int method)
        {
            string device = request.DeviceName;
            int handle = request.HandleNumber;
            object value = request.Value;
            string user = request.Device_UserName;
            string password = request.Device_Password;
            int timeout = request.Timeout_Seconds;

            IONWebResponse qFWResponse = new IONWebResponse();

            System.Collections.Generic.List<ValreNex.ION.Types.Statement> stList
                = new System.Collections.Generic.List<ValreNex.ION.Types.Statement>();

            try
            {
                // A new helper and Program per call keep this method free of shared mutable state.
                WebControlProviderHelper helper = new WebControlProviderHelper(new Program());

                // This exception is caught by the general handler below, so the caller gets an
                // empty default response.
                if (string.IsNullOrEmpty(device) || handle < 0 || timeout <= 0)
                {
                    throw new Exception(String.Format("Invalid input parameters for Control operation"));
                }

                // writing first activates the security status register
                if (method == (int)Method.Write)
                {
                    // The activation is queued ahead of the write in the same program, so it
                    // executes first.
                    stList.Add(helper.SetupStatement(SECURITY_STATUS_REGISTER, (int)Method.Active, new VoidType()));
                }

                // normal writing op, we can get an restriction exceptions
                stList.Add(helper.SetupStatement(handle, method, value));
                // All queued statements go to the device in a single execution.
                helper.SingleShotRequest(stList, device, Program.Priority.Normal, user, password, timeout);

                qFWResponse = helper.InterpretProgramValues();

                // do additional writing action only for restriction exception or device in not offline state
                if (!qFWResponse.Result && Array.Exists(qFWResponse.Exceptions.ToArray(), element => 
                {
                    return element.Reason.ToLower().Contains(ERROR_MODULE_ONLINE) || element.Reason.ToLower().Contains(ERROR_CHANGE_SETTINGS);
                }))
                {
                    qFWResponse = helper.WriteToRestrictedRegister(device, handle, value, user, password, timeout);
                }

                // Each exception is reported separately; message holds only the current
                // exception's text.
                if (!qFWResponse.Result)
                {
                    string message = string.Empty;
                    foreach (var exception in qFWResponse.Exceptions)
                    {
                        message = ConvertResponseException(exception);

                        ReportFailure(LOCATION, new Exception(string.Format(
                            EXCEPTION_MESSAGE,
                            Enum.GetName(typeof(Method), method),
                            device, handle.ToString(), value == null ? "null" : value.ToString(), message)));
                    }
                }
            }
            catch (ProgramException programException)
            {
                qFWResponse.Result = false;
                // Only this exact message is mapped to a cause 11 exception with value "1" and
                // status OK. Result stays false.
                if (programException.Message == "Invalid user name or password")
                {
                    qFWResponse.Exceptions.Add(new ResponseExceptionType(11, "", programException.Message));
                    qFWResponse.Values.Add("1");
                    qFWResponse.StatusCode = (int)Program.StatusCode.OK;
                }
                else
                {
                    // Any other ProgramException is reported and returned with Result false.
                    ReportFailure(LOCATION, programException);
                }
                return qFWResponse;
            }
            catch (Exception exception)
            {
                // Exceptions such as the input check or a FormatException from the key parse end
                // here.
                ReportFailure(LOCATION, exception);
            }

            return qFWResponse;
        }

        /// <summary>
        /// Formats one exception. Cause 5 with reason "r" and no value gives: ION Exception cause =
        /// 5, reason = "r".
        /// </summary>
        public string ConvertResponseException(ResponseExceptionType exception)
        {
            string response =
                exception.Value != null ?
                ", value = " + Utilities.ConvertIONToString(exception.Value)
                : string.Empty;

            return "ION Exception cause = " + exception.Cause.ToString() + response + ", reason = \"" + exception.Reason + "\"";
        }
    }
}
