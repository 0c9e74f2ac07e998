using System.Text;

namespace GameLauncherCore;

// Spaces letters by inserting hair spaces (U+200A) between them — width the font lays out for us, rather than
// measuring every glyph and painting it at a guessed X.
public static class LetterSpacing
{
    public const char Hair = '\u200A';

    // Between every pair of characters of `text`, never after the last — trailing width pushes a word centred in
    // a card off to one side by exactly that much.
    public static string Spread(string text, int hairs)
    {
        // Null gives "". A zero or negative count returns the text unchanged.
        if (string.IsNullOrEmpty(text) || hairs <= 0) return text ?? "";

        var one = new string(Hair, hairs);
        // The capacity is an upper bound. "ABC" with 2 hairs reserves 9 characters and fills 7.
        var spread = new StringBuilder(text.Length * (hairs + 1));
        for (var i = 0; i < text.Length; i++)
        {
            spread.Append(text[i]);
            if (i == text.Length - 1) continue;
            // Never between the two halves of one character: a surrogate pair is a single character to the
            // reader, and a space inserted inside it is not a space anywhere.
            if (char.IsHighSurrogate(text[i])) continue;
            spread.Append(one);
        }
        return spread.ToString();
    }

    /// <summary>
    /// This removes every hair space, including any that were in the text before Spread.
    /// </summary>
    public static string Plain(string text) => (text ?? "").Replace(Hair.ToString(), "");
}
