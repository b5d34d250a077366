// Stand-in for Lextm.SharpSnmpLib (not served by NuGet here): the data types the project calls,
// with BER encoding and decoding, written from their callers and X.690.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>BER tag values of the SNMP types and PDUs.</summary>
    public enum SnmpType : byte
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        TimeTicks = 0x43,
        EndOfMibView = 0x82,
        GetRequestPdu = 0xA0,
        ResponsePdu = 0xA2,
        SetRequestPdu = 0xA3,
        GetBulkRequestPdu = 0xA5,
        ReportPdu = 0xA8,
    }

    public enum VersionCode
    {
        V3 = 3,
    }

    /// <summary>One BER element: TypeCode is its tag, AppendBytesTo writes tag, length and content.</summary>
    public interface ISnmpData
    {
        SnmpType TypeCode { get; }
        void AppendBytesTo(Stream stream);
    }

    /// <summary>Any element kept as its tag and content bytes.</summary>
    public class RawData : ISnmpData
    {
        private readonly byte[] _Content;

        public RawData(SnmpType type, byte[] content)
        {
            TypeCode = type;
            _Content = content;
        }

        public SnmpType TypeCode { get; }
        public byte[] GetRaw() => _Content;
        public void AppendBytesTo(Stream stream) => stream.Write(Ber.Tlv((byte)TypeCode, _Content));
    }

    public sealed class Null : RawData
    {
        public Null() : base(SnmpType.Null, Array.Empty<byte>()) { }
    }

    public sealed class Integer32 : RawData
    {
        public Integer32(int value) : base(SnmpType.Integer32, Ber.IntContent(value)) { }
        public int ToInt32() => (int)Ber.ReadInt(GetRaw(), 0, GetRaw().Length);
    }

    public sealed class OctetString : RawData
    {
        public OctetString(string text) : this(Encoding.UTF8.GetBytes(text)) { }
        public OctetString(byte[] raw) : base(SnmpType.OctetString, raw) { }
        public override string ToString() => Encoding.UTF8.GetString(GetRaw());
    }

    public sealed class ObjectIdentifier : RawData, IEquatable<ObjectIdentifier>
    {
        public ObjectIdentifier(string dotted) : this(dotted.Split('.', StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse).ToArray()) { }

        /// <summary>
        /// Identifiers with fewer than two sub-identifiers are accepted here and encode as a single
        /// 0 byte, whereas the library's ObjectIdentifier rejects them with an exception.
        /// </summary>
        public ObjectIdentifier(uint[] numbers) : base(SnmpType.ObjectIdentifier, Ber.OidContent(numbers))
        {
            Numbers = numbers;
        }

        public uint[] Numbers { get; }

        public string ToDottedString() => string.Join(".", Numbers);
        public override string ToString() => ToDottedString();

        /// <summary>True when this identifier lies below root (root itself excluded).</summary>
        public bool IsBelow(ObjectIdentifier root) => Numbers.Length > root.Numbers.Length && Numbers.Take(root.Numbers.Length).SequenceEqual(root.Numbers);

        public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);
        public bool Equals(ObjectIdentifier other) => other is not null && Numbers.SequenceEqual(other.Numbers);
        public override int GetHashCode() => ToDottedString().GetHashCode();
        public static bool operator ==(ObjectIdentifier left, ObjectIdentifier right) => left is null ? right is null : left.Equals(right);
        public static bool operator !=(ObjectIdentifier left, ObjectIdentifier right) => !(left == right);
    }

    /// <summary>One variable binding: an identifier and its value (Null when only named).</summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, new Null()) { }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }
        public ISnmpData Data { get; }

    }

    /// <summary>BER (X.690) helpers.</summary>
    internal static class Ber
    {
        public static byte[] Length(int length)
        {
            if (length < 0x80)
                return new[] { (byte)length };
            var bytes = BitConverter.GetBytes(length).Reverse().SkipWhile(b => b == 0).ToArray();
            return new[] { (byte)(0x80 | bytes.Length) }.Concat(bytes).ToArray();
        }

        public static byte[] Tlv(byte tag, params byte[][] parts)
        {
            var content = parts.SelectMany(p => p).ToArray();
            return new[] { tag }.Concat(Length(content.Length)).Concat(content).ToArray();
        }

        public static byte[] Bytes(ISnmpData data)
        {
            using var stream = new MemoryStream();
            data.AppendBytesTo(stream);
            return stream.ToArray();
        }

        public static byte[] IntContent(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)(value & 0xFF));
                value >>= 8;
            } while (!(value == 0 && bytes[0] < 0x80 || value == -1 && bytes[0] >= 0x80));
            return bytes.ToArray();
        }

        public static byte[] Int(long value) => Tlv(0x02, IntContent(value));
        public static byte[] Octets(byte[] value) => Tlv(0x04, value);

        public static long ReadInt(byte[] buffer, int start, int length)
        {
            long value = length > 0 ? (sbyte)buffer[start] : 0;
            for (var i = 1; i < length; i++)
                value = (value << 8) | buffer[start + i];
            return value;
        }

        public static byte[] OidContent(uint[] numbers)
        {
            var bytes = new List<byte> { (byte)(numbers.Length > 1 ? numbers[0] * 40 + numbers[1] : 0) };
            foreach (var n in numbers.Skip(2))
            {
                var group = new List<byte> { (byte)(n & 0x7F) };
                for (var rest = n >> 7; rest > 0; rest >>= 7)
                    group.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                bytes.AddRange(group);
            }
            return bytes.ToArray();
        }

        public static uint[] ReadOid(byte[] buffer, int start, int length)
        {
            if (length == 0)
                return Array.Empty<uint>();
            var numbers = new List<uint> { buffer[start] / 40u, buffer[start] % 40u };
            uint value = 0;
            for (var i = start + 1; i < start + length; i++)
            {
                value = (value << 7) | (uint)(buffer[i] & 0x7F);
                if ((buffer[i] & 0x80) == 0)
                {
                    numbers.Add(value);
                    value = 0;
                }
            }
            return numbers.ToArray();
        }

        /// <summary>One element at pos: its tag, where its content starts, its length, and where the next element starts.</summary>
        public readonly record struct Element(byte Tag, int Start, int Length, int Next)
        {
            public byte[] Content(byte[] buffer) => buffer.AsSpan(Start, Length).ToArray();
        }

        public static Element Read(byte[] buffer, int pos)
        {
            var tag = buffer[pos++];
            int length = buffer[pos++];
            if (length >= 0x80)
            {
                var count = length & 0x7F;
                length = 0;
                while (count-- > 0)
                    length = (length << 8) | buffer[pos++];
            }
            if (length < 0 || pos + length > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(buffer), "BER length runs past the buffer");
            return new Element(tag, pos, length, pos + length);
        }

        public static List<Element> Children(byte[] buffer, Element parent)
        {
            var children = new List<Element>();
            for (var pos = parent.Start; pos < parent.Next; pos = children[^1].Next)
                children.Add(Read(buffer, pos));
            return children;
        }

        /// <summary>
        /// Only identifiers and octet strings get their typed classes. Every other tag, NULL and
        /// INTEGER included, comes back as RawData, whereas the library's factory returns
        /// Integer32, Null, TimeTicks and so on, so type checks on decoded data behave differently
        /// here.
        /// </summary>
        public static ISnmpData ReadData(byte[] buffer, Element e) => (SnmpType)e.Tag switch
        {
            SnmpType.ObjectIdentifier => new ObjectIdentifier(ReadOid(buffer, e.Start, e.Length)),
            SnmpType.OctetString => new OctetString(e.Content(buffer)),
            _ => new RawData((SnmpType)e.Tag, e.Content(buffer)),
        };
    }
}
