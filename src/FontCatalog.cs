using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WorldClock
{
    // Centralizes the safe subset of loaded font names accepted by format strings.
    internal static class FontCatalog
    {
        internal const string DefaultName = "Norsebold";
        internal const int DefaultSize = 22;
        internal const string DemoLabelName = "AveriaSansLibre-Bold";

        /// <summary>
        /// Rejects angle brackets and quotes that would end or break a tag, and ASCII control
        /// characters.
        /// </summary>
        private static readonly Regex _validName = new Regex(@"^[^<>""'\x00-\x1f\x7f]+$",
            RegexOptions.CultureInvariant);

        internal static bool IsValidName(string name) =>
            !string.IsNullOrWhiteSpace(name) && _validName.IsMatch(name);

        internal static string EffectiveName(string name) => name ?? DefaultName;

        internal static string DisplayName(string name)
        {
            // The comparison ignores case, so the label keeps the caller's casing.
            if (!string.Equals(name, DefaultName, StringComparison.OrdinalIgnoreCase))
                return name;
            return name + " (default)";
        }

        // Returns the stable list for the font demo. Availability remains a
        // caller-supplied predicate so this run-time-free code is testable outside Unity.
        internal static IReadOnlyList<string> AvailableNames(IEnumerable<string> names,
            Predicate<string> isAvailable)
        {
            var output = new List<string>();
            foreach (string name in names)
                if (IsValidName(name) && isAvailable(name))
                    output.Add(name);
            // Sorting with a case-insensitive comparer gives the demo a fixed order whatever
            // the input order.
            output.Sort(StringComparer.OrdinalIgnoreCase);
            return output;
        }
    }
}
