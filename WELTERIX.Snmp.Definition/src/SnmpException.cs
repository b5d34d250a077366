using WELTERIX.Snmp.Definition;
using System;

namespace WELTERIX.Snmp.Definition
{
	/// <summary>
	/// Library-specific exception, so callers can catch protocol errors apart from other failures.
	/// The protected constructor rebuilds it when deserialized by the runtime serializer.
	/// </summary>
	public class SnmpException : Exception
	{
		/// <constructor />
		/// <summary>
		/// Creates an instance of the <see cref="SnmpException"/> class.
		/// </summary>
		public SnmpException()
		{
		}

		/// <constructor />
		/// <summary>
		/// Creates an instance of the <see cref="SnmpException"/> class.
		/// </summary>
		/// <param name="message">A text describing the reason for the exception</param>
		public SnmpException(string message) : base(message)
		{
		}

		/// <constructor />
		/// <summary>
		/// Creates an instance of the <see cref="SnmpException"/> class.
		/// </summary>
		/// <param name="message">A text describing the reason for the exception</param>
		/// <param name="innerException">The source of the exception</param>
		public SnmpException(string message, Exception innerException) : base(message, innerException)
		{
		}

		/// <constructor />
		protected SnmpException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
		 : base(info, context)
		{
		}

	}
}
