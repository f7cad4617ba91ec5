using System.Diagnostics;
using System.Text.Json;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Setup;

/// <summary>
/// A record that a setup run is building a project in a folder: which run (its process and start
/// time) and whether the folder was there before. It stays on disk until the run closes it, so a
/// run that died leaves word of what it may have left half-built.
/// </summary>
public sealed record ProvisioningClaim(
    Guid Id,
    string ProjectPath,
    bool DirectoryExistedBefore,
    int OwnerProcessId,
    DateTimeOffset? OwnerStartedAt);

/// <summary>
/// The open provisioning claims.
/// </summary>
public interface IProvisioningClaims
{
    /// <summary>Records that this run starts building a project at <paramref name="projectPath"/>.</summary>
    ProvisioningClaim Open(string projectPath, bool directoryExistedBefore);

    /// <summary>Every claim still open, this run's included.</summary>
    IReadOnlyList<ProvisioningClaim> List();

    /// <summary>Removes the claim; closing one that is gone does nothing.</summary>
    void Close(Guid id);
}

/// <summary>
/// Provisioning claims as one JSON file each in the app's provisioning folder.
/// </summary>
public sealed class ProvisioningClaims(AppPaths paths) : IProvisioningClaims
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    public ProvisioningClaim Open(string projectPath, bool directoryExistedBefore)
    {
        using var self = Process.GetCurrentProcess();
        var claim = new ProvisioningClaim(Guid.NewGuid(), Path.GetFullPath(projectPath), directoryExistedBefore,
            self.Id, StartOf(self));
        File.WriteAllText(FileOf(claim.Id), JsonSerializer.Serialize(claim, SerializerOptions));
        return claim;
    }

    public IReadOnlyList<ProvisioningClaim> List()
    {
        var claims = new List<ProvisioningClaim>();
        foreach (var file in Directory.EnumerateFiles(paths.ProvisioningDirectory, "*.json"))
        {
            try
            {
                if (JsonSerializer.Deserialize<ProvisioningClaim>(File.ReadAllText(file), SerializerOptions) is { } claim)
                    claims.Add(claim);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
            {
                // A claim that cannot be read is left for a later run.
            }
        }
        return claims;
    }

    public void Close(Guid id) => TransientFiles.TryDelete(FileOf(id));

    /// <summary>
    /// Whether the run that opened the claim is still running: a process with its id that started
    /// when it did. Without a recorded start time, any process with the id counts.
    /// </summary>
    public static bool IsOwnerAlive(ProvisioningClaim claim)
    {
        try
        {
            using var owner = Process.GetProcessById(claim.OwnerProcessId);
            if (owner.HasExited)
                return false;
            return claim.OwnerStartedAt is not { } recorded || StartOf(owner) is not { } started
                   || Math.Abs((started - recorded).TotalSeconds) < 1;
        }
        catch (Exception e) when (e is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    private string FileOf(Guid id) => Path.Combine(paths.ProvisioningDirectory, id.ToString("N") + ".json");

    private static DateTimeOffset? StartOf(Process process)
    {
        try
        {
            return new DateTimeOffset(process.StartTime.ToUniversalTime(), TimeSpan.Zero);
        }
        catch (Exception e) when (e is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
        {
            return null;
        }
    }
}
