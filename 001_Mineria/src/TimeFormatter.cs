/*
 * Static text helpers: a localized fallback for empty text, regex name validation and stripping,
 * localized formatting, abbreviated large counts, and duration text. Every duration entry point
 * ends in FormatDurationStyled. It picks the largest unit that applies: years over 365 days,
 * months over 30 days, days, hours, minutes, then seconds. It then formats that unit in one of
 * four styles, using a separate localization key for each unit and style pair. Detailed style
 * shows two units, but falls back to Single when the smaller unit is zero.
 */
using System;
using System.Text.RegularExpressions;

public sealed partial class TimeFormatter {

#region Fields

/// <summary>
/// Name validation ignores letter case; the stripping pattern is case-sensitive.
/// </summary>
static Regex _validNamePattern = new Regex(StringTable.Get2(1990680028), RegexOptions.IgnoreCase);
static Regex _invalidCharsPattern = new Regex(StringTable.Get2(1990679889));

#endregion

#region Methods

public static string LocalizeOrDefault(string text) {
    // Both null and empty input are replaced by the localized default.
    if (string.IsNullOrEmpty(text)) {
        text = Localization.Get(StringTable.Get2(1990710547));
    }
    return text;
}

public static bool IsValidName(string name) {
    // Regex.IsMatch throws ArgumentNullException for a null name.
    return _validNamePattern.IsMatch(name);
}

public static string StripInvalidChars(string text) {
    // Every match of the pattern is removed, not just the first.
    return _invalidCharsPattern.Replace(text, string.Empty);
}

public static string FormatLocalized(string key, object[] args) {
    // The localized text for key serves as the format string, and args fill its placeholders.
    return string.Format(Localization.Get(key), args);
}

/// <summary>
/// The value is first formatted plainly. Each threshold is strictly greater, so 1000 stays plain
/// while 1500 becomes 1.5 with the thousand suffix. 2,500,000 passes the million test and becomes
/// 2.5 with the million suffix.
/// </summary>
public static string FormatCount(long value) {
    string text = value.ToString(StringTable.Get2(1990700658));
    if (value > 1000000000000L) {
        text = string.Format(StringTable.Get2(1990679930), value / 1e12f, Localization.Get(StringTable.Get2(1990679818)));
    }
    else if (value > 1000000000L) {
        text = string.Format(StringTable.Get2(1990679930), value / 1e9f, Localization.Get(StringTable.Get2(1990679831)));
    }
    else if (value > 1000000L) {
        text = string.Format(StringTable.Get2(1990679930), value / 1e6f, Localization.Get(StringTable.Get2(1990679859)));
    }
    else if (value > 1000L) {
        text = string.Format(StringTable.Get2(1990679930), value / 1000f, Localization.Get(StringTable.Get2(1990679775)));
    }
    return text;
}

public static string FormatSeconds(float seconds) {
    // TimeSpan.FromSeconds throws for NaN and for values beyond TimeSpan's range.
    return FormatDuration(TimeSpan.FromSeconds(seconds));
}

public static string FormatDuration(TimeSpan duration) {
    return FormatDurationStyled(duration, TimeFormatStyle.Detailed);
}

public static string FormatSecondsStyled(float seconds, TimeFormatStyle style) {
    return FormatDurationStyled(TimeSpan.FromSeconds(seconds), style);
}

public static string FormatDurationStyled(TimeSpan duration, TimeFormatStyle style) {
    // This default text only survives when style matches none of the cases.
    string text = duration.ToString();
    // The test is strictly greater, so exactly 365 days falls through to the month branch as 12
    // months and 5 days.
    if (duration.Days > 365) {
        switch (style) {
        case TimeFormatStyle.Detailed:
            // Within a year, months count as 30 days. For 400 days, 35 / 30 gives 1 year and 1
            // month. For 730 days the remainder is 0, so the Single style shows 2 years.
            if (duration.Days % 365 / 30 > 0) {
                text = string.Format(Localization.Get(StringTable.Get2(1990679804)), duration.Days / 365, duration.Days % 365 / 30);
            }
            else {
                text = FormatDurationStyled(duration, TimeFormatStyle.Single);
            }
            break;
        case TimeFormatStyle.Single:
            text = string.Format(Localization.Get(StringTable.Get2(1990679709)), duration.Days / 365);
            break;
        case TimeFormatStyle.Fractional:
            text = string.Format(Localization.Get(StringTable.Get2(1990679738)), duration.TotalDays / 365d);
            break;
        case TimeFormatStyle.Compact:
            text = string.Format(Localization.Get(StringTable.Get2(1990679645)), duration.Days / 365);
            break;
        }
    }
    else if (duration.TotalDays > 30d) {
        switch (style) {
        case TimeFormatStyle.Detailed:
            if (duration.Days % 30 > 0) {
                text = string.Format(Localization.Get(StringTable.Get2(1990679679)), duration.Days / 30, duration.Days % 30);
            }
            else {
                text = FormatDurationStyled(duration, TimeFormatStyle.Single);
            }
            break;
        case TimeFormatStyle.Single:
            text = string.Format(Localization.Get(StringTable.Get2(1990679569)), duration.Days / 30);
            break;
        case TimeFormatStyle.Fractional:
            text = string.Format(Localization.Get(StringTable.Get2(1990679615)), duration.TotalDays / 30d);
            break;
        case TimeFormatStyle.Compact:
            text = string.Format(Localization.Get(StringTable.Get2(1990680531)), duration.Days / 30);
            break;
        }
    }
    else if (duration.Days > 0) {
        switch (style) {
        case TimeFormatStyle.Detailed:
            if (duration.Hours > 0) {
                text = string.Format(Localization.Get(StringTable.Get2(1990680566)), duration.Days, duration.Hours);
            }
            else {
                text = FormatDurationStyled(duration, TimeFormatStyle.Single);
            }
            break;
        case TimeFormatStyle.Single:
            text = string.Format(Localization.Get(StringTable.Get2(1990680470)), duration.Days);
            break;
        case TimeFormatStyle.Fractional:
            text = string.Format(Localization.Get(StringTable.Get2(1990680498)), duration.TotalDays);
            break;
        case TimeFormatStyle.Compact:
            text = string.Format(Localization.Get(StringTable.Get2(1990680404)), duration.Days);
            break;
        }
    }
    else if (duration.Hours > 0) {
        switch (style) {
        case TimeFormatStyle.Detailed:
            if (duration.Minutes > 0) {
                text = string.Format(Localization.Get(StringTable.Get2(1990680437)), duration.Hours, duration.Minutes);
            }
            else {
                text = FormatDurationStyled(duration, TimeFormatStyle.Single);
            }
            break;
        case TimeFormatStyle.Single:
            text = string.Format(Localization.Get(StringTable.Get2(1990680342)), duration.Hours);
            break;
        case TimeFormatStyle.Fractional:
            text = string.Format(Localization.Get(StringTable.Get2(1990680371)), duration.TotalHours);
            break;
        case TimeFormatStyle.Compact:
            text = string.Format(Localization.Get(StringTable.Get2(1990680278)), duration.Hours);
            break;
        }
    }
    else if (duration.Minutes > 0) {
        switch (style) {
        case TimeFormatStyle.Detailed:
            if (duration.Seconds > 0) {
                text = string.Format(Localization.Get(StringTable.Get2(1990680200)), duration.Minutes, duration.Seconds);
            }
            else {
                text = FormatDurationStyled(duration, TimeFormatStyle.Single);
            }
            break;
        case TimeFormatStyle.Single:
            text = string.Format(Localization.Get(StringTable.Get2(1990680235)), duration.Minutes);
            break;
        case TimeFormatStyle.Fractional:
            text = string.Format(Localization.Get(StringTable.Get2(1990680138)), duration.TotalMinutes);
            break;
        case TimeFormatStyle.Compact:
            text = string.Format(Localization.Get(StringTable.Get2(1990680175)), duration.Minutes);
            break;
        }
    }
    else {
        switch (style) {
        case TimeFormatStyle.Detailed:
            text = string.Format(Localization.Get(StringTable.Get2(1990680067)), duration.Seconds);
            break;
        case TimeFormatStyle.Single:
            text = string.Format(Localization.Get(StringTable.Get2(1990680102)), duration.Seconds);
            break;
        case TimeFormatStyle.Fractional:
            text = string.Format(Localization.Get(StringTable.Get2(1990672837)), duration.Seconds);
            break;
        case TimeFormatStyle.Compact:
            text = string.Format(Localization.Get(StringTable.Get2(1990672890)), duration.Seconds);
            break;
        }
    }
    return text;
}

#endregion

}
