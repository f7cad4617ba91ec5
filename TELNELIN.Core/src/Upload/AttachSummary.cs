/*
 * Turns a comma-separated optimizations string into named rows. Each top-level entry becomes a row
 * whose name is the text before its first parenthesis, minus a short all-uppercase prefix. Its
 * details are the semicolon-separated parts inside those parentheses, made readable. Splitting
 * tracks parenthesis depth, so separators inside inner parentheses stay in their piece, and null
 * or blank input gives no rows.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace TELNELIN.Core.Upload;

/// <summary>Uma linha do resumo legível.</summary>
public sealed record AttachSummaryRow(string Name, IReadOnlyList<string> Details);

/// <summary>Transforma o valor de optimizations em linhas nomeadas e escanteáveis.</summary>
public static partial class AttachSummary
{
    // Prefixo de fornecedor: só letras maiúsculas, com no máximo cinco.
    private const int MaxVendorTagLength = 5;

    /// <summary>
    /// Matches runs of four or more digits that touch no letter, digit, underscore or dot, so
    /// '12345 tris' is grouped while 'v12345' and '1.0000' are left alone.
    /// </summary>
    [GeneratedRegex(@"(?<![\w.])\d{4,}(?![\w.])")]
    private static partial Regex ThousandsPattern();

    [GeneratedRegex(@"\s{2,}")]
    private static partial Regex RunsOfSpace();

    public static IReadOnlyList<AttachSummaryRow> Parse(string? optimizations)
    {
        if (string.IsNullOrWhiteSpace(optimizations))
        {
            return [];
        }

        var rows = new List<AttachSummaryRow>();
        foreach (var entry in SplitTopLevel(optimizations, ','))
        {
            var name = entry;
            IReadOnlyList<string> details = [];
            var open = entry.IndexOf('(');

            // Only an entry with text before its first '(' and ending in ')' is split, so '(x)' or
            // 'Merge(x' keep the whole entry as the name with no details. For example, 'ABC
            // Merge(3 mesh(es); 12000 verts)' gives the name 'Merge' and the details '3 meshes'
            // and '12,000 verts' under an en-US culture.
            if (open > 0 && entry.EndsWith(')'))
            {
                name = entry[..open].Trim();
                details = [.. SplitTopLevel(entry[(open + 1)..^1], ';').Select(Humanize).Where(detail => detail.Length > 0)];
            }

            rows.Add(new AttachSummaryRow(StripVendorTag(name), details));
        }

        return rows;
    }

    private static List<string> SplitTopLevel(string value, char separator)
    {
        var pieces = new List<string>();
        var depth = 0;
        var start = 0;
        for (var index = 0; index < value.Length; index++)
        {
            if (value[index] == '(') depth++;
            else if (value[index] == ')') depth = Math.Max(0, depth - 1);
            else if (value[index] == separator && depth == 0)
            {
                Add(value[start..index]);
                start = index + 1;
            }
        }

        Add(value[start..]);
        return pieces;

        void Add(string piece)
        {
            var trimmed = piece.Trim();
            if (trimmed.Length > 0) pieces.Add(trimmed);
        }
    }

    private static string StripVendorTag(string name)
    {
        var space = name.IndexOf(' ');
        // The tag is the text before the first space and must be one to five characters long: 'ABC
        // Merge' loses 'ABC', while 'Abc Merge' or 'ABCDEF Merge' stay whole.
        if (space <= 0 || space > MaxVendorTagLength)
        {
            return name;
        }

        var tag = name[..space];
        return tag.All(char.IsAsciiLetterUpper) ? name[(space + 1)..].Trim() : name;
    }

    private static string Humanize(string detail)
    {
        detail = detail.Trim()
            .Replace("(s)", "s", StringComparison.Ordinal)
            .Replace("(es)", "es", StringComparison.Ordinal)
            .Replace("->", "→", StringComparison.Ordinal);

        // Separador de milhares pelo cultural da máquina, não pelo inglês fixo; quem não bate em i64 volta igual
        detail = ThousandsPattern().Replace(detail, match =>
            long.TryParse(match.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var number)
                ? number.ToString("N0", CultureInfo.CurrentCulture)
                : match.Value);

        return RunsOfSpace().Replace(detail, " ").Trim();
    }
}
