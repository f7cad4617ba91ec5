/*
 * Opens an avatar project in the studio. OpenProjectAsync picks the project, updates the stage
 * header and library selection, and restarts the 3D preview through the view model. A request for
 * the project that is already streaming, or already selected while busy, only refreshes the
 * header. TexturePick and TexturePickerSources describe where a chosen texture comes from, and
 * which delegates and services a customize panel reads choices from.
 */
using System;
using System.Collections.Generic;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;

using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Input;
using Windows.Foundation;
using Microsoft.UI.Xaml.Shapes;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using WinRT;

namespace TELNELIN.App.Views;

/// <summary>
/// The main avatar studio screen — 3D preview (left) + category rail / panels /
/// editable details (right), wired to <see cref="StudioViewModel"/>.
/// </summary>
public sealed partial class StudioPage : Page, ITitleBarHost
{
    private enum LightingColorTarget
    {
        Background = 0,
        Key = 1,
        Sky = 2,
        Ground = 3,
    }

    public async Task OpenProjectAsync(Guid projectId)
    {
        // This project is already streaming, so the preview is not restarted and only the header
        // and library selection are brought in line.
        if (Vm.IsStreaming && Vm.SelectedAvatar?.Id == projectId)
        {
            RefreshStageHeader(Vm.SelectedAvatar);
            SyncLibraryToProject(projectId);
            return;
        }

        // While the view model is busy, a switch to another project is ignored rather than queued.
        // Only the current project's header is refreshed.
        if (Vm.IsBusy)
        {
            var selected = Vm.SelectedAvatar;
            if (selected != null && selected.Id == projectId)
            {
                RefreshStageHeader(selected);
                SyncLibraryToProject(projectId);
            }
            return;
        }

        // Load runs before the lookup, so the id is searched in the freshly loaded list. An
        // unknown id returns after the library sync.
        Vm.Load();
        SyncLibraryToProject(projectId);
        var project = Vm.Avatars.FirstOrDefault(a => a.Id == projectId);
        if (project == null)
            return;

        Vm.MarkOpened(project);
        RefreshStageHeader(project);
        if (string.IsNullOrEmpty(project.BaseInstanceName))
            SetCategory(RailBase);
        Vm.SelectedAvatar = project;

        // The old preview stops before the resolution is pushed and a new one starts. After each
        // await, Ended can cut the sequence short.
        await Vm.StopPreviewAsync();
        if (UiLifetime.App.Ended("studioOpen"))
            return;

        Viewport.PushResolution();
        await Vm.StartPreviewAsync();
        if (UiLifetime.App.Ended("studioOpen"))
            return;

        // The customize panel state follows whichever rail button is active once the preview is
        // up.
        if ((_activeRailButton as FrameworkElement)?.Tag is string category)
            Vm.CustomizePanelActive = IsCustomizeCategory(category);
    }
}

internal abstract record TexturePick
{
    internal sealed record ProjectAsset(string AssetPath) : TexturePick;
    internal sealed record FromLibrary(LibraryTexture Texture) : TexturePick;
    internal sealed record FromDisk(string Path) : TexturePick;
}

/// <summary>
/// The texture-picker plumbing a project-scoped customize panel is built over: the
/// project's own assets, the shipped-bundle ranked seeds, the shared library + its
/// thumbnail front door, and the project-to-library copy.
/// </summary>
internal sealed record TexturePickerSources(
    Func<Task<IReadOnlyList<string>>> ProjectTextures,
    Func<string, Task<string?>> ProjectThumbnail,
    IReadOnlyList<string> RankedSeeds,
    TextureLibraryService Library,
    TextureThumbnailService Thumbnails,
    Func<string, Task> SaveToLibrary);
