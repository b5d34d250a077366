using System;
using WELTERIX.Snmp.Definition;


namespace WELTERIX.Snmp;

public static class OidTreeHelper
{
    internal static bool InsideWalkTree(Oid oid, Oid oidTree)
    {
        // Try to find the deepest SubTree
        // oidTree must be shorter than oid 
        if (!oid.ToString().StartsWith(oidTree.ToString() + "."))  // check if oidTree is a Tree or Branch or Leave of oid
            return false;                                      // if false stop walking

        if (oid.ToString() == oidTree.ToString())
            return false;

        return true;
    }

    internal static bool InsideWalkTree(uint[] oid, uint[] oidTree)
    {
        // Try to find the deepest SubTree
        // oidTree must be shorter than oid 
        if (oid.Length <= oidTree.Length)
            return false;

        for (var i = 0; i < oidTree.Length; i++)
        {
            if (oid[i] != oidTree[i])
                return false;
        }

        return true;
    }

    public static bool InsideWalkTreeFast(Oid oid, Oid oidTree)
    {
        // Try to find the deepest SubTree
        // oidTree must be shorter than oid 
        return InsideWalkTree(oid.Value, oidTree.Value);
    }
}
