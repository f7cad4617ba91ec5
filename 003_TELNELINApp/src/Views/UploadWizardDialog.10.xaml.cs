using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

/// <summary>
/// The upload wizard: details → attest → login → progress → done or failed.
/// </summary>
public sealed partial class UploadWizardDialog : ContentDialog
{
    /// <summary>One socket weight row: a path in the component, its display name, whether it is a
    /// socket, whether the editor owns it, and its depth actions.</summary>
    private sealed record SocketWeightRow(string Path, string Name, bool IsSocket, bool Owned, int DepthActions);

    // Step names match the wizard beads (details → attest → login → progress → done/failed).
    private enum Step { Details, Attest, Login, Progress, Done, Failed }
}
