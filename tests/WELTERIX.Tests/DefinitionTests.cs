/*
 * Network-free checks of two definition rules. Binding collections keep the order in which
 * bindings were first seen, drop repeats by value and compare as sets. Get and walk results count
 * as final unless they are timeouts with retries left.
 */
using System;
using System.Linq;
using System.Net;
using WELTERIX.Snmp.Definition;
using WELTERIX.Tools.Collections;
using Xunit;

namespace WELTERIX.Tests;

public class DefinitionTests
{
    [Fact]
    public void HashSetCollection_KeepsFirstSeenOrderDropsRepeatsAndComparesAsSet()
    {
        var a = new VarBind(Oid.Create("1.3.6.1.2"));
        var b = new VarBind(Oid.Create("1.3.6.1.1"));
        // The third binding carries the same OID as a but is a new instance, so it is dropped only
        // because its value repeats; the collection is left as [a, b].
        var items = new VarBindCollection(a, b, new VarBind(Oid.Create("1.3.6.1.2")));
        Assert.Equal(new IVarBind[] { a, b }, items.ToArray());
        // Equality and hash code ignore order, so (b, a) matches (a, b), while (a) alone does not
        // match because a member is missing.
        Assert.Equal(new VarBindCollection(b, a), items);
        Assert.Equal(new VarBindCollection(b, a).GetHashCode(), items.GetHashCode());
        Assert.NotEqual(new VarBindCollection(a), items);

        var pdu = new PduTag(Snmp.Enums.SnmpTag.Response, 0, Snmp.Enums.ErrorStatus.noError, 0, items);
        // First gives the earliest binding kept, a, not b, even though b's OID sorts lower.
        Assert.Equal(a, pdu.First);
        Assert.Equal(new HashSetCollection<int>(new[] { 3, 1, 3 }), new HashSetCollection<int>(new[] { 1, 3 }));
    }

    [Fact]
    public void Results_AreFinalUnlessTimeoutWithRetriesLeft()
    {
        var endPoint = new IPEndPoint(IPAddress.Loopback, 161);
        var oid = Oid.Create("1.3.6.1");
        var getTimeout = new GetResultFactory().Timeout(endPoint, oid, TimeSpan.Zero);
        // A timeout with a retry left is not final, so the caller tries again; with Never it is
        // final, while an unknown security name is final either way.
        Assert.False(getTimeout.IsFinalResult(SnmpRetry.Once));
        Assert.True(getTimeout.IsFinalResult(SnmpRetry.Never));
        Assert.True(new GetResultFactory().UnknownSecurityName(endPoint, oid, TimeSpan.Zero).IsFinalResult(SnmpRetry.Once));

        var walkTimeout = new WalkResultFactory().TimeoutWithMessage(endPoint, TimeSpan.Zero, oid, 3);
        Assert.False(walkTimeout.IsFinalResult(SnmpRetry.Once));
        Assert.True(walkTimeout.IsFinalResult(SnmpRetry.Never));
        Assert.True(new WalkResultFactory().Ok(PduTagSingleCollection.EMPTY, endPoint, TimeSpan.Zero).IsFinalResult(SnmpRetry.Once));
    }
}
