using System.Globalization;

namespace GameLauncherCore;

// The account pill's words: the name shown and the letter on the pill's circle.
public static class AccountPill
{
    // What a player without a name sees.
    public const string NoName = "My account";

    // The user's name and the letter on the pill's circle, taken per text element so a letter made of
    // several characters stays whole.
    public static Name NameOf(string username)
    {
        // Null, empty and whitespace-only names all show as "My account" with "?" on the circle.
        var name = (username ?? "").Trim();
        if (name.Length == 0) return new Name(NoName, "?");

        // The first thing that is LEGIBLE, so a name that opens on a space or a sigil still gets a proper initial.
        var initial = "?";
        var elements = StringInfo.GetTextElementEnumerator(name);
        while (elements.MoveNext())
        {
            var piece = (string)elements.Current;
            if (char.IsLetterOrDigit(piece, 0))
            {
                initial = piece.ToUpper(CultureInfo.CurrentCulture);
                break;
            }
        }
        // A name with no letter or digit in it keeps its trimmed text as the label and "?" as the
        // initial.
        return new Name(name, initial);
    }

    public readonly struct Name(string label, string initial)
    {
        public string Label { get; } = label;
        public string Initial { get; } = initial;
    }
}
