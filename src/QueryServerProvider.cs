using System;
using System.Linq;
using Framework.Interfaces.CommonDataStructures;
using Modules.ProviderBase;

namespace WebReach.Provider
{
    /// <summary>
    /// A basic provider class, with methods exposing some basic functionality
    /// </summary>
    /// <remarks>All functions defined in this class should be thread-safe, being that the Program Service may it several times simultaneously under loaded usage conditions</remarks>
    public class QueryServerProvider : ProviderCommonBase
    {
        ///<summary>
        ///Returns Common Data Structures monitored values list for a control type registers.
        ///</summary>
        ///<param name="request">IONWebRequest data which contains device parameters to communicate with the device and read back corresponding response.</param>
        [ProviderMethod("C4A24CCA-B3AB-48B3-821F-1CD7ED5E76A7")]
        [ProviderResultCache(Enable = false, AllowConfiguration = false)]
        [ProviderMethodTypeHint(typeof(IONWebRequest))]
        [ProviderMethodTypeHint(typeof(IONWebResponse))]
        [ProviderMethodTypeHint(typeof(ResponseExceptionType))]
        [ProviderMethodTypeHint(typeof(System.Collections.Generic.List<ResponseExceptionType>))]
        public IONWebResponse WriteControlRequest(IONWebRequest request)
        {
            string device = request.DeviceName;
            int handle = request.HandleNumber;
            string user = request.Device_UserName;
            string password = request.Device_Password;
            int timeout = request.Timeout_Seconds;

            // A new Program per call means concurrent invocations never share statements or
            // results.
            IONWebResponse qFWResponse = new IONWebResponse();
            ValreNex.ION.ProgramServices.Program program = new ValreNex.ION.ProgramServices.Program();

            // sends the request to the unit and exceuates it
            program.AddStatement(new ValreNex.ION.Types.Statement(handle, (int)ValreNex.ION.IONDefinitions.Method.ControlActive, new ValreNex.ION.Types.VoidType()));
            program.Execute(device, ValreNex.ION.ProgramServices.Program.Priority.Normal, user, password, timeout);
            // The status is copied before the values are inspected, so a failed execution still
            // reports its status with no values or exceptions.
            qFWResponse.StatusCode = (int)program.Status;

            // processes internal program's errors to the response
            if (program.Status == ValreNex.ION.ProgramServices.Program.StatusCode.OK && program.Values != null && program.Values.Count == 1)
            {
                // Exactly one value is expected, matching the single statement added; the first
                // element is taken through the enumerator.
                object programValue = null;
                var enumerator = program.Values.GetEnumerator();
                enumerator.MoveNext();
                programValue = enumerator.Current;

                if (programValue is ValreNex.ION.Types.IONExceptionType)
                {
                    ValreNex.ION.Types.IONExceptionType iONException = (ValreNex.ION.Types.IONExceptionType)programValue;
                    // A char[] value becomes a string directly; any other value goes through
                    // ToString.
                    qFWResponse.Exceptions.Add(new ResponseExceptionType(iONException.Cause, iONException.Value is char[] ? new string((char[])iONException.Value) : iONException.Value.ToString(), iONException.Reason));
                }
                else
                {
                    string text = "";
                    if (programValue is char[])
                    {
                        char[] chars = (programValue as char[]);
                        // The last character is dropped, so { 'O', 'F', 'F', 'X' } yields "OFF".
                        // Values that are not char[] add an empty string.
                        text = new string(chars, 0, chars.Count()-1);
                    }
                    qFWResponse.Values.Add(text);
                }
            }

            // Result is true only when the status is OK and no exception was recorded.
            qFWResponse.Result = qFWResponse.StatusCode == (int)ValreNex.ION.ProgramServices.Program.StatusCode.OK && qFWResponse.Exceptions.Count == 0;

            return qFWResponse;
        }
    }
}
