/*
 * Turns a BER-encoded OidValue into values for expressions. The first byte is read as the SnmpTag,
 * and BerHelper reads the payload length. The payload is then decoded by tag.
 * AsStringForExpression always yields text. AsValueForExpression splits the result into text or a
 * numeric double, and can hand octet strings to a converter.
 */
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;
using System;
using System.Linq;
using System.Text;

namespace WELTERIX.Snmp
{
    static public class OidValueBerExtensions
    {
        static private string BuildIpAsString(byte[] data, ref int i, int len)
        {
            return string.Join(".", BerHelper.BuildIp(data, ref i, len).Select(n => n.ToString()).ToArray());
        }
        static private string BuildObjectIdentifierAsString(byte[] data, ref int i, int len)
        {
            return string.Join(".", BerHelper.BuildObjectIdentifier(data, ref i, len).Select(p => p.ToString()));
        }
        static public string AsStringForExpression(this OidValue oidValue)
        {
            var data = oidValue.Value;
            var i = 0;
            // Tag first, then length: BuildPayloadLen reads from index i by ref, and that same i
            // is then passed to the payload readers.
            var tag = (SnmpTag)data[i++];
            var len = BerHelper.BuildPayloadLen(data, ref i);

            switch (tag)
            {
                // All five numeric tags share one reader, so a Counter32 value comes back as its
                // decimal text just as an Integer does.
                case SnmpTag.Integer:
                case SnmpTag.Counter32:
                case SnmpTag.Gauge32:
                case SnmpTag.TimeTicks:
                case SnmpTag.Counter64:
                    return BerHelper.BuildInt(data, ref i, len).ToString();
                case SnmpTag.IpAddress:
                    return BuildIpAsString(data, ref i, len);
                case SnmpTag.OctetString:
                    // Encoding.ASCII turns any byte above 127 into '?', so binary octet strings
                    // lose information here.
                    return Encoding.ASCII.GetString(data, i, len);
                case SnmpTag.NullTag:
                    // A null payload yields null, while an unknown tag yields an empty string, so
                    // callers can tell the two apart.
                    return null;
                case SnmpTag.ObjectIdentifier:
                    return BuildObjectIdentifierAsString(data, ref i, len);
                default:
                    return string.Empty;
            }
        }
        static public (string Value, double? convertedValue) AsValueForExpression(this OidValue oidValue, IOctetStringConverter octeteStringConverter = null)
        {
            var data = oidValue.Value;
            var i = 0;
            var tag = (SnmpTag)data[i++];
            var len = BerHelper.BuildPayloadLen(data, ref i);
            switch (tag)
            {
                case SnmpTag.Integer:
                case SnmpTag.Counter32:
                case SnmpTag.Gauge32:
                case SnmpTag.TimeTicks:
                case SnmpTag.Counter64:
                    // Numbers go into the second element as a double and leave the text empty,
                    // while every non-numeric tag returns text with a null number.
                    return (Value: null, BerHelper.BuildInt(data, ref i, len));
                case SnmpTag.IpAddress:
                    return (Value: BuildIpAsString(data, ref i, len), (double?)null);
                case SnmpTag.OctetString:
                    // A supplied converter takes over the whole result for octet strings, so it
                    // decides whether they become text or a number.
                    return (octeteStringConverter is null) ? (Value: Encoding.ASCII.GetString(data, i, len), (double?)null) : octeteStringConverter.Convert(data, i, len);
                case SnmpTag.NullTag:
                    return (Value: null, (double?)null);
                case SnmpTag.ObjectIdentifier:
                    return (Value: BuildObjectIdentifierAsString(data, ref i, len), (double?)null);
                default:
                    return (Value: null, (double?)null);
            }
        }

    }
}
