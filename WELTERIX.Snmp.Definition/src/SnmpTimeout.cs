/*
 * Wraps a TimeSpan timeout and offers whole-millisecond access and scaling by an integer. The
 * division and multiplication operators work on the truncated int millisecond value and return a
 * new SnmpTimeout, leaving the original unchanged.
 */
using WELTERIX.Snmp.Definition;
using System;

namespace WELTERIX.Snmp.Definition
{
    public class SnmpTimeout
    {
        public SnmpTimeout(TimeSpan value)
        {
            _Value = value;
        }

        public int TotalMilliseconds
        {
            get
            {
                // Casting to int drops any fractional milliseconds, so 2.7 ms reads as 2.
                return (int)_Value.TotalMilliseconds;
            }
        }

        public TimeSpan TimeSpan
        {
            get
            {
                return _Value;
            }
        }

        /// <summary>
        /// Integer division drops the remainder, so 1000 ms / 3 gives 333 ms; a divisor of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static SnmpTimeout operator /(SnmpTimeout snmpTimeout, int value)
        {
            return new SnmpTimeout(TimeSpan.FromMilliseconds(snmpTimeout.TotalMilliseconds / value));
        }

        public static SnmpTimeout operator *(SnmpTimeout snmpTimeout, int value)
        {
            return new SnmpTimeout(TimeSpan.FromMilliseconds(snmpTimeout.TotalMilliseconds * value));
        }

        public override string ToString()
        {
            return $"{TotalMilliseconds}ms";
        }

        private TimeSpan _Value;
    }

}
