using System;
using WELTERIX.Snmp.Definition;


namespace WELTERIX.Snmp;

public static class OidTreeHelper
{
    internal static bool InsideWalkTree(Oid _this, Oid oidTree)
    {
        // Try to find the deepest SubTree
        // oidTree must be shorter than _this 
        if (!_this.ToString().StartsWith(oidTree.ToString() + "."))  // check if oidTree is a Tree or Branch or Leave of this
            return false;                                      // if false stop walking

        if (_this.ToString() == oidTree.ToString())
            return false;

        return true;
    }

    internal static bool InsideWalkTree2(uint[] _this, uint[] oidTree)
    {
        // Try to find the deepest SubTree
        // oidTree must be shorter than _this 
        if (_this.Length <= oidTree.Length)
            return false;

        for (var i = 0; i < oidTree.Length; i++)
        {
            if (_this[i] != oidTree[i])
                return false;
        }

        return true;
    }

    public static bool InsideWalkTreeFast(Oid _this, Oid oidTree)
    {
        // Try to find the deepest SubTree
        // oidTree must be shorter than _this 
        return InsideWalkTree2(_this.Value, oidTree.Value);
    }
}
