/*
 * Checks how a fraction of the day becomes seconds, a formatted time and a phase name. It also
 * checks which inputs are rejected and how the time-width candidates are measured.
 */
using System;
using Xunit;

namespace WorldClock.Tests
{
    public sealed class ClockTimeTests
    {
        /// <summary>
        /// Each phase starts exactly on its hour, so one second before 04:00 still counts as late
        /// night.
        /// </summary>
        [Theory]
        [InlineData(4 * 3600 - 1, "Late night")]
        [InlineData(4 * 3600, "Before dawn")]
        [InlineData(6 * 3600, "Dawn")]
        [InlineData(8 * 3600, "Morning")]
        [InlineData(12 * 3600, "Midday")]
        [InlineData(14 * 3600, "Afternoon")]
        [InlineData(17 * 3600, "Evening")]
        [InlineData(20 * 3600, "Night")]
        public void PhasesChangeAtTheirHours(int seconds, string phase)
        {
            Assert.Equal(phase, ClockTimeFormatter.FormatSeconds(seconds, "HH:mm").Phase);
        }

        [Fact]
        public void OnlyTheFractionOfTheDayCounts()
        {
            // Whole days are dropped: 1.25 and -0.75 both land on 0.25, which is 21,600 seconds or
            // 06:00:00. 0.99999 gives 86,399.1, which is cut down to 86,399 rather than wrapping
            // to the next day.
            Assert.Equal(("06:00:00", "Dawn"), ClockTimeFormatter.Format(1.25f, "HH:mm:ss"));
            Assert.Equal(21_600, ClockTimeFormatter.SecondsIntoDay(-0.75f));
            Assert.Equal(86_399, ClockTimeFormatter.SecondsIntoDay(0.99999f));
        }

        [Fact]
        public void BadInputIsRejected()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => ClockTimeFormatter.SecondsIntoDay(float.NaN));
            Assert.Throws<FormatException>(() => ClockTimeFormatter.FormatSeconds(0, " "));
            Assert.Throws<FormatException>(() => ClockTimeFormatter.FormatSeconds(0, "%"));
        }

        [Fact]
        public void CandidatesCoverEveryDistinctTimeOfTheDay()
        {
            int calls = 0;
            // HH:mm has 1,440 distinct values, one per minute, and each is measured once; the
            // widest width is returned, and widths that are all negative give 0.
            float widest = new TimeWidthCandidates("HH:mm").Measure(value =>
            {
                calls++;
                return value == "23:59" ? 5f : 1f;
            });
            Assert.Equal((5f, 1440), (widest, calls));
            Assert.Equal(0f, new TimeWidthCandidates("HH").Measure(value => -1f));
        }
    }
}
