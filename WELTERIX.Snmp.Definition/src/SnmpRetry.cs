/*
 * Retry budget as a non-negative count. Create returns one shared instance each for 0, 1, 5 and
 * 10, and a new instance for any other value. Negative values are rejected with
 * ArgumentOutOfRangeException. MoreRetries and Descrease let a retry loop count down to zero.
 */
using WELTERIX.Snmp.Definition;

namespace WELTERIX.Snmp.Definition
{
    public class SnmpRetry
    {
        public static SnmpRetry Never = new SnmpRetry(0);

        public static SnmpRetry Once = new SnmpRetry(1);

        public static SnmpRetry FiveTimes = new SnmpRetry(5);

        public static SnmpRetry TenTimes = new SnmpRetry(10);

        private SnmpRetry(int value)
        {
            if (value < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(value), "Must be greater or equal to Zero");
            }

            Value = value;
        }

        /// <summary>
        /// Returns a shared instance for 0, 1, 5 and 10; for example, Create(5) returns FiveTimes
        /// while Create(3) returns a new instance.
        /// </summary>
        public static SnmpRetry Create(int value)
        {
            if (value < 0)
            {
                throw new System.ArgumentOutOfRangeException(nameof(value), "Must be greater or equal to Zero");
            }

            if (value == 0)
                return Never;

            if (value == 1)
                return Once;

            if (value == 5)
                return FiveTimes;

            if (value == 10)
                return TenTimes;

            return new SnmpRetry(value);
        }

        public int Value { get; }

        public bool MoreRetries => Value > 0;

        /// <summary>
        /// Builds a new instance one lower each time it is read; on a Value of 0 it throws
        /// ArgumentOutOfRangeException, so check MoreRetries first.
        /// </summary>
        public SnmpRetry Descrease => new SnmpRetry(Value - 1);

        public override string ToString()
        {
            return $"{Value}";
        }
    }

}
