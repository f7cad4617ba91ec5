using System.Globalization;
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Telemetry;

/// <summary>
/// What a failed or finished avatar build leaves for the journal: the dialogs the editor dismissed
/// on its own, by token, and the NDMF report's counts and blocking plugin keys. No dialog text and
/// no report message is written.
/// </summary>
public static class BuildEvidenceJournal
{
    private const int MaxBlockingKeys = 5;

    /// <summary>Adds the evidence to <paramref name="data"/>; nothing for what is absent.</summary>
    public static void Write(Dictionary<string, string> data, IReadOnlyList<BridgeDismissedDialog>? dismissedDialogs, BridgeNdmfReportSummary? ndmfReport)
    {
        ArgumentNullException.ThrowIfNull(data);
        if (dismissedDialogs is { Count: > 0 })
        {
            data["dismissedDialogs"] = dismissedDialogs.Count.ToString(CultureInfo.InvariantCulture);
            data["dismissedDialogTokens"] = string.Join(",", dismissedDialogs.Select(d => EditorDialogClassifier.TokenForTitle(d.Title)).Distinct());
        }

        if (ndmfReport is not null)
        {
            data["ndmfEntries"] = ndmfReport.Count.ToString(CultureInfo.InvariantCulture);
            data["ndmfBlocking"] = ndmfReport.Blocking.ToString(CultureInfo.InvariantCulture);
            var keys = ndmfReport.BlockingEntries.Select(e => $"{e.Plugin}:{e.Key}").Distinct().Take(MaxBlockingKeys).ToList();
            if (keys.Count > 0)
            {
                data["ndmfBlockingKeys"] = string.Join(",", keys);
            }
        }
    }
}
