using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WELTERIX.Tools.Collections;

/// <summary>
/// Read-only items in first-seen order without repeats; two collections are equal when they hold
/// the same items, whatever their order.
/// </summary>
public sealed class HashSetCollection<T> : IEnumerable<T>, IEquatable<HashSetCollection<T>>
{
    private readonly List<T> _Items = new List<T>();
    private readonly HashSet<T> _Set = new HashSet<T>();

    public HashSetCollection(IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            if (_Set.Add(item))
                _Items.Add(item);
        }
    }

    public IEnumerator<T> GetEnumerator() => _Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => _Items.GetEnumerator();

    public override bool Equals(object obj) => Equals(obj as HashSetCollection<T>);
    public bool Equals(HashSetCollection<T> other) => other is not null && _Set.SetEquals(other._Set);

    /// <summary>
    /// Sum of the item hashes, so the order does not count.
    /// </summary>
    public override int GetHashCode() => _Items.Aggregate(0, (hash, item) => unchecked(hash + EqualityComparer<T>.Default.GetHashCode(item)));
}
