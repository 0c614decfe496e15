/*
 * Turns a day fraction into whole seconds into the day, then formats them with a .NET custom
 * date-time format and picks a phase name from the hour.
 */
using System;
using System.Globalization;

namespace WorldClock
{
    // Converts only Valheim's day fraction into a clock string and phase name.
    internal static class ClockTimeFormatter
    {
        internal static (string Time, string Phase) Format(float dayFraction, string timeFormat)
        {
            return FormatSeconds(SecondsIntoDay(dayFraction), timeFormat);
        }

        internal static int SecondsIntoDay(float dayFraction)
        {
            if (float.IsNaN(dayFraction) || float.IsInfinity(dayFraction))
                throw new ArgumentOutOfRangeException(nameof(dayFraction),
                    "The day fraction must be finite.");

            // Only the fractional part counts, so 1.5 gives 43200, and -0.25 wraps to 0.75, giving
            // 64800; the result runs from 0 to 86399.
            return (int)Math.Floor((dayFraction - Math.Floor(dayFraction)) * SecondsPerDay);
        }

        internal static (string Time, string Phase) FormatSeconds(int secondsIntoDay,
            string timeFormat)
        {
            if (string.IsNullOrWhiteSpace(timeFormat))
                throw new FormatException("The time format cannot be empty.");

            int hour = secondsIntoDay / 3_600;
            // Adding the seconds to DateTime.MinValue yields a time on the first day, so a format
            // like HH:mm:ss shows the clock; an invalid format throws FormatException.
            var elapsed = DateTime.MinValue.AddSeconds(secondsIntoDay);
            string time = elapsed.ToString(timeFormat, CultureInfo.InvariantCulture);
            string phase =
                hour < 4 ? "Late night" :
                hour < 6 ? "Before dawn" :
                hour < 8 ? "Dawn" :
                hour < 12 ? "Morning" :
                hour < 14 ? "Midday" :
                hour < 17 ? "Afternoon" :
                hour < 20 ? "Evening" :
                "Night";
            return (time, phase);
        }

        internal const int SecondsPerDay = 86_400;
    }
}
