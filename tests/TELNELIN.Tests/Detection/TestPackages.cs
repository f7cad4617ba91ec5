using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace TELNELIN.Tests.Detection;

/// <summary>Builds the small packages the detection tests read.</summary>
internal static class TestPackages
{
    /// <summary>The asset GUID a test package gives a project path: stable, so tests can refer to it.</summary>
    public static string GuidOf(string projectPath)
        => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(projectPath)));

    /// <summary>
    /// Writes a <c>.unitypackage</c>: a gzipped tar of one folder per asset GUID holding
    /// <c>pathname</c> and <c>asset</c>.
    /// </summary>
    public static string Write(string file, IReadOnlyDictionary<string, byte[]> assets)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        using var stream = File.Create(file);
        using var gzip = new GZipStream(stream, CompressionLevel.Fastest);
        using var tar = new TarWriter(gzip, TarEntryFormat.Ustar);
        foreach (var (path, bytes) in assets)
        {
            var guid = GuidOf(path);
            tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, $"{guid}/pathname")
                { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(path)) });
            tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, $"{guid}/asset")
                { DataStream = new MemoryStream(bytes) });
        }
        return file;
    }

    /// <summary>
    /// The parts of a binary FBX that name its model nodes, blend-shape channels and skin: each
    /// name, its record separator and its class, as an exporter writes them.
    /// </summary>
    public static byte[] Fbx(IEnumerable<string> nodes, IEnumerable<string> blendShapes, bool skinned)
    {
        var text = new StringBuilder("Kaydara FBX Binary  \0");
        foreach (var node in nodes) text.Append('\0').Append(node).Append("\0\u0001Model");
        foreach (var shape in blendShapes) text.Append('\0').Append(shape).Append("\0\u0001SubDeformerS\u0011\0\0\0BlendShapeChannel");
        if (skinned) text.Append("\0\u0001SubDeformerS\u0007\0\0\0Cluster");
        return Encoding.Latin1.GetBytes(text.ToString());
    }

    /// <summary>A prefab: one object with a skinned renderer of the model, and the avatar descriptor when asked.</summary>
    public static byte[] Prefab(string name, string modelGuid, bool avatarDescriptor)
    {
        var yaml = new StringBuilder()
            .Append("%YAML 1.1\n%TAG !u! tag:unity3d.com,2011:\n")
            .Append("--- !u!1 &100\nGameObject:\n  m_Component:\n  - component: {fileID: 400}\n  - component: {fileID: 300}\n")
            .Append("  m_Name: ").Append(name).Append("\n  m_IsActive: 1\n")
            .Append("--- !u!4 &400\nTransform:\n  m_GameObject: {fileID: 100}\n  m_Children: []\n  m_Father: {fileID: 0}\n")
            .Append("--- !u!137 &300\nSkinnedMeshRenderer:\n  m_GameObject: {fileID: 100}\n  m_Enabled: 1\n")
            .Append("  m_Mesh: {fileID: 4300000, guid: ").Append(modelGuid).Append(", type: 3}\n");
        if (avatarDescriptor)
            yaml.Append("--- !u!114 &200\nMonoBehaviour:\n  m_GameObject: {fileID: 100}\n  m_Enabled: 1\n")
                .Append("  m_Script: {fileID: 542108242, guid: 67cc4cb7839cd3741b63733d5adf0442, type: 3}\n");
        return Encoding.UTF8.GetBytes(yaml.ToString());
    }
}
