/*
 * Sends one V1 message to an endpoint, obeying the given timeout and retry options, and reports Ok
 * or Timeout.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIX.Snmp.Definition
{
    public interface ISnmpSender
    {
        Task<SendToResult> SendTo(IPEndPoint endPoint, SnmpMessageV1 message, ISnmpSendToOptions sendToOptions, CancellationToken ct);
    }
}
