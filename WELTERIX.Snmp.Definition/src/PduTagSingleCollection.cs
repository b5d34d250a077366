/*
 * Wraps a HashSetCollection of PduTagSingle values and exposes it read-only through enumeration.
 * Equality and hashing are handed to that inner collection, so two instances compare the way
 * HashSetCollection compares its contents.
 */
using WELTERIX.Tools.Collections;
using System;
using System.Collections.Generic;
using System.Collections;

namespace WELTERIX.Snmp.Definition;

public sealed class PduTagSingleCollection : IEnumerable<PduTagSingle>, IEquatable<PduTagSingleCollection>
{
    /// <summary>
    /// This shared instance wraps an empty array.
    /// </summary>
    public static PduTagSingleCollection EMPTY = new PduTagSingleCollection(Array.Empty<PduTagSingle>());

    private readonly HashSetCollection<PduTagSingle> _Items;

    public PduTagSingleCollection(IEnumerable<PduTagSingle> items)
    {


        this._Items = new HashSetCollection<PduTagSingle>(items);


    }

    /// <summary>
    /// Passing a PduTagSingle array binds to this overload; both constructors pass the items
    /// straight to HashSetCollection.
    /// </summary>
    public PduTagSingleCollection(params PduTagSingle[] items)
    {
        this._Items = new HashSetCollection<PduTagSingle>(items);
    }

    public override bool Equals(object obj) => Equals(obj as PduTagSingleCollection);

    public override int GetHashCode() => this._Items.GetHashCode();

    public bool Equals(PduTagSingleCollection other) => other is not null && this._Items.Equals(other._Items);

    public IEnumerator<PduTagSingle> GetEnumerator() => this._Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => this._Items.GetEnumerator();


    /// <summary>
    /// The default comparer makes two null operands equal and a null against a non-null unequal.
    /// </summary>
    public static bool operator ==(PduTagSingleCollection left, PduTagSingleCollection right) => EqualityComparer<PduTagSingleCollection>.Default.Equals(left, right);
    public static bool operator !=(PduTagSingleCollection left, PduTagSingleCollection right) => !(left == right);
}
