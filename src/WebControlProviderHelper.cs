/*
 * Builds ION statement lists, runs them through one shared program, and turns that program's
 * results into an IONWebResponse. Each SingleShotRequest clears and refills the same program and
 * then executes it. InterpretProgramValues then reads the Status, Keys and Values that the run
 * left behind, so it must be called after SingleShotRequest and before the next one.
 * WriteToRestrictedRegister chains two such rounds: the first fetches a key, and the second wraps
 * the write between disabling and re-enabling that key.
 */
using System.Collections;
using System.Collections.Generic;
using Framework.Interfaces.CommonDataStructures;
using ValreNex.ION.IONDefinitions;
using ValreNex.ION.ProgramServices;
using ValreNex.ION.Types;

namespace WebReach.Provider
{
    /// <summary>
    /// Helper that builds and executes ION programs against a device and interprets their results
    /// </summary>
    public class WebControlProviderHelper
    {
        /// <summary>
        /// Stands in for a null value in SetupStatement, so a statement is never built with null.
        /// </summary>
        private VoidType DEFAULT_VALUE = new VoidType();
        private const string ERROR_ENUMATION_NOVALUES = "No any values returned for the Registering reading request";

        /// <summary>
        /// Cause code for an exception the helper raises itself, when a Read result is not an
        /// ArrayList.
        /// </summary>
        private const int PROVIDER_EXCEPTION_CAUSE = 99;

        /// <summary>
        /// Register activated before a write; a cause 9 exception from activating it is not counted
        /// as an error.
        /// </summary>
        private const int SECURITY_STATUS_REGISTER = 23602;

        /// <summary>
        /// The program that defines start setup parameters to unit
        /// </summary>
        IProgram m_program;

        public WebControlProviderHelper(IProgram program)
        {
            m_program = program;
        }

        /// <summary>
        /// Creates statement from given parameters
        /// </summary>
        /// <param name="handle">ION handle number</param>
        /// <param name="method">ION method</param>
        /// <param name="value">ION value</param>
        public Statement SetupStatement(int handle, int method, object value)
        {
            // A non-null value, including false for the Enable statements, is passed through
            // unchanged.
            return new Statement(handle, method, value != null ? value : DEFAULT_VALUE);
        }

        /// <summary>
        /// Uses the enable key to gain access to restricted register
        /// </summary>
        /// <param name="handle">Restricted register</param>
        /// <param name="value">Writable value</param>
        public IONWebResponse WriteToRestrictedRegister(string device, int handle, object value, string user, string password, int timeout)
        {
            int key = 0;
            IONWebResponse response = new IONWebResponse();
            List<Statement> stList = new List<Statement>();

            // Asks the register for its key; the Key case of InterpretProgramValues adds the
            // answer as a string value.
            stList.Add(SetupStatement(handle, (int)Method.Key, DEFAULT_VALUE));
            SingleShotRequest(stList, device, Program.Priority.Normal, user, password, timeout);

            // interpret response values
            response = this.InterpretProgramValues();

            // Check if device didn't send back key value
            if (!response.Result)
            {
                // On a failed status or an exception from the Key request, the write is not
                // attempted and that response is returned.
                return response;
            }
            // The first value is the key as text, for example "512" becomes 512. It is then used
            // as the handle of the Enable statements.
            key = int.Parse(response.Values.ToArray()[0]);

            // disable the key, write the register, enable the key again
            stList.Clear();
            // All four statements run as one program at High priority, in this order: disable the
            // key, activate the security register, write, then enable the key again.
            stList.Add(SetupStatement(key, (int)Method.Enable, false));
            stList.Add(SetupStatement(SECURITY_STATUS_REGISTER, (int)Method.Active, DEFAULT_VALUE));
            stList.Add(SetupStatement(handle, (int)Method.Write, value));
            stList.Add(SetupStatement(key, (int)Method.Enable, true));
            SingleShotRequest(stList, device, Program.Priority.High, user, password, timeout);

            // interpret response values
            response = this.InterpretProgramValues();
            // Only exceptions affect this result: Write and Enable statements go to the default
            // case, which adds no values.
            return response;
        }

