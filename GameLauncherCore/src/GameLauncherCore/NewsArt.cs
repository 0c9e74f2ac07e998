using System;
using System.Globalization;

namespace GameLauncherCore;

// Decides what the news block shows for an article — its own art when the server sent any, and one of the
// launcher's own pictures when it did not.
//
// The pictures themselves are resources, so they are there offline.
public static class NewsArt
{
    private const string Root = "pack://application:,,,/Resources/Images/World/";

    public const string Hero = Root + "hero.jpg";

    // A missing address, or one that names the launcher's own news pictures, is a stand-in. Everything else
    // passes, so a server that sends its own asset still gets it.
    public static bool IsStandIn(string url) =>
        string.IsNullOrWhiteSpace(url) || url.IndexOf("/launcher/", StringComparison.OrdinalIgnoreCase) >= 0;

    // What the hero shows for whatever the server sent: its own picture when there is one, else the hero picture.
    public static string Feature(string url) => IsStandIn(url) ? Hero : url;

    // A card's picture, by position so a column never repeats itself.
    public static string Card(string url, int position)
        => IsStandIn(url) ? Cards[Math.Abs(position) % Cards.Length] : url;

    public static readonly string[] Cards =
    {
        Root + "kingdom.jpg",
        Root + "towers.jpg",
        Root + "explore.jpg",
        Root + "territory.jpg",
        Root + "skills.jpg",
    };

    // The overline above an article's title: "TIMELESS LEGACY  ·  16 JULY" — the header and its date in one quiet
    // line. Uppercased at the end, for the letter-spacing the overline is styled with.
    public static string Eyebrow(string header, DateTime? date, CultureInfo culture)
    {
        // A null culture formats and uppercases invariantly.
        culture ??= CultureInfo.InvariantCulture;
        var eyebrow = string.IsNullOrWhiteSpace(header) ? "" : header.Trim();
        var day = date is DateTime d ? d.ToString("d MMMM", culture) : "";
        // The dot separator appears only when both a header and a date are present. Either one
        // alone is shown without it.
        return (eyebrow.Length > 0 && day.Length > 0 ? eyebrow + "  ·  " + day : eyebrow + day).ToUpper(culture);
    }

    // Just the date, day and short month, with a trailing period dropped.
    public static string CardDate(DateTime? date, CultureInfo culture)
    {
        if (date == null) return "";
        // Some cultures write the abbreviated month with a trailing period. Trimming it keeps card
        // dates uniform.
        return date.Value.ToString("d MMM", culture ?? CultureInfo.InvariantCulture).TrimEnd('.');
    }

    // A subtitle is shown only when it is not already part of the title.
    public static bool ShowSubtitle(string title, string subtitle)
        => !string.IsNullOrWhiteSpace(subtitle) && (title ?? "").IndexOf(subtitle.Trim(), StringComparison.OrdinalIgnoreCase) < 0;
}
