/*
 * Formats every second of a day with the given format, keeps each distinct string once, and
 * returns the widest by the caller's measure, so the width budget covers every shown time; HH:mm,
 * for example, yields 1440 strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WorldClock
{
    // Keeps the layout budget independent from the Unity measurement component.
    internal sealed class TimeWidthCandidates
    {
        private readonly HashSet<string> _values = new HashSet<string>(StringComparer.Ordinal);

        internal TimeWidthCandidates(string format)
        {
            for (int second = 0; second < ClockTimeFormatter.SecondsPerDay; second++)
            {
                _values.Add(DateTime.MinValue.AddSeconds(second)
                    .ToString(format, CultureInfo.InvariantCulture));
            }
        }

        internal float Measure(Func<string, float> measure)
        {
            float width = 0f;
            foreach (var value in _values)
                width = Math.Max(width, measure(value));
            return width;
        }
    }
}
