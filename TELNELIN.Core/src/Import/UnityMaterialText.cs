using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace TELNELIN.Core.Import;

public sealed record MaterialRewrite(
	string? ShaderGuid,
	IReadOnlyList<string>? Keywords,
	int? CustomRenderQueue,
	IReadOnlyDictionary<string, MaterialTextureSlot>? Textures,
	IReadOnlyDictionary<string, float>? Floats,
	IReadOnlyDictionary<string, MaterialColor>? Colors);

/// <summary>
/// A Unity `.mat` asset's YAML serialization as a line model: the header keys this project reasons
/// about are parsed up front, and <see cref="Write"/> replaces those header lines and regenerates
/// the saved-properties block. All other lines, including the line endings, are written back
/// as they were read.
/// </summary>
public sealed class UnityMaterialText
{
	// A per-document micro-format recognized from real project files, not a true YAML parser.
	private const string ShaderLinePrefix = "  m_Shader: ";

	private const string ShaderKeywordsPrefix = "  m_ShaderKeywords:";
	private const string ValidKeywordsPrefix = "  m_ValidKeywords:";
	private const string InvalidKeywordsPrefix = "  m_InvalidKeywords:";
	private const string RenderQueuePrefix = "  m_CustomRenderQueue: ";
	private const string SavedPropertiesLine = "  m_SavedProperties:";

	private readonly string[] _lines;
	private readonly int _savedStart;
	private readonly int _savedEnd;
	private readonly string _newline;

	private UnityMaterialText(
		string[] lines,
		int savedStart,
		int savedEnd,
		string newline,
		string? shaderGuid,
		IReadOnlyList<string> keywords,
		int customRenderQueue,
		bool hasInts,
		IReadOnlyDictionary<string, MaterialTextureSlot> textures,
		IReadOnlyDictionary<string, float> floats,
		IReadOnlyDictionary<string, MaterialColor> colors,
		IReadOnlyDictionary<string, int> ints)
	{
		_lines = lines;
		_savedStart = savedStart;
		_savedEnd = savedEnd;
		_newline = newline;
		ShaderGuid = shaderGuid;
		Keywords = keywords;
		CustomRenderQueue = customRenderQueue;
		HasInts = hasInts;
		Textures = textures;
		Floats = floats;
		Colors = colors;
		Ints = ints;
	}

	/// <summary>The `m_Shader` asset reference's 32-hex GUID, when it names one.</summary>
	public string? ShaderGuid { get; }

	/// <summary>The `m_ShaderKeywords` entries followed by the `m_ValidKeywords` entries, in print order.</summary>
	public IReadOnlyList<string> Keywords { get; }

	/// <summary>The custom render queue; -1 when the document carries none.</summary>
	public int CustomRenderQueue { get; }

	/// <summary>Whether the original document carried an `m_Ints` block; a write keeps an empty one.</summary>
	public bool HasInts { get; }

	/// <summary>Texture slots by name.</summary>
	public IReadOnlyDictionary<string, MaterialTextureSlot> Textures { get; }

	/// <summary>Float properties by name.</summary>
	public IReadOnlyDictionary<string, float> Floats { get; }

	/// <summary>Color properties by name.</summary>
	public IReadOnlyDictionary<string, MaterialColor> Colors { get; }

	/// <summary>Integer properties by name, from an `m_Ints` block when one exists.</summary>
	public IReadOnlyDictionary<string, int> Ints { get; }

