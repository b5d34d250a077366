/*
 * Holds an immutable timeout and retry count for a send. WithDecreasedRetry returns a new instance
 * with Retry.Descrease and the same timeout, leaving the original unchanged.
 */
using WELTERIX.Snmp.Definition;
using System;

namespace WELTERIX.Snmp;

public sealed class SnmpSendToOptions : ISnmpSendToOptions
{
    public SnmpSendToOptions(SnmpTimeout timeout, SnmpRetry retryCount)
    {
        Timeout = timeout;
        Retry = retryCount;
    }

    public SnmpTimeout Timeout { get; }

    public SnmpRetry Retry { get; }

    public ISnmpSendToOptions WithDecreasedRetry()
    {
        return new SnmpSendToOptions(Timeout, Retry.Descrease);
    }

    public override string ToString()
    {
        return String.Format("Retry: {0} Timeout: {1}ms", Retry, Timeout.TotalMilliseconds);
    }
}
