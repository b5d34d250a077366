namespace WELTERIX.Snmp.Definition
{
    /// <summary>
    /// A Message serializer to byte[].
    /// </summary>
    public interface ISnmpMessageSerializer
    {
        /// <summary>
        /// Inverse of ISnmpMessageDeserializer: turns a message into the bytes to send.
        /// </summary>
        byte[] Serialize(SnmpMessage reply);
    }

}
