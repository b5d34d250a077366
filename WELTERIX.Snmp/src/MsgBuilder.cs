/*
 * Encodes BER values by writing each one back to front into a fixed 1000-byte buffer, and Build
 * then reverses the filled part. Whatever is pushed later therefore comes out earlier, so a caller
 * pushes elements from last to first and wraps them with PushSeq at the end. Each push writes its
 * content, then its length, then its tag, which reads as tag, length, content in the output. Init
 * resets the write position so one instance can be reused.
 */
using System;
using System.Linq;
using Lextm.SharpSnmpLib;
using WELTERIX.Snmp.Definition;
using WELTERIX.Snmp.Enums;

namespace WELTERIX.Snmp;

public sealed class MsgBuilder
{
    private readonly byte[] _Buffer = new byte[1000];
    private int _Index;

    #region private methods

    /// <summary>
    /// Lengths under 127 take one byte. Longer ones are written as low byte, high byte, 0x82, so
    /// after reversal a length of 300 reads 82 01 2C.
    /// </summary>
    private void PushLen(int dataLen)
    {
        if (dataLen < 127)
        {
            _Buffer[_Index++] = (byte)(dataLen & 0xFF);
            return;
        }

        if (dataLen < 65535)
        {
            _Buffer[_Index++] = (byte)(dataLen & 0xFF);
            _Buffer[_Index++] = (byte)((dataLen >> 8) & 0xFF);
            _Buffer[_Index++] = (byte)(0x82);
        }
    }

    private void PushDataLen(int startOfs)
    {
        PushLen(_Index - startOfs);
    }

    #endregion

    public MsgBuilder Init()
    {
        _Index = 0;
        return this;
    }

    public MsgBuilder PushNull()
    {
        _Buffer[_Index++] = 0;
        _Buffer[_Index++] = (byte)SnmpType.Null;
        return this;
    }

    public MsgBuilder PushInteger(int value)
    {
        // Two's complement bytes, low first, as few as keep the sign. 5 encodes as 02 01 05 and
        // -5 as 02 01 FB.
        var iStart = _Index;

        // The arithmetic shift keeps the sign. So 300 encodes as 02 02 01 2C, and 200 gets a
        // leading 00 (02 02 00 C8) so it stays positive.
        while (value > 0x7f || value < -0x80)
        {
            _Buffer[_Index++] = (byte)(value & 0xff);
            value >>= 8;
        }

        _Buffer[_Index++] = (byte)value;
        PushDataLen(iStart);
        _Buffer[_Index++] = (byte)SnmpType.Integer32;

        return this;
    }

    public MsgBuilder PushTimeTicks(uint value)
    {
        var iStart = _Index;
        while (value > 127)
        {
            _Buffer[_Index++] = (byte)(value & 0xff);
            value >>= 8;
        }

        _Buffer[_Index++] = (byte)value;
        PushDataLen(iStart);
        _Buffer[_Index++] = (byte)SnmpType.TimeTicks;

        return this;
    }

    public MsgBuilder PushMac(string mac)
    {
        // Each colon-separated part is read as hex into one char, so "00:1A" becomes the bytes 00
        // 1A.
        char[] array = mac.Split(':').Select(p => (char)(Convert.ToInt32(p, 16))).ToArray();
        var s = new string(array);

        return PushString(s);
    }

    public MsgBuilder PushString(string s)
    {
        var iStart = _Index;

        for (var n = s.Length - 1; n >= 0; n--)
            _Buffer[_Index++] = (byte)s[n];

        PushDataLen(iStart);
        _Buffer[_Index++] = (byte)SnmpType.OctetString;

        return this;
    }

    public MsgBuilder PushData(byte[] buf)
    {
        for (var i = buf.Length - 1; i >= 0; i--)
            _Buffer[_Index++] = buf[i];

        return this;
    }

    public MsgBuilder PushOid(Oid objectIdentifier)
    {
        var value = objectIdentifier.Value;
        var iStart = _Index;
        // Arcs from the third onward are written last first, in base 128. The low 7 bits go in
        // plain and each higher group gets 0x80, so arc 300 comes out as 82 2C.
        for (var i = value.Length - 1; i >= 2; i--)
        {
            var workValue = value[i];

            if (workValue == 0)
            {
                _Buffer[_Index++] = 0;
                continue;
            }

            var first = true;
            while (workValue > 0)
            {
                var b = (byte)(workValue & 0x7f);
                if (!first)
                {
                    b |= (byte)0x80;
                }
                _Buffer[_Index++] = b;
                first = false;
                workValue >>= 7;
            }
        }
        // The first two arcs share one byte, 40 * first + second, so an OID starting 1.3 gives 2B.
        _Buffer[_Index++] = (byte)(40 * value[0] + value[1]);
        PushDataLen(iStart);
        _Buffer[_Index++] = (byte)SnmpType.ObjectIdentifier;

        return this;
    }

    public MsgBuilder PushSeq(SnmpTag tag)
    {
        // The length is the whole buffer so far, so the sequence wraps everything pushed since
        // Init.
        PushLen(_Index);
        _Buffer[_Index++] = (byte)tag;

        return this;
    }



    public byte[] Build()
    {
        var result = new byte[_Index];
        var tmpIndex = _Index - 1;
        var i = 0;
        for (var j = _Index; j-- > 0;)
            result[i++] = _Buffer[tmpIndex--];

        return result;
    }

    public static byte[] CreateInteger(int i)
    {
        return new MsgBuilder().PushInteger(i).Build();
    }


    public static byte[] CreateTimeTick(uint ticks)
    {
        return new MsgBuilder().PushTimeTicks(ticks).Build();
    }

    public static byte[] CreateString(string s)
    {
        return new MsgBuilder().PushString(s).Build();
    }
}
