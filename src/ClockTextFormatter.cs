/*
 * Turns a user display template into rich text and then into font runs. Format substitutes
 * placeholders, wraps a {time} that sits outside any tag in time markers, and rewrites each <font>
 * tag into size and color tags plus font markers. A stack tracks the font in effect, so a closing
 * tag restores the enclosing font. PrepareColorsForRendering can then re-encode hex colors, and
 * SplitDisplayRuns cuts the result at the markers into runs that each carry balanced tags.
 * Template problems are reported by throwing FormatException with a readable message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace WorldClock
{
    // Placeholders are substituted in a single pass, so substituted values are never re-read as placeholders.
    // Every format change is a balanced span. Non-enclosing markers identify the font
    // and the time value, allowing the display text to be split into five-tuple runs.
    // <worldclockfont=Name> applies a loaded font; <worldclockfont> restores the HUD font.
    internal static class ClockTextFormatter
    {
        /// <summary>
        /// Uses only the font attributes Format accepts; its eight-digit colors carry an alpha
        /// byte, which PrepareColorsForRendering passes through unchanged.
        /// </summary>
        internal const string DefaultTemplate =
            "<b><font size=24 color=#FF8E0080>" +
                "Day {day} <font size=18 color=#B4B4B480>|</font> " +
                "{time} <font size=18 color=#B4B4B480>|</font> {phase}" +
            "</font></b>";

        /// <summary>
        /// Only letters inside braces match, so a group such as {1} or { day } stays literal text
        /// instead of raising an error.
        /// </summary>
        private static readonly Regex _placeholder =
            new Regex(@"\{([a-z]+)\}", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        private static readonly Regex _fontTag = new Regex(@"</?font\b[^>]*>",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// \G anchors each match at the current position, so attributes must follow one another
        /// with only whitespace between them, and any other text makes the match fail.
        /// </summary>
        private static readonly Regex _attribute = new Regex(
            "\\G\\s+(size|color|name)\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s\"']+))",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        private static readonly Regex _hexColor = new Regex(@"^#(?:[0-9a-f]{6}|[0-9a-f]{8})$",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        private static readonly Regex _colorTag = new Regex(@"</?color(?:\s*=\s*[^>]*)?>",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures the tag opening, the six RGB digits, an optional alpha pair and the closing
        /// bracket, so only the RGB digits are rewritten.
        /// </summary>
        private static readonly Regex _hexColorTag = new Regex(
            @"(<color=)#([0-9a-f]{6})([0-9a-f]{2})?(>)",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        private static readonly Regex _runTokens = new Regex(
            @"<worldclockfont(?:=([^>]*))?>|<worldclocktime(?:=end)?>|</?(?:b|i|size|color)(?:=[^>]*)?>",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        internal static bool RequiresDay(string template)
        {
            return template != null && Regex.IsMatch(template, @"\{day\}",
                RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        internal static string Format(string template, string time, int day, string phase,
            bool markTime = false)
        {
            if (string.IsNullOrWhiteSpace(template))
                throw new FormatException("The display format cannot be empty.");
            // These markers are emitted only by this method; rejecting them in the template keeps
            // run boundaries from being placed by hand.
            if (template.IndexOf("<worldclockfont", StringComparison.OrdinalIgnoreCase) >= 0 ||
                template.IndexOf("<worldclocktime", StringComparison.OrdinalIgnoreCase) >= 0)
                throw new FormatException("The display format contains a reserved tag.");

            string formatted = _placeholder.Replace(template, match =>
            {
                switch (match.Groups[1].Value.ToLowerInvariant())
                {
                    case "time":
                        if (markTime)
                        {
                            // The nearest '<' and '>' before the placeholder show whether it sits
                            // inside a tag: in <font name={time}> the '<' comes after every
                            // earlier '>', so the value goes in bare. When neither character
                            // exists, both indexes are -1 and the value is marked.
                            int open = template.LastIndexOf('<', match.Index);
                            int close = template.LastIndexOf('>', match.Index);
                            if (open <= close)
                                return "<worldclocktime>" + time + "<worldclocktime=end>";
                        }
                        return time;
                    case "day": return day.ToString(CultureInfo.InvariantCulture);
                    case "phase": return phase;
                    // Placeholder names match case-insensitively, so {TIME} works; any other word
                    // in braces stops formatting here.
                    default: throw new FormatException("Unknown placeholder '" + match.Value +
                        "'. Use {time}, {day}, or {phase}.");
                }
            });

            var output = new StringBuilder();
            // Each entry holds the closing tags to emit for one <font> and the font in effect
            // before it, so popping restores both the formatting and the font.
            var openTags = new Stack<(string Close, string FontName)>();
            string currentFontName = null;
            int position = 0;
            foreach (Match tag in _fontTag.Matches(formatted))
            {
                output.Append(formatted, position, tag.Index - position);
                string value = tag.Value;
                if (value.StartsWith("</", StringComparison.Ordinal))
                {
                    // Only the exact </font> form closes; </font x>, or a close with nothing open,
                    // throws.
                    if (!string.Equals(value, "</font>", StringComparison.OrdinalIgnoreCase) ||
                        openTags.Count == 0)
                        throw new FormatException("Unexpected closing font tag.");

                    var opened = openTags.Pop();
                    output.Append(opened.Close);
                    // A marker is written only when the font actually changes; a null parent
                    // writes a bare <worldclockfont>, which returns to the HUD font.
                    if (currentFontName != opened.FontName)
                    {
                        currentFontName = opened.FontName;
                        AppendFontMarker(output, currentFontName);
                    }
                }
                else
                {
                    // Strips the five characters of <font and the final '>'; for example, <font
                    // size=24> leaves ' size=24'.
                    string attributes = value.Substring(5, value.Length - 6);
                    string size = null;
                    string color = null;
                    string fontName = null;
                    int attributePosition = 0;
                    while (attributePosition < attributes.Length)
                    {
                        // Trailing whitespace would fail the \G match, so it ends the loop instead
                        // of raising an error.
                        if (string.IsNullOrWhiteSpace(attributes.Substring(attributePosition)))
                            break;

                        Match attribute = _attribute.Match(attributes, attributePosition);
                        if (!attribute.Success)
                            throw new FormatException(
                                "Font tags support only name, size and color attributes.");

                        string name = attribute.Groups[1].Value;
                        string attributeValue = attribute.Groups[2].Success ? attribute.Groups[2].Value :
                            attribute.Groups[3].Success ? attribute.Groups[3].Value :
                            attribute.Groups[4].Value;
                        if (string.Equals(name, "size", StringComparison.OrdinalIgnoreCase))
                        {
                            // NumberStyles.None accepts digits only, with no sign or spaces; the
                            // size is rewritten from the parsed number, so size=024 becomes 24.
                            if (size != null || !int.TryParse(attributeValue, NumberStyles.None,
                                CultureInfo.InvariantCulture, out int points) || points < 1 ||
                                points > 256)
                                throw new FormatException(
                                    "Font size must be an integer from 1 to 256 and appear only once.");
                            size = points.ToString(CultureInfo.InvariantCulture);
                        }
                        else if (string.Equals(name, "color", StringComparison.OrdinalIgnoreCase))
                        {
                            if (color != null || !_hexColor.IsMatch(attributeValue))
                                throw new FormatException(
                                    "Font color must be a single #RRGGBB or #RRGGBBAA value.");
                            color = attributeValue;
                        }
                        else if (fontName != null || !FontCatalog.IsValidName(attributeValue))
                        {
                            throw new FormatException(
                                "Font name must be nonempty and cannot contain angle brackets, quotes or control characters.");
                        }
                        else
                        {
                            fontName = attributeValue;
                        }
                        attributePosition = attribute.Index + attribute.Length;
                    }
                    // A bare <font> would emit no tags and change nothing, so it is rejected.
                    if (size == null && color == null && fontName == null)
                        throw new FormatException(
                            "Font tags require a name, size or color attribute.");

                    string close = string.Empty;
                    string parentFontName = currentFontName;
                    if (fontName != null && fontName != currentFontName)
                    {
                        currentFontName = fontName;
                        AppendFontMarker(output, currentFontName);
                    }
                    if (size != null)
                    {
                        output.Append("<size=").Append(size).Append('>');
                        close = "</size>";
                    }
                    if (color != null)
                    {
                        output.Append("<color=").Append(color).Append('>');
                        // Color opens inside size, so its close comes first: a tag with both gives
                        // the closes </color></size>, keeping the tags nested.
                        close = "</color>" + close;
                    }
                    openTags.Push((close, parentFontName));
                }
                position = tag.Index + tag.Length;
            }
            output.Append(formatted, position, formatted.Length - position);
            // Besides unclosed tags, this rejects leftover font text that the tag regex never
            // consumed, such as a trailing <font size=2 with no '>' after it.
            if (openTags.Count != 0 || _fontTag.IsMatch(output.ToString()) ||
                Regex.IsMatch(output.ToString(), @"</?font\b",
                    RegexOptions.CultureInvariant | RegexOptions.IgnoreCase))
                throw new FormatException("A font tag is unclosed or malformed.");
            return output.ToString();
        }

        /// <summary>
        /// Removes every color open and close tag and leaves the text and all other tags in place.
        /// </summary>
        internal static string Shadow(string formattedText) =>
            _colorTag.Replace(formattedText, string.Empty);

        // Under linear rendering the hex color channels are re-encoded as sRGB so they match
        // the authored colors. The alpha channel and the closing tag are kept as they are.
        internal static string PrepareColorsForRendering(string formattedText,
            bool linearColorSpace)
        {
            if (!linearColorSpace)
                return formattedText;

            // Only hex <color=#...> tags match, and named colors pass through. Example: #808080
            // becomes #BCBCBC, since 0x80 is 128/255 ≈ 0.502, which encodes to about 0.737 and
            // rounds to 188; 00 and FF map to themselves.
            return _hexColorTag.Replace(formattedText, match =>
            {
                string rgb = match.Groups[2].Value;
                string red = EncodeColorChannel(rgb.Substring(0, 2));
                string green = EncodeColorChannel(rgb.Substring(2, 2));
                string blue = EncodeColorChannel(rgb.Substring(4, 2));
                return match.Groups[1].Value + "#" + red + green + blue +
                    match.Groups[3].Value + match.Groups[4].Value;
            });
        }

        // Returns only the font and text of each display run.
        internal static IReadOnlyList<(string FontName, string Text)> SplitRuns(string formattedText)
        {
            var runs = new List<(string, string)>();
            foreach ((string fontName, string text, _, _, _) in
                SplitDisplayRuns(formattedText))
                runs.Add((fontName, text));
            return runs;
        }

        // Splits marked text into runs at font and time markers. Each run reopens the enclosing
        // tags in its prefix and closes them in its suffix.
        internal static IReadOnlyList<(string FontName, string Text, bool TimeField,
            string Prefix, string Suffix)> SplitDisplayRuns(string formattedText)
        {
            var runs = new List<(string FontName, string Text, bool TimeField,
                string Prefix, string Suffix)>();
            // Holds the open b, i, size and color tags in order, each with its full opening text
            // so later runs can reopen it exactly, for example <size=24>.
            var openTags = new List<(string Name, string Open)>();
            var output = new StringBuilder();
            string fontName = null;
            int position = 0;
            // hasText records whether the current run holds any plain text; runs made only of tags
            // are dropped.
            bool hasText = false;
            bool timeField = false;
            string prefix = string.Empty;
            foreach (Match tag in _runTokens.Matches(formattedText))
            {
                string text = formattedText.Substring(position, tag.Index - position);
                output.Append(text);
                hasText |= text.Length > 0;
                if (tag.Value.StartsWith("<worldclockfont", StringComparison.OrdinalIgnoreCase) ||
                    tag.Value.StartsWith("<worldclocktime", StringComparison.OrdinalIgnoreCase))
                {
                    // Worked example: <b>Day 3 <worldclocktime>12:00<worldclocktime=end></b> gives
                    // the run <b>Day 3 </b> with suffix </b>, then <b>12:00</b> marked as time
                    // with prefix <b> and suffix </b>. The tag-only remainder <b></b> is dropped.
                    if (hasText)
                    {
                        var closes = new StringBuilder();
                        // Closes are appended innermost first, so each run's tags nest correctly.
                        for (int index = openTags.Count - 1; index >= 0; index--)
                            closes.Append("</").Append(openTags[index].Name).Append('>');
                        output.Append(closes);
                        runs.Add((fontName, output.ToString(), timeField, prefix,
                            closes.ToString()));
                    }
                    // The next run starts with every still-open tag reopened, and that reopening
                    // text becomes its prefix.
                    output.Clear();
                    foreach (var open in openTags)
                        output.Append(open.Open);
                    prefix = output.ToString();
                    hasText = false;
                    if (tag.Value.StartsWith("<worldclockfont", StringComparison.OrdinalIgnoreCase))
                        fontName = tag.Groups[1].Success ? tag.Groups[1].Value : null;
                    else
                        timeField = !tag.Value.Equals("<worldclocktime=end>",
                            StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                output.Append(tag.Value);
                bool close = tag.Value.StartsWith("</", StringComparison.Ordinal);
                int nameStart = close ? 2 : 1;
                // The name ends at '=' or '>', so <size=24> yields size and </color> yields color;
                // lowercasing lets tags that differ only in case pair up.
                int nameEnd = tag.Value.IndexOfAny(new char[] { '=', '>' }, nameStart);
                string name = tag.Value.Substring(nameStart, nameEnd - nameStart).ToLowerInvariant();
                if (close)
                {
                    // A closing tag must match the innermost open tag, so <b><i></b> throws here.
                    if (openTags.Count == 0 || openTags[openTags.Count - 1].Name != name)
                        throw new FormatException("Unbalanced rich-text tag: " + tag.Value + ".");
                    openTags.RemoveAt(openTags.Count - 1);
                }
                else
                    openTags.Add((name, tag.Value));
                }
                position = tag.Index + tag.Length;
            }
            string trailing = formattedText.Substring(position);
            output.Append(trailing);
            hasText |= trailing.Length > 0;
            if (openTags.Count != 0)
                throw new FormatException("Rich-text tags must be properly closed.");
            // The final run needs no suffix, because any tag still open was rejected just above.
            if (hasText)
                runs.Add((fontName, output.ToString(), timeField, prefix,
                    string.Empty));
            return runs;
        }

        /// <summary>
        /// Applies the linear-to-sRGB transfer curve to one two-digit hex channel and returns two
        /// uppercase hex digits.
        /// </summary>
        private static string EncodeColorChannel(string hex)
        {
            double linear = int.Parse(hex, NumberStyles.HexNumber,
                CultureInfo.InvariantCulture) / 255.0;
            // Since 1/255 ≈ 0.0039 is already above this threshold, only a channel of 00 takes the
            // linear branch.
            const double threshold = 0.0031308;
            double srgb = linear <= threshold
                ? linear * 12.92
                : 1.055 * Math.Pow(linear, 1.0 / 2.4) - 0.055;
            // The curve maps 0..1 onto 0..1, so the rounded value stays within 0..255 and X2
            // always yields two digits.
            int value = (int)Math.Round(srgb * 255.0, MidpointRounding.AwayFromZero);
            return value.ToString("X2", CultureInfo.InvariantCulture);
        }

        private static void AppendFontMarker(StringBuilder output, string fontName)
        {
            // Emits <worldclockfont> or <worldclockfont=Name>, the form _runTokens reads back in
            // SplitDisplayRuns.
            output.Append("<worldclockfont");
            if (fontName != null)
                output.Append('=').Append(fontName);
            output.Append('>');
        }
    }
}
