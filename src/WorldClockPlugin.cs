/*
 * Draws an in-game clock overlay from a configurable template and can also list the loaded fonts
 * on screen. Awake binds the settings. Each frame, Update passes the template, day fraction, time
 * format and day to ClockDisplayCache and publishes its text runs in _runs, or null when the
 * player, HUD or environment is not ready. OnGUI measures a runs list only when it is a new
 * instance, lays the strip out with ClockLayout and draws each run over a drop shadow. Fonts are
 * looked up again every five seconds, which clears both the measurement cache and the font demo
 * rows.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace WorldClock
{
    /// <summary>BepInEx entry point for the world clock HUD.</summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("valheim.exe")]
    public sealed class WorldClockPlugin : BaseUnityPlugin
    {
        public const string PluginName = "WorldClock";
        public const string PluginAuthor = "Jalrivia";
        public const string PluginGuid = "jalrivia.valheim.worldclock";
        public const string PluginVersion = "1.0.0";

        private ConfigEntry<float> _horizontalPosition;
        private ConfigEntry<float> _verticalPosition;
        private ConfigEntry<string> _displayFormat;
        private ConfigEntry<string> _timeFormat;
        /// <summary>
        /// Parses the template and produces the styled runs; Update reads its Runs, RequiresDay and
        /// Error after each call.
        /// </summary>
        private readonly ClockDisplayCache _displayCache = new ClockDisplayCache();
        private IReadOnlyList<(string FontName, string Text, bool TimeField, string Prefix, string Suffix)> _runs;
        /// <summary>
        /// The runs list that _measured was built from, compared by reference with _runs; setting
        /// it to null forces a new measurement on the next draw.
        /// </summary>
        private IReadOnlyList<(string FontName, string Text, bool TimeField, string Prefix, string Suffix)> _measuredRuns;
        /// <summary>
        /// Per-run draw data: Size is the natural text size, while Width is the horizontal advance,
        /// including any gap before the next run.
        /// </summary>
        private List<(GUIStyle Style, GUIStyle Shadow, string Text, string ShadowText, Vector2 Size, float Width)> _measured;
        private string _widthTimeFormat;
        private TimeWidthCandidates _timeCandidates;
        /// <summary>
        /// Widest time-field width per font and affix pair, reset whenever the time format changes.
        /// </summary>
        private readonly Dictionary<(Font Font, string Prefix, string Suffix), float> _timeWidths = new Dictionary<(Font Font, string Prefix, string Suffix), float>();
        private float _measuredWidth;
        private float _measuredHeight;
        private bool _formatErrorLogged;
        private bool _demoFontWarningLogged;
        private ConfigEntry<bool> _showFontDemo;
        private ConfigEntry<string> _fontDemoText;
        /// <summary>
        /// Font lookup ignores case, so a template font name matches whatever casing Unity reports;
        /// if several fonts share a name, the first one found is kept.
        /// </summary>
        private readonly Dictionary<string, Font> _fonts = new Dictionary<string, Font>(StringComparer.OrdinalIgnoreCase);
        private string _missingFont;
        /// <summary>
        /// Starts at zero, so the first OnGUI call loads the fonts before anything is measured.
        /// </summary>
        private float _nextFontRefresh;
        private Vector2 _demoScroll;
        private List<(string Name, string Sample, GUIStyle Style, float RowHeight, float NameHeight, float SampleHeight, float NameY, float SampleY)> _demoRows;
        private GUIStyle _demoNameStyle;
        private GUIStyle _demoHintStyle;
        private float _demoContentWidth;
        private float _demoContentHeight;
        private string _demoSample;
        private (float NameWidth, float SampleX, float SampleWidth) _demoColumns;
        private GUIStyle _clockStyle;
        private GUIStyle _shadowStyle;

        private void Awake()
        {
            _displayFormat = Config.Bind(
                "Display",
                "Display format",
                ClockTextFormatter.DefaultTemplate,
                "Whole clock template. Use {time}, {day}, and {phase}. Style with <b> and <font name=\"Norse\" size=24 color=#FFFFFF>.");
            _timeFormat = Config.Bind(
                "Display",
                "Time format",
                "HH:mm",
                "A .NET custom date and time format string.");
            _horizontalPosition = Config.Bind(
                "Display",
                "Horizontal position",
                0.07f,
                new ConfigDescription(
                    "Horizontal center of the clock as a fraction of screen width: 0 = left edge, 0.5 = center, 1 = right edge.",
                    new AcceptableValueRange<float>(0.0f, 1.0f)));
            _verticalPosition = Config.Bind(
                "Display",
                "Vertical position",
                0.0f,
                new ConfigDescription(
                    "Top edge of the clock, as a fraction of screen height.",
                    new AcceptableValueRange<float>(0.0f, 1.0f)));
            _showFontDemo = Config.Bind(
                "Font demo", "Show font demo", false,
                "Display all currently available fonts on screen, one per row. Open the game menu to use the mouse wheel over the list.");
            _fontDemoText = Config.Bind(
                "Font demo", "Sample text", "Day 42 | 12:00",
                "Text shown after each font name in the sampler.");

            Logger.LogInfo($"{PluginName} {PluginVersion} loaded. Active color space: {QualitySettings.activeColorSpace}.");
        }

        private void Update()
        {
            // The template is applied before the readiness check so that RequiresDay reflects the
            // current setting when deciding whether ZNet must exist.
            _displayCache.SetTemplate(_displayFormat.Value);
            if (Player.m_localPlayer == null || Hud.instance == null || EnvMan.instance == null
                || (_displayCache.RequiresDay && ZNet.instance == null))
            {
                // A null _runs hides the clock; OnGUI may then show only the font demo.
                _runs = null;
                return;
            }

            // The day is read only when the template uses it; otherwise 0 is passed.
            var day = _displayCache.RequiresDay ? EnvMan.instance.GetDay() : 0;
            _displayCache.Update(
                EnvMan.instance.GetDayFraction(),
                _timeFormat.Value,
                day,
                QualitySettings.activeColorSpace == ColorSpace.Linear);
            _runs = _displayCache.Runs;
            // A format error is logged once and then held back until a frame succeeds, so a later
            // error is reported again.
            if (_displayCache.Error == null)
            {
                _formatErrorLogged = false;
                return;
            }
            if (!_formatErrorLogged)
            {
                Logger.LogError("Invalid WorldClock display or time format: " + _displayCache.Error);
                _formatErrorLogged = true;
            }
        }

        private void OnGUI()
        {
            // Nothing is drawn when there is no clock and the demo is either off or the player is
            // not in game.
            if (_runs == null && (!_showFontDemo.Value || Player.m_localPlayer == null || Hud.instance == null))
            {
                return;
            }

            // Global GUI tints are saved and restored in finally, so other OnGUI code cannot tint
            // the overlay and the overlay's white leaks nowhere, even if drawing throws.
            var color = GUI.color;
            var contentColor = GUI.contentColor;
            try
            {
                GUI.color = Color.white;
                GUI.contentColor = Color.white;
                DrawOverlay();
            }
            finally
            {
                GUI.color = color;
                GUI.contentColor = contentColor;
            }
        }

        private void DrawOverlay()
        {
            EnsureStyles();
            if (Time.unscaledTime >= _nextFontRefresh) RefreshFonts();
            if (_runs == null)
            {
                DrawFontDemo();
                return;
            }
            // A Unity font that has been destroyed compares equal to null, so any unloaded font
            // forces the runs to be measured again.
            if (_measured != null)
                foreach (var entry in _measured) if (entry.Style.font == null) { _measuredRuns = null; break; }
            if (!ReferenceEquals(_measuredRuns, _runs))
            {
                var measured = new List<(GUIStyle, GUIStyle, string, string, Vector2, float)>();
                float totalWidth = 0.0f, maxHeight = 0.0f;
                for (var i = 0; i < _runs.Count; i++)
                {
                    var run = _runs[i];
                    var style = new GUIStyle(_clockStyle);
                    var effectiveFont = FontCatalog.EffectiveName(run.FontName);
                    // On a missing font, the clock is replaced by a warning label and nothing is
                    // cached, so measurement is retried every frame; the log warning is written
                    // once per name until a successful draw clears _missingFont.
                    if (!_fonts.TryGetValue(effectiveFont, out var font) || font == null)
                    {
                        if (_missingFont != effectiveFont)
                        {
                            Logger.LogWarning($"WorldClock font '{effectiveFont}' is not currently loaded. Check the font demo or choose another font.");
                            _missingFont = effectiveFont;
                        }
                        GUI.Label(new Rect(0f, 0f, Screen.width, 30f), "WorldClock font unavailable: " + effectiveFont, _clockStyle);
                        if (_showFontDemo.Value) DrawFontDemo();
                        return;
                    }
                    style.font = font;
                    var size = style.CalcSize(new GUIContent(run.Text));
                    var shadowStyle = new GUIStyle(style);
                    shadowStyle.normal.textColor = _shadowStyle.normal.textColor;
                    // Time fields use a cached widest-value width, so the strip does not shift as
                    // digits change.
                    var actualWidth = run.TimeField
                        ? TimeWidth(style, font, run.Prefix, run.Suffix, size.x)
                        : size.x;
                    // Adjacent runs in the same font, compared without case, join with no gap;
                    // otherwise a 4px gap follows. Example: A (font X, 50), B (font X, 30), C
                    // (font Y, 20) give advances 50, 34 and 24, a total of 108.
                    var sameRun = i != _runs.Count - 1
                        && string.Equals(run.FontName, _runs[i + 1].FontName, StringComparison.OrdinalIgnoreCase);
                    var advance = actualWidth + (sameRun ? 0.0f : 4.0f);
                    measured.Add((style, shadowStyle, run.Text, ClockTextFormatter.Shadow(run.Text), size, advance));
                    totalWidth += advance;
                    maxHeight = Mathf.Max(maxHeight, size.y);
                }
                _measured = measured;
                _measuredRuns = _runs;
                _measuredWidth = totalWidth;
                _measuredHeight = maxHeight;
            }
            _missingFont = null;
            (float labelWidth, float labelHeight) = ClockLayout.LabelSize(
                Screen.width, Screen.height, _measuredWidth, _measuredHeight);
            var labelX = ClockLayout.HorizontalOffset(Screen.width, labelWidth, _horizontalPosition.Value);
            // The top edge is clamped to keep the label on screen. Example: height 1080, label 40,
            // position 1.0 gives 1080, clamped to 1040. Max keeps the range valid when the label
            // is taller than the screen.
            var labelY = Mathf.Clamp(
                _verticalPosition.Value * Screen.height,
                0.0f,
                Mathf.Max(0.0f, Screen.height - labelHeight));

            GUI.BeginGroup(new Rect(labelX, labelY, labelWidth, labelHeight));
            // If the label box is wider than the measured strip, the runs are centred inside it.
            var x = Mathf.Max(0.0f, (labelWidth - _measuredWidth) / 2.0f);
            foreach (var entry in _measured)
            {
                // Each rect is 4px wider than its text and 2px shorter than the label, leaving
                // room for the shadow drawn first at a +2,+2 offset, so the text sits on top.
                var drawRect = new Rect(x, 0.0f, entry.Size.x + 4.0f, labelHeight - 2.0f);
                GUI.Label(new Rect(drawRect.x + 2.0f, drawRect.y + 2.0f, drawRect.width, drawRect.height),
                    entry.ShadowText, entry.Shadow);
                GUI.Label(drawRect, entry.Text, entry.Style);
                x += entry.Width;
            }
            GUI.EndGroup();
            if (_showFontDemo.Value) DrawFontDemo();
        }

        /// <summary>
        /// Measures every candidate time string from TimeWidthCandidates with this run's prefix and
        /// suffix, keeps the widest rounded up, and caches it per font and affixes.
        /// ClockLayout.TimeAdvance then combines it with the run's real width.
        /// </summary>
        private float TimeWidth(GUIStyle style, Font font, string prefix, string suffix, float actualWidth)
        {
            var format = _timeFormat.Value;
            // A changed time format yields different candidates, so the widths measured for the
            // old format are discarded.
            if (_timeCandidates == null || _widthTimeFormat != format)
            {
                _timeCandidates = new TimeWidthCandidates(format);
                _widthTimeFormat = format;
                _timeWidths.Clear();
            }
            var key = (Font: font, Prefix: prefix, Suffix: suffix);
            if (!_timeWidths.TryGetValue(key, out var width))
            {
                width = _timeCandidates.Measure(value => style.CalcSize(new GUIContent(prefix + value + suffix)).x);
                width = Mathf.Ceil(width);
                _timeWidths.Add(key, width);
            }
            return ClockLayout.TimeAdvance(width, actualWidth);
        }

        private void EnsureStyles()
        {
            if (_clockStyle != null)
            {
                return;
            }

            // Built lazily on first draw because GUI.skin is only usable inside OnGUI. Rich text
            // lets the run markup render, and zero padding keeps CalcSize results equal to the
            // drawn size.
            _clockStyle = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleLeft,
                fontSize = FontCatalog.DefaultSize,
                richText = true,
                wordWrap = false,
                fixedWidth = 0.0f,
                fixedHeight = 0.0f,
                padding = new RectOffset()
            };
            _clockStyle.normal.textColor = Color.white;
            _shadowStyle = new GUIStyle(_clockStyle);
            // The shadow copies the clock style, with a black colour at 80% opacity.
            _shadowStyle.normal.textColor = new Color(0.0f, 0.0f, 0.0f, 0.8f);
        }

        /// <summary>
        /// Clearing _measuredRuns and _demoRows makes both the clock and the demo rebuild against
        /// the new font set.
        /// </summary>
        private void RefreshFonts()
        {
            _measuredRuns = null;
            _demoRows = null;
            _fonts.Clear();
            // FindObjectsOfTypeAll also returns loaded fonts that no scene object uses; names
            // failing FontCatalog.IsValidName are skipped.
            foreach (var font in Resources.FindObjectsOfTypeAll<Font>())
            {
                if (font != null && FontCatalog.IsValidName(font.name) && !_fonts.ContainsKey(font.name))
                {
                    _fonts.Add(font.name, font);
                }
            }
            // Uses unscaled time, so the five-second refresh keeps running while game time is
            // paused or scaled.
            _nextFontRefresh = Time.unscaledTime + 5.0f;
        }

        private void DrawFontDemo()
        {
            // The panel spans 90% of the screen width and 65% of its height, with its top at 20%;
            // the list leaves a 44px header for the hint, and the content is 20px narrower to
            // leave room for the scrollbar.
            var panelWidth = Mathf.Max(1f, Screen.width * 0.9f);
            var panelHeight = Mathf.Max(1f, Screen.height * 0.65f);
            var panel = new Rect((Screen.width - panelWidth) / 2f, Screen.height * 0.2f,
                panelWidth, panelHeight);
            var listRect = new Rect(panel.x + 4f, panel.y + 44f, Mathf.Max(1f, panel.width - 8f),
                Mathf.Max(1f, panel.height - 48f));
            var contentWidth = Mathf.Max(1f, listRect.width - 20f);
            if (_demoRows != null)
                foreach (var r in _demoRows) if (r.Style.font == null) { _demoRows = null; break; }
            // Rows are rebuilt after a font refresh, when a row font is destroyed, when the width
            // changes, or when the sample text is edited.
            if (_demoRows == null || _demoContentWidth != contentWidth || _demoSample != _fontDemoText.Value)
            {
                var nameStyle = new GUIStyle(_clockStyle)
                {
                    fontSize = 18,
                    richText = false,
                    wordWrap = true,
                    alignment = TextAnchor.UpperLeft
                };
                // Names use the catalog's label font when it is loaded, and the skin font
                // otherwise; the warning repeats only after that font has been found and lost
                // again.
                if (_fonts.TryGetValue(FontCatalog.DemoLabelName, out var labelFont) && labelFont != null)
                {
                    nameStyle.font = labelFont;
                    _demoFontWarningLogged = false;
                }
                else if (!_demoFontWarningLogged)
                {
                    Logger.LogWarning("WorldClock font demo label font 'AveriaSansLibre-Bold' is not currently loaded; using the Unity GUI label font.");
                    _demoFontWarningLogged = true;
                }
                var longestName = 0f;
                // Only names whose font is still alive are listed, and the same list drives both
                // the column sizing and the rows.
                var names = FontCatalog.AvailableNames(_fonts.Keys, name => _fonts[name] != null);
                foreach (var name in names)
                    longestName = Mathf.Max(longestName,
                        nameStyle.CalcSize(new GUIContent(FontCatalog.DisplayName(name))).x);
                (float NameWidth, float SampleX, float SampleWidth) columns =
                    ClockLayout.FontDemoColumns(contentWidth, longestName);
                var rows = new List<(string, string, GUIStyle, float, float, float, float, float)>();
                float totalHeight = 0.0f;
                foreach (var name in names)
                {
                    var rowStyle = new GUIStyle(nameStyle) { font = _fonts[name] };
                    var sample = _fontDemoText.Value;
                    var label = FontCatalog.DisplayName(name);
                    // Each height is at least one line tall, wraps within its column width and is
                    // rounded up; the taller of name and sample sets the row layout.
                    var nameHeight = Mathf.Ceil(Mathf.Max(nameStyle.lineHeight,
                        nameStyle.CalcHeight(new GUIContent(label), Mathf.Max(1f, columns.NameWidth))));
                    var sampleHeight = Mathf.Ceil(Mathf.Max(rowStyle.lineHeight,
                        rowStyle.CalcHeight(new GUIContent(sample), Mathf.Max(1f, columns.SampleWidth))));
                    (float RowHeight, float NameY, float SampleY) row =
                        ClockLayout.FontDemoRow(nameHeight, sampleHeight);
                    rows.Add((label, sample, rowStyle, row.RowHeight, nameHeight, sampleHeight, row.NameY,
                        row.SampleY));
                    // The 2px row spacing must match the step in the draw loop below, or the
                    // scroll content height would not fit the rows.
                    totalHeight += row.RowHeight + 2f;
                }
                _demoNameStyle = nameStyle;
                _demoHintStyle = new GUIStyle(nameStyle) { fontSize = 14 };
                _demoColumns = columns;
                _demoRows = rows;
                _demoContentHeight = totalHeight;
                _demoContentWidth = contentWidth;
                _demoSample = _fontDemoText.Value;
            }

            GUI.Box(panel, string.Empty);
            GUI.Label(new Rect(panel.x + 8f, panel.y + 4f, Mathf.Max(1f, panel.width - 16f), 38f),
                "Font demo: open the game menu (Esc), then use the mouse wheel over the list to scroll.",
                _demoHintStyle);
            // With no usable fonts, a message replaces the scroll view.
            if (_demoRows.Count == 0)
            {
                GUI.Label(listRect, "No usable fonts are currently loaded.", _demoNameStyle);
                return;
            }

            // The scroll offset is kept in _demoScroll between frames; the content rect uses the
            // height cached with the rows.
            _demoScroll = GUI.BeginScrollView(listRect, _demoScroll,
                new Rect(0.0f, 0.0f, contentWidth, _demoContentHeight));
            float y = 0.0f;
            foreach (var row in _demoRows)
            {
                // Each row is drawn in its own group, so NameY and SampleY are relative to the
                // row's top.
                GUI.BeginGroup(new Rect(0f, y, contentWidth, row.RowHeight));
                GUI.Label(new Rect(0f, row.NameY, _demoColumns.NameWidth, row.NameHeight),
                    row.Name, _demoNameStyle);
                GUI.Label(new Rect(_demoColumns.SampleX, row.SampleY,
                    _demoColumns.SampleWidth, row.SampleHeight),
                    row.Sample, row.Style);
                GUI.EndGroup();
                y += row.RowHeight + 2f;
            }
            GUI.EndScrollView();
        }
    }
}
