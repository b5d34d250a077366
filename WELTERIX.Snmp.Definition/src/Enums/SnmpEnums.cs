namespace WELTERIX.Snmp.Enums;

/// <summary>
/// BER and PDU tags as they stand on the wire. Several names share one value, as the decoders and
/// builders use them.
/// </summary>
public enum SnmpTag : byte
{
    Integer = 0x02,
    UNI_INT = Integer,
    OctetString = 0x04,
    UNI_OS = OctetString,
    NullTag = 0x05,
    ObjectIdentifier = 0x06,
    UNI_OI = ObjectIdentifier,
    Sequence = 0x30,
    UNI_SEQ = Sequence,
    IpAddress = 0x40,
    Counter32 = 0x41,
    Gauge32 = 0x42,
    TimeTicks = 0x43,
    Counter64 = 0x46,
    GetRequest = 0xA0,
    GetRequestPdu = GetRequest,
    SNMP_PKT_GET = GetRequest,
    GetNextRequest = 0xA1,
    GetNextRequestPdu = GetNextRequest,
    SNMP_PKT_NXT = GetNextRequest,
    Response = 0xA2,
    SNMP_PKT_RSP = Response,
    SetRequest = 0xA3,
    SetRequestPdu = SetRequest,
    SNMP_PKT_SET = SetRequest,
    Trap = 0xA4,
    SNMP_PKT_WLK = 0xA5,
}

/// <summary>
/// RFC 3416 error-status values; noError, NoError and EveryThingIsAlright are all 0.
/// </summary>
public enum ErrorStatus
{
    noError = 0,
    NoError = noError,
    EveryThingIsAlright = noError,
    tooBig = 1,
    noSuchName = 2,
    badValue = 3,
    readOnly = 4,
    genErr = 5,
    noAccess = 6,
    wrongType = 7,
    wrongLength = 8,
    wrongEncoding = 9,
    wrongValue = 10,
    noCreation = 11,
    inconsistentValue = 12,
    resourceUnavailable = 13,
    commitFailed = 14,
    undoFailed = 15,
    authorizationError = 16,
    notWritable = 17,
    inconsistentName = 18,
}

public enum Request_Values : int
{
}

public enum ErrorIndex_Values : int
{
}

/// <summary>
/// Bit 1 asks for authentication, bit 2 for privacy.
/// </summary>
public enum SecurityLevel_Values
{
    NoAuthNoPriv = 0,
    AuthNoPriv = 1,
    AuthPriv = 3,
}

public enum AuthType_Values
{
    Any = 0,
    MD5 = 1,
    SHA = 2,
    SHA256 = 3,
    SHA384 = 4,
    SHA512 = 5,
}

public enum PrivacyType_Values
{
    None = 0,
    DES = 1,
    TripleDES = 2,
    AES128 = 3,
    AES192 = 4,
    AES256 = 5,
}
