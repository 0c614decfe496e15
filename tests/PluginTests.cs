using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using UnityEngine;
using WorldClock;
using Xunit;

namespace WorldClock.Tests
{
    // The plug-in hosted as the example hosts it. The stand-ins' statics are shared, so these tests
    // stay in one class and run one at a time.
    public sealed class PluginTests
    {
        private readonly StringWriter _log = new StringWriter();

        public PluginTests()
        {
            foreach (var font in Resources.FindObjectsOfTypeAll<Font>())
                UnityEngine.Object.DestroyImmediate(font);
            ConfigFile.Folder = Path.Combine(Path.GetTempPath(), "worldclock-tests", Guid.NewGuid().ToString("N"));
            Console.SetOut(_log);
            Program.SetUp(5, 0.25f, false);
        }

        private static string ConfigPath => Path.Combine(ConfigFile.Folder, WorldClockPlugin.PluginGuid + ".cfg");

        private static string Drawn => string.Join("\n", GUI.Drawn.Select(drawn => drawn.Text));

        /// <summary>
        /// The file must exist before Load, because the settings file is read when the plug-in's
        /// base constructor creates it.
        /// </summary>
        private static WorldClockPlugin Start(string settings)
        {
            Directory.CreateDirectory(ConfigFile.Folder);
            File.WriteAllText(ConfigPath, settings);
            var plugin = Program.Load();
            Program.Frame(plugin);
            return plugin;
        }

        /// <summary>
        /// Binding the same section and key returns the plug-in's own entry, so the default and
        /// description given here are ignored and the new value shows on the next frame.
        /// </summary>
        private static void SetDisplayFormat(WorldClockPlugin plugin, string format) =>
            plugin.Config.Bind("Display", "Display format", string.Empty, string.Empty).Value = format;

        [Fact]
        public void AwakeWritesTheDefaultsAndUsesAnEditedSetting()
        {
            Program.Load();
            string written = File.ReadAllText(ConfigPath);
            foreach (string setting in new[] { "Display format = " + ClockTextFormatter.DefaultTemplate,
                "Time format = HH:mm", "Horizontal position = 0.07", "Vertical position = 0",
                "Show font demo = False", "Sample text = Day 42 | 12:00" })
                Assert.Contains(setting, written);

            // A second plug-in reads the edited file, and at 0.25 of the day hh:mm tt gives 06:00
            // AM.
            File.WriteAllText(ConfigPath, written.Replace("Time format = HH:mm", "Time format = hh:mm tt"));
            Program.Frame(Program.Load());
            Assert.Contains("06:00 AM", Drawn);
        }

        [Fact]
        public void DrawsTheClockWithShadowsAtTheSetPlace()
        {
            var plugin = Start(string.Empty);
            var labels = GUI.Drawn;
            // Day, time and phase are three runs, each drawn as a shadow and then the label; the
            // shadow sits 2 pixels to the right with its colour tags removed.
            Assert.Equal(6, labels.Count);
            for (int index = 0; index < labels.Count; index += 2)
            {
                Assert.Equal(ClockTextFormatter.Shadow(labels[index + 1].Text), labels[index].Text);
                Assert.Equal(labels[index + 1].Rect.x + 2f, labels[index].Rect.x);
                Assert.Equal(0f, labels[index + 1].Rect.y);
            }
            Assert.Contains("Day 5", labels[1].Text);
            Assert.Contains("06:00", labels[3].Text);
            Assert.Contains("Dawn", labels[5].Text);
            float left = labels[1].Rect.x, right = labels[5].Rect.x + labels[5].Rect.width;
            Assert.True(left >= 0f);
            // The clock's centre lies within 2 pixels of 0.07 * 1920 = 134.4.
            Assert.InRange((left + right) / 2f, 0.07f * 1920f - 2f, 0.07f * 1920f + 2f);

            Player.m_localPlayer = null;
            Program.Frame(plugin);
            Assert.Empty(GUI.Drawn);

            Player.m_localPlayer = new Player();
            // Without the network object the clock is still drawn.
            ZNet.instance = null;
            Start("[Display]\nDisplay format = {time} {phase}\n");
            Assert.Contains("06:00", Drawn);
        }

        [Fact]
        public void BadFormatShowsInvalidAndLogsOnceUntilAGoodOne()
        {
            var plugin = Start("[Display]\nDisplay format = Day {days}\n");
            Program.Frame(plugin);
            // The invalid text and its shadow are drawn on each of the two frames, yet the error
            // is logged only once.
            Assert.Equal(2, GUI.Drawn.Count);
            Assert.All(GUI.Drawn, drawn => Assert.Equal("Invalid clock format", drawn.Text));
            Assert.Single(Regex.Matches(_log.ToString(), "Invalid WorldClock display or time format: Unknown placeholder '\\{days\\}'"));

            SetDisplayFormat(plugin, "{time}");
            Program.Frame(plugin);
            Assert.Contains("06:00", Drawn);
            Assert.DoesNotContain("Invalid", Drawn);
        }

        [Fact]
        public void DrawsNamedFontsAndReportsOneThatIsNotLoaded()
        {
            var plugin = Start("[Display]\nDisplay format = <font name=\"Norse\">{time}</font> {phase}\n");
            Assert.Contains(GUI.Drawn, drawn => drawn.Text.Contains("06:00") && drawn.Font == "Norse");
            Assert.Contains(GUI.Drawn, drawn => drawn.Text.Contains("Dawn") && drawn.Font == "Norsebold");

            // A missing font replaces the whole clock with one message that has no shadow, and the
            // message is logged once over two frames.
            SetDisplayFormat(plugin, "<font name=Missing>{time}</font>");
            Program.Frame(plugin);
            Program.Frame(plugin);
            Assert.Equal("WorldClock font unavailable: Missing", Assert.Single(GUI.Drawn).Text);
            Assert.Single(Regex.Matches(_log.ToString(), "font 'Missing' is not currently loaded"));
        }

        [Fact]
        public void FontDemoListsEveryLoadedFont()
        {
            var plugin = Start("[Font demo]\nShow font demo = true\nSample text = Sample\n");
            var texts = GUI.Drawn.Select(drawn => drawn.Text).ToList();
            int first = texts.IndexOf("AveriaSansLibre-Bold");
            // Loaded fonts are listed in name order with the default marked, and each name is
            // followed by the sample text drawn in that font.
            Assert.Equal(new[] { "AveriaSansLibre-Bold", "Sample", "Norse", "Sample", "Norsebold (default)", "Sample" },
                texts.Skip(first));
            Assert.Equal("Norse", GUI.Drawn[first + 3].Font);

            foreach (var font in Resources.FindObjectsOfTypeAll<Font>())
                UnityEngine.Object.DestroyImmediate(font);
            Program.Frame(plugin);
            Assert.Contains("No usable fonts are currently loaded.", Drawn);
        }

        [Fact]
        public void LinearColorSpaceReencodesDrawnColors()
        {
            QualitySettings.activeColorSpace = ColorSpace.Linear;
            Start(string.Empty);
            // In linear colour space the clock's colour is drawn as #FFC50080 rather than
            // #FF8E0080.
            Assert.Contains("<color=#FFC50080>", Drawn);
            Assert.DoesNotContain("#FF8E0080", Drawn);
        }
    }
}
