/*
 * Implements IMeterMonitor with an Add that ignores its arguments.
 */
namespace WELTERIX.Snmp
{
    public class MeterMonitor : IMeterMonitor
    {
        public void Add(long deltaTime, long deltaWork) { }
    }

}
