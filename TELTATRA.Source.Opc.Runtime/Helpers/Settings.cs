/*
 * Reads the value update frequency in whole seconds from app settings, falling back to 30 seconds
 * when the key is missing or not an integer, and clamps the result to 1–60 seconds.
 */
using System;
using System.Configuration;

namespace TELTATRA.Source.Opc.Runtime.Helpers
{
    public static class Settings
    {
        public static readonly TimeSpan ValueUpdateFrequencyDefaultValue = TimeSpan.FromSeconds(30);

        public static readonly TimeSpan ValueUpdateFrequencyMinValue = TimeSpan.FromSeconds(1);

        public static readonly TimeSpan ValueUpdateFrequencyMaxValue = TimeSpan.FromSeconds(60);

        public const string ValueUpdateFrequencyKey = "ValueUpdateFrequencySecs";

        public static TimeSpan ValueUpdateFrequency
        {
            get
            {
                if (!int.TryParse(ConfigurationManager.AppSettings[ValueUpdateFrequencyKey], out var seconds))
                {
                    return ValueUpdateFrequencyDefaultValue;
                }

                var ts = TimeSpan.FromSeconds(seconds);

                if (ts < ValueUpdateFrequencyMinValue)
                {
                    return ValueUpdateFrequencyMinValue;
                }

                // Example: "0" or "-5" gives 1 second, "90" gives 60 seconds, and "15" passes
                // through as 15 seconds.
                return ts > ValueUpdateFrequencyMaxValue ? ValueUpdateFrequencyMaxValue : ts;
            }
        }
    }

    
}
