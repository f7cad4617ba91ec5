using System;
using System.Buffers;
using System.Collections.Generic;
using System.Text;

namespace TELNELIN.Core.Customization;

/// <summary>Finds the decorated header names that divide a list of blendshapes into sections.</summary>
public static class BlendshapeSections
{
    // The glyphs a header is framed with: dashes and bars, stars, boxes and arrows.
    private const string DecorationChars = "=＝-‐–—―─━ー" + "*＊#＃" + "〓" + "■□◆●○★☆" + "+＋<＜>＞";

    // The shortest run of decoration that marks a name as a divider on its own.
    private const int MinimumRun = 3;

    private static readonly SearchValues<char> Decoration =
        SearchValues.Create(DecorationChars.AsSpan());

    /// <summary>True when a blendshape name is there to delimit two sections rather than to
    /// name a shape. <paramref name="label"/> is the name without its decoration and brackets,
    /// so "&lt;&lt;Face&gt;&gt;" and "==Face==" both come back "Face".
    ///
    /// A name is a header when it holds a run of decoration at least <see cref="MinimumRun"/>
    /// long, when it is wrapped in 【】, or when one word sits between a decoration pair.</summary>
    public static bool IsSectionHeader(string name, out string label)
    {
        label = string.Empty;
        if (string.IsNullOrWhiteSpace(name))
            return false;

        // The longest run of decoration in the name.
        var run = 0;
        var longest = 0;
        foreach (var c in name)
        {
            // A run counts consecutive decoration glyphs only; any other character, a space
            // included, resets it, so "= = =" has a longest run of 1.
            run = DecorationChars.Contains(c) ? run + 1 : 0;
            longest = Math.Max(longest, run);
        }
        // The length check keeps a lone "【" from counting as both ends of a bracket pair.
        var bracketed = name.Length >= 2 && name[0] == '【' && name[^1] == '】';
        // A name passes on any one of three tests: a run of three, 【】 wrapping, or a decoration
        // pair around one word.
        if (longest < MinimumRun && !bracketed && !IsDecorationWrapped(name))
            return false;

        // Every decoration glyph and bracket is dropped wherever it sits, not just at the ends, so
        // "Face-Left===" labels as "FaceLeft".
        var text = new StringBuilder(name.Length);
        foreach (var c in name)
            if (!DecorationChars.Contains(c) && c is not ('(' or ')' or '[' or ']' or '【' or '】' or '（' or '）'))
                text.Append(c);
        // The label may come back empty, as for "=====", and the name still counts as a header.
        label = text.ToString().Trim();
        return true;
    }

    /// <summary>True when the whole name is one word between a decoration pair: the same glyph
    /// at both ends, or "&lt;" … "&gt;" in either width. "&lt;&lt;Face&gt;&gt;" is a heading;
    /// "&lt;&lt;Face" is not, and neither is a word with decoration left inside it.</summary>
    private static bool IsDecorationWrapped(string name)
    {
        if (name.Length < 3)
            return false;

        var head = name[0];
        var tail = name[^1];
        // The ends must be the same glyph, or an opening "<" with a closing ">" in the same width;
        // "<" with "＞" fails.
        if (!DecorationChars.Contains(head)
            || head != tail
                && (head is not '<' || tail != '>') && (head is not '＜' || tail != '＞'))
            return false;

        // Every repeat of the end glyphs is stripped, so "<<Face>>" leaves "Face" and "===" leaves
        // nothing.
        var start = 0;
        while (start < name.Length && name[start] == head)
            start++;
        var end = name.Length;
        while (end > start && name[end - 1] == tail)
            end--;

        var inner = name.AsSpan(start, end - start);
        // Leftover decoration inside, as in "=Face-Left=", or an inner part with no letter or
        // digit rejects the wrap.
        return !inner.ContainsAny(Decoration) && HasLetterOrDigit(inner);
    }

    private static bool HasLetterOrDigit(ReadOnlySpan<char> text)
    {
        foreach (var c in text)
            if (char.IsLetterOrDigit(c))
                return true;
        return false;
    }

    /// <summary>Groups names the way the headers group them. A header names nothing and belongs
    /// to no section; everything after it, up to the next one, is in that section. Names before
    /// the first header form a section whose label is empty.</summary>
    public static IReadOnlyList<BlendshapeNameSection> Split(IReadOnlyList<string> names)
    {
        ArgumentNullException.ThrowIfNull(names);

        var sections = new List<BlendshapeNameSection>();
        var label = string.Empty;
        var current = new List<string>();

        // Empty groups are never emitted, so two headers in a row give one section, labelled by
        // the second.
        void Flush()
        {
            if (current.Count > 0)
                sections.Add(new BlendshapeNameSection(label, current));
            // The list is replaced rather than cleared because the section just added keeps the
            // old one.
            current = [];
        }

        foreach (var name in names)
        {
            if (IsSectionHeader(name, out var next))
            {
                Flush();
                label = next;
                continue;
            }
            current.Add(name);
        }

        Flush();
        return sections;
    }

    /// <summary>The same split, over rows. A header row belongs to no section and becomes the
    /// label.</summary>
    public static IReadOnlyList<BlendshapeSection> Split(IReadOnlyList<BlendshapeView> shapes)
    {
        // Unlike the name overload, a null list is not checked up front and fails on enumeration.
        var sections = new List<BlendshapeSection>();
        var label = string.Empty;
        var current = new List<BlendshapeView>();

        void Flush()
        {
            if (current.Count > 0)
                sections.Add(new BlendshapeSection(label, current));
            current = [];
        }

        foreach (var shape in shapes)
        {
            if (IsSectionHeader(shape.Name, out var next))
            {
                Flush();
                label = next;
                continue;
            }
            current.Add(shape);
        }

        Flush();
        return sections;
    }
}