	/// <summary>
	/// Parses a material document, or null when the text is not one this subset can read:
	/// empty text, text holding a null character or not starting with `%YAML`, other than exactly
	/// one Unity document, no `Material:` line, no saved-properties block, or an entry that does
	/// not parse.
	/// </summary>
	public static UnityMaterialText? TryParse(string text)
	{
		ArgumentNullException.ThrowIfNull(text);
		if (text.Length == 0 || text.Contains('\0') || !text.StartsWith("%YAML", StringComparison.Ordinal))
			return null;
		// A document is treated as CRLF when any CRLF appears; Write then uses that one ending for
		// every line, including ones it keeps.
		string newline = text.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
		// Splitting on '\n' and trimming '\r' handles both endings; a trailing newline leaves a
		// final empty line, which Write reproduces by not appending an ending after the last line.
		string[] lines = text.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
		// Exactly one "--- !u!" header means one object; a file holding several objects is
		// rejected rather than partly rewritten.
		if (lines.Count(l => l.StartsWith("--- !u!", StringComparison.Ordinal)) != 1
			|| Array.IndexOf(lines, "Material:") < 0)
		{
			return null;
		}

		string? shaderGuid = null;
		var keywords = new List<string>();
		int queue = -1;
		int savedProperties = -1;
		for (int i = 0; i < lines.Length; i++)
		{
			string line = lines[i];
			if (line.StartsWith(ShaderLinePrefix, StringComparison.Ordinal))
			{
				shaderGuid = GuidOf(line);
			}
			else if (line.StartsWith(ShaderKeywordsPrefix, StringComparison.Ordinal))
			{
				keywords.AddRange(line[ShaderKeywordsPrefix.Length..]
					.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			}
			else if (line.StartsWith(ValidKeywordsPrefix, StringComparison.Ordinal))
			{
				// A bracketed scalar (`[]`) is declared empty; a block sequence sits below it.
				for (int j = i + 1; j < lines.Length && lines[j].StartsWith("  - ", StringComparison.Ordinal); j++)
					keywords.Add(lines[j][4..].Trim());
			}
			else if (line.StartsWith(RenderQueuePrefix, StringComparison.Ordinal))
			{
				if (!int.TryParse(line[RenderQueuePrefix.Length..].Trim(), NumberStyles.Integer,
					CultureInfo.InvariantCulture, out queue))
					return null;
			}
			else if (line == SavedPropertiesLine)
			{
				savedProperties = i;
				// The header scan stops here, so shader, keyword and queue lines below the
				// saved-properties block are not read.
				break;
			}
		}
		if (savedProperties < 0)
			return null;

		// The saved-properties block runs over indented and blank lines; trailing blank lines
		// stay with the text that follows it.
		int savedEnd = savedProperties + 1;
		// Blank lines are taken in first so a gap inside the block does not end it early.
		while (savedEnd < lines.Length && (lines[savedEnd].Length == 0 || lines[savedEnd].StartsWith("    ", StringComparison.Ordinal)))
			savedEnd++;
		// Trailing blank lines are handed back so Write keeps the spacing before the next key;
		// with none, savedEnd stays at savedProperties + 1 at least.
		while (savedEnd > savedProperties + 1 && lines[savedEnd - 1].Length == 0)
			savedEnd--;

		var textures = new Dictionary<string, MaterialTextureSlot>(StringComparer.Ordinal);
		var floats = new Dictionary<string, float>(StringComparer.Ordinal);
		var colors = new Dictionary<string, MaterialColor>(StringComparer.Ordinal);
		var ints = new Dictionary<string, int>(StringComparer.Ordinal);
		bool hasInts = false;
		string? section = null;
		for (int i = savedProperties + 1; i < savedEnd; i++)
		{
			string line = lines[i];
			if (line.StartsWith("    m_", StringComparison.Ordinal))
			{
				// Takes the key before any inline value, so "    m_Ints: []" yields "m_Ints" and
				// still sets hasInts.
				section = line.Trim().TrimEnd(':').Split(':')[0];
				hasInts |= section == "m_Ints";
				continue;
			}

			// Lines that are neither section headers nor entries are skipped.
			if (!line.StartsWith("    - ", StringComparison.Ordinal))
				continue;

			// Searching from 6 skips the "    - " marker; for "    - _Glossiness: 0.5" the name is
			// "_Glossiness" and the value "0.5".
			int colon = line.IndexOf(':', 6);
			if (colon < 0)
				return null;
			string name = line.Substring(6, colon - 6);
			string value = line[(colon + 1)..].Trim();
			switch (section)
			{
				case "m_TexEnvs":
					// Advances i past the entry's member lines, so the outer loop resumes at the
					// next entry.
					if (!TryReadTexture(lines, ref i, savedEnd, out MaterialTextureSlot slot))
					{
						return null;
					}
					// A repeated name keeps the last value rather than failing.
					textures[name] = slot;
					break;
				case "m_Floats":
					if (TryParseFloat(value, out float number))
					{
						floats[name] = number;
					}
					else
					{
						return null;
					}
					break;
				case "m_Colors":
					if (TryParseColor(value, out MaterialColor color))
					{
						colors[name] = color;
					}
					else
					{
						return null;
					}
					break;
				case "m_Ints":
					if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int integer))
					{
						ints[name] = integer;
					}
					else
					{
						return null;
					}
					break;
				default:
					return null; // an entry outside a known section is not this format
			}
		}

