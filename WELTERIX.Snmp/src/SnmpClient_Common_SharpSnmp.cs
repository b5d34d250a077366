/*
 * Holds shared helpers for the SharpSnmpLib clients. ToVarBind turns a library Variable into this
 * library's VarBind by serialising its data to bytes. The class also defines OID constants under
 * one common prefix.
 */
using Lextm.SharpSnmpLib;
using System.IO;
using System.Linq;
using Oid = WELTERIX.Snmp.Definition.Oid;

namespace WELTERIX.Snmp
{
    internal class SnmpClient_Common_SharpSnmp
    {
        /// <summary>
        /// Writes the complete encoding of the data, tag and length included, so the OidValue
        /// starts with the tag byte that the BER extensions read first.
        /// </summary>
        static private byte[] ToBuffer(ISnmpData data)
        {
            using (var stream = new MemoryStream())
            {
                data.AppendBytesTo(stream);
                return stream.ToArray();
            }
        }
        static public WELTERIX.Snmp.Definition.VarBind ToVarBind(Variable variable)
        {
            // The OID is rebuilt from the text form of the identifier rather than copied number by
            // number.
            var oid = WELTERIX.Snmp.Definition.Oid.Create(variable.Id.ToString());
            var oidValue = WELTERIX.Snmp.Definition.OidValue.Create(ToBuffer(variable.Data));
            return new WELTERIX.Snmp.Definition.VarBind(oid, oidValue);
        }
        /// <summary>
        /// Each constant below is this prefix followed by one index from 1 to 6 and a final 0.
        /// </summary>
        protected static readonly Oid IdPrefix = Oid.Create(new[] { 1U, 3U, 6U, 1U, 6U, 3U, 15U, 1U, 1U });
        protected static readonly Oid IdUnsupportedSecurityLevel = Oid.Create(new[] { 1U, 3U, 6U, 1U, 6U, 3U, 15U, 1U, 1U, 1U, 0U });
        protected static readonly Oid IdNotInTimeWindow = Oid.Create(new[] { 1U, 3U, 6U, 1U, 6U, 3U, 15U, 1U, 1U, 2U, 0U });
        protected static readonly Oid IdUnknownSecurityName = Oid.Create(new[] { 1U, 3U, 6U, 1U, 6U, 3U, 15U, 1U, 1U, 3U, 0U });
        protected static readonly Oid IdUnknownEngineID = Oid.Create(new[] { 1U, 3U, 6U, 1U, 6U, 3U, 15U, 1U, 1U, 4U, 0U });
        protected static readonly Oid IdAuthenticationFailure = Oid.Create(new[] { 1U, 3U, 6U, 1U, 6U, 3U, 15U, 1U, 1U, 5U, 0U });
        protected static readonly Oid IdDecryptionError = Oid.Create(new[] { 1U, 3U, 6U, 1U, 6U, 3U, 15U, 1U, 1U, 6U, 0U });
    }
}
