using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp.Definition
{
	/// <summary>
	/// Base for version-specific contexts. Only derived types can be created.
	/// </summary>
	public abstract class SnmpContext
	{
		/// <summary>
		/// Creates an instance of <see cref="SnmpContext"/>.
		/// </summary>
		protected SnmpContext() { }
	}


}
