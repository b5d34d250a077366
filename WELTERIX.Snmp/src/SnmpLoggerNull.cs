/*
 * Provides loggers that accept every logging call and discard it, for use where an ISnmpLogger is
 * required but no output is wanted. The generic form also implements the plain interface, so one
 * instance can fill either dependency; its type parameter is not used.
 */
using WELTERIX.Snmp.Definition;

using System;
namespace WELTERIX.Snmp
{
    public sealed class SnmpLoggerNull : ISnmpLogger
    {

        public void LogDebug(string message, params object[] args)
        {
        }
        public void LogError(string message, params object[] args)
        {
        }
        /// <summary>
        /// The exception is ignored too, so errors passed here leave no trace.
        /// </summary>
        public void LogError(Exception exception, string message, params object[] args)
        {
        }
        public void LogInformation(string message, params object[] args)
        {
        }
        public void LogTrace(string message, params object[] args)
        {
        }
        public void LogWarning(string message, params object[] args)
        {
        }
    }
    public sealed class SnmpLoggerNull<T> : ISnmpLogger<T>, ISnmpLogger
    {
        public void LogDebug(string message, params object[] args)
        {
        }
        public void LogError(string message, params object[] args)
        {
        }
        public void LogError(Exception exception, string message, params object[] args)
        {
        }
        public void LogInformation(string message, params object[] args)
        {
        }
        public void LogTrace(string message, params object[] args)
        {
        }
        public void LogWarning(string message, params object[] args)
        {
        }
    }
}