		return new UnityMaterialText(lines, savedProperties, savedEnd, newline, shaderGuid, keywords,
			queue, hasInts, textures, floats, colors, ints);
	}

	/// <summary>
	/// Renders the document with its shader and keyword header lines replaced from the rewrite
	/// when it names them, the invalid keyword list emptied, the custom render queue replaced when
	/// the rewrite names one, and the saved-properties block regenerated from the rewrite's
	/// textures, floats and colors, or the read ones where the rewrite has none. Lines before and
	/// after are kept as they were.
	/// </summary>
	public string Write(MaterialRewrite rewrite)
	{
		ArgumentNullException.ThrowIfNull(rewrite);
		// Capacity assumes at most a two-character ending per line; it is only a sizing hint.
		var b = new StringBuilder(_lines.Sum(l => l.Length + 2));
		bool skippingValidKeywords = false;
		for (int i = 0; i < _savedStart; i++)
		{
			string line = _lines[i];
			// Only two-space "  - " items are dropped, and only directly after a replaced keyword
			// list; any other line ends the skipping.
			if (skippingValidKeywords && line.StartsWith("  - ", StringComparison.Ordinal))
				continue; // the old block sequence under a replaced keyword list is dropped
			skippingValidKeywords = false;
			if (line.StartsWith(ShaderLinePrefix, StringComparison.Ordinal) && rewrite.ShaderGuid is not null)
				line = "  m_Shader: {fileID: 4800000, guid: " + rewrite.ShaderGuid + ", type: 3}";
			else if (line.StartsWith(ShaderKeywordsPrefix, StringComparison.Ordinal) && rewrite.Keywords is not null)
				line = "  m_ShaderKeywords: " + string.Join(' ', rewrite.Keywords);
			else if (line.StartsWith(ValidKeywordsPrefix, StringComparison.Ordinal) && rewrite.Keywords is not null)
			{
				skippingValidKeywords = true;
				// The multi-line value is appended as one line, so the keyword items take the
				// document's own ending too.
				line = rewrite.Keywords.Count == 0 ? "  m_ValidKeywords: []"
					: ValidKeywordsPrefix + _newline + string.Join(_newline, rewrite.Keywords.Select(k => "  - " + k));
			}
			else if (line.StartsWith(InvalidKeywordsPrefix, StringComparison.Ordinal))
			{
				skippingValidKeywords = true; // a document can carry both lists
				line = "  m_InvalidKeywords: []";
			}
			else if (line.StartsWith(RenderQueuePrefix, StringComparison.Ordinal) && rewrite.CustomRenderQueue is { } queue)
				line = RenderQueuePrefix + queue.ToString(CultureInfo.InvariantCulture);
			b.Append(line).Append(_newline);
		}

		// The saved properties are regenerated from the rewrite, each section sorted by name.
		b.Append(SavedPropertiesLine).Append(_newline);
		// serializedVersion is always written as 3, whatever the read document held.
		b.Append("    serializedVersion: 3").Append(_newline);
		b.Append("    m_TexEnvs:").Append(_newline);
		// Ordinal sorting makes the output order stable across cultures; for example "_Color"
		// sorts before "_MainTex" because '_' then 'C' < 'M'.
		foreach ((string name, MaterialTextureSlot slot) in (rewrite.Textures ?? Textures).OrderBy(kv => kv.Key, StringComparer.Ordinal))
		{
			b.Append("    - ").Append(name).Append(':').Append(_newline);
			b.Append("        m_Texture: ").Append(slot.Reference).Append(_newline);
			b.Append("        m_Scale: {x: ").Append(Format(slot.ScaleX)).Append(", y: ")
				.Append(Format(slot.ScaleY)).Append('}').Append(_newline);
			b.Append("        m_Offset: {x: ").Append(Format(slot.OffsetX)).Append(", y: ")
				.Append(Format(slot.OffsetY)).Append('}').Append(_newline);
		}
		// The m_Ints block is written back empty; integer values read into Ints are not carried
		// over.
		if (HasInts)
			b.Append("    m_Ints: []").Append(_newline);
		b.Append("    m_Floats:").Append(_newline);
		foreach ((string name, float value) in (rewrite.Floats ?? Floats).OrderBy(kv => kv.Key, StringComparer.Ordinal))
			b.Append("    - ").Append(name).Append(": ").Append(Format(value)).Append(_newline);
		b.Append("    m_Colors:").Append(_newline);
		foreach ((string name, MaterialColor c) in (rewrite.Colors ?? Colors).OrderBy(kv => kv.Key, StringComparer.Ordinal))
		{
			b.Append("    - ").Append(name).Append(": {r: ").Append(Format(c.R)).Append(", g: ")
				.Append(Format(c.G)).Append(", b: ").Append(Format(c.B)).Append(", a: ")
				.Append(Format(c.A)).Append('}').Append(_newline);
		}
		for (int i = _savedEnd; i < _lines.Length; i++)
		{
			b.Append(_lines[i]);
			// No ending after the last line, so a document that ended without a newline still
			// does, and one that ended with one keeps it through the trailing empty line.
			if (i < _lines.Length - 1)
				b.Append(_newline);
		}
		return b.ToString();
	}

	/// <summary>
	/// Formats a float round-trippably in the invariant culture, with a lowercase exponent.
	/// </summary>
	public static string Format(float value) =>
		value.ToString("R", CultureInfo.InvariantCulture).Replace("E", "e", StringComparison.Ordinal);

	// The 32-hex GUID following `guid: ` in an asset reference; null when the reference names none.
	private static string? GuidOf(string line)
	{
		int start = line.IndexOf("guid: ", StringComparison.Ordinal);
		if (start < 0)
			return null;
		start += "guid: ".Length;
		int end = start;
		// Counting stops at the first non-hex character, so "guid: 0000..., type" ends at the
		// comma.
		while (end < line.Length && Uri.IsHexDigit(line[end]))
			end++;
		// Any run other than exactly 32 hex digits is reported as no GUID.
		return end - start == 32 ? line[start..end] : null;
	}

	/// <summary>
	/// Reads the member lines of the m_TexEnvs entry at <paramref name="i"/>, leaving
	/// <paramref name="i"/> on its last member line; false when the texture reference is missing
	/// or not a flow mapping, or when a scale or offset does not parse.
	/// </summary>
	private static bool TryReadTexture(string[] lines, ref int i, int end, out MaterialTextureSlot slot)
	{
		slot = MaterialTextureSlot.Unassigned;
		string? reference = null;
		// Scale defaults to 1 and offset to 0 when an entry omits those members.
		float scaleX = 1f, scaleY = 1f, offsetX = 0f, offsetY = 0f;
		// Members are the following eight-space lines; the loop never reads past the block end.
		while (i + 1 < end && lines[i + 1].StartsWith("        ", StringComparison.Ordinal))
		{
			i++;
			string member = lines[i].Trim();
			if (member.StartsWith("m_Texture: ", StringComparison.Ordinal))
				reference = member["m_Texture: ".Length..].Trim();
			else if (member.StartsWith("m_Scale: ", StringComparison.Ordinal) && !TryParseVector2(member["m_Scale: ".Length..], out scaleX, out scaleY))
				return false;
			else if (member.StartsWith("m_Offset: ", StringComparison.Ordinal) && !TryParseVector2(member["m_Offset: ".Length..], out offsetX, out offsetY))
				return false;
		}
		// Only the braces are checked; the reference text between them is kept verbatim for Write.
		if (reference is null || !reference.StartsWith('{') || !reference.EndsWith('}'))
			return false;
		slot = new MaterialTextureSlot(reference, scaleX, scaleY, offsetX, offsetY);
		return true;
	}

	private static bool TryParseVector2(string text, out float x, out float y)
	{
		x = y = 0;
		string[] fields = Fields(text);
		// Exactly two fields are required, so a "{x: 1, y: 1, z: 0}" value is rejected.
		return fields.Length == 2 && TryParseFloat(fields[0], out x) && TryParseFloat(fields[1], out y);
	}

	private static bool TryParseColor(string text, out MaterialColor color)
	{
		color = default;
		string[] fields = Fields(text);
		if (fields.Length != 4
			|| !TryParseFloat(fields[0], out float r) || !TryParseFloat(fields[1], out float g)
			|| !TryParseFloat(fields[2], out float b) || !TryParseFloat(fields[3], out float a))
		{
			return false;
		}
		color = new MaterialColor(r, g, b, a);
		return true;
	}

	private static string[] Fields(string flow) =>
		flow.Trim().TrimStart('{').TrimEnd('}').Split(',', StringSplitOptions.RemoveEmptyEntries)
			.Select(part => part[(part.IndexOf(':') + 1)..].Trim()).ToArray();

	private static bool TryParseFloat(string text, out float value) =>
		float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
}
