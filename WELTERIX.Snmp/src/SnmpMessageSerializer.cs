using System;
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;

// ReSharper disable CommentTypo

namespace WELTERIX.Snmp;


public sealed class SnmpMessageSerializer : ISnmpMessageSerializer
{

		///
		/// Response message
		/// 
		/// Sequence         Tag: Sequence Class: Universal
		///     Sequence         Tag: Sequence Class: Universal
		///         Object Identifier[5.5.1.2] Tag: Universal Pc: Primitive Len: 4
		///     Integer[0]       Tag: Universal Pc: Primitive Len: 1
		/// Response             Tag: Response Class: Application
		///     Integer[13]      Tag: Universal Pc: Primitive Len: 1
		///     Integer[0]       Tag: Universal Pc: Primitive Len: 1
		///     Integer[0]       Tag: Universal Pc: Primitive Len: 1
		///     Sequence         Tag: Sequence Class: Universal
		/// OctetString[public]  Tag: Universal Pc: Primitive Len: 6
		/// Integer[0]       Tag: Universal Pc: Primitive Len: 1
		/// Sequence         Tag: Sequence Class: Universal

		#region V1
		private byte[] V1(SnmpMessageV1 reply, SnmpTag tag)
		{
				var msgBuilder = new MsgBuilder();

				foreach (var varBind in reply.Pdu.VarBinds)
				{
						var objectValue = varBind.Value;
						// Varbinds without a value are left out of the encoded message.
						if (objectValue is not null)
								msgBuilder
										.PushData(objectValue.Value)
										.PushOid(varBind.Oid)
										.PushSeq(SnmpTag.Sequence);
				}

				return msgBuilder
						.PushSeq(SnmpTag.Sequence)
						.PushInteger((int) reply.Pdu.ErrorIndex)
						.PushInteger((int) reply.Pdu.ErrorStatus)
						.PushInteger((int) reply.Pdu.RequestID)
						.PushSeq(tag)
						.PushString(reply.Community.Value)
						.PushInteger(0)
						.PushSeq(SnmpTag.Sequence)
						.Build();
		}
		private byte[] GetV1(SnmpMessageV1 reply)
		{
				return V1(reply, SnmpTag.GetRequest);
		}
		private byte[] SetV1(SnmpMessageV1 reply)
		{
				return V1(reply, SnmpTag.SetRequest);
		}
		private byte[] GetNextV1(SnmpMessageV1 reply)
		{
				return V1(reply, SnmpTag.GetNextRequest);
		}

		/// <summary>
		/// Only get, get-next and set PDUs can be serialized; a response or trap PDU throws.
		/// </summary>
		private byte[] V1(SnmpMessageV1 reply)
		{
				return reply.Pdu.Tag switch
						       {
								       SnmpTag.GetRequest     => GetV1(reply),
								       SnmpTag.GetNextRequest => GetNextV1(reply),
								       SnmpTag.SetRequest     => SetV1(reply),
								       _                      => throw new SnmpException($"Unknown SNMP Tag {reply.Pdu.Tag}"),
						       };
		}
		#endregion

		public byte[] Serialize(SnmpMessage reply)
		{
				return reply switch
						       {
								       SnmpMessageV1 snmpMessageV1 => V1(snmpMessageV1),
								       _                           => throw new ArgumentOutOfRangeException(nameof(reply), "Unknown SnmpMessage")
						       };
		}

}
