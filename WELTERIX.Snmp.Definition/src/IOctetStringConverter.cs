/*
 * Converts a byte range of an octet string to text and an optional number.
 */
using System;

namespace WELTERIX.Snmp.Definition
{
    public interface IOctetStringConverter
    {
        (string str, double? numeric) Convert(byte[] bytes, int index, int count);

    }

}
