/*
 * User-based context for version 3 requests that bundles the user, context name, security level,
 * and the authentication and privacy settings. Equality and hashing combine all five parts, each
 * through its own value equality, so two contexts built from equal parts act as the same
 * dictionary key. ToString shows only the user and the context name, so phrases never appear in
 * that text.
 */
using System;
using System.Collections.Generic;

namespace WELTERIX.Snmp.Definition;

public sealed class SnmpContextV3 : SnmpContext, IEquatable<SnmpContextV3>
{

    public SnmpUser User
    {
        get;
    }

    /// <summary>
    /// Specify what you what that agents returns.
    /// Server specific. could be 0
    /// </summary>
    public SnmpContextName ContextName
    {
        get;
    }


    public WELTERIX.Snmp.Enums.SecurityLevel_Values SecurityLevelId
    {
        get;
    }


    public SnmpAuth Auth
    {
        get;
    }

    public SnmpPriv Priv
    {
        get;
    }

    public SnmpContextV3(SnmpUser user, SnmpContextName contextName, WELTERIX.Snmp.Enums.SecurityLevel_Values securityLevelId, SnmpAuth auth, SnmpPriv priv)
    {
        this.User = user;
        this.ContextName = contextName;
        this.SecurityLevelId = securityLevelId;
        this.Auth = auth;
        this.Priv = priv;
    }

    public override bool Equals(object obj) => Equals(obj as SnmpContextV3);
    /// <summary>
    /// Each part goes through its type's EqualityComparer, so a null part equals only null, and the
    /// security level is compared as an enum.
    /// </summary>
    public bool Equals(SnmpContextV3 other) => other != null && EqualityComparer<SnmpUser>.Default.Equals(User, other.User) && EqualityComparer<SnmpContextName>.Default.Equals(ContextName, other.ContextName) && SecurityLevelId == other.SecurityLevelId && EqualityComparer<SnmpAuth>.Default.Equals(Auth, other.Auth) && EqualityComparer<SnmpPriv>.Default.Equals(Priv, other.Priv);

    public override int GetHashCode()
    {
        // The fields are mixed in the same order that Equals checks them; each step multiplies the
        // running value, so swapping two fields changes the result.
        var hashCode = -2105540798;
        hashCode = hashCode * -1521134295 + EqualityComparer<SnmpUser>.Default.GetHashCode(User);
        hashCode = hashCode * -1521134295 + EqualityComparer<SnmpContextName>.Default.GetHashCode(ContextName);
        hashCode = hashCode * -1521134295 + SecurityLevelId.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<SnmpAuth>.Default.GetHashCode(Auth);
        hashCode = hashCode * -1521134295 + EqualityComparer<SnmpPriv>.Default.GetHashCode(Priv);
        return hashCode;
    }

    public static bool operator ==(SnmpContextV3 left, SnmpContextV3 right) => EqualityComparer<SnmpContextV3>.Default.Equals(left, right);
    public static bool operator !=(SnmpContextV3 left, SnmpContextV3 right) => !(left == right);

    /// <summary>
    /// EMPTY uses security level NoAuthNoPriv and the EMPTY user, name, auth and priv instances.
    /// </summary>
    public static SnmpContextV3 EMPTY = new SnmpContextV3(SnmpUser.EMPTY, SnmpContextName.EMPTY, WELTERIX.Snmp.Enums.SecurityLevel_Values.NoAuthNoPriv, SnmpAuth.EMPTY, SnmpPriv.EMPTY);

    /// <summary>
    /// For example, user admin with context name ctx gives "V3 admin ctx"; the level, Auth and Priv
    /// are left out.
    /// </summary>
    public override string ToString() => $"V3 {this.User} {this.ContextName}";
}
