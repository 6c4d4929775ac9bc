// Stand-in for the host framework's provider base: the class and attributes that the host's
// provider service reads off a provider. The real framework is not served by any registry.
using System;

namespace Modules.ProviderBase
{
    /// <summary>
    /// Base of every provider class the host creates
    /// </summary>
    public abstract class ProviderCommonBase
    {
        /// <summary>
        /// Reports a failure to the host's log, here standard error
        /// </summary>
        protected void ReportFailure(string location, Exception exception)
        {
            Console.Error.WriteLine(location + ": " + exception.Message);
        }
    }

    /// <summary>
    /// Marks a method the host may call, under its id
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ProviderMethodAttribute : Attribute
    {
        public ProviderMethodAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public int InitialCacheDurationMinutes { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ProviderResultCacheAttribute : Attribute
    {
        public bool Enable { get; set; }

        public bool AllowConfiguration { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ProviderMethodTypeHintAttribute : Attribute
    {
        public ProviderMethodTypeHintAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}
