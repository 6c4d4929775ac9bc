// Stand-in for the host framework's common data structures that a provider method takes and answers.
// The real framework is not served by any registry.
using System.Collections.Generic;

namespace Framework.Interfaces.CommonDataStructures
{
    public class IONWebRequest
    {
        public string DeviceName { get; set; }

        public int HandleNumber { get; set; }

        public object Value { get; set; }

        public string Device_UserName { get; set; }

        public string Device_Password { get; set; }

        public int Timeout_Seconds { get; set; }
    }

    public class IONWebResponse
    {
        public bool Result { get; set; }

        public int StatusCode { get; set; }

        public List<string> Values { get; } = new List<string>();

        public List<ResponseExceptionType> Exceptions { get; } = new List<ResponseExceptionType>();
    }

    public class ResponseExceptionType
    {
        public ResponseExceptionType(int cause, string value, string reason)
        {
            Cause = cause;
            Value = value;
            Reason = reason;
        }

        public int Cause { get; }

        public string Value { get; }

        public string Reason { get; }
    }
}
