// Stand-in for Lextm.SharpSnmpLib.Security (not served by NuGet here): RFC 3414 USM keys and
// HMAC authentication (RFC 7860 for SHA-256), RFC 3414 DES-CBC, 3DES-EDE and RFC 3826 AES-CFB
// privacy, on .NET's own crypto. Written from the callers and the RFCs.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Lextm.SharpSnmpLib.Security
{
    public interface IAuthenticationProvider
    {
        /// <summary>Bytes of msgAuthenticationParameters: 12, 24, or 0 without authentication.</summary>
        int DigestLength { get; }

        /// <summary>RFC 3414 A.2: the pass phrase stretched to 1 MB, hashed, then localised with the engine id.</summary>
        byte[] PasswordToKey(byte[] password, byte[] engineId);

        /// <summary>Truncated HMAC of the whole message, keyed with the localised key.</summary>
        byte[] ComputeHash(byte[] message, byte[] engineId);
    }

    public abstract class HashAuthenticationProvider : IAuthenticationProvider
    {
        private readonly byte[] _Phrase;
        private readonly ConcurrentDictionary<string, byte[]> _Keys = new ConcurrentDictionary<string, byte[]>();

        protected HashAuthenticationProvider(OctetString phrase, int digestLength)
        {
            _Phrase = phrase.GetRaw();
            DigestLength = digestLength;
        }

        public int DigestLength { get; }

        protected abstract byte[] Hash(byte[] data);
        protected abstract byte[] Hmac(byte[] key, byte[] data);

        public byte[] PasswordToKey(byte[] password, byte[] engineId)
        {
            if (password.Length == 0)
                throw new ArgumentException("pass phrase is empty", nameof(password));
            var stretched = new byte[1048576];
            for (var i = 0; i < stretched.Length; i++)
                stretched[i] = password[i % password.Length];
            var ku = Hash(stretched);
            return Hash(ku.Concat(engineId).Concat(ku).ToArray());
        }

        public byte[] ComputeHash(byte[] message, byte[] engineId)
        {
            var key = _Keys.GetOrAdd(Convert.ToHexString(engineId), _ => PasswordToKey(_Phrase, engineId));
            return Hmac(key, message).Take(DigestLength).ToArray();
        }
    }

    public sealed class MD5AuthenticationProvider : HashAuthenticationProvider
    {
        public MD5AuthenticationProvider(OctetString phrase) : base(phrase, 12) { }
        protected override byte[] Hash(byte[] data) => MD5.HashData(data);
        protected override byte[] Hmac(byte[] key, byte[] data) => HMACMD5.HashData(key, data);
    }

    public sealed class SHA1AuthenticationProvider : HashAuthenticationProvider
    {
        public SHA1AuthenticationProvider(OctetString phrase) : base(phrase, 12) { }
        protected override byte[] Hash(byte[] data) => SHA1.HashData(data);
        protected override byte[] Hmac(byte[] key, byte[] data) => HMACSHA1.HashData(key, data);
    }

    public sealed class SHA256AuthenticationProvider : HashAuthenticationProvider
    {
        public SHA256AuthenticationProvider(OctetString phrase) : base(phrase, 24) { }
        protected override byte[] Hash(byte[] data) => SHA256.HashData(data);
        protected override byte[] Hmac(byte[] key, byte[] data) => HMACSHA256.HashData(key, data);
    }

    /// <summary>No authentication.</summary>
    public sealed class DefaultAuthenticationProvider : IAuthenticationProvider
    {
        public static readonly DefaultAuthenticationProvider Instance = new DefaultAuthenticationProvider();
        private DefaultAuthenticationProvider() { }
        public int DigestLength => 0;
        public byte[] PasswordToKey(byte[] password, byte[] engineId) => Array.Empty<byte>();
        public byte[] ComputeHash(byte[] message, byte[] engineId) => Array.Empty<byte>();
    }

    public interface IPrivacyProvider
    {
        IAuthenticationProvider AuthenticationProvider { get; }

        /// <summary>Encrypts a scoped PDU; privacyParameters receives the salt sent as msgPrivacyParameters.</summary>
        byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters);

        byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters);
    }

    /// <summary>No privacy: the scoped PDU goes as plain text.</summary>
    public sealed class DefaultPrivacyProvider : IPrivacyProvider
    {
        public DefaultPrivacyProvider(IAuthenticationProvider auth)
        {
            AuthenticationProvider = auth;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
        {
            privacyParameters = Array.Empty<byte>();
            return scopedPdu;
        }

        public byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters) => encrypted;
    }

    /// <summary>
    /// Key and salt handling shared by the ciphers; Transform does the cipher itself and may be
    /// replaced by another crypto library.
    /// </summary>
    public abstract class PrivacyProviderBase : IPrivacyProvider
    {
        private static long _Salt = Random.Shared.NextInt64();
        private readonly byte[] _Phrase;
        private readonly ConcurrentDictionary<string, byte[]> _Keys = new ConcurrentDictionary<string, byte[]>();

        protected PrivacyProviderBase(OctetString phrase, IAuthenticationProvider auth, int keyBytes)
        {
            _Phrase = phrase.GetRaw();
            AuthenticationProvider = auth;
            KeyBytes = keyBytes;
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        /// <summary>Bytes of localised key the cipher takes (key and, for DES, pre-IV).</summary>
        protected int KeyBytes { get; }

        protected static long NextSalt() => Interlocked.Increment(ref _Salt);

        /// <summary>The localised privacy key, extended to KeyBytes where the hash is shorter.</summary>
        protected byte[] Key(byte[] engineId) => _Keys.GetOrAdd(Convert.ToHexString(engineId), _ =>
        {
            var key = AuthenticationProvider.PasswordToKey(_Phrase, engineId);
            while (key.Length < KeyBytes)
                key = key.Concat(ExtendKey(key, engineId)).ToArray();
            return key.Take(KeyBytes).ToArray();
        });

        /// <summary>The next piece of a key that is too short for the cipher.</summary>
        protected abstract byte[] ExtendKey(byte[] key, byte[] engineId);

        protected abstract byte[] Transform(bool encrypt, byte[] key, byte[] iv, byte[] data);

        public abstract byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters);
        public abstract byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters);

        protected static byte[] BigEndian(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        protected static byte[] BigEndian(long value) => BigEndian((int)(value >> 32)).Concat(BigEndian((int)value)).ToArray();
    }

    /// <summary>
    /// CBC ciphers (RFC 3414 8.1.1 for DES): the last 8 key bytes are the pre-IV, the salt is the
    /// engine boots and a counter, the IV is pre-IV XOR salt, and the data is padded to 8 bytes.
    /// </summary>
    public abstract class CbcPrivacyProviderBase : PrivacyProviderBase
    {
        protected CbcPrivacyProviderBase(OctetString phrase, IAuthenticationProvider auth, int keyBytes) : base(phrase, auth, keyBytes) { }

        private byte[] Run(bool encrypt, byte[] data, byte[] engineId, byte[] salt)
        {
            var key = Key(engineId);
            var iv = key.Skip(KeyBytes - 8).Zip(salt, (a, b) => (byte)(a ^ b)).ToArray();
            return Transform(encrypt, key.Take(KeyBytes - 8).ToArray(), iv, data);
        }

        public override byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
        {
            privacyParameters = BigEndian(engineBoots).Concat(BigEndian((int)NextSalt())).ToArray();
            var padded = new byte[(scopedPdu.Length + 7) / 8 * 8];
            scopedPdu.CopyTo(padded, 0);
            return Run(true, padded, engineId, privacyParameters);
        }

        public override byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters)
        {
            if (encrypted.Length % 8 != 0 || privacyParameters.Length != 8)
                throw new CryptographicException("decryption error");
            return Run(false, encrypted, engineId, privacyParameters);
        }

        /// <summary>draft-reeder-snmpv3-usm-3desede: the key is localised again as a pass phrase.</summary>
        protected override byte[] ExtendKey(byte[] key, byte[] engineId) => AuthenticationProvider.PasswordToKey(key, engineId);
    }

    public class DESPrivacyProvider : CbcPrivacyProviderBase
    {
        public DESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth, 16) { }

        public static bool IsSupported => Supported(() => DES.Create().EncryptCbc(new byte[8], new byte[8], PaddingMode.None));

        internal static bool Supported(Action run)
        {
            try
            {
                run();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override byte[] Transform(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            using var des = DES.Create();
            des.Key = key;
            return encrypt ? des.EncryptCbc(data, iv, PaddingMode.None) : des.DecryptCbc(data, iv, PaddingMode.None);
        }
    }

    public class TripleDESPrivacyProvider : CbcPrivacyProviderBase
    {
        public TripleDESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth, 32) { }

        protected override byte[] Transform(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            using var des = TripleDES.Create();
            des.Key = key;
            return encrypt ? des.EncryptCbc(data, iv, PaddingMode.None) : des.DecryptCbc(data, iv, PaddingMode.None);
        }
    }

    /// <summary>
    /// RFC 3826 AES-CFB-128: the IV is engine boots, engine time and a 64-bit salt; the salt goes
    /// as msgPrivacyParameters. A key longer than the hash is extended as Net-SNMP's snmpd takes
    /// AES-192 and AES-256 (the key followed by the hash of the key so far).
    /// </summary>
    public abstract class AESPrivacyProviderBase : PrivacyProviderBase
    {
        protected AESPrivacyProviderBase(OctetString phrase, IAuthenticationProvider auth, int keyBytes) : base(phrase, auth, keyBytes) { }

        public static bool IsSupported => DESPrivacyProvider.Supported(() => Aes.Create().EncryptCfb(new byte[16], new byte[16], PaddingMode.None, 128));

        private byte[] Run(bool encrypt, byte[] data, byte[] engineId, int engineBoots, int engineTime, byte[] salt)
        {
            var iv = BigEndian(engineBoots).Concat(BigEndian(engineTime)).Concat(salt).ToArray();
            var padded = new byte[(data.Length + 15) / 16 * 16];
            data.CopyTo(padded, 0);
            return Transform(encrypt, Key(engineId), iv, padded).Take(data.Length).ToArray();
        }

        public override byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
        {
            privacyParameters = BigEndian(NextSalt());
            return Run(true, scopedPdu, engineId, engineBoots, engineTime, privacyParameters);
        }

        public override byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters)
        {
            if (privacyParameters.Length != 8)
                throw new CryptographicException("decryption error");
            return Run(false, encrypted, engineId, engineBoots, engineTime, privacyParameters);
        }

        protected override byte[] ExtendKey(byte[] key, byte[] engineId) => AuthenticationProvider switch
        {
            MD5AuthenticationProvider => MD5.HashData(key),
            SHA1AuthenticationProvider => SHA1.HashData(key),
            _ => SHA256.HashData(key),
        };

        protected override byte[] Transform(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return encrypt ? aes.EncryptCfb(data, iv, PaddingMode.None, 128) : aes.DecryptCfb(data, iv, PaddingMode.None, 128);
        }
    }

    public class AESPrivacyProvider : AESPrivacyProviderBase
    {
        public AESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth, 16) { }
    }

    public class AES192PrivacyProvider : AESPrivacyProviderBase
    {
        public AES192PrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth, 24) { }
    }

    public class AES256PrivacyProvider : AESPrivacyProviderBase
    {
        public AES256PrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(phrase, auth, 32) { }
    }
}
