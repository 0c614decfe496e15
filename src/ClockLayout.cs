using System;

namespace WorldClock
{
    // Pure placement formulas used by the HUD.
    internal static class ClockLayout
    {
        // Center-based position, clamped by the label's left and right edges.
        internal static float HorizontalOffset(float screenWidth, float labelWidth,
            float position)
        {
            // Example: a screen 1000 wide, a label 200 wide and position 0.5 give 400, centering
            // the label.
            float raw = position * screenWidth - (labelWidth / 2f);
            // Clamps to [0, screenWidth - labelWidth]; if the label is wider than the screen the
            // upper bound is negative and the result is 0.
            return Math.Max(0f, Math.Min(raw, screenWidth - labelWidth));
        }

        internal static (float Width, float Height) LabelSize(float screenWidth, float screenHeight,
            float textWidth, float textHeight)
        {
            // Adds 4 of horizontal and 8 of vertical padding, but never exceeds the screen.
            return (Math.Min(screenWidth, textWidth + 4f),
                Math.Min(screenHeight, textHeight + 8f));
        }

        // Friendly live updates cannot shorten the row once a longer variable field appears.
        internal static float TimeAdvance(float maximumWidth, float actualWidth)
        {
            // Example: a widest candidate of 50 and an actual 42 give an advance of 48.
            return Math.Max(0f, Math.Max(maximumWidth, actualWidth) - 2f);
        }

        // The narrower column follows its actual contents instead of reserving equal halves.
        internal static (float NameWidth, float SampleX, float SampleWidth)
            FontDemoColumns(float availableWidth, float maximumNameWidth)
        {
            float width = Math.Max(1f, availableWidth);
            // Example: an available width of 100 gives a splitter of 10, and a name column of at
            // most 45.
            float splitterWidth = Math.Min(16f, width / 10f);
            float nameWidth = Math.Min(Math.Max(0f, maximumNameWidth),
                (width - splitterWidth) / 2f);
            float sampleX = nameWidth + splitterWidth;
            return (nameWidth, sampleX, width - sampleX);
        }

        // Give every sample one shared, centered text band and an independent vertical track.
        internal static (float RowHeight, float NameY, float SampleY)
            FontDemoRow(float nameHeight, float sampleHeight)
        {
            float nameBand = Math.Max(0f, nameHeight);
            float sampleBand = Math.Max(0f, sampleHeight);
            float rowHeight = Math.Max(30f,
                (float)Math.Ceiling(Math.Max(nameBand, sampleBand)) + 8f);
            return (rowHeight, (rowHeight - nameBand) / 2f, (rowHeight - sampleBand) / 2f);
        }
    }
}
