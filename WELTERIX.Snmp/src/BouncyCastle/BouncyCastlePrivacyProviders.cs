/*
 * Plugs BouncyCastle ciphers into SharpSnmpLib's DES and AES privacy providers. Each subclass
 * overrides only Transform, which builds a fresh cipher mode and passes it, with key, IV and data,
 * to BouncyCastleCipher.Process. DES runs in CBC mode, and all three AES sizes run CFB with a
 * 128-bit feedback block, so the length of the key passed in decides between AES-128, 192 and 256.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace WELTERIX.Snmp.BouncyCastle;

/// <summary>
/// Runs a block cipher mode over whole blocks, for the privacy providers below.
/// </summary>
internal static class BouncyCastleCipher
{
    public static byte[] Process(IBlockCipher cipher, bool encrypt, byte[] key, byte[] iv, byte[] data)
    {
        // A new cipher object comes with every call, so no chaining state carries over from one
        // message to the next.
        cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(key), iv));
        var result = new byte[data.Length];
        // Steps one block at a time, so data must hold a whole number of blocks: ProcessBlock
        // reads a full block at i. With CFB-128 the block is 16 bytes, so 48 bytes take three
        // calls.
        for (var i = 0; i < data.Length; i += cipher.GetBlockSize())
            cipher.ProcessBlock(data, i, result, i);
        return result;
    }
}

/// <summary>
/// DES-CBC privacy (RFC 3414) on BouncyCastle, for platforms whose .NET has no DES.
/// </summary>
public class BouncyCastleDESPrivacyProvider : DESPrivacyProvider
{
    public BouncyCastleDESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth) { }

    protected override byte[] Transform(bool encrypt, byte[] key, byte[] iv, byte[] data) =>
        BouncyCastleCipher.Process(new CbcBlockCipher(new DesEngine()), encrypt, key, iv, data);
}

/// <summary>
/// AES-CFB-128 privacy (RFC 3826) on BouncyCastle, for platforms whose .NET has no AES CFB.
/// </summary>
public class BouncyCastleAESPrivacyProvider : AESPrivacyProvider
{
    public BouncyCastleAESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth) { }

    protected override byte[] Transform(bool encrypt, byte[] key, byte[] iv, byte[] data) =>
        BouncyCastleCipher.Process(new CfbBlockCipher(new AesEngine(), 128), encrypt, key, iv, data);
}

public class BouncyCastleAES192PrivacyProvider : AES192PrivacyProvider
{
    public BouncyCastleAES192PrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth) { }

    protected override byte[] Transform(bool encrypt, byte[] key, byte[] iv, byte[] data) =>
        BouncyCastleCipher.Process(new CfbBlockCipher(new AesEngine(), 128), encrypt, key, iv, data);
}

public class BouncyCastleAES256PrivacyProvider : AES256PrivacyProvider
{
    public BouncyCastleAES256PrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth) { }

    protected override byte[] Transform(bool encrypt, byte[] key, byte[] iv, byte[] data) =>
        BouncyCastleCipher.Process(new CfbBlockCipher(new AesEngine(), 128), encrypt, key, iv, data);
}
