// Stand-in for vrc-get, the VRChat package tool, for machines where it can't be had. It is NOT vrc-get: it fetches
// nothing and knows no package's contents. It serves the three commands TELNELIN runs, offline, on the project's files:
//   repo add <url>                    records the repository in the VCC settings file vrc-get keeps
//                                     (<local app data>/VRChatCreatorCompanion/settings.json, "userRepos");
//   install --yes <name> <version>    in a Unity project folder: declares the package at that version in
//                                     Packages/vpm-manifest.json and writes Packages/<name>/package.json at it;
//   resolve                           writes Packages/<name>/package.json for each package the manifest declares
//                                     or locks that the project does not hold.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TELNELIN.Stubs.VrcGetStandIn;

internal static class Program
{
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    private static int Main(string[] args)
    {
        try
        {
            return args switch
            {
                ["repo", "add", var url] => AddRepository(url),
                ["install", "--yes", var name, var version] => Install(name, version),
                ["resolve"] => Resolve(),
                _ => Fail(2, $"vrc-get stand-in: unsupported command `{string.Join(' ', args)}`"),
            };
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or InvalidOperationException)
        {
            return Fail(1, $"vrc-get stand-in: {e.Message}");
        }
    }

    private static int AddRepository(string url)
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "VRChatCreatorCompanion");
        var file = Path.Combine(folder, "settings.json");
        var settings = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) as JsonObject ?? [] : [];
        if (settings["userRepos"] is not JsonArray repositories)
            settings["userRepos"] = repositories = [];
        if (repositories.Any(r => r?["url"]?.GetValue<string>() == url))
        {
            Console.Error.WriteLine($"the repository {url} is already added");
            return 0;
        }

        repositories.Add(new JsonObject { ["url"] = url });
        Directory.CreateDirectory(folder);
        File.WriteAllText(file, settings.ToJsonString(Indented));
        Console.WriteLine($"added repository {url}");
        return 0;
    }

    private static int Install(string name, string version)
    {
        var manifest = ReadManifest(out var file);
        foreach (var section in new[] { "dependencies", "locked" })
        {
            if (manifest[section] is not JsonObject entries)
                manifest[section] = entries = [];
            entries[name] = section == "locked"
                ? new JsonObject { ["version"] = version, ["dependencies"] = new JsonObject() }
                : new JsonObject { ["version"] = version };
        }

        File.WriteAllText(file, manifest.ToJsonString(Indented));
        WritePackage(name, version);
        Console.WriteLine($"installed {name}@{version}");
        return 0;
    }

    private static int Resolve()
    {
        var manifest = ReadManifest(out _);
        foreach (var section in new[] { "locked", "dependencies" })
        {
            foreach (var (name, entry) in manifest[section] as JsonObject ?? [])
            {
                if (!Directory.Exists(Path.Combine("Packages", name)) && entry?["version"]?.GetValue<string>() is { } version)
                {
                    WritePackage(name, version);
                    Console.WriteLine($"resolved {name}@{version}");
                }
            }
        }

        return 0;
    }

    /// <summary>The project's Packages/vpm-manifest.json (empty when it has none); the working folder must be a
    /// Unity project.</summary>
    private static JsonObject ReadManifest(out string file)
    {
        if (!Directory.Exists("Packages"))
            throw new InvalidOperationException($"{Environment.CurrentDirectory} is not a Unity project (no Packages folder)");
        file = Path.Combine("Packages", "vpm-manifest.json");
        return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) as JsonObject ?? [] : [];
    }

    private static void WritePackage(string name, string version)
    {
        var folder = Path.Combine("Packages", name);
        Directory.CreateDirectory(folder);
        var package = new JsonObject
        {
            ["name"] = name,
            ["version"] = version,
            ["description"] = "Written by the vrc-get stand-in: the package's name and version only, none of its files.",
        };
        File.WriteAllText(Path.Combine(folder, "package.json"), package.ToJsonString(Indented));
    }

    private static int Fail(int code, string message)
    {
        Console.Error.WriteLine(message);
        return code;
    }
}
