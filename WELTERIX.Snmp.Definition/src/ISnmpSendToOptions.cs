/*
 * Timeout and retry budget for one send, with a way to reduce the retry count.
 */
namespace WELTERIX.Snmp.Definition
{
    public interface ISnmpSendToOptions
    {
        SnmpTimeout Timeout { get; }
        SnmpRetry Retry { get; }
        ISnmpSendToOptions WithDecreasedRetry();
    }
}
