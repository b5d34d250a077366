using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp;

public static class OidExtensions
{
    /// <summary>
    /// Determines whether the beginning of this Oid matches the specified Oid.
    /// </summary>
    /// <param name="oid"></param>
    /// <param name="prefix">The Oid to compare.</param>
    /// <returns></returns>
    public static bool StartWith(this Oid oid, Oid prefix)
    {
        // A prefix longer than the OID cannot match. An equal OID counts as starting with itself.
        if (prefix.Value.Length > oid.Value.Length)
        {
            return false;
        }

        for (var i = 0; i < prefix.Value.Length; i++)
        {
            if (oid.Value[i] != prefix.Value[i])
            {
                return false;
            }
        }

        return true;
    }
}
