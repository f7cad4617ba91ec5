/*
 * Holds the upload wizard's fixed settings: a twenty-second grace span, three identical detent
 * scales, a helper that waits until the upload service has the editor ready for the current
 * project, and a row record.
 */
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

public sealed partial class UploadWizardDialog : ContentDialog
{
    private static readonly TimeSpan LoginCheckingGrace = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Each detent doubles the previous one, from 0.25 to 4.0, leaving 1.0 in the middle with two
    /// steps on either side.
    /// </summary>
    private static readonly double[] BiasDetents = { 0.25, 0.5, 1.0, 2.0, 4.0 };
    private static readonly double[] TextureBiasDetents = { 0.25, 0.5, 1.0, 2.0, 4.0 };
    private static readonly double[] WeightDetents = { 0.25, 0.5, 1.0, 2.0, 4.0 };

    /// <summary>
    /// Forwards the current project's id and completes when the upload service's readiness task
    /// does.
    /// </summary>
    private async Task EnsureEditorAsync() =>
        await _upload.EnsureEditorReadyAsync(_project.Id);

    private sealed partial record SocketWeightRow(
        string Path,
        string Name,
        bool IsSocket,
        bool Owned,
        int DepthActions)
    {
        public string Path { get; init; } = Path;

        public string Name { get; init; } = Name;
    }
}
