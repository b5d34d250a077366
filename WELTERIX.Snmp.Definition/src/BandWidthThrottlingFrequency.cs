/*
 * Holds a frequency that is checked at construction to lie in the inclusive range 0 to 100000, and
 * offers a shared default instance of 1000.
 */
using System;

namespace WELTERIX.Snmp.Definition
{
    public class BandWidthThrottlingFrequency
    {


        public const int Default_ThrottlingFrequency = 1000;
        public const int Min_Frequency = 0;
        public const int Max_Frequency = 100_000;

        public BandWidthThrottlingFrequency(int value)
        {
            // Both bounds are inclusive, so 0 and 100000 are accepted, while -1 or 100001 throw
            // ArgumentOutOfRangeException before Value is set.
            if (value < Min_Frequency)
                throw new ArgumentOutOfRangeException(nameof(value), $"Must be greater or equal that {Min_Frequency}");
            if (value > Max_Frequency)
                throw new ArgumentOutOfRangeException(nameof(value), $"Must be less or equal that {Max_Frequency}");

            this.Value = value;

        }

        public int Value
        {
            get;
        }

        public static BandWidthThrottlingFrequency DEFAULT = new BandWidthThrottlingFrequency(Default_ThrottlingFrequency);

    }
}
