namespace TELNELIN.Core.Bridge;

using System.Text;

/// <summary>
/// What the editor said about a dialog that blocked it, as it crosses the bridge. The per-type
/// token is derived from the <see cref="EditorDialogContent.Title"/> of <paramref name="Content"/>.
/// </summary>
/// <param name="Content">The captured dialog, or a record with an empty title when nothing was captured.</param>
/// <param name="Hidden">
/// True for a dialog the editor hid because it is holding another one; the blocker is elsewhere on screen.
/// </param>
public sealed record BridgeDialogCapture(EditorDialogContent Content, bool Hidden)
{
    private const string MessagePrefix = "editor blocked by modal dialog: ";
    private const string GoneTitle = "(gone)";

    /// <summary>The editor's per-type dialog token; <c>unknownDialog</c> when none was captured.</summary>
    public string Token => EditorDialogClassifier.TokenForTitle(Content.Title);

    /// <summary>
    /// Reads the capture out of the editor's error. The structured detail string is decoded first;
    /// anything else falls back to the editor's message. A gone diagnostic records an empty title
    /// rather than the gone-dialog text.
    /// </summary>
    public static BridgeDialogCapture Parse(string? message, string? detail)
    {
        if (detail is { Length: > 0 } && detail.StartsWith("title='", StringComparison.Ordinal))
        {
            // The search starts after the prefix, so the title ends at the first "' class=". A
            // title that itself contains that sequence is cut short there.
            int class_ = detail.IndexOf("' class=", "title='".Length, StringComparison.Ordinal);
            if (class_ >= 0)
            {
                string title = detail["title='".Length..class_];
                string rest = detail[(class_ + "' class=".Length)..];

                IReadOnlyList<string> buttons = Array.Empty<string>();
                // Buttons are peeled off the end first so text and the hidden flag are read only
                // from what remains. Example: "... text='Retry?' buttons=[&Retry|&&Quit]" gives
                // buttons "Retry" and "&Quit".
                if (rest.EndsWith(']'))
                {
                    int open = rest.LastIndexOf(" buttons=[", StringComparison.Ordinal);
                    if (open >= 0)
                    {
                        // Labels that are empty after trimming and removing accelerators are
                        // dropped, so "[]" or "[ | ]" yields no buttons.
                        buttons = rest[(open + " buttons=[".Length)..^1]
                            .Split('|')
                            .Select(label => WithoutAccelerator(label.Trim()))
                            .Where(label => label.Length > 0)
                            .ToArray();
                        rest = rest[..open];
                    }
                }

                string text = string.Empty;
                int textAt = rest.IndexOf(" text='", StringComparison.Ordinal);
                // Text counts only when the remainder ends in a quote; otherwise it stays empty
                // and the remainder is left whole for the hidden test.
                if (textAt >= 0 && rest.EndsWith('\''))
                {
                    text = rest[(textAt + " text='".Length)..^1];
                    rest = rest[..textAt];
                }

                // Hidden is a standalone word after class=; never a substring test,
                // since a title such as "hidden charges" would otherwise read as it.
                bool hidden = rest.Split(' ').Contains("hidden", StringComparer.Ordinal);
                return new BridgeDialogCapture(
                    new EditorDialogContent(title, text, buttons), hidden);
            }
        }

        // Falls back to the message: everything after the marker, trimmed, is the title. With no
        // marker, or a null message, the title is empty, which tokenises as unknownDialog.
        int markerAt = message?.IndexOf(MessagePrefix, StringComparison.Ordinal) ?? -1;
        string reason = markerAt >= 0
            ? message![(markerAt + MessagePrefix.Length)..].Trim()
            : string.Empty;

        return new BridgeDialogCapture(
            new EditorDialogContent(
                reason == GoneTitle ? string.Empty : reason,
                string.Empty,
                Array.Empty<string>()),
            Hidden: false);
    }

    /// <summary>
    /// Unity draws the accelerator with a single <c>&amp;</c>; a doubled one is a literal ampersand in
    /// the label.
    /// </summary>
    internal static string WithoutAccelerator(string label)
    {
        // A lone '&' is dropped; "&&" becomes one '&' and its second character is skipped.
        // Example: "Save && &Quit" becomes "Save & Quit". A trailing '&' is dropped.
        StringBuilder builder = new(label.Length);
        for (int i = 0; i < label.Length; i++)
        {
            if (label[i] != '&')
            {
                builder.Append(label[i]);
            }
            else if (i + 1 < label.Length && label[i + 1] == '&')
            {
                builder.Append('&');
                i++;
            }
        }

        return builder.ToString();
    }
}
