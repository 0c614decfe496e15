/*
 * Checks that the display cache keeps its run list while the shown text stays the same and
 * rebuilds it when the minute changes. It also checks that an error yields a single invalid-format
 * run with a message, which lasts until the template and time format are good again.
 */
using Xunit;

namespace WorldClock.Tests
{
    public sealed class ClockDisplayCacheTests
    {
        /// <summary>
        /// One second as a fraction of the day, so 60 * Second moves the clock on by a minute.
        /// </summary>
        private const float Second = 1f / ClockTimeFormatter.SecondsPerDay;

        [Fact]
        public void RunsStayTheSameWhileNothingVisibleChanges()
        {
            var cache = new ClockDisplayCache();
            cache.SetTemplate(ClockTextFormatter.DefaultTemplate);
            cache.Update(0.25f, "HH:mm", 5, false);
            var runs = cache.Runs;
            Assert.Contains(runs, run => run.TimeField && run.Text.Contains("06:00"));

            cache.SetTemplate(ClockTextFormatter.DefaultTemplate);
            cache.Update(0.25f + 30 * Second, "HH:mm", 5, false);
            // At 0.25 plus 30 seconds HH:mm still reads 06:00, so the same list instance comes
            // back even after SetTemplate is given the same template again.
            Assert.Same(runs, cache.Runs);

            cache.Update(0.25f + 60 * Second, "HH:mm", 5, false);
            Assert.NotSame(runs, cache.Runs);
            Assert.Contains(cache.Runs, run => run.Text.Contains("06:01"));
        }

        [Fact]
        public void AnErrorShowsTheInvalidRunUntilAGoodFormat()
        {
            var cache = new ClockDisplayCache();
            cache.SetTemplate("{nope}");
            cache.Update(0.25f, "HH:mm", 5, false);
            Assert.Equal(((string)null, "Invalid clock format", false, "", ""), Assert.Single(cache.Runs));
            Assert.Contains("Unknown placeholder", cache.Error);

            cache.SetTemplate("{time}");
            cache.Update(0.25f, "HH:mm", 5, false);
            Assert.Null(cache.Error);
            Assert.Equal("06:00", Assert.Single(cache.Runs).Text);

            // A blank time format is rejected with its own message even though the template is
            // good.
            cache.Update(0.25f, " ", 5, false);
            Assert.Equal("The time format cannot be empty.", cache.Error);
        }
    }
}
