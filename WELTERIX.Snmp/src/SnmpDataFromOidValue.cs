using WELTERIX.Snmp;
using Lextm.SharpSnmpLib;
using System;
using System.IO;

namespace WELTERIX.Snmp
{
    /// <summary>
    /// Converts the WELTERIX.Snmp.OidValue byte[] to the format produced by the Lextm.SharpSnmp.Data. Value is send as is
    /// </summary>
    internal class SnmpDataFromOidValue : ISnmpData
    {
        /// <summary>
        /// This must hold a complete encoding that starts with its tag byte, because both members
        /// below read it as one.
        /// </summary>
        readonly private WELTERIX.Snmp.Definition.OidValue _OidValue;
        public SnmpDataFromOidValue(WELTERIX.Snmp.Definition.OidValue oidValue)
        {
            this._OidValue = oidValue;
        }
        /// <summary>
        /// Takes the type from the first byte. An empty value throws.
        /// </summary>
        public SnmpType TypeCode => (SnmpType)_OidValue.Value[0];
        public void AppendBytesTo(Stream stream) => stream.Write(_OidValue.Value, 0, _OidValue.Value.Length);
    }
}
