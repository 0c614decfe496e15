using System;
using Xunit;

namespace WorldClock.Tests
{
    public sealed class ClockTextFormatterTests
    {
        [Fact]
        public void PlaceholdersAreReplacedOnceIgnoringCase()
        {
            // Each placeholder is replaced once, in any case, so the time value "{day}" stays
            // literal instead of being read as a second placeholder.
            Assert.Equal("{day} 3 Dawn", ClockTextFormatter.Format("{TIME} {Day} {phase}", "{day}", 3, "Dawn"));
            Assert.True(ClockTextFormatter.RequiresDay("x {DAY}"));
            Assert.False(ClockTextFormatter.RequiresDay("{time}"));
            Assert.False(ClockTextFormatter.RequiresDay(null));
        }

        [Theory]
        [InlineData(" ")]
        [InlineData("{hour}")]
        [InlineData("<worldclocktime>")]
        [InlineData("<font>x</font>")]
        [InlineData("<font weight=2>x</font>")]
        [InlineData("<font size=0>x</font>")]
        [InlineData("<font size=12 size=13>x</font>")]
        [InlineData("<font color=red>x</font>")]
        [InlineData("<font name=\"a'b\">x</font>")]
        [InlineData("x</font>")]
        [InlineData("<font size=12>x")]
        [InlineData("<font size=12>x</font><font")]
        public void BadTemplatesAreRejected(string template)
        {
            Assert.Throws<FormatException>(() => ClockTextFormatter.Format(template, "06:00", 1, "Dawn"));
        }

        [Fact]
        public void FontTagsBecomeNestedSizeColorAndFontMarkers()
        {
            // Markers nest font outside size outside colour, and size 024 is written as 24. An
            // inner tag naming the same font adds nothing, and closing the outer tag emits a bare
            // font marker that returns to the default.
            Assert.Equal("<worldclockfont=Norse><size=24><color=#112233>ab</color></size><worldclockfont>c",
                ClockTextFormatter.Format(
                    "<font name=Norse size=024 color='#112233'>a<font name=\"Norse\">b</font></font>c",
                    "06:00", 1, "Dawn"));
        }

        [Fact]
        public void TimeIsMarkedOnlyOutsideTags()
        {
            // With the last argument true, the time in the text is wrapped in time markers, but
            // the copy substituted inside the colour attribute is left bare.
            Assert.Equal("<color=#112233><worldclocktime>#112233<worldclocktime=end></color>",
                ClockTextFormatter.Format("<font color={time}>{time}</font>", "#112233", 1, "Dawn", true));
        }

        [Fact]
        public void DisplayRunsSplitAtFontAndTimeMarkersKeepingTheirTags()
        {
            string formatted = ClockTextFormatter.Format(
                "<b>Day {day} <font name=Norse>{time}</font></b> {phase}", "06:00", 5, "Dawn", true);
            var runs = ClockTextFormatter.SplitDisplayRuns(formatted);
            // Each run holds its font, text, whether it is the time, the tags it reopens at its
            // start and the closing tags appended at its end, so each run's text is balanced on
            // its own.
            Assert.Equal(new (string, string, bool, string, string)[]
            {
                (null, "<b>Day 5 </b>", false, "", "</b>"),
                ("Norse", "<b>06:00</b>", true, "<b>", "</b>"),
                (null, "<b></b> Dawn", false, "<b>", ""),
            }, runs);
            Assert.Throws<FormatException>(() => ClockTextFormatter.SplitDisplayRuns("<b><i>x</b></i>"));
            Assert.Throws<FormatException>(() => ClockTextFormatter.SplitDisplayRuns("<b>x"));
        }

        [Fact]
        public void ColorsAreReencodedForLinearRenderingAndDroppedFromShadows()
        {
            string text = "<color=#80FF0040>x</color><color=#000000>y</color>";
            // Only the colour channels change: red 0x80 becomes 0xBC, while 0xFF, 0x00 and the
            // alpha 0x40 stay as they are.
            Assert.Equal("<color=#BCFF0040>x</color><color=#000000>y</color>",
                ClockTextFormatter.PrepareColorsForRendering(text, true));
            Assert.Same(text, ClockTextFormatter.PrepareColorsForRendering(text, false));
            Assert.Equal("x<b>y</b>", ClockTextFormatter.Shadow("<color=#80FF0040>x</color><b>y</b>"));
        }
    }
}
