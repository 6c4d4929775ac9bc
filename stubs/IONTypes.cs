// Stand-in for the ION library's definitions and types that the provider uses.
// The real library is not served by any registry.
using System;

namespace ValreNex.ION.IONDefinitions
{
    /// <summary>
    /// What a statement does to its register
    /// </summary>
    public enum Method
    {
        Read,
        Write,
        Active,
        ControlActive,
        Key,
        Enable
    }
}

namespace ValreNex.ION.Types
{
    /// <summary>
    /// One step of an ION program: a method applied to a register handle with a value
    /// </summary>
    public class Statement
    {
        public Statement(int handle, int method, object value)
        {
            Handle = handle;
            Method = method;
            Value = value;
        }

        public int Handle { get; }

        public int Method { get; }

        public object Value { get; }
    }

    /// <summary>
    /// The value of a statement that takes none
    /// </summary>
    public class VoidType
    {
    }

    /// <summary>
    /// An exception the device answers in place of a statement's value
    /// </summary>
    public class IONExceptionType
    {
        public IONExceptionType(int cause, object value, string reason)
        {
            Cause = cause;
            Value = value ?? string.Empty;
            Reason = reason;
        }

        public int Cause { get; }

        public object Value { get; }

        public string Reason { get; }
    }

    public static class Utilities
    {
        public static string ConvertIONToString(object value)
        {
            return value is char[] chars ? new string(chars) : value.ToString();
        }
    }
}
