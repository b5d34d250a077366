/*
 * Declares an empty internal class named Internals.
 */
namespace WELTERIX.Snmp
{
    internal class Internals
    {
    }
}
