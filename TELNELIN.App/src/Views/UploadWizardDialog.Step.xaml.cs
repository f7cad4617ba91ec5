using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

/// <summary>
/// The upload wizard: details → attest → login → progress → done or failed.
/// </summary>
public sealed partial class UploadWizardDialog : ContentDialog
{
    // Step names match the wizard beads (details → attest → login → progress → done/failed).
    private enum Step { Details, Attest, Login, Progress, Done, Failed }
}
