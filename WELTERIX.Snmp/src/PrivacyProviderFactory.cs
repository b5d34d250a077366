/*
 * Picks the SNMPv3 privacy provider for a context. Bit 1 of the security level selects a hashing
 * authentication provider and bit 2 selects a cipher, and the chosen authentication provider is
 * passed into the privacy provider. A level of 3 gives both, 1 gives authentication with
 * DefaultPrivacyProvider, and 0 gives the default for both. For DES and the AES sizes, the
 * SharpSnmpLib provider is used when its IsSupported flag is set, and the BouncyCastle one
 * otherwise.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;

using System;

using WELTERIX.Snmp.BouncyCastle;
using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp;
public class PrivacyProviderFactory : IPrivacyProviderFactory
{
    /// <summary>
    /// Maps the auth ID to a provider keyed with the auth passphrase. SHA384, SHA512 and any other
    /// ID throw ArgumentException rather than falling back to a default.
    /// </summary>
    private IAuthenticationProvider GetAuthenticationProviderByName(Definition.SnmpAuth authDetails)
    {
        switch (authDetails.Id)
        {
            case Enums.AuthType_Values.MD5:
                return new MD5AuthenticationProvider(new OctetString(authDetails.Phrase.Value));
            case Enums.AuthType_Values.SHA:
                return new SHA1AuthenticationProvider(new OctetString(authDetails.Phrase.Value));
            case Enums.AuthType_Values.SHA256:
                return new SHA256AuthenticationProvider(new OctetString(authDetails.Phrase.Value));
            case Enums.AuthType_Values.SHA384:
                throw new System.ArgumentException($"Currently not supported AuthID {authDetails.Id}");
            case Enums.AuthType_Values.SHA512:
                throw new System.ArgumentException($"Currently not supported AuthID {authDetails.Id}");
            default:
                throw new System.ArgumentException($"unknown AuthID {authDetails.Id}");
        }
    }
    /// <summary>
    /// A null or empty user name throws SnmpException before any provider is built, whatever the
    /// security level.
    /// </summary>
    public IPrivacyProvider GetPrivacyProviderByID(Definition.SnmpContextV3 operationContext)
    {
        if (string.IsNullOrEmpty(operationContext.User.Value))
        {
            throw new SnmpException("User name needs to be specified for Snmp v3.");
        }

        // Create Authentication provider with the Hashing Algorithm Used
        IAuthenticationProvider authProvider = (((int)(operationContext.SecurityLevelId)) & 1) == 1 ?
                            GetAuthenticationProviderByName(operationContext.Auth) : DefaultAuthenticationProvider.Instance;



        // Now Create the Privacy Provider with the Privacy Protocol algorithm.
        if (((int)(operationContext.SecurityLevelId) & 2) == 2)
        {
            // Level 2 alone also reaches this switch, and then the cipher is paired with
            // DefaultAuthenticationProvider.
            switch (operationContext.Priv.Id)
            {
                case Enums.PrivacyType_Values.DES:
                    // Try to use .NET first
                    if (DESPrivacyProvider.IsSupported)
                    {
                        // The cipher is keyed with the privacy passphrase, which is separate from
                        // the auth passphrase held by authProvider.
                        return new DESPrivacyProvider(new OctetString(operationContext.Priv.Phrase.Value), authProvider);
                    }
                    // Then Try to BouncyCastle
                    return new BouncyCastleDESPrivacyProvider(new OctetString(operationContext.Priv.Phrase.Value), authProvider);

                // TripleDES has no IsSupported check and no BouncyCastle fallback.
                case Enums.PrivacyType_Values.TripleDES:
                    return new TripleDESPrivacyProvider(new OctetString(operationContext.Priv.Phrase.Value), authProvider);

                case Enums.PrivacyType_Values.AES128:
                    // All three AES sizes test the same AESPrivacyProviderBase.IsSupported flag.
                    if (AESPrivacyProviderBase.IsSupported)
                    {
                        return new AESPrivacyProvider(new OctetString(operationContext.Priv.Phrase.Value), authProvider);
                    }
                    else
                    {
                        // Then try BouncyCastle
                        return new BouncyCastleAESPrivacyProvider(new OctetString(operationContext.Priv.Phrase.Value), authProvider);
                    }
                case Enums.PrivacyType_Values.AES192:
                    if (AESPrivacyProviderBase.IsSupported)
                    {
                        return new AES192PrivacyProvider(new OctetString(operationContext.Priv.Phrase.Value), authProvider);
                    }
                    else
                    {
                        // Then try BouncyCastle
                        return new BouncyCastleAES192PrivacyProvider(new OctetString(operationContext.Priv.Phrase.Value), authProvider);
                    }
                case Enums.PrivacyType_Values.AES256:
                    if (AESPrivacyProviderBase.IsSupported)
                    {
                        return new AES256PrivacyProvider(new OctetString(operationContext.Priv.Phrase.Value), authProvider);
                    }
                    else
                    {
                        // Then try BouncyCastle
                        return new BouncyCastleAES256PrivacyProvider(new OctetString(operationContext.Priv.Phrase.Value), authProvider);
                    }

                // Any other privacy ID throws SnmpException, while the auth lookup throws
                // ArgumentException instead.
                default:
                    throw new SnmpException("Privacy Type " + operationContext.Priv.Id.ToString() + " is not supported.");
            }

        }

        //If no privacy, set to default.
        return new DefaultPrivacyProvider(authProvider);

    }
}
