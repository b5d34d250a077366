using System;

namespace WELTERIX.Snmp.Definition
{
    /// <summary>
    /// A very simple form of logger. Exist beacuse of implicit async
    /// and extra dependency management.
    /// </summary>
    public interface ISnmpLogger
    {
        /// <summary>
        /// Message plus args, formatted by the implementation. This keeps the library free of a
        /// logging package dependency.
        /// </summary>
        void LogTrace(string message, params object[] args);
        void LogError(string message, params object[] args);
        void LogError(Exception exception, string message, params object[] args);
        void LogDebug(string message, params object[] args);
        void LogInformation(string message, params object[] args);
        void LogWarning(string message, params object[] args);
    }
}

namespace WELTERIX.Snmp.Definition
{
    /// <summary>
    /// Logger named after the class that writes to it.
    /// </summary>
    public interface ISnmpLogger<T> : ISnmpLogger
    {
    }
}
