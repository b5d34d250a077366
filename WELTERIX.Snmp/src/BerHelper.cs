/*
 * Reads BER pieces from a byte array: lengths, integers, raw address bytes and object identifiers.
 * Each method takes the position by ref and leaves it just after what it read, so callers walk one
 * buffer by chaining calls.
 */
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp
{
    internal static class BerHelper
    {

        public static int BuildPayloadLen(byte[] data, ref int i)
        {
            // A first byte below 128 is the length itself; otherwise its low 7 bits count the
            // big-endian length bytes that follow, e.g. 0x82 0x01 0x2C gives 300.
            int k = data[i++];
            if (k >= 128)
            {
                int params_count = k & 127;
                if (params_count > sizeof(int))
                {
                    throw new ArgumentOutOfRangeException(nameof(data));
                }
                k = 0;
                while (params_count-- > 0)
                {
                    k = (k << 8) + (data[i++]);
                }
            }
            // Rejects a length that runs past the buffer, or a negative one from four length bytes
            // with the top bit set.
            if (k < 0 || k > data.Length - i)
            {
                throw new ArgumentOutOfRangeException(nameof(data));
            }
            return k;

        }
        public static long BuildInt(byte[] data, ref int i, int len)
        {
            // Pre-filling with -1 when the top bit is set sign-extends two's-complement content,
            // so one byte 0xFF gives -1. A long holds the unsigned counters too, with the leading
            // 0x00 BER puts before one whose top bit is set.
            var result = (data[i] & 0x80) == 0x80 ? -1L : 0L;
            while (len > 0)
            {
                result = (result << 8) | data[i++];
                len--;
            }

            return result;
        }
        public static List<uint> BuildIp(byte[] data, ref int i, int len)
        {
            var result = new List<uint>();
            while (len > 0)
            {
                var chunk = (uint)data[i++];
                len--;
                result.Add(chunk);
            }
            return result;
        }
        public static List<uint> BuildObjectIdentifier(byte[] data, ref int i, int len)
        {
            var result = new List<uint>();
            if (len > 0)
            {
                // The first byte packs two arcs as 40 times the first plus the second, e.g. 0x2B
                // (43) gives 1 and 3.
                var N1 = (uint)data[i] / 40;
                var N2 = (uint)data[i] % 40;
                i++;
                len--;
                result.Add(N1);
                result.Add(N2);
            }
            while (len > 0)
            {
                uint next = 0;
                // Each later arc is base 128, with a set top bit meaning more bytes follow, e.g.
                // 0x86 0x48 gives 6*128+72 = 840.
                while (data[i] >= 128)
                {
                    next <<= 7;
                    next += (uint)(data[i++] & 127);
                    len--;
                }
                next <<= 7;
                next += (uint)(data[i++] & 127);
                len--;
                result.Add(next);
            }
            return result;
        }
    }
}
