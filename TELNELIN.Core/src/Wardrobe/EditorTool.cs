using System.Security.Cryptography;
using System.Text;

namespace TELNELIN.Core.Wardrobe;

//The sha256 of the lowercased folder's UTF-8 bytes, as twelve lowercase hex digits.
public sealed record EditorTool(string Folder, IReadOnlyList<string> Entries, string Via, string Name)
{
    /// <summary>
    /// Lowercasing first makes folders differing only in case share a hash; the prefix keeps 48
    /// bits, so distinct folders may collide.
    /// </summary>
    public string FolderHash =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Folder.ToLowerInvariant()))).Substring(0, 12);
}

//The chosen Tool, or the reason none was chosen.
public sealed record EditorToolVerdict(EditorTool? Tool, string? Declined);
