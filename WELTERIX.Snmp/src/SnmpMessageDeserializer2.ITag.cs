namespace WELTERIX.Snmp;

public sealed partial class SnmpMessageDeserializer2
{
		#region ITag
		/// <summary>
		/// One decoded element: a leaf (BufferPartition) or a constructed one (TagSequence).
		/// </summary>
		private interface ITag
		{
		}
		#endregion
}
