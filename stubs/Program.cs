// Stand-in for the ION library's program services: a program collects statements and executes
// them against a named device, here the device stand-in in Device.cs. The real library is not served by any registry.
using System;
using System.Collections;
using System.Collections.Generic;
using ValreNex.ION.Types;

namespace ValreNex.ION.ProgramServices
{
    public interface IProgram
    {
        Program.StatusCode Status { get; }

        /// <summary>
        /// The executed statements, in order
        /// </summary>
        ICollection Keys { get; }

        /// <summary>
        /// The device's answer to each statement of Keys, in the same order
        /// </summary>
        ICollection Values { get; }

        void AddStatement(Statement statement);

        void Clear();

        void Execute(string device, Program.Priority priority, string user, string password, int timeout);
    }

    public class Program : IProgram
    {
        public enum Priority
        {
            Normal,
            High
        }

        public enum StatusCode
        {
            OK = 0,
            UnknownDevice = 1
        }

        private readonly List<Statement> m_statements = new List<Statement>();
        private readonly List<object> m_values = new List<object>();

        public StatusCode Status { get; private set; }

        public ICollection Keys => m_statements;

        public ICollection Values => m_values;

        public void AddStatement(Statement statement)
        {
            m_statements.Add(statement);
        }

        public void Clear()
        {
            m_statements.Clear();
            m_values.Clear();
            Status = StatusCode.OK;
        }

        public void Execute(string device, Priority priority, string user, string password, int timeout)
        {
            m_values.Clear();
            Status = Device.Run(device, user, password, m_statements, m_values) ? StatusCode.OK : StatusCode.UnknownDevice;
        }
    }

    public class ProgramException : Exception
    {
        public ProgramException(string message) : base(message)
        {
        }
    }
}
