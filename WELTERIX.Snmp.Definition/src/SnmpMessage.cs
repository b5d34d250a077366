using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp.Definition
{
	/// <summary>
	/// This class represents an SNMP message.
	/// </summary>
	public abstract class SnmpMessage
	{
		/// <summary>
		/// Creates an instance of <see cref="SnmpMessage"/>.
		/// </summary>
		protected SnmpMessage() { }
	}


}
