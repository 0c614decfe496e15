/*
 * Holds one display template and the latest clock inputs, and rebuilds the display runs through
 * ClockTextFormatter only when a change could alter what is shown. Update formats whatever
 * template SetTemplate last stored; with none stored, Format rejects the null template and Error
 * is set. Update first compares the raw inputs (whole seconds, day, time format, color space),
 * then compares the formatted time and phase with what was last rendered. A format error replaces
 * the runs with one fixed placeholder run and puts the message in Error.
 */
using System;
using System.Collections.Generic;

namespace WorldClock
{
    // Caches the formatted display runs and reformats only when the visible inputs change.
    internal sealed class ClockDisplayCache
    {
        private string _template;
        private bool _hasTemplate;
        private bool _requiresDay;
        private bool _hasInput;
        private int _seconds;
        private int _day;
        private string _timeFormat;
        private bool _linearColorSpace;
        private string _renderedTemplate;
        private string _renderedTime;
        private string _renderedTimeFormat;
        private string _renderedPhase;
        private int _renderedDay;
        private bool _renderedLinearColorSpace;

        internal bool RequiresDay { get { return _requiresDay; } }
        internal string Error { get; private set; }
        internal IReadOnlyList<(string FontName, string Text, bool TimeField, string Prefix, string Suffix)> Runs { get; private set; }

        internal void SetTemplate(string template)
        {
            if (_hasTemplate && _template == template)
                return;

            _template = template;
            _hasTemplate = true;
            _requiresDay = ClockTextFormatter.RequiresDay(template);
            // Clearing _hasInput forces the next Update past its first check, so the new template
            // is formatted even when the clock inputs are unchanged.
            _hasInput = false;
        }

        internal void Update(float fraction, string timeFormat, int day, bool linearColorSpace)
        {
            int seconds = ClockTimeFormatter.SecondsIntoDay(fraction);
            if (_hasInput && _seconds == seconds && _day == day && _timeFormat == timeFormat &&
                _linearColorSpace == linearColorSpace)
                return;

            // Inputs are stored before formatting, so after a FormatException the same inputs
            // return early and Error stays set until an input or the template changes.
            _hasInput = true;
            _seconds = seconds;
            _day = day;
            _timeFormat = timeFormat;
            _linearColorSpace = linearColorSpace;

            try
            {
                (string time, string phase) = ClockTimeFormatter.FormatSeconds(seconds, timeFormat);
                // Example: with time format HH:mm, seconds 3600 and 3659 both give 01:00, so the
                // second call returns here without reformatting or re-splitting.
                if (Error == null && Runs != null && _renderedTemplate == _template &&
                    _renderedTime == time && _renderedTimeFormat == timeFormat &&
                    _renderedPhase == phase && _renderedDay == day &&
                    _renderedLinearColorSpace == linearColorSpace)
                    return;

                string formatted = ClockTextFormatter.Format(_template, time, day, phase, true);
                formatted = ClockTextFormatter.PrepareColorsForRendering(
                    formatted, linearColorSpace);
                Runs = ClockTextFormatter.SplitDisplayRuns(formatted);
                _renderedTemplate = _template;
                _renderedTime = time;
                _renderedTimeFormat = timeFormat;
                _renderedPhase = phase;
                _renderedDay = day;
                _renderedLinearColorSpace = linearColorSpace;
                Error = null;
            }
            catch (FormatException exception)
            {
                Runs = _invalidRuns;
                Error = exception.Message;
            }
        }

        // This never changes and should not be recreated every frame.
        private static readonly IReadOnlyList<(string, string, bool, string, string)>
            _invalidRuns = new[] { ((string)null, "Invalid clock format", false,
                string.Empty, string.Empty) };
    }
}
