/*
 * Declares a marker attribute with two boolean fields and no behavior. It is excluded from code
 * coverage and allowed on most kinds of type and member, and all compiler warnings are disabled
 * for this file.
 */
#pragma warning disable
namespace WELTERIX.JA.Edge.Installer.RefitInternalGenerated
{
    using System;

    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Delegate)]
    internal sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;

        public bool Conditional;
    }
}