        /// <summary>
        /// Creates new program with given statement list for ION request and executes it
        /// </summary>
        /// <param name="stList">List of ION statements to be executed</param>
        /// <param name="device">device name to send the request</param>
        public void SingleShotRequest(List<Statement> stList, string device, Program.Priority priority, string user, string password, int timeout)
        {
            // Removes the previous round's statements so they are not executed again.
            m_program.Clear();
            foreach (var st in stList)
            {
                m_program.AddStatement(st);
            }

            // The run's outcome stays in m_program's Status, Keys and Values until the next Clear.
            m_program.Execute(device, priority, user, password, timeout);
        }

        /// <summary>
        /// Interprets responses from program keys and values
        /// </summary>
        public IONWebResponse InterpretProgramValues()
        {
            IONWebResponse response = new IONWebResponse();
            response.StatusCode = (int)m_program.Status;

            // With a non-OK status, no keys or values are read.
            if (response.StatusCode != (int)Program.StatusCode.OK)
            {
                return response;
            }

            // Keys and values are walked in step. Each key is the Statement that produced the
            // matching value, so its Method picks how that value is read.
            IEnumerator keys = m_program.Keys.GetEnumerator();
            IEnumerator values = m_program.Values.GetEnumerator();
            while (keys.MoveNext())
            {
                var keyObject = keys.Current;
                values.MoveNext();
                var valueObject = values.Current;

                // A null value adds neither a value nor an exception.
                if (valueObject != null)
                {
                    Statement key = (Statement)keyObject; // key object related with bounced back value
                    switch (key.Method)
                    {
                        case (int)Method.Key:
                            // key reg response could be as IONExceptionType
                            if (valueObject is IONExceptionType)
                            {
                                IONExceptionType exception = (IONExceptionType)valueObject;
                                // A char[] exception value becomes a string of those characters;
                                // any other value uses ToString.
                                response.Exceptions.Add(new ResponseExceptionType(exception.Cause, exception.Value is char[] ? new string((char[])exception.Value) : exception.Value.ToString(), exception.Reason));
                            }
                            else
                                response.Values.Add(valueObject.ToString());
                            break;
                        // An Active result adds its value, or its exception unless it is the
                        // skipped security register case.
                        case (int)Method.Active:
                            if (valueObject is IONExceptionType)
                            {
                                IONExceptionType exception = (IONExceptionType)valueObject;

                                // normal behavior : "no security status narrowing"
                                if (key.Handle == SECURITY_STATUS_REGISTER && exception.Cause == 9)
                                    break;

                                response.Exceptions.Add(new ResponseExceptionType(exception.Cause, exception.Value is char[] ? new string((char[])exception.Value) : exception.Value.ToString(), exception.Reason));
                            }
                            else
                                response.Values.Add(valueObject.ToString());
                            break;
                        case (int)Method.Read:
                            // A read yields an ArrayList with one entry per element, and each
                            // entry is either a value or an exception.
                            ArrayList array = valueObject as ArrayList;
                            if (array == null)
                            {
                                // Returns at once, so keys after this read are not interpreted.
                                response.Result = false;
                                response.Exceptions.Add(new ResponseExceptionType(PROVIDER_EXCEPTION_CAUSE, null, ERROR_ENUMATION_NOVALUES));
                                return response;
                            }

                            // For example, three entries with one exception give two values and
                            // one exception, and Result ends up false.
                            for (int i = 0; i < array.Count; i++)
                            {
                                if (array[i] is IONExceptionType)
                                {
                                    IONExceptionType exception = (IONExceptionType)array[i];
                                    response.Exceptions.Add(new ResponseExceptionType(exception.Cause, exception.Value is char[] ? new string((char[])exception.Value) : exception.Value.ToString(), exception.Reason));
                                }
                                else
                                {
                                    response.Values.Add(array[i].ToString());
                                }
                            }
                            break;
                        default:
                            // Write, Enable and any other methods add nothing on success and
                            // record only exceptions.
                            if (valueObject is IONExceptionType)
                            {
                                IONExceptionType exception = (IONExceptionType)valueObject;
                                response.Exceptions.Add(new ResponseExceptionType(exception.Cause, exception.Value is char[] ? new string((char[])exception.Value) : exception.Value.ToString(), exception.Reason));
                            }
                            break;
                    }
                }
            }

            // Result is true only for an OK status with no recorded exceptions, so the skipped
            // cause 9 does not make it false.
            response.Result = response.StatusCode == (int)Program.StatusCode.OK && response.Exceptions.Count == 0;

            return response;
        }
    }
}
