// Stand-in for the Unity Editor with TELNELIN's bridge plug-in, for machines where Unity can't be had.
// It is NOT Unity: it renders, compiles, builds and uploads nothing. It takes the editor's command
// line (-projectPath <folder>, -logFile <file>; every other argument is accepted and ignored), serves the bridge's
// named pipe (BridgeClientOptions' default name, or the one in TELNELIN_BRIDGE_PIPE), and answers the bridge's line-delimited JSON requests: hello and ping with its real values (this
// process's id, the project folder's name, the Unity version of the install folder it runs from), every other
// method with a plain success and an empty result. Where a job checks the answer, it answers from what it holds:
// a package import unpacks the .unitypackage into the project and an asset exists when its file does there; one
// scene is open (untitled until the workspace scene is opened) and holds the objects instantiated into it, each
// named after its prefab, at the root or under the parent named; objects are queried and deleted there; saving
// writes the scene into the project as a Unity scene file (an untitled scene is saved as the workspace scene) and
// opening reads it back; an avatar test it is asked to start reads as ready until it is stopped, a build it is
// asked for reads as done, and a deferred command as settled. It writes nothing into the project that Unity would
// not: the log file it is given, an imported package's files and the saved scene. Each request and answer is logged
// there and to stderr.
using System.Formats.Tar;
using System.IO.Compression;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TELNELIN.Stubs.UnityEditorStandIn;

internal static class Program
{
    /// <summary>The pipe the bridge client connects to (BridgeClientOptions.PipeName): its default, or the name a
    /// host that set its own gives the stand-in in TELNELIN_BRIDGE_PIPE.</summary>
    private static readonly string PipeName =
        Environment.GetEnvironmentVariable("TELNELIN_BRIDGE_PIPE") is { Length: > 0 } named ? named : "telnelin-unity-bridge";

    /// <summary>The bridge plug-in's package in a project's Packages folder.</summary>
    private const string BridgePackage = "com.telnelin.unitybridge";

    /// <summary>The bridge protocol this stand-in speaks: every method of 1.162 is answered.</summary>
    private const int ProtocolMajor = 1;
    private const int ProtocolMinor = 162;

    private static readonly UTF8Encoding Utf8 = new(encoderShouldEmitUTF8Identifier: false);
    private static readonly Lock LogLock = new();
    private static StreamWriter? _log;

    private static string _projectPath = "";
    private static bool _testing;
    private static bool _built;
    private static string _unityVersion = "";

