using System.Text.Json;

namespace TELNELIN.Core.Setup;

/// <summary>Whether Unity Hub records its user's acceptance of Unity's terms, read from its bookkeeping file.</summary>
/// <remarks>
/// Unity Hub writes this file once its user has gone through the terms, so reading it gives the answer
/// without starting Hub.
/// </remarks>
/// <param name="firstTimeSettingsFile">
/// The path Unity Hub writes its acceptance record to. Defaults to where it lives under
/// <see cref="Environment.SpecialFolder.ApplicationData"/>, the current user's own file.
/// </param>
public sealed class UnityHubTerms(string? firstTimeSettingsFile) : IUnityHubTerms
{
    private readonly string? _firstTimeSettingsFile = firstTimeSettingsFile;

    public UnityHubTerms()
        : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "UnityHub", "firstTimeSettings.json"))
    {
    }

    /// <inheritdoc />
    /// <remarks>
    /// Retries once after a short pause when the file exists but cannot be read on the first try -
    /// Unity Hub rewrites it in place (truncate then write), so a read that lands in that window finds
    /// it momentarily empty or half written. Any later failure is read as unknown, never as not accepted.
    /// </remarks>
    public bool? CheckAccepted()
    {
        // At most two reads are made: the first failure sleeps and loops again, and the second
        // failure returns null.
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return ReadAccepted();
            }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
            {
                if (attempt > 0)
                {
                    return null;
                }

                Thread.Sleep(50);
            }
        }
    }

    private bool? ReadAccepted()
    {
        // A missing file is read as unknown, since Hub may simply not have written it yet.
        if (!File.Exists(_firstTimeSettingsFile))
        {
            return null;
        }

        using var document = JsonDocument.Parse(File.ReadAllText(_firstTimeSettingsFile));
        var root = document.RootElement;
        var knowsAnything = false;
        if (root.TryGetProperty("hubLicenseEulaAcceptedAt", out var acceptedAt))
        {
            knowsAnything = true;
            // Any non-null value, such as a timestamp, counts as accepted; the value itself is not
            // parsed.
            if (acceptedAt.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined))
            {
                return true;
            }
        }
        if (root.TryGetProperty("hasSeenGetSetUp", out var seen))
        {
            knowsAnything = true;
            if (seen.ValueKind == JsonValueKind.True)
            {
                return true;
            }
        }
        if (root.TryGetProperty("showPersonalLicenseEulaFirstTimeModal", out var showing))
        {
            knowsAnything = true;
            if (showing.ValueKind == JsonValueKind.False)
            {
                return true;
            }
        }

        // When a known field is present but none of them signals acceptance, the result is false;
        // when none is present it is null, because the file says nothing either way.
        return knowsAnything ? false : null;
    }
}
