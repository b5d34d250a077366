/*
 * Hands out request IDs from an atomic counter masked to 16 bits: 1 up to 65535, then 0.
 */
using WELTERIX.Snmp.Definition;
using System.Threading;

namespace WELTERIX.Snmp;

public sealed class SnmpRequestID : ISnmpRequestID
{
    private int _RequestID;
    public Enums.Request_Values NextID => (Enums.Request_Values)((Interlocked.Increment(ref _RequestID)) & 0xFFFF);
}
