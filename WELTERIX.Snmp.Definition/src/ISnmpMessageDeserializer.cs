namespace WELTERIX.Snmp.Definition
{
    /// <summary>
    /// Converts a serialized Snmp message byte[] to a message instance
    /// </summary>
    public interface ISnmpMessageDeserializer
    {
        /// <summary>
        /// Returns the abstract SnmpMessage, so callers check which concrete message they got.
        /// </summary>
        SnmpMessage Deserialize(byte[] buffer);
    }

}
