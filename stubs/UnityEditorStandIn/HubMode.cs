// Stand-in for the Unity Hub's headless editor install (it is NOT the Unity Hub: it downloads nothing). Run as
// `<this program> -- --headless install --version <v> --changeset <c>`, it installs this program (the Unity Editor
// stand-in in this folder) where the Hub puts an editor: <install root>/<v>/Editor/Unity.exe, with the package
// manager server file a whole editor has. The install root is the Hub's: the path in its user-data folder's
// secondaryInstallPath.json (%AppData%\UnityHub, off Windows $XDG_CONFIG_HOME/UnityHub), else its default
// %ProgramFiles%\Unity\Hub\Editor. It prints the Hub's status lines ("[Unity (<v>)] downloading 50 %", ...) as it goes.
// To stand for a Hub that goes quiet: when the file TELNELIN_HUB_QUIET names exists, this run removes it and then
// prints and writes nothing for the number of seconds in it before it carries on.
using System.Globalization;
using System.Text.Json;

namespace TELNELIN.Stubs.UnityEditorStandIn;

internal static class HubMode
{
    public static async Task<int> RunAsync(string[] args)
    {
        var version = Argument(args, "--version");
        if (args.FirstOrDefault() != "install" || string.IsNullOrEmpty(version))
        {
            Console.Error.WriteLine("Unity Hub stand-in: only `-- --headless install --version <v> --changeset <c>` is served");
            return 2;
        }

        void Status(string text) => Console.WriteLine($"[Unity ({version})] {text}");
        Status("downloading 0 %");
        Status("downloading 50 %");
        await GoQuietAsync();
        Status("downloading 100 %");
        Status("finished downloading");
        Status("installing");

        var editor = Path.Combine(InstallRoot(), version, "Editor");
        Directory.CreateDirectory(editor);
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory))
            File.Copy(file, Path.Combine(editor, Path.GetFileName(file)), overwrite: true);
        if (!OperatingSystem.IsWindows())
        {
            foreach (var file in new[] { "Unity", "Unity.exe" }.Select(name => Path.Combine(editor, name)))
                File.SetUnixFileMode(file, File.GetUnixFileMode(file) | UnixFileMode.UserExecute);
        }

        var server = Path.Combine(editor, "Data", "Resources", "PackageManager", "Server");
        Directory.CreateDirectory(server);
        File.WriteAllText(Path.Combine(server, "UnityPackageManager.exe"), "Stand-in for Unity's package manager server (not it).\n");
        Status("installed successfully");
        return 0;
    }

    private static string? Argument(string[] args, string name)
    {
        var at = Array.IndexOf(args, name);
        return at >= 0 && at < args.Length - 1 ? args[at + 1] : null;
    }

    /// <summary>The Hub's custom install root when its user-data folder names one, else its default.</summary>
    private static string InstallRoot()
    {
        var custom = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UnityHub", "secondaryInstallPath.json");
        if (File.Exists(custom) && JsonSerializer.Deserialize<string>(File.ReadAllText(custom)) is { Length: > 0 } root)
            return root;
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Unity", "Hub", "Editor");
    }

    private static async Task GoQuietAsync()
    {
        if (Environment.GetEnvironmentVariable("TELNELIN_HUB_QUIET") is not { Length: > 0 } marker || !File.Exists(marker))
            return;
        var seconds = double.Parse(File.ReadAllText(marker).Trim(), CultureInfo.InvariantCulture);
        File.Delete(marker);
        await Task.Delay(TimeSpan.FromSeconds(seconds));
    }
}
