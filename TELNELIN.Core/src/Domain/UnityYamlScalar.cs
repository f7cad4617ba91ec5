using System;
using System.Globalization;
using System.Text;

namespace TELNELIN.Core.Domain;

/// <summary>Decodes a scalar value as written in a Unity YAML asset:
/// single-quoted, double-quoted (with escapes) or plain, with line folding.
/// Malformed input is returned trimmed but otherwise unchanged.</summary>
public static class UnityYamlScalar
{
    public static string Decode(string raw)
    {
        ArgumentNullException.ThrowIfNull(raw);
        string trimmed = raw.Trim();

        // A lone quote has length 1 and falls through to the plain branch. Folding runs before ''
        // is collapsed, so 'it''s' yields it's.
        if (trimmed.Length >= 2 && trimmed[0] == '\'' && trimmed[trimmed.Length - 1] == '\'')
            return Fold(trimmed.Substring(1, trimmed.Length - 2), escapes: false).Replace("''", "'", StringComparison.Ordinal);

        // Text that opens with one quote style and closes with another, or with none, is treated
        // as plain.
        if (trimmed.Length < 2 || trimmed[0] != '"' || trimmed[trimmed.Length - 1] != '"')
            return trimmed.Contains('\n', StringComparison.Ordinal) ? Fold(trimmed, escapes: false) : trimmed;

        string body = Fold(trimmed.Substring(1, trimmed.Length - 2), escapes: true);
        var sb = new StringBuilder(body.Length);
        for (int i = 0; i < body.Length; i++)
        {
            if (body[i] != '\\')
            {
                sb.Append(body[i]);
                continue;
            }
            // A backslash as the last character has nothing to escape.
            if (i + 1 >= body.Length) return trimmed;

            char esc = body[++i];
            int hexLength = esc switch { 'u' => 4, 'U' => 8, 'x' => 2, _ => 0 };
            if (hexLength > 0)
            {
                if (!TryParseHex(body, i + 1, hexLength, out int code)) return trimmed;
                i += hexLength;
                if (code >= 0xD800 && code <= 0xDBFF)
                {
                    // A high surrogate must be followed by an escaped low surrogate.
                    if (i + 2 < body.Length && body[i + 1] == '\\' && body[i + 2] == 'u'
                        && TryParseHex(body, i + 3, 4, out int low) && low >= 0xDC00 && low <= 0xDFFF)
                    {
                        sb.Append((char)code).Append((char)low);
                        i += 6;
                    }
                    else
                    {
                        return trimmed;
                    }
                }
                else
                {
                    // Eight hex digits can overflow into a negative int, so \UFFFFFFFF parses as
                    // -1 and is rejected here. Lone low surrogates and values past 0x10FFFF are
                    // rejected too.
                    if (code < 0 || (code >= 0xDC00 && code <= 0xDFFF) || code > 0x10FFFF) return trimmed;
                    sb.Append(char.ConvertFromUtf32(code));
                }
            }
            else
            {
                // A backslash before a literal tab also decodes to a tab. Any character not listed
                // makes the whole value undecodable.
                char? decoded = esc switch
                {
                    '0' => '\0',
                    'a' => '\a',
                    'b' => '\b',
                    '\t' or 't' => '\t',
                    'n' => '\n',
                    'v' => '\v',
                    'f' => '\f',
                    'r' => '\r',
                    'e' => '\u001B',
                    ' ' => ' ',
                    '"' => '"',
                    '/' => '/',
                    '\\' => '\\',
                    'N' => '\u0085',
                    '_' => '\u00A0',
                    'L' => '\u2028',
                    'P' => '\u2029',
                    _ => null,
                };
                if (decoded is not { } ch) return trimmed;
                sb.Append(ch);
            }
        }
        return sb.ToString();
    }

    private static string Fold(string inner, bool escapes)
    {
        static int SkipBreak(string text, int at) =>
            at + (text[at] == '\r' && at + 1 < text.Length && text[at + 1] == '\n' ? 2 : 1);

        static int TrailingBackslashes(StringBuilder text)
        {
            int count = 0;
            while (count < text.Length && text[text.Length - 1 - count] == '\\') count++;
            return count;
        }

        if (inner.IndexOfAny(new[] { '\r', '\n' }) < 0) return inner;

        var sb = new StringBuilder(inner.Length);
        int i = 0;
        while (i < inner.Length)
        {
            char ch = inner[i];
            if (ch != '\n' && ch != '\r')
            {
                sb.Append(inner[i++]);
                continue;
            }

            // An odd run of backslashes escapes the line break: drop it and join directly.
            bool escapedBreak = escapes && TrailingBackslashes(sb) % 2 == 1;
            if (escapedBreak)
            {
                // Only the escaping backslash is dropped, and the pairs before it stay for Decode.
                // Three trailing backslashes become two here, which Decode then reads as one.
                sb.Length--;
            }
            else
            {
                while (sb.Length > 0 && sb[sb.Length - 1] is ' ' or '\t') sb.Length--;
            }

            // Blank lines after the first break are counted, and leading spaces and tabs of each
            // following line are skipped. SkipBreak consumes a CRLF as one break.
            int breaks = 0;
            i = SkipBreak(inner, i);
            while (true)
            {
                while (i < inner.Length && inner[i] is ' ' or '\t') i++;
                if (i >= inner.Length || inner[i] is not ('\n' or '\r')) break;
                breaks++;
                i = SkipBreak(inner, i);
            }

            // A single break becomes a space, and n further blank lines become n newlines, so
            // a\n\nb folds to a\nb. An escaped break appends nothing, whatever breaks followed it.
            if (!escapedBreak) sb.Append(breaks > 0 ? new string('\n', breaks) : " ");
        }
        return sb.ToString();
    }

    internal static bool TryParseHex(string s, int at, int length, out int code)
    {
        code = 0;
        // The bounds check runs first, so AsSpan never throws. With AllowHexSpecifier alone, signs
        // and surrounding whitespace fail to parse.
        return at + length <= s.Length
            && int.TryParse(s.AsSpan(at, length), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code);
    }
}
