/*
 * Checks the clock's placement arithmetic, the font demo's column and row sizes, and the font
 * catalogue's name checks, default marking and ordering.
 */
using System;
using Xunit;

namespace WorldClock.Tests
{
    public sealed class LayoutAndFontTests
    {
        [Fact]
        public void PlacementIsClampedToTheScreen()
        {
            // The label is centred on the screen fraction and kept on screen: 0.5 * 1000 - 200 / 2
            // = 400, a right-hand position is held at 1000 - 200 = 800, and a label wider than the
            // screen sits at 0.
            Assert.Equal(400f, ClockLayout.HorizontalOffset(1000f, 200f, 0.5f));
            Assert.Equal(800f, ClockLayout.HorizontalOffset(1000f, 200f, 1f));
            Assert.Equal(0f, ClockLayout.HorizontalOffset(100f, 200f, 0.5f));
            Assert.Equal((100f, 18f), ClockLayout.LabelSize(100f, 50f, 200f, 10f));
            Assert.Equal(48f, ClockLayout.TimeAdvance(50f, 42f));
            Assert.Equal(58f, ClockLayout.TimeAdvance(40f, 60f));
            Assert.Equal(0f, ClockLayout.TimeAdvance(0f, 1f));
        }

        [Fact]
        public void FontDemoColumnsAndRowsFollowTheirContents()
        {
            Assert.Equal((45f, 55f, 45f), ClockLayout.FontDemoColumns(100f, 80f));
            Assert.Equal((20f, 30f, 70f), ClockLayout.FontDemoColumns(100f, 20f));
            Assert.Equal((48f, 19f, 4f), ClockLayout.FontDemoRow(10f, 40f));
            Assert.Equal((30f, 15f, 15f), ClockLayout.FontDemoRow(-5f, 0f));
        }

        [Fact]
        public void FontNamesAreCheckedSortedAndTheDefaultMarked()
        {
            Assert.True(FontCatalog.IsValidName("Averia Sans"));
            Assert.False(FontCatalog.IsValidName("a<b"));
            Assert.False(FontCatalog.IsValidName(" "));
            // No setting means Norsebold, and the default is recognised whatever its case while
            // keeping the given spelling. The list comes back sorted, without the quoted name or
            // the one the filter rejects.
            Assert.Equal("Norsebold", FontCatalog.EffectiveName(null));
            Assert.Equal("norsebold (default)", FontCatalog.DisplayName("norsebold"));
            Assert.Equal("Norse", FontCatalog.DisplayName("Norse"));
            Assert.Equal(new[] { "A", "b" },
                FontCatalog.AvailableNames(new[] { "b", "\"q\"", "c", "A" }, name => name != "c"));
        }
    }
}
