// Stand-in for the ION devices themselves, which are hardware: each device is an entry of a JSON file
// named by the environment variable ION_DEVICES, else devices.json beside the running program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using ValreNex.ION.IONDefinitions;
using ValreNex.ION.Types;

namespace ValreNex.ION.ProgramServices
{
    internal class Device
    {
        private const int CAUSE_NO_HANDLE = 1;
        private const int CAUSE_NO_KEY = 2;
        private const int CAUSE_ONLINE = 3;
        private const int CAUSE_NO_NARROWING = 9;

        private static readonly object s_lock = new object();

        public string User { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Register handle -> its value as text
        /// </summary>
        public Dictionary<int, string> Registers { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Restricted register handle -> the handle of its enable key, whose register holds True or False
        /// </summary>
        public Dictionary<int, int> Keys { get; set; } = new Dictionary<int, int>();

        /// <summary>
        /// Answers each statement in order into values and saves what they wrote; false for an unknown device
        /// </summary>
        public static bool Run(string name, string user, string password, List<Statement> statements, List<object> values)
        {
            lock (s_lock)
            {
                string path = Environment.GetEnvironmentVariable("ION_DEVICES") ?? Path.Combine(AppContext.BaseDirectory, "devices.json");
                var devices = JsonSerializer.Deserialize<Dictionary<string, Device>>(File.ReadAllText(path));
                if (name == null || !devices.TryGetValue(name, out Device device))
                {
                    return false;
                }
                if (user != device.User || password != device.Password)
                {
                    throw new ProgramException("Invalid user name or password");
                }

                foreach (Statement statement in statements)
                {
                    values.Add(device.Answer(statement));
                }
                if (statements.Exists(statement => statement.Method == (int)Method.Write || statement.Method == (int)Method.Enable))
                {
                    File.WriteAllText(path, JsonSerializer.Serialize(devices, new JsonSerializerOptions { WriteIndented = true }));
                }
                return true;
            }
        }

        private object Answer(Statement statement)
        {
            int handle = statement.Handle;
            if (statement.Method == (int)Method.Active)
            {
                return new IONExceptionType(CAUSE_NO_NARROWING, handle, "no security status narrowing");
            }
            if (!Registers.TryGetValue(handle, out string text))
            {
                return new IONExceptionType(CAUSE_NO_HANDLE, handle, "no register " + handle);
            }

            switch ((Method)statement.Method)
            {
                case Method.Read:
                    return new ArrayList { text };
                case Method.ControlActive:
                    return (text + "\0").ToCharArray();
                case Method.Key:
                    return Keys.TryGetValue(handle, out int key) ? key : new IONExceptionType(CAUSE_NO_KEY, handle, "no enable key");
                case Method.Write:
                    if (Keys.TryGetValue(handle, out key) && Registers.GetValueOrDefault(key) == bool.TrueString)
                    {
                        return new IONExceptionType(CAUSE_ONLINE, handle, "No setup changes in online state");
                    }
                    break;
            }
            // Write and Enable store the value; Enable's is the bool for its key register
            Registers[handle] = statement.Value.ToString();
            return new VoidType();
        }
    }
}
