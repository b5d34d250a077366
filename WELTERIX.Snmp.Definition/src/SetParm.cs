/*
 * Immutable input for one SNMP set: the target endpoint, the SNMP context, the single varbind to
 * write and the timeout and retry options. Being a readonly struct, it is copied when passed
 * around and cannot change after construction.
 */
using WELTERIX.Snmp.Definition;
using System.Net;

namespace WELTERIX.Snmp.Definition
{
    public readonly struct SetParm
    {
        public SetParm(IPEndPoint endPoint, SnmpContext context, IVarBind varBind, ISnmpSendToOptions sendToOptions)
        {
            EndPoint = endPoint;
            Context = context;
            VarBind = varBind;
            SendToOptions = sendToOptions;
        }

        public IPEndPoint EndPoint { get; }

        public SnmpContext Context { get; }

        public IVarBind VarBind { get; }

        public ISnmpSendToOptions SendToOptions { get; }

        public override string ToString()
        {
            // Reads VarBind.Oid and EndPoint.Address, so a default SetParm, whose members are
            // null, throws here.
            return $"{VarBind.Oid} {VarBind.Value} {EndPoint.Address} {Context} {SendToOptions}";
        }
    }


}
