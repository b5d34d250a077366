/*
 * Collects the parts of an SNMPv1 message through chained With calls and turns them into a PDU and
 * a message in Build. The PDU tag is fixed by the constructor. Community, request ID, error status
 * and error index keep the last value set, and bindings accumulate until ClearVarBind.
 */
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;

using System.Collections.Generic;

namespace WELTERIX.Snmp;

public sealed class SnmpMessageV1Builder
{
    private SnmpCommunity _Community;
    private readonly SnmpTag _Tag;

    #region PDU

    /// <summary>
    /// This stays at its default value unless WithRequestID is called; all three SnmpMessageBuilder
    /// methods set it from the shared counter.
    /// </summary>
    private Request_Values _RequestID;
    /// <summary>
    /// Error status and error index stay at their enums' default values unless set with
    /// WithErrorStatus or WithErrorIndex.
    /// </summary>
    private ErrorStatus _ErrorStatus;
    private ErrorIndex_Values _ErrorIndex;
    private VarBindCollection.Builder _VarBinds = new VarBindCollection.Builder();

    #endregion

    public SnmpMessageV1Builder(SnmpTag tag)
    {
        // Without a WithCommunity call, the message uses SnmpCommunity.PUBLIC.
        _Community = SnmpCommunity.PUBLIC;
        _Tag = tag;
    }

    #region SnmpMessageV1

    public SnmpMessageV1Builder WithCommunity(SnmpCommunity community)
    {
        _Community = community;
        return this;
    }

    public SnmpMessageV1Builder WithCommunity(string community)
    {
        _Community = new SnmpCommunity(community);
        return this;
    }

    public SnmpMessageV1Builder With(IVarBind varBind)
    {
        _VarBinds.Add(varBind); 
        return this;
    }
    public SnmpMessageV1Builder ClearVarBind()
    {
        _VarBinds.Clear();
        return this;
    }
    public SnmpMessageV1Builder With(IEnumerable<IVarBind> varBinds)
    {
        _VarBinds.AddRange(varBinds);
        return this;
    }

    public SnmpMessageV1Builder With(Oid oid, OidValue value)
    {
        return With(new VarBind(oid, value));
    }

    public SnmpMessageV1Builder With(Oid oid)
    {
        return With(new VarBind(oid));
    }
    #endregion

    #region PDU
    public SnmpMessageV1Builder WithRequestID(Request_Values requestID)
    {
        _RequestID = requestID;
        return this;
    }
    public SnmpMessageV1Builder WithErrorStatus(ErrorStatus errorStatus)
    {
        _ErrorStatus = errorStatus;
        return this;
    }
    public SnmpMessageV1Builder WithErrorIndex(ErrorIndex_Values errorIndex)
    {
        _ErrorIndex = errorIndex;
        return this;
    }

    /// <summary>
    /// The fields are read only here, so the With calls for single values may come in any order
    /// before Build.
    /// </summary>
    private PduTag BuildTag()
    {
        return new PduTag(_Tag, _RequestID, _ErrorStatus, _ErrorIndex, _VarBinds.Build());
    }
    #endregion

    public SnmpMessageV1 Build()
    {
        var pdu = BuildTag();
        return new SnmpMessageV1(_Community, pdu);
    }

}
