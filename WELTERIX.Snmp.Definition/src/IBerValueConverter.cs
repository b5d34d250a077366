/*
 * Converts an OidValue to text and an optional number for expressions.
 */
namespace WELTERIX.Snmp.Definition
{
    public interface IBerValueConverter
    {
        (string str, double? numeric) AsValueForExpression(OidValue oidValue, IOctetStringConverter octeteStringConverter = null);
    }

}
