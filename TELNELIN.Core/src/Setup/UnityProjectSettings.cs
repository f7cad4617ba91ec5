using System.IO;
using System.Text.RegularExpressions;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Normalizes a Unity project's <c>ProjectSettings\ProjectSettings.asset</c>
/// file: sets its <c>productName</c> and pins <c>activeInputHandler</c> to 0,
/// leaving the rest of the file as it is.
/// </summary>
public static class UnityProjectSettings
{
    public const string SharedProductName = "Layman's Avatar Studio";

    /// <summary>
    /// Whether <paramref name="projectPath"/> looks like an existing Unity project:
    /// it has an <c>Assets</c> folder and <c>ProjectSettings\ProjectVersion.txt</c>.
    /// </summary>
    public static bool IsUnityProject(string projectPath) =>
        Directory.Exists(projectPath)
        && Directory.Exists(Path.Combine(projectPath, "Assets"))
        && File.Exists(Path.Combine(projectPath, "ProjectSettings", "ProjectVersion.txt"));

    /// <summary>
    /// Sets <paramref name="projectPath"/>'s
    /// <c>ProjectSettings\ProjectSettings.asset</c> to
    /// <paramref name="productName"/> and <c>activeInputHandler: 0</c>, adding
    /// the latter if missing. When the file is missing but the
    /// <c>ProjectSettings</c> folder exists, a minimal file is written.
    /// </summary>
    /// <returns>
    /// <c>true</c> when the file was written.
    /// </returns>
    public static bool Normalize(string projectPath, string productName)
    {
        var settingsFolder = Path.Combine(projectPath, "ProjectSettings");
        var settingsFile = Path.Combine(settingsFolder, "ProjectSettings.asset");

        // A missing ProjectSettings folder means no project here, so nothing is created.
        if (!File.Exists(settingsFile))
        {
            if (!Directory.Exists(settingsFolder))
                return false;

            // The minimal file holds only the player-settings header and the two values this class
            // manages.
            File.WriteAllText(
                settingsFile,
                "%YAML 1.1\n"
                + "%TAG !u! tag:unity3d.com,2011:\n"
                + "--- !u!129 &1\n"
                + "PlayerSettings:\n"
                + "  m_ObjectHideFlags: 0\n"
                + "  serializedVersion: 26\n"
                + "  companyName: DefaultCompany\n"
                + "  productName: " + productName + "\n"
                + "  activeInputHandler: 0\n");
            return true;
        }

        var current = File.ReadAllText(settingsFile);
        // Multiline mode so ^ and $ match each line; every productName line is rewritten, keeping
        // its indentation.
        var updated = Regex.Replace(
            current,
            @"(?m)^(\s*productName:).*$",
            "$1 " + productName);

        // Replaces existing values first, so the append below happens only when no such line
        // exists at all.
        updated = Regex.Replace(updated, @"(?m)^(\s*activeInputHandler:).*$", "$1 0");
        if (!Regex.IsMatch(updated, @"(?m)^\s*activeInputHandler:"))
        {
            // Ensures the appended line starts on its own line.
            if (!updated.EndsWith('\n'))
                updated += "\n";
            updated += "  activeInputHandler: 0\n";
        }

        // Nothing is written when the content is already normalized, so the file's timestamp stays
        // unchanged.
        if (string.Equals(updated, current, StringComparison.Ordinal))
            return false;

        File.WriteAllText(settingsFile, updated);
        return true;
    }
}
