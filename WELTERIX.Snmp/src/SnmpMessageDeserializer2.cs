/*
 * Parses a BER-encoded SNMPv1 message from a byte array into an SnmpMessage, returning null when
 * any step throws. BufferPartition is a cursor on one tag in the shared buffer: it re-reads the
 * length header at its offset and decodes primitive values from there. TagBuilder walks the
 * buffer, turning the Sequence and PDU tags into TagSequence nodes that hold their parsed
 * children, recursively, and leaving every other tag as a raw BufferPartition. TagSequence then
 * reads its children by position: message is version, community, PDU; PDU is request id, error
 * status, error index, varbind list; each varbind is OID then value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;

namespace WELTERIX.Snmp;
//https://www.itu.int/ITU-T/studygroups/com17/languages/X.690-0207.pdf
public sealed partial class SnmpMessageDeserializer2 : ISnmpMessageDeserializer
{
		/// <summary>
		/// A truncated buffer indexing past its end, a child of the wrong kind or an overflowing
		/// length all throw somewhere below, and each of these becomes a null result here instead
		/// of reaching the caller.
		/// </summary>
		public SnmpMessage? Deserialize(byte[] buffer)
		{
				try
				{
						return TagBuilder.CreateTagSequence(buffer).SnmpMessage();
				}
				catch (Exception)
				{
						return null;
				}
		}

		#region ITagSequence
		// ReSharper disable once InconsistentNaming
		private interface ITagSequence
		{
				SnmpMessage? SnmpMessage();
		}
		#endregion

		#region BufferPartition
		/// <summary>
		/// Holds the whole buffer plus the offset of one tag byte, so creating a partition copies
		/// nothing; the tag is always read as a single byte.
		/// </summary>
		private class BufferPartition :
				ITag
		{
				public BufferPartition(byte[] buffer, int offset)
				{
						Buffer = buffer;
						Offset = offset;
				}

				private byte[] Buffer { get; }
				public int     Offset { get; }
				public SnmpTag TagId  => (SnmpTag) Buffer[Offset];

				/// <summary>
				/// Skips the header and payload to reach the next sibling: a tag at offset 10 with
				/// length byte 0x06 has its value start at 12, so the header is 2 bytes and the
				/// next partition is at 10+6+2 = 18.
				/// </summary>
				public BufferPartition Next()
				{
						(int payloadLen,var payloadStart) = BuildPayloadLen();

						var len = payloadStart - Offset;

						return new BufferPartition(Buffer,Offset+payloadLen+len);
				}

				/// <summary>
				/// The first child of a constructed tag starts right after that tag's length
				/// header.
				/// </summary>
				public BufferPartition FirstList()
				{
						var payloadStart = BuildPayloadLen().ValueStart;

						return new BufferPartition(Buffer,payloadStart);
				}
				/// <summary>
				/// BER length: below 0x80 the byte is the length itself; otherwise the low 7 bits
				/// give how many big-endian length bytes follow. For 0x82 0x01 0x2C the length is
				/// 300 and the value starts 4 bytes after the tag. A length that does not fit an int
				/// throws, so Deserialize reports null.
				/// </summary>
				public (int PayloadLen, int ValueStart) BuildPayloadLen()
				{
						var offset = Offset + 1;
						int len    = Buffer[offset++];
						if (len >= 0x80)
						{
								var n = len & 0x7F;

								len = 0;

								while (n-- > 0)
								{
										len = checked(len * 256 + Buffer[offset++]);

								}
						}

						return (len, offset);
				}
				/// <summary>
				/// An offset at or past the buffer end, as Next returns after the last element,
				/// prints END instead of reading past the array.
				/// </summary>
				public override string ToString()
				{
						return Offset < Buffer.Length
								       ? $@"Offset:{Offset} Tag:{TagId}: Len:{BuildPayloadLen().PayloadLen}"
								       : "END";
				}

				/// <summary>
				/// Copies the complete element, tag and length bytes included, not only the
				/// payload: for 0x02 0x01 0x05 at offset 0 the length is 2+1-0 = 3 bytes.
				/// </summary>
				public OidValue BuildData()
				{
						(int payload,var value)=BuildPayloadLen();
						var len    = value + payload - Offset;
						var buffer = new byte[len];
						System.Buffer.BlockCopy(Buffer, Offset, buffer, 0, len);

						return OidValue.Create(buffer);
				}

				/// <summary>
				/// Two's complement, as BER writes it: 0x81 gives -127 and 0xFF gives -1; a payload
				/// longer than 4 bytes overflows the int.
				/// </summary>
				public int BuildInteger()
				{
						(int payloadLen,var offset) = BuildPayloadLen();
						var value    = 0;

						// An empty payload gives 0; the first byte is sign-extended through sbyte
						// so later shifts keep the sign, e.g. 0xFF 0x38 gives (-1 << 8) + 0x38 =
						// -200.
						if (payloadLen > 0)
						{
								value    =  (sbyte) Buffer[offset++];
								payloadLen--;
						}

						while (payloadLen > 0)
						{
								value = (value << 8) + Buffer[offset++];
								payloadLen--;
						}

						return value;
				}

				/// <summary>
				/// Encoding.ASCII turns bytes above 0x7F into '?', so non-ASCII community strings
				/// do not come back byte for byte.
				/// </summary>
				public string BuildOctetString()
				{
						(int payloadLen,var offset)=BuildPayloadLen();
						return Encoding.ASCII.GetString(Buffer, offset, payloadLen);
				}

				public Oid BuildObjectIdentifier()
				{
						(int payloadLen,var offset) = BuildPayloadLen();

						var value = new List<uint>();

						if (payloadLen > 0)
						{
								// The first byte packs the first two arcs as 40*X+Y, so 0x2B gives
								// 1 and 3.
								uint first =  Buffer[offset] / 40u;
								uint second = (uint)(Buffer[offset++] % 40);
								payloadLen--;

								value.Add(first);
								value.Add(second);
						}

						// Each later arc is base-128, high bit set on every byte but its last:
						// 0x82 0x37 gives (2 << 7) + 0x37 = 311.
						while (payloadLen > 0)
						{
								UInt32 tmpValue = 0;

								while ((Buffer[offset] & 0x80) == 0x80)
								{
										uint tmp = (uint)(Buffer[offset++] & 0x7F);
										tmpValue = (tmpValue << 7) + tmp;
										payloadLen--;
								}

								tmpValue  =  (tmpValue << 7) + (uint)(Buffer[offset++] & 0x7F);
								payloadLen--;
								value.Add(tmpValue);
						}

						return Oid.Create(value.ToArray());
				}

				public string ValueString()
				{
						// Tags other than these three give an empty string.
						return TagId switch
						       {
								       SnmpTag.Integer           => BuildInteger().ToString(),
								       SnmpTag.OctetString       => BuildOctetString(),
								       SnmpTag.ObjectIdentifier  => $@"{BuildObjectIdentifier()}",
								       _                         => string.Empty
						       };
				}

				/// <summary>
				/// Returns the partition itself as its tag together with the partition after it,
				/// the same pair shape TagSequence.CreateNext returns, so CreateTag can hand back
				/// either kind.
				/// </summary>
				public (ITag,BufferPartition) CreateNext(BufferPartition bufferPartition)
				{
						return (bufferPartition,bufferPartition.Next());
				}
		}
		#endregion
		#region TagBuilder
		private static class TagBuilder
		{
				/// <summary>
				/// The listed tags are parsed recursively as containers; any other tag stays a raw
				/// BufferPartition and is decoded only when a TagSequence accessor asks for it.
				/// </summary>
				public static (ITag,BufferPartition) CreateTag(BufferPartition bufferPartition)
				{
						var tag = bufferPartition.TagId;

						switch (tag)
						{
								case SnmpTag.Sequence:
								case SnmpTag.GetRequest:
								case SnmpTag.GetNextRequest:
								case SnmpTag.Response:
								case SnmpTag.SetRequest:
								case SnmpTag.Trap:
										return TagSequence.CreateNext(bufferPartition);

								default:
										return bufferPartition.CreateNext(bufferPartition);
						}
				}
				public static ITagSequence CreateTagSequence(byte[] buffer)
				{
						// The outermost element must be one of the container tags, otherwise this
						// throws and Deserialize yields null.
						return CreateTag(new BufferPartition(buffer, 0)).Item1 as ITagSequence ?? throw new ArgumentOutOfRangeException();
				}
		}
		#endregion
		#region TagSequence
		/// <summary>
		/// A constructed element with its tag and its children in buffer order; the accessors below
		/// throw when a child is missing or is not of the kind the position requires.
		/// </summary>
		private class TagSequence :
				ITag,
				ITagSequence
		{
				private readonly SnmpTag _SnmpTag;
				private readonly ITag[]  _Tags;

				#region Accessors
				private BufferPartition Value(int index)
				{
						return _Tags[index] as BufferPartition ?? throw new ArgumentOutOfRangeException();
				}
				private TagSequence Sequence(int index)
				{
						return _Tags[index] as TagSequence ?? throw new ArgumentOutOfRangeException();
				}
				#endregion

				#region Helpers
				private int Integer(int index) => Value(index).BuildInteger();
				/// <summary>
				/// Child 0 is the OID; child 1 is kept as the whole encoded element through
				/// BuildData so its type travels with it.
				/// </summary>
				private VarBind VarBind() => new VarBind(Value(0).BuildObjectIdentifier(),Value(1).BuildData());
				/// <summary>
				/// Every child of the varbind list must itself be a sequence; any other child
				/// throws and fails the whole message.
				/// </summary>
				private VarBindCollection VarBinds()
				{
						var builder = new VarBindCollection.Builder();

						foreach (var tag in _Tags)
						{
								var childTagSequence = tag as TagSequence ?? throw new ArgumentOutOfRangeException();
								builder.Add(childTagSequence.VarBind());
						}

						return builder.Build();
				}
				private PduTag PduTag()
				{
						// The request id is decoded as a signed int and then cast, the same value
						// SnmpSender uses to find the pending request.
						var requestValue = (Request_Values) Integer(0);
						var errorStatus  = (ErrorStatus) Integer(1);
						var errorIndex   = (ErrorIndex_Values) Integer(2);
						var varBinds     = Sequence(3).VarBinds();

						return new PduTag(
								_SnmpTag,
								requestValue,
								errorStatus,
								errorIndex,
								varBinds);
				}
				#endregion

				public SnmpMessage? SnmpMessage()
				{
						// Version 0 is SNMPv1; any other version gives null, which Deserialize
						// passes on unchanged.
						if (Integer(0) == 0)
						{
								var community  = Definition.SnmpCommunity.Create(Value(1).BuildOctetString());
								var tagResponse = Sequence(2).PduTag();

								return new SnmpMessageV1(community, tagResponse);
						}

						return null;
				}
				public TagSequence(SnmpTag snmpTag, ITag[] tags)
				{
						_SnmpTag = snmpTag;
						_Tags    = tags;
				}
				/// <summary>
				/// Collects children until the cursor reaches the end of this element's payload:
				/// for 0x30 0x06 at offset 0 the children start at 2 and the loop stops at 2+6 = 8.
				/// </summary>
				public static TagSequence CreateOne(BufferPartition bufferPartition)
				{
						var seqTag  = bufferPartition.TagId;
						var payload = bufferPartition.BuildPayloadLen();

						var max        = payload.ValueStart + payload.PayloadLen;
						var firstBuffer = bufferPartition.FirstList();
						var children   = new List<ITag>();

						while (firstBuffer.Offset < max)
						{
								var (tag,nextBufferPartition) = TagBuilder.CreateTag(firstBuffer);
								children.Add(tag);
								firstBuffer = nextBufferPartition;
						}

						return new TagSequence(seqTag,children.ToArray());
				}
				public static (TagSequence,BufferPartition) CreateNext(BufferPartition bufferPartition)
				{
						// Returns the sequence and the partition after it, so the parent's loop in
						// CreateOne continues with the next sibling.
						return (CreateOne(bufferPartition),bufferPartition.Next());
				}

				public override string ToString()
				{
						return $@"{_SnmpTag}({string.Join(",", _Tags.Select(p => p.ToString()))})";
				}
		}
		#endregion
}