    private static async Task<int> Main(string[] args)
    {
        if (args is ["--", "--headless", .. var hub])
            return await HubMode.RunAsync(hub);
        var projectPath = Argument(args, "-projectPath");
        if (string.IsNullOrEmpty(projectPath) || !Directory.Exists(projectPath))
        {
            Console.Error.WriteLine($"Unity Editor stand-in: -projectPath names no folder ('{projectPath}')");
            return 1;
        }

        _projectPath = Path.GetFullPath(projectPath);
        _unityVersion = EditorVersion();
        var logFile = Argument(args, "-logFile");
        if (!string.IsNullOrEmpty(logFile) && logFile != "-")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(logFile))!);
            _log = new StreamWriter(new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), Utf8) { AutoFlush = true };
        }

        Log($"Unity Editor stand-in (not Unity) {_unityVersion}, pid {Environment.ProcessId}, project '{ProjectName}' at {_projectPath}, pipe '{PipeName}'");
        Log($"command line: {string.Join(' ', args)}");

        using var stop = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
        _ = WatchParentAsync(stop);
        try
        {
            await ServeAsync(stop.Token);
        }
        catch (OperationCanceledException) when (stop.IsCancellationRequested)
        {
        }

        Log("stand-in exiting");
        return 0;
    }

    private static string ProjectName => Path.GetFileName(Path.TrimEndingDirectorySeparator(_projectPath));

    /// <summary>Unity's arguments are matched ignoring case; the value is the next argument.</summary>
    private static string? Argument(string[] args, string name)
    {
        for (var i = 0; i < args.Length - 1; i++)
        {
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                return args[i + 1];
        }

        return null;
    }

    /// <summary>The version of the install this runs from (…/&lt;version&gt;/Editor/), else the project's
    /// ProjectSettings/ProjectVersion.txt.</summary>
    private static string EditorVersion()
    {
        var folder = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
        if (string.Equals(folder.Name, "Editor", StringComparison.OrdinalIgnoreCase) && folder.Parent is { } install)
            return install.Name;

        var versionFile = Path.Combine(_projectPath, "ProjectSettings", "ProjectVersion.txt");
        if (File.Exists(versionFile))
        {
            foreach (var line in File.ReadLines(versionFile))
            {
                if (line.StartsWith("m_EditorVersion:", StringComparison.Ordinal))
                    return line["m_EditorVersion:".Length..].Trim();
            }
        }

        return "0.0.0f0";
    }

    /// <summary>One pipe instance per client; each connection is answered line by line until it closes. The next
    /// instance is open before a connected one is handed on, so the pipe never goes away between two clients.</summary>
    private static async Task ServeAsync(CancellationToken cancellationToken)
    {
        var server = NewInstance();
        try
        {
            while (true)
            {
                await server.WaitForConnectionAsync(cancellationToken);
                var connected = server;
                server = NewInstance();
                _ = AnswerAsync(connected, cancellationToken);
            }
        }
        finally
        {
            await server.DisposeAsync();
        }
    }

    private static NamedPipeServerStream NewInstance() => new(PipeName, PipeDirection.InOut,
        NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

    private static async Task AnswerAsync(NamedPipeServerStream pipe, CancellationToken cancellationToken)
    {
        await using var _ = pipe;
        using var reader = new StreamReader(pipe, Utf8, detectEncodingFromByteOrderMarks: false, leaveOpen: true);
        await using var writer = new StreamWriter(pipe, Utf8, leaveOpen: true) { AutoFlush = true, NewLine = "\n" };
        try
        {
            while (await reader.ReadLineAsync(cancellationToken) is { } line)
            {
                if (line.Length == 0)
                    continue;
                string reply;
                try
                {
                    reply = Answer(line);
                }
                catch (Exception ex) when (ex is InvalidOperationException or IOException or UnauthorizedAccessException or FormatException)
                {
                    Log($"<- failed: {line}: {ex.Message}");
                    reply = new JsonObject
                    {
                        ["id"] = IdOf(line),
                        ["ok"] = false,
                        ["error"] = new JsonObject { ["code"] = "commandFailed", ["message"] = ex.Message },
                    }.ToJsonString();
                }

                await writer.WriteLineAsync(reply);
            }
        }
        catch (IOException)
        {
            // The client went away mid-line.
        }
        catch (OperationCanceledException)
        {
        }
    }

    private static int IdOf(string line)
    {
        try
        {
            return JsonNode.Parse(line, CaseInsensitive)?["id"]?.GetValue<int>() ?? 0;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException)
        {
            return 0;
        }
    }

    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    /// <summary>One request line in, one reply line out, carrying the request's id.</summary>
    private static string Answer(string line)
    {
        JsonObject? request;
        try
        {
            request = JsonNode.Parse(line, CaseInsensitive) as JsonObject;
        }
        catch (JsonException)
        {
            request = null;
        }

        if (request is null || request["method"]?.GetValue<string>() is not { Length: > 0 } method)
        {
            Log($"<- unreadable request: {line}");
            return new JsonObject
            {
                ["id"] = request?["id"]?.DeepClone() ?? 0,
                ["ok"] = false,
                ["error"] = new JsonObject { ["code"] = "badRequest", ["message"] = "the request is not a JSON object with a method" },
            }.ToJsonString();
        }

        var result = method switch
        {
            "hello" => Hello(),
            "ping" => Ping(),
            // A deferred command has already settled when it is polled: nothing here runs for long.
            "pollDeferred" => new JsonObject { ["state"] = "ok", ["result"] = new JsonObject() },
            // The avatar test session: up from its start until its stop.
            "testStart" => Set(ref _testing, true),
            "testStop" => Set(ref _testing, false),
            "testStatus" => new JsonObject { ["state"] = _testing ? "ready" : "idle", ["playMode"] = _testing },
            // An import unpacks the package into the project, as Unity does; nothing is compiled.
            "importPackage" => ImportPackage(Text(request, "path")),
            "assetExists" => new JsonObject { ["exists"] = AssetExists(Text(request, "path")) },
            // The one open scene: its path and the names of its root objects.
            "debugSceneState" => Scene(s => new JsonObject { ["path"] = s.Path, ["dirty"] = false, ["loaded"] = new JsonArray(s.Path) }),
            "openScene" => Scene(s => new JsonObject { ["opened"] = s.Open() }),
            "saveScene" => Scene(s => new JsonObject { ["path"] = s.Save(), ["saved"] = true }),
            "listRoots" => Scene(s => new JsonObject
            {
                ["roots"] = new JsonArray([.. s.Roots.Select(r => (JsonNode)r)]),
                ["activeScene"] = s.Path == OpenScene.WorkspacePath ? "telnelinScene" : s.Path.Length == 0 ? "untitled" : "other",
                ["sceneCount"] = 1,
            }),
            // An instance is named after its prefab, as Unity names it; without a parent it is a root of the scene.
            "instantiatePrefab" => Scene(s => new JsonObject { ["name"] = s.Instantiate(Text(request, "path"), Text(request, "parent")) }),
            "queryObject" => Scene(s => s.Query(Text(request, "name"), Text(request, "root"), Text(request, "path"))),
            "deleteObject" => Scene(s => s.Delete(Text(request, "name") ?? OpenScene.Address(Text(request, "root"), Text(request, "path")))),
            // A build ends as soon as it starts: nothing is built.
            "buildAvatar" or "buildAndUpload" => Set(ref _built, true),
            "buildStatus" => new JsonObject { ["state"] = _built ? "done" : "idle", ["detail"] = "" },
            _ => new JsonObject(),
        };
        var reply = new JsonObject { ["id"] = request["id"]?.DeepClone(), ["ok"] = true, ["result"] = result }.ToJsonString();
        Log($"<- {method} {request["params"]?.ToJsonString() ?? "{}"}");
        Log($"-> {method} {reply}");
        return reply;
    }

    /// <summary>Unpacks a .unitypackage (a gzipped tar of &lt;guid&gt;/pathname, asset and asset.meta) into the project.</summary>
    private static JsonObject ImportPackage(string? package)
    {
        if (package is null || !File.Exists(package))
            return new JsonObject { ["note"] = $"no package at '{package}'", ["import"] = "failed", ["compiled"] = false };

        var items = new Dictionary<string, Dictionary<string, byte[]>>(StringComparer.Ordinal);
        try
        {
            using var gzip = new GZipStream(File.OpenRead(package), CompressionMode.Decompress);
            using var tar = new TarReader(gzip);
            while (tar.GetNextEntry() is { } entry)
            {
                var name = entry.Name.Replace('\\', '/').TrimStart('.', '/');
                var slash = name.IndexOf('/');
                if (entry.DataStream is null || slash <= 0)
                    continue;
                using var data = new MemoryStream();
                entry.DataStream.CopyTo(data);
                var guid = name[..slash];
                if (!items.TryGetValue(guid, out var parts))
                    items[guid] = parts = new Dictionary<string, byte[]>(StringComparer.Ordinal);
                parts[name[(slash + 1)..]] = data.ToArray();
            }
        }
        catch (Exception ex) when (ex is InvalidDataException or FormatException or IOException)
        {
            return new JsonObject { ["note"] = $"'{package}' is not a Unity package: {ex.Message}", ["import"] = "failed", ["compiled"] = false };
        }

        var imported = 0;
        foreach (var parts in items.Values)
        {
            if (!parts.TryGetValue("pathname", out var pathname))
                continue;
            var relative = Encoding.UTF8.GetString(pathname).Split('\n')[0].Trim();
            var target = Path.GetFullPath(Path.Combine(_projectPath, relative));
            if (!target.StartsWith(_projectPath + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                continue;
            if (parts.TryGetValue("asset", out var asset))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.WriteAllBytes(target, asset);
                imported++;
            }
            else
            {
                Directory.CreateDirectory(target);
            }

            if (parts.TryGetValue("asset.meta", out var meta))
                File.WriteAllBytes(target + ".meta", meta);
        }

        return new JsonObject
        {
            ["note"] = $"{imported} assets imported from {Path.GetFileName(package)}",
            ["import"] = "completed",
            ["compiled"] = false,
            ["compileFailed"] = false,
            ["compileErrors"] = 0,
        };
    }

    /// <summary>An asset path ("Assets/…", "Packages/…") names a file or folder of the project.</summary>
    private static bool AssetExists(string? path)
    {
        if (string.IsNullOrEmpty(path))
            return false;
        var full = Path.GetFullPath(Path.Combine(_projectPath, path));
        return full.StartsWith(_projectPath + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            && (File.Exists(full) || Directory.Exists(full));
    }

    private static string? Text(JsonObject request, string name) =>
        request["params"]?[name] is JsonValue value && value.TryGetValue<string>(out var text) ? text : null;

    private static readonly OpenScene TheScene = new();

    private static JsonObject Scene(Func<OpenScene, JsonObject> read)
    {
        lock (TheScene)
            return read(TheScene);
    }

    /// <summary>The editor's one open scene: untitled until the workspace scene is opened, then its objects, each under
    /// its parent. It is kept in the project as Unity keeps it: saving writes the scene file, opening reads it.</summary>
    private sealed class OpenScene
    {
        public const string WorkspacePath = "Assets/TELNELIN.unity";

        private readonly List<SceneObject> _roots = [];

        public string Path { get; private set; } = "";

        public IEnumerable<string> Roots => _roots.Select(r => r.Name);

        /// <summary>False when the workspace scene is already the open one.</summary>
        public bool Open()
        {
            if (Path == WorkspacePath)
                return false;
            Path = WorkspacePath;
            _roots.Clear();
            if (File.Exists(FileOf(Path)))
                Read(File.ReadAllText(FileOf(Path)));
            return true;
        }

        /// <summary>Writes the scene where its path says; an untitled scene becomes the workspace scene.</summary>
        public string Save()
        {
            if (Path.Length == 0)
                Path = WorkspacePath;
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FileOf(Path))!);
            File.WriteAllText(FileOf(Path), Write());
            return Path;
        }

        public string Instantiate(string? prefab, string? parent)
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(prefab ?? "");
            var under = parent is null ? _roots
                : Locate(parent)?.Object.Children ?? throw new InvalidOperationException($"no object '{parent}' in the scene");
            under.Add(new SceneObject(name));
            return name;
        }

        /// <summary>The objects at a path under the named roots, or of a name under them (every root when none is
        /// named); a path is relative to its root, the root itself at "".</summary>
        public JsonObject Query(string? name, string? root, string? path)
        {
            var roots = _roots.Where(r => root is null || r.Name == root).ToList();
            var matches = new JsonArray();
            foreach (var r in roots)
            {
                foreach (var (found, at) in Walk(r, ""))
                {
                    if (path is not null ? at == path : found.Name == name)
                    {
                        matches.Add(new JsonObject
                        {
                            ["root"] = r.Name,
                            ["path"] = at,
                            ["activeSelf"] = true,
                            ["activeInHierarchy"] = true,
                            ["childNames"] = new JsonArray([.. found.Children.Select(c => (JsonNode)c.Name)]),
                            ["componentTypes"] = new JsonArray("Transform"),
                        });
                    }
                }
            }

            var result = new JsonObject { ["matchCount"] = matches.Count, ["exists"] = matches.Count > 0, ["matches"] = matches };
            if (root is not null)
                result["rootMatchCount"] = roots.Count;
            return result;
        }

        public JsonObject Delete(string? address)
        {
            if (address is not null && Locate(address) is var (siblings, found))
                siblings.Remove(found);
            return new JsonObject();
        }

        /// <summary>A root's name, then a path under it ("Body/Jacket").</summary>
        public static string? Address(string? root, string? path) =>
            root is null ? null : string.IsNullOrEmpty(path) ? root : root + "/" + path;

        private (List<SceneObject> Siblings, SceneObject Object)? Locate(string address)
        {
            var siblings = _roots;
            SceneObject? found = null;
            foreach (var name in address.Split('/'))
            {
                siblings = found?.Children ?? siblings;
                found = siblings.FirstOrDefault(o => o.Name == name);
                if (found is null)
                    return null;
            }

            return (siblings, found!);
        }

        private static IEnumerable<(SceneObject Object, string Path)> Walk(SceneObject from, string path)
        {
            yield return (from, path);
            foreach (var child in from.Children)
            {
                foreach (var below in Walk(child, path.Length == 0 ? child.Name : path + "/" + child.Name))
                    yield return below;
            }
        }

        private static string FileOf(string scenePath) => System.IO.Path.Combine(_projectPath, scenePath);

        /// <summary>Unity's scene text: a GameObject and its Transform per object, each Transform naming its
        /// parent's (m_Father, 0 at the root); a parent comes before its children.</summary>
        private string Write()
        {
            var text = new StringBuilder("%YAML 1.1\n%TAG !u! tag:unity3d.com,2011:\n");
            var next = 1;
            void Add(SceneObject obj, int father)
            {
                int gameObject = next++, transform = next++;
                text.Append($"--- !u!1 &{gameObject}\nGameObject:\n  m_Name: {obj.Name}\n  m_Component:\n  - component: {{fileID: {transform}}}\n");
                text.Append($"--- !u!4 &{transform}\nTransform:\n  m_GameObject: {{fileID: {gameObject}}}\n  m_Father: {{fileID: {father}}}\n");
                foreach (var child in obj.Children)
                    Add(child, transform);
            }

            foreach (var root in _roots)
                Add(root, 0);
            return text.ToString();
        }

        private void Read(string text)
        {
            var names = new Dictionary<string, string>();
            var transforms = new Dictionary<string, SceneObject>();
            string id = "", gameObject = "";
            foreach (var line in text.Split('\n'))
            {
                if (line.StartsWith("--- ", StringComparison.Ordinal))
                    id = line[(line.IndexOf('&') + 1)..].Trim();
                else if (line.StartsWith("  m_Name: ", StringComparison.Ordinal))
                    names[id] = line["  m_Name: ".Length..].TrimEnd('\r');
                else if (line.StartsWith("  m_GameObject: ", StringComparison.Ordinal))
                    gameObject = FileId(line);
                else if (line.StartsWith("  m_Father: ", StringComparison.Ordinal) && names.TryGetValue(gameObject, out var name))
                    (FileId(line) is "0" ? _roots : transforms[FileId(line)].Children).Add(transforms[id] = new SceneObject(name));
            }

            static string FileId(string line) => line[(line.IndexOf("fileID: ", StringComparison.Ordinal) + 8)..].TrimEnd('}', ' ', '\r');
        }
    }

    private sealed class SceneObject(string name)
    {
        public string Name { get; } = name;

        public List<SceneObject> Children { get; } = [];
    }

    private static JsonObject Set(ref bool flag, bool value)
    {
        flag = value;
        return new JsonObject();
    }

    private static JsonObject Ping() => new()
    {
        ["unityVersion"] = _unityVersion,
        ["projectName"] = ProjectName,
        ["processId"] = Environment.ProcessId,
        ["compileErrors"] = 0,
        ["compileFailed"] = false,
    };

    private static JsonObject Hello() => new()
    {
        ["protocolVersion"] = $"{ProtocolMajor}.{ProtocolMinor}",
        ["protocolMajor"] = ProtocolMajor,
        ["protocolMinor"] = ProtocolMinor,
        ["bridgeVersion"] = BridgeVersion(),
        ["unityVersion"] = _unityVersion,
        ["projectName"] = ProjectName,
        ["processId"] = Environment.ProcessId,
        ["generation"] = 1,
        ["editorState"] = "ready",
        ["msSinceMainTick"] = 0,
        ["packages"] = Packages(),
        ["compileErrors"] = 0,
        ["compileFailed"] = false,
    };

    /// <summary>The version of the bridge package installed in the project, as its package.json gives it.</summary>
    private static string BridgeVersion()
    {
        var package = Path.Combine(_projectPath, "Packages", BridgePackage, "package.json");
        try
        {
            if (File.Exists(package) && JsonNode.Parse(File.ReadAllText(package))?["version"] is JsonValue version
                && version.TryGetValue<string>(out var text))
                return text;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            Log($"{BridgePackage}/package.json unreadable: {ex.Message}");
        }

        return "0.0.0";
    }

    /// <summary>The project's package dependencies as its Packages/manifest.json lists them.</summary>
    private static JsonObject Packages()
    {
        var packages = new JsonObject();
        var manifest = Path.Combine(_projectPath, "Packages", "manifest.json");
        try
        {
            if (File.Exists(manifest)
                && JsonNode.Parse(File.ReadAllText(manifest))?["dependencies"] is JsonObject dependencies)
            {
                foreach (var (name, version) in dependencies)
                {
                    if (version is JsonValue value && value.TryGetValue<string>(out var text))
                        packages[name] = text;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            Log($"Packages/manifest.json unreadable: {ex.Message}");
        }

        return packages;
    }

    private static void Log(string text)
    {
        var line = $"[TELNELIN Unity stand-in] {text}";
        lock (LogLock)
        {
            Console.Error.WriteLine(line);
            _log?.WriteLine(line);
        }
    }

    /// <summary>Off Windows the stand-in ends with the process that started it, so no test run leaves one behind.</summary>
    private static async Task WatchParentAsync(CancellationTokenSource stop)
    {
        if (OperatingSystem.IsWindows() || ParentId() is not { } parent)
            return;
        while (!stop.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            if (ParentId() != parent)
            {
                Log("the process that started the stand-in ended");
                stop.Cancel();
            }
        }
    }

    private static int? ParentId()
    {
        try
        {
            // /proc/self/stat: "pid (comm) state ppid ..."; comm may hold spaces, so fields are read after its ')'.
            var stat = File.ReadAllText("/proc/self/stat");
            var fields = stat[(stat.LastIndexOf(')') + 2)..].Split(' ');
            return int.Parse(fields[1], System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is IOException or FormatException or ArgumentException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
