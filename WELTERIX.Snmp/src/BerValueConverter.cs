/*
 * Exposes OidValue.AsValueForExpression through the IBerValueConverter interface, passing the
 * optional octet string converter on unchanged.
 */
using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp
{
    public class BerValueConverter : IBerValueConverter
    {
        public (string str, double? numeric) AsValueForExpression(OidValue oidValue, IOctetStringConverter octeteStringConverter = null)
        {
            return oidValue.AsValueForExpression(octeteStringConverter);
        }
    }
}
