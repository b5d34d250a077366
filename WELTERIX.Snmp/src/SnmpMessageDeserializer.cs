/*
 * Parses a BER-encoded SNMP packet into an SnmpMessage tree and then into typed message objects.
 * Deserialize puts a BufferPartition cursor at offset 0, and TagBuilder.CreateTag builds nodes
 * recursively: sequence and PDU tags become TagSequence nodes holding child lists, and every other
 * tag becomes a TagValue leaf that keeps its cursor. CreateMessage then reads that tree by
 * position: version, community, PDU; then request ID, error status, error index and varbind list;
 * then each varbind's OID and value. All cursors share one byte array and only read from it. Any
 * exception raised along the way ends in Deserialize and becomes null.
 */
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace WELTERIX.Snmp
{
    /// <summary>
    /// Turns a BER-encoded packet into a message; only version 1 messages with the value 0 in the
    /// first field are built.
    /// </summary>
    public sealed class SnmpMessageDeserializer : ISnmpMessageDeserializer
    {
        /// <summary>
        /// Cursor on one BER element inside a shared buffer; Offset points at the tag byte.
        /// </summary>
        private class BufferPartition
        {
            /// <summary>
            /// No bounds check is made here, so Offset can equal the buffer length; Next returns
            /// such a cursor after the last element, and ToString reports it as END.
            /// </summary>
            public BufferPartition(byte[] buffer, int offset)
            {
                Buffer = buffer;
                Offset = offset;
            }

            /// <summary>
            /// The same array is shared by every partition made through Next and FirstList.
            /// </summary>
            private byte[] Buffer
            {
                get;
            }
            public int Offset
            {
                get;
            }

            /// <summary>
            /// Reading the tag byte past the end of the buffer throws, which Deserialize turns into
            /// null.
            /// </summary>
            public SnmpTag TagId
            {
                get
                {
                    return (SnmpTag)Buffer[Offset];
                }
            }
            /// <summary>
            /// Moves to the element after this one, at the length-bytes end plus the content
            /// length.
            /// </summary>
            public BufferPartition Next()
            {
                var len = BuildPayloadLen();
                // delta is the header size: one tag byte plus the length bytes. For example, an
                // element at offset 10 with length byte 0x05 gives na 12, nlen 5 and delta 2, so
                // the next element starts at 10 + 5 + 2 = 17.
                var delta = len.na - Offset;
                return new BufferPartition(Buffer, Offset + len.nlen + delta);

            }
            /// <summary>
            /// Moves to the first child, which is the start of this element's content.
            /// </summary>
            public BufferPartition FirstList()
            {
                var len = BuildPayloadLen();
                // For a sequence, the first content byte is the tag of its first child.
                return new BufferPartition(Buffer, len.na);
            }
            /// <summary>
            /// Same length rules as BerHelper.BuildPayloadLen; na is where the content starts.
            /// </summary>
            public (int nlen, int na) BuildPayloadLen()
            {
                // Skips the tag byte and reads the first length byte, which is either the length
                // itself or a count of length bytes.
                var na = Offset + 1;
                int nlen = Buffer[na++];
                // In the long form, the low seven bits give how many big-endian length bytes
                // follow. For example, 0x82 0x01 0x00 gives 256. The byte 0x80 has a count of 0
                // and yields length 0.
                if (nlen >= 128)
                {
                    var params_count = nlen & 127;
                    // More than four length bytes cannot fit in an int.
                    if (params_count > sizeof(int))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    nlen = 0;
                    while (params_count-- > 0)
                    {
                        nlen = (nlen << 8) + (Buffer[na++]);
                    }
                }
                // A negative result comes from four length bytes with the top bit set. The upper
                // bound keeps every later content read inside the buffer.
                if (nlen < 0 || nlen > Buffer.Length - na)
                {
                    throw new ArgumentOutOfRangeException();
                }
                return (nlen, na);
            }
            public override string ToString()
            {
                // Past the last element there is no tag or length to show.
                if (Offset >= Buffer.Length)
                {
                    return "END";
                }
                var next = BuildPayloadLen();
                return $"Offset:{Offset} Tag:{TagId}: Len:{next.nlen}";
            }
            public byte[] BuildPayloadBytes()
            {
                (int nlen, int na) = BuildPayloadLen();
                // Only the content is copied; the tag and length bytes are left out.
                var PayloadBytes = new byte[nlen];
                System.Buffer.BlockCopy(Buffer, na, PayloadBytes, 0, nlen);
                return PayloadBytes;
            }

            /// <summary>
            /// Copies the whole element with tag and length bytes, not only its content.
            /// </summary>
            public OidValue BuildData()
            {
                (int nlen, int na) = BuildPayloadLen();
                // Header plus content. For example, offset 10, na 12 and nlen 3 give 5 bytes.
                var DataLen = nlen + na - Offset;
                var PayloadBytes = new byte[DataLen];
                System.Buffer.BlockCopy(Buffer, Offset, PayloadBytes, 0, DataLen);
                return OidValue.Create(PayloadBytes);
            }

            /// <summary>
            /// Two's complement, as BER writes it: 0xFF decodes as -1, as in BerHelper.BuildInt.
            /// </summary>
            public int BuildInteger()
            {
                (int nlen, int na) = BuildPayloadLen();
                // Empty content decodes as 0.
                int sum = 0;
                if (nlen > 0)
                {
                    // Only the first byte is sign-extended, and later bytes are added unsigned.
                    // For example, 0x01 0x00 gives 256, and 0xFF 0x00 gives (-1 << 8) + 0 = -256.
                    sum = (sbyte)Buffer[na++];
                    nlen--;
                }
                while (nlen > 0)
                {
                    sum = (sum << 8) + Buffer[na++];
                    nlen--;
                }
                return sum;
            }
            public string BuildOctetString()
            {
                (int nlen, int na) = BuildPayloadLen();
                // ASCII decoding turns non-ASCII bytes into '?'.
                return Encoding.ASCII.GetString(Buffer, na, nlen);
            }
            /// <summary>
            /// Decodes an object identifier from content bytes alone, with no tag or length bytes.
            /// </summary>
            public static uint[] BuildOid(byte[] Buffer)
            {
                // The first byte packs two arcs as 40 * X + Y. For example, 0x2B (43) gives 1 and
                // 3.
                var na = 0;
                var left = Buffer.Length;
                var result = new List<uint>();
                if (left > 0)
                {
                    var N1 = (uint)Buffer[na] / 40;
                    var N2 = (uint)Buffer[na] % 40;
                    na++;
                    left--;
                    result.Add(N1);
                    result.Add(N2);
                }
                while (left > 0)
                {
                    uint next = 0;
                    // Each later arc is base-128, and a set high bit means more bytes follow. For
                    // example, 0x86 0x48 gives (6 << 7) + 0x48 = 840.
                    while ((Buffer[na] & 0x80) == 0x80)
                    {
                        var chunk = (uint)(Buffer[na++] & 0x7F);
                        next = (next << 7) + chunk;
                        left--;
                    }
                    next = (next << 7) + (uint)(Buffer[na++] & 0x7F);
                    left--;
                    result.Add(next);
                }
                return result.ToArray();
            }
            /// <summary>
            /// Same algorithm as BuildOid, but it reads in place and is bounded by this element's
            /// decoded length.
            /// </summary>
            public Oid BuildObjectIdentifier()
            {
                (int nlen, int na) = BuildPayloadLen();
                var result = new List<uint>();
                if (nlen > 0)
                {
                    var N1 = (uint)Buffer[na] / 40;
                    var N2 = (uint)Buffer[na] % 40;
                    na++;
                    nlen--;
                    result.Add(N1);
                    result.Add(N2);
                }
                while (nlen > 0)
                {
                    uint next = 0;
                    while ((Buffer[na] & 0x80) == 0x80)
                    {
                        var chunk = (uint)(Buffer[na++] & 0x7F);
                        next = (next << 7) + chunk;
                        nlen--;
                    }
                    next = (next << 7) + (uint)(Buffer[na++] & 0x7F);
                    nlen--;
                    result.Add(next);
                }
                return Oid.Create(result.ToArray());
            }
            public string ValueString()
            {
                var result = string.Empty;
                // Used only by TagValue.ToString; tags other than integer, octet string and OID
                // show an empty value.
                switch (TagId)
                {
                    case SnmpTag.UNI_INT:
                        result = BuildInteger().ToString();
                        break;
                    case SnmpTag.UNI_OS:
                        result = BuildOctetString();
                        break;
                    case SnmpTag.UNI_OI:
                        result = BuildObjectIdentifier().ToString();
                        break;
                    default:
                        break;
                }
                return result;
            }
        }
        /// <summary>
        /// Empty base type, so that leaf and sequence nodes can share one child list and one return
        /// type.
        /// </summary>
        private class Tag
        {
            public Tag()
            {
            }
        }

        /// <summary>
        /// Sequence-type and PDU tags are parsed into children; every other tag becomes a leaf.
        /// </summary>
        private class TagBuilder
        {
            public static (Tag tag, BufferPartition bufferPartition) CreateTag(BufferPartition bufferPartition)
            {
                // Returns the built node together with the cursor just past this element, so a
                // caller can go on to the next sibling.
                return bufferPartition.TagId switch
                {
                    SnmpTag.UNI_SEQ or SnmpTag.SNMP_PKT_GET or SnmpTag.SNMP_PKT_NXT or SnmpTag.SNMP_PKT_RSP or
                    SnmpTag.SNMP_PKT_SET or SnmpTag.SNMP_PKT_WLK => TagSequence.Create(bufferPartition),
                    _ => TagValue.Create(bufferPartition)
                };
            }

        }




        private class TagValue : Tag
        {
            public BufferPartition BufferPartition { get; }

            public TagValue(BufferPartition bufferPartition)
            {
                BufferPartition = bufferPartition;
            }
            public static (Tag tag, BufferPartition) Create(BufferPartition bufferPartition)
            {
                Tag tag = new TagValue(bufferPartition);
                // A leaf's next sibling starts right after its own content.
                var next = bufferPartition.Next();
                return (tag, next);
            }
            public override string ToString()
            {
                return $"{BufferPartition.TagId}={BufferPartition.ValueString()}";
            }
        }
        private class TagSequence : Tag
        {
            public BufferPartition BufferPartition { get; }
            public List<Tag> Tags { get; }
            public Tag this[int index]
            {
                get
                {
                    return Tags[index];
                }
            }
            /// <summary>
            /// Guards deep nesting, because each nested sequence recurses through CreateTag.
            /// </summary>
            public TagSequence(BufferPartition bufferPartition)
            {
                // Throws InsufficientExecutionStackException when the stack runs low, and
                // Deserialize turns that into null.
                RuntimeHelpers.EnsureSufficientExecutionStack();
                BufferPartition = bufferPartition;
                var first = BufferPartition.BuildPayloadLen();
                // max is the end of this sequence's content; children are read up to it.
                var max = first.na + first.nlen;
                var child = bufferPartition.FirstList();
                var children = new List<Tag>();
                // Children are read until the parent's content ends, so an empty sequence gets no
                // tags.
                while (child.Offset < max)
                {
                    // Each child may itself be a sequence, which recurses back into this
                    // constructor.
                    var created = TagBuilder.CreateTag(child);
                    children.Add(created.tag);
                    child = created.bufferPartition;
                }
                Tags = children;
            }
            public static (Tag tag, BufferPartition) Create(BufferPartition bufferPartition)
            {
                Tag tag = new TagSequence(bufferPartition);
                // Skips the whole sequence by its own length, without using where the last child
                // ended.
                var next = bufferPartition.Next();
                return (tag, next);
            }
            public override string ToString()
            {
                return $"{BufferPartition.TagId}({string.Join(",", Tags.Select(p => p.ToString()))})";
            }
        }

        /// <summary>
        /// A variable binding must be exactly an OID leaf followed by a value leaf; the value keeps
        /// its raw BER bytes.
        /// </summary>
        private static VarBind CreateVarBind(TagSequence tags)
        {
            // Indexing a list with fewer than two children throws; children after the second are
            // not read.
            if (tags[0] is not TagValue oidTag)
            {
                throw new ArgumentNullException();
            }
            var valueTag = tags[1] as TagValue ?? throw new ArgumentNullException();
            // The OID is decoded from content bytes only, while the value keeps its tag so its
            // type can be read later.
            return new VarBind(oidTag.BufferPartition.BuildObjectIdentifier(), valueTag.BufferPartition.BuildData());
        }

        private VarBindCollection CreateVarBinds(TagSequence tags)
        {
            var builder = new VarBindCollection.Builder();
            // Every varbind-list child must itself be a sequence, or the whole parse fails; an
            // empty list gives an empty collection.
            foreach (var seqitem in tags.Tags)
            {
                builder.Add(CreateVarBind(seqitem as TagSequence ?? throw new ArgumentOutOfRangeException()));
            }
            return builder.Build();
        }
        /// <summary>
        /// Expects request ID, error status, error index and the varbind list, in this order.
        /// </summary>
        private PduTag CreatePduTag(TagSequence tags)
        {
            // Children after the fourth are not read.
            var RequestId = tags[0] as TagValue ?? throw new ArgumentOutOfRangeException();
            var errorStatus = tags[1] as TagValue ?? throw new ArgumentOutOfRangeException();
            var ErrorIndex = tags[2] as TagValue ?? throw new ArgumentOutOfRangeException();
            var VarBinds = CreateVarBinds(tags[3] as TagSequence ?? throw new ArgumentOutOfRangeException());
            // The PDU type is the tag byte of the sequence itself. The integers are cast straight
            // to the enums, so values outside the defined members are kept as they are.
            return new PduTag(
               tags.BufferPartition.TagId,
               (Request_Values)RequestId.BufferPartition.BuildInteger(),
               (ErrorStatus)errorStatus.BufferPartition.BuildInteger(),
                (ErrorIndex_Values)ErrorIndex.BufferPartition.BuildInteger(),
                VarBinds);
        }
        private SnmpMessage CreateMessage(TagSequence tags)
        {
            // The version is read before any other field, because it decides how the rest is
            // built.
            var versionTagValue = tags[0] as TagValue ?? throw new ArgumentOutOfRangeException();
            var version = versionTagValue.BufferPartition.BuildInteger();
            // Version field; 0 is version 1, and any other value gives null.
            switch (version)
            {
                case 0:
                    {

                        // Any leaf tag is accepted as the community and read as ASCII text.
                        var community = tags[1] as TagValue;
                        if (community == null)
                        {
                            throw new ArgumentOutOfRangeException();
                        }
                        // The third child must be a sequence-type node to be parsed as the PDU;
                        // children after the third are not read.
                        var seqtag = tags[2] as TagSequence ?? throw new ArgumentOutOfRangeException();

                        var pdu = CreatePduTag(seqtag);
                        return new SnmpMessageV1(new SnmpCommunity(community.BufferPartition.BuildOctetString()), pdu);
                    }
                default:
                    break;
            }
            return null;
        }
        /// <summary>
        /// Any parse failure, bad length or wrong shape gives null and no exception.
        /// </summary>
        public SnmpMessage Deserialize(byte[] buffer)
        {
            try
            {
                // The outer element must be sequence-type, or the result is null. Bytes after that
                // first element are ignored, because the returned next cursor is not used.
                var first = TagBuilder.CreateTag(new BufferPartition(buffer, 0));
                var sequence = first.tag as TagSequence ?? throw new ArgumentOutOfRangeException();
                return CreateMessage(sequence);
            }
            catch (Exception)
            {
                // Errors from indexing, length checks, casts and stack depth all end here.
                return null;
            }
        }
    }
}
