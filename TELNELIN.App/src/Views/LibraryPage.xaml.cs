/*
 * The Library page's code-behind handles its per-row actions and file drops. Dropped files are
 * split by extension between texture import and general import. Asset rows can be revealed on
 * disk, relinked to a store URL, given a base or category, redetected, verified or deleted, and
 * texture rows can be revealed or removed. Handlers take their row from the sender's Tag or
 * DataContext, call the Library, Intake or Textures services, and report through ContentDialogs
 * shown by DialogGate.TryShowAsync, treating any result other than Primary as a cancel.
 * AskVerdictAsync builds the one verdict dialog that assign, change-type and redetect share, and
 * ReassignAsync applies its answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Import;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Wardrobe;
using TELNELIN.Detection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;

namespace TELNELIN.App.Views;

public sealed partial class LibraryPage : Page, ITitleBarHost
{
    /// <summary>A texture image dropped onto the page always goes to the Textures row (never the
    /// oufit routing); .dk3d and everything else still go to Import.</summary>
    private async Task RouteImportsAsync(IEnumerable<string> paths)
    {
        var textures = new List<string>();
        var others = new List<string>();
        // Each path is matched by extension, case-insensitively, against
        // TexturePickerDialog.ImageExtensions, and the ternary picks which list gets it. For
        // example, "skin.PNG" lands in textures if ".png" is listed, while "pack.dk3d" lands in
        // others.
        foreach (var path in paths)
        {
            (TexturePickerDialog.ImageExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase)
                ? textures
                : others).Add(path);
        }

        // Non-texture paths go to Intake first, and only when there are any. ImportFiles is called
        // without await before the texture import below starts.
        if (others.Count > 0)
            Intake.ImportFiles(others);
        // A drop with no images returns here, so Textures is not touched and no failure dialog can
        // appear.
        if (textures.Count == 0)
            return;
        // ImportFilesAsync hands back the failed items as one collection. They are joined with ",
        // " into a single localized message, so many failures still produce one dialog rather than
        // one per file.
        var failures = await Textures.ImportFilesAsync(textures);
        if (failures.Count > 0)
            await DialogGate.TryShowAsync(new ContentDialog
            {
                Tag = "LibraryTextureImportFailed",
                RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
                XamlRoot = XamlRoot,
                Title = _strings["Library_TextureImportFailedTitle"],
                CloseButtonText = _strings["Wardrobe_ErrorDialogClose"],
                Content = new TextBlock
                {
                    Text = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                        _strings["Library_TextureImportFailedFormat"], string.Join(", ", failures)),
                    TextWrapping = TextWrapping.Wrap,
                },
            });
    }

    /// <summary>Open the imported file's catalog listing.</summary>
    private void OnViewOnStoreClicked(object sender, RoutedEventArgs e)
    {
        // The import item comes from the sender's DataContext, not its Tag as in the other
        // handlers. A sender with any other DataContext does nothing.
        if (sender is FrameworkElement { DataContext: ImportItemViewModel item })
            Intake.OpenInStore(item);
    }

    /// <summary>Open the owning pack's catalog listing.</summary>
    private void OnViewOnStoreMenuClicked(object sender, RoutedEventArgs e)
    {
        // The menu variant reads the asset row from Tag and opens its ProductUrl, the owning
        // pack's listing rather than an import item's.
        if ((sender as FrameworkElement)?.Tag is WardrobeAssetViewModel row)
            Intake.OpenInStore(row.ProductUrl);
    }

    /// <summary>
    /// Only storage-item payloads are accepted, as Copy. Any other drag leaves AcceptedOperation at
    /// its default, so no drop is offered.
    /// </summary>
    private void OnDragOver(object sender, DragEventArgs e)
    {
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
            e.AcceptedOperation = DataPackageOperation.Copy;
    }

    private async void OnDrop(object sender, DragEventArgs e)
    {
        // The storage-item check is repeated on drop. The items' Path values are copied into an
        // array before routing, so RouteImportsAsync walks a fixed list.
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            var items = await e.DataView.GetStorageItemsAsync();
            await RouteImportsAsync(items.Select(i => i.Path).ToArray());
        }
    }

    private async void OnShowOnDiskClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // A sender whose Tag is not an asset row ends the handler without any dialog.
            if ((sender as FrameworkElement)?.Tag is not WardrobeAssetViewModel row)
                return;
            // An archive-backed row resolves to its .dk3d (reveals), otherwise the
            // legacy flat mod folder (ExtractedPath may be null for a v1 row) — still a folder.
            if (row.Asset.ArchivePath is { } archive && File.Exists(archive))
            {
                // TryRevealInExplorer reports failure by returning false. The message is then
                // formatted with the archive path and shown in the shared shell-failure dialog.
                if (!ShellLauncher.TryRevealInExplorer(archive))
                    await ShowShellOpenFailedAsync(_strings.Format("Shell_RevealFailedFormat", archive));
                // This return keeps a present archive from falling through to the folder branch,
                // even when revealing it failed.
                return;
            }
            // When neither the archive nor the folder exists on disk, nothing is opened and no
            // dialog is shown.
            if (row.Asset.ExtractedPath is { } folder && Directory.Exists(folder))
            {
                if (!ShellLauncher.TryOpenFolder(folder))
                    await ShowShellOpenFailedAsync(_strings.Format("Shell_OpenFolderFailedFormat", folder));
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>Re-link a Downstation/Forge-sourced mod to its catalog listing — rows imported
    /// from a local file never had a link to re-derive.</summary>
    private async void OnUpdateFromStoreLinkClicked(object sender, RoutedEventArgs e)
    {
        // Only asset rows carry a store link to update; any other Tag returns before a dialog is
        // built.
        if ((sender as FrameworkElement)?.Tag is not WardrobeAssetViewModel row)
            return;
        var urlBox = new TextBox
        {
            Header = _strings["Library_UpdateFromLinkUrlLabel"],
            PlaceholderText = _strings["Library_UpdateFromLinkUrlPlaceholder"],
            MinWidth = 360,
        };
        // The URL box is declared outside the dialog so its text can be read after the dialog
        // closes.
        var dialog = new ContentDialog
        {
            Tag = "LibraryUpdateFromStoreLink",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Library_UpdateFromLinkDialogTitle"],
            PrimaryButtonText = _strings["Library_UpdateFromLinkConfirm"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Primary,
            Content = new StackPanel
            {
                Spacing = 8,
                MaxWidth = 400,
                Children =
                {
                    new TextBlock
                    {
                        Text = _strings["Library_UpdateFromLinkBody"],
                        TextWrapping = TextWrapping.Wrap,
                    },
                    urlBox,
                    // A user's own paste was the hard blocker — concrete shape cues
                    // show right under the field before they reach for the download button.
                    new TextBlock
                    {
                        Text = _strings["Library_UpdateFromLinkExamples"],
                        Style = (Style)Application.Current.Resources["CaptionTextBlockStyle"],
                        TextWrapping = TextWrapping.Wrap,
                        IsTextSelectionEnabled = true,
                    },
                },
            },
        };
        // Any result other than Primary, including Close, leaves the asset untouched.
        var result = await DialogGate.TryShowAsync(dialog);
        if (result != ContentDialogResult.Primary)
            return;
        var linked = Uri.TryCreate(urlBox.Text?.Trim(), UriKind.Absolute, out var url)
            && url.Scheme == Uri.UriSchemeHttps
            && await Library.UpdateAssetFromStoreLinkAsync(row, url);
        if (!linked)
        {
            await DialogGate.TryShowAsync(new ContentDialog
            {
                Tag = "LibraryUpdateFromStoreLinkFailed",
                RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
                XamlRoot = XamlRoot,
                Title = _strings["Library_UpdateFromLinkFailedTitle"],
                CloseButtonText = _strings["Wardrobe_ErrorDialogClose"],
                Content = new TextBlock
                {
                    Text = _strings["Library_UpdateFromLinkFailedBody"],
                    TextWrapping = TextWrapping.Wrap,
                },
            });
            return;
        }
        // Groups are rebuilt only after a successful link; the cancel and failure paths return
        // before this line.
        ScheduleRebuildGroups();
    }

    private async void OnAssignBaseClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            if ((sender as FrameworkElement)?.Tag is not WardrobeAssetViewModel row)
                return;
            // The action fits a no-verdict row too (fingerprint.cs); a
            // dialog failure closes here and a later click retries cleanly.
            var resolution = await AskVerdictAsync(row, includeCategory: false, hint: _strings["Library_AssignBaseHint"]);
            if (resolution is not null)
                await ReassignAsync(row, resolution);
        }
        catch (Exception)
        {
        }
    }

    private async void OnChangeTypeClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            if ((sender as FrameworkElement)?.Tag is not WardrobeAssetViewModel row)
                return;
            // A settled button chip can still be the wrong TYPE;
            // changing the asset to a clothing category reclassifies.
            var resolution = await AskVerdictAsync(row, includeCategory: true, hint: _strings["Library_ChangeTypeHint"]);
            if (resolution is not null)
                await ReassignAsync(row, resolution);
        }
        catch (Exception)
        {
        }
    }

    private async void OnRedetectClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            if ((sender as FrameworkElement)?.Tag is not WardrobeAssetViewModel row)
                return;
            // A null outcome ends the handler silently.
            var outcome = await Library.RedetectAsync(row);
            if (outcome is null)
                return;
            if (outcome.Status != RedetectStatus.Completed)
            {
                // Of the non-completed statuses, only Conflict shows a notice; any other status
                // returns quietly.
                if (outcome.Status == RedetectStatus.Conflict)
                    await ShowNoticeAsync(_strings["Library_RedetectFailedTitle"], _strings["Library_RedetectFailedBody"]);
                return;
            }
            // One redetect result says everything the tag now says — re-read
            // the row (the ResolveAsync repaint may have replaced it), and hand the verdict-gated
            // unknowns to the SAME review dialog the card's "✨ Naming..." click opens (variant
            // chooser when the bin jury fell silent, base/new name/variant cards otherwise).
            var fresh = Library.FindRow(row.Asset.Id);
            // If the row is no longer in the Library after redetection, there is nothing to report
            // on.
            if (fresh is null)
                return;
            if (outcome.Verdict?.RoutesToManualFallback() == true)
            {
                var resolution = await AskVerdictAsync(fresh, includeCategory: true, hint: _strings["Library_RedetectReviewHint"]);
                if (resolution is not null)
                    await ReassignAsync(fresh, resolution);
                return;
            }
            // The category and the ordinal TargetBase are compared with the values saved before
            // redetection. For example, if the category stays Outfit and TargetBase moves from "a"
            // to "b", changed is true and the result format is used; if both match, the unchanged
            // format is used. Both formats get the fresh CategoryText.
            var changed = fresh.Asset.Category != outcome.PreviousCategory || !string.Equals(fresh.Asset.TargetBase, outcome.PreviousTargetBase, StringComparison.Ordinal);
            var message = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                _strings[changed ? "Library_RedetectResultFormat" : "Library_RedetectUnchangedFormat"], fresh.CategoryText);
            // Dependents are listed only when the base itself moved. A category-only change gets
            // no in-use paragraph.
            if (!string.Equals(fresh.Asset.TargetBase, outcome.PreviousTargetBase, StringComparison.Ordinal))
            {
                var dependents = Library.FindDependentNames(fresh);
                if (dependents is not null && dependents.Count > 0)
                    message += Environment.NewLine + Environment.NewLine + string.Format(
                        System.Globalization.CultureInfo.CurrentCulture,
                        _strings["Library_RedetectInUseFormat"], string.Join(", ", dependents));
            }
            await ShowNoticeAsync(fresh.Name, message);
        }
        catch (Exception)
        {
            // Any exception during redetection ends in the same failure notice that a Conflict
            // status shows.
            await ShowNoticeAsync(_strings["Library_RedetectFailedTitle"], _strings["Library_RedetectFailedBody"]);
        }
    }

    /// <summary>The one verdict dialog: the Library's assign, change-type and redetect actions use
    /// it — null when the user cancels.</summary>
    private async Task<DetectionResolution?> AskVerdictAsync(WardrobeAssetViewModel row, bool includeCategory, string hint)
    {
        // The verdict can be null for a row that has no detection. Later reads use ?. or fall back
        // to an empty candidate list.
        var verdict = row.Asset.Detection;
        var panel = new StackPanel { Spacing = 12 };
        panel.Children.Add(new TextBlock { Text = hint, TextWrapping = TextWrapping.Wrap });
        ScrollSafeComboBox? categoryBox = null;
        if (includeCategory)
        {
            categoryBox = new ScrollSafeComboBox { Header = _strings["Wardrobe_ReviewCategoryLabel"], MinWidth = 260 };
            AutomationProperties.SetAutomationId(categoryBox, "LibraryChangeTypeCombo");
            // Nine fixed categories are offered and Unknown is not among them. An asset stored as
            // Unknown therefore gets no preselection, and the combo starts empty.
            foreach (var category in new[]
                     { AssetCategory.Outfit, AssetCategory.Pose, AssetCategory.Hair, AssetCategory.Accessory, AssetCategory.Weapon, AssetCategory.Pet, AssetCategory.World, AssetCategory.Vehicle, AssetCategory.Texture2D })
            {
                // The label key is built from the enum name, for example "Wardrobe_CategoryPose".
                // Tag holds the enum value so the selection can be read back as an AssetCategory.
                categoryBox.Items.Add(new ComboBoxItem { Content = _strings["Wardrobe_Category" + category], Tag = category });
            }
            if (row.Asset.Category != AssetCategory.Unknown)
                categoryBox.SelectedItem = categoryBox.Items.OfType<ComboBoxItem>().FirstOrDefault(item => Equals(item.Tag, row.Asset.Category));
            panel.Children.Add(categoryBox);
        }
        // The base slot gets the VISUAL picker (every pack's own button chip) instead of
        // a text combo; row IDs ride the picker from the global pool ALREADY exclusion-filtered.
        var needsNewBase = includeCategory && verdict is not null && verdict.BaseUnknown && !verdict.ResolvedByUser;
        var storedSlug = WardrobeCompatibility.BaseSlug(row.Asset);
        var basePicker = new BasePicker { MinWidth = 320 };
        // SelectedCategory is a local function defined further down. Here it yields the
        // preselected combo item's category or the stored one, and the picker is told whether that
        // category is Outfit.
        basePicker.Initialize(_fingerprints.Current, verdict?.TargetBaseCandidates ?? new List<string>(),
            ReviewBaseAnswer.ForStored(storedSlug, verdict, SelectedCategory()), needsNewBase, SelectedCategory() == AssetCategory.Outfit);
        // Changing the category restarts the picker with the stored answer recomputed for the
        // newly selected category.
        if (categoryBox is not null)
            categoryBox.SelectionChanged += (_, _) => basePicker.Restart(
                ReviewBaseAnswer.ForStored(storedSlug, verdict, SelectedCategory()), SelectedCategory() == AssetCategory.Outfit);
        // The name box is prefilled with SuggestedBaseName only when needsNewBase is true. The !
        // holds because needsNewBase already requires a non-null verdict.
        var newBaseNameBox = new TextBox { Header = _strings["Wardrobe_ReviewNewBaseNameLabel"], Text = needsNewBase ? verdict!.SuggestedBaseName ?? string.Empty : string.Empty, MinWidth = 260 };
        // The new-name panel starts collapsed. RefreshPrimaryState reveals it while the picker's
        // new-base option is chosen.
        var newBasePanel = new StackPanel { Spacing = 4, Visibility = Visibility.Collapsed, Children = { newBaseNameBox, new TextBlock { Text = _strings["Wardrobe_ReviewNewBaseHint"], TextWrapping = TextWrapping.Wrap, Opacity = 0.7 } } };
        panel.Children.Add(basePicker);
        panel.Children.Add(newBasePanel);
        var dialog = new ContentDialog
        {
            Tag = "LibraryAssignVerdict",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = row.Name,
            PrimaryButtonText = _strings["Library_AssignBaseConfirm"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Primary,
            Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = panel },
        };
        void RefreshPrimaryState()
        {
            // The panel's visibility and the Primary button's state are recomputed together from
            // the picker and the typed name.
            var isNew = basePicker.IsNewBaseSelected;
            newBasePanel.Visibility = isNew ? Visibility.Visible : Visibility.Collapsed;
            // Primary stays disabled while "new base" is chosen and the typed name is blank
            // (LibraryWhyNot.Assign). With any other base option it is always enabled.
            dialog.IsPrimaryButtonEnabled = LibraryWhyNot.Assign(false, false, isNew, newBaseNameBox.Text) is null;
        }

        // Both the picker's selection and every keystroke in the name box refresh the state. The
        // button turns on as soon as a non-blank name is typed.
        basePicker.SelectionChanged += (_, _) => RefreshPrimaryState();
        newBaseNameBox.TextChanged += (_, _) => RefreshPrimaryState();
        if (categoryBox is not null)
            categoryBox.SelectionChanged += (_, _) =>
            {
                // The placeholder is updated on category changes only: Outfit gets the clothing
                // text, every other category the optional one.
                newBaseNameBox.PlaceholderText = SelectedCategory() == AssetCategory.Outfit
                    ? _strings["General_BaseNamePlaceholderClothing"] : _strings["General_BaseNamePlaceholderOptional"];
            };
        // This first call sets the panel and the button to match the initial picker state before
        // the dialog appears.
        RefreshPrimaryState();
        AssetCategory SelectedCategory()
        {
            if (categoryBox is not null)
                return (categoryBox.SelectedItem as ComboBoxItem)?.Tag as AssetCategory? ?? row.Asset.Category;
            return row.Asset.Category;
        }

        // Any result other than Primary returns null, which every caller treats as a cancel.
        if (await DialogGate.TryShowAsync(dialog) != ContentDialogResult.Primary)
            return null;
        // Category stays null when there is no combo or nothing is chosen. NewBaseName is filled,
        // trimmed, only when the new-base option is selected; otherwise it is null.
        return new DetectionResolution
        {
            Category = (categoryBox?.SelectedItem as ComboBoxItem)?.Tag as AssetCategory?,
            TargetBase = basePicker.SelectedSlug,
            DetectedBases = basePicker.IsDetectedBasesSelected,
            NewBaseName = basePicker.IsNewBaseSelected ? newBaseNameBox.Text.Trim() : null,
        };
    }

    private async Task ReassignAsync(WardrobeAssetViewModel row, DetectionResolution resolution)
    {
        // A false return shows the failure notice and stops, so no no-avatar check runs.
        if (!await Library.ReassignAsync(row, resolution))
        {
            await ShowNoticeAsync(
                _strings["Library_AssignBaseFailedTitle"], _strings["Library_AssignBaseFailedBody"]);
            return;
        }
        // An asset assigned this way with no avatar is said once, after the change lands.
        if (resolution.Category == AssetCategory.Outfit)
        {
            // The row is read again by Id after the change, and HasNoAvatar and Name are taken
            // from that fresh row.
            var assigned = Library.FindRow(row.Asset.Id);
            if (assigned is not null && assigned.HasNoAvatar)
            {
                // The warning is recorded in the session journal as a Decision event tagged
                // "reassign", before the notice is shown.
                App.Services.GetRequiredService<ISessionJournal>().Record(
                    JournalEventKind.Decision, "BaseNoAvatarWarned", new Dictionary<string, string> { ["when"] = "reassign" });
                await ShowNoticeAsync(
                    _strings["Library_NoAvatarNoticeTitle"], string.Format(
                        System.Globalization.CultureInfo.CurrentCulture, _strings["Library_NoAvatarNoticeBodyFormat"],
                        assigned.Name));
            }
        }
    }

    /// <summary>One-button plain notice (assign failure) — no retry flow.</summary>
    private async Task ShowNoticeAsync(string title, string body)
    {
        // A single Close button and a wrapping body text; the call completes once the dialog is
        // dismissed.
        await DialogGate.TryShowAsync(new ContentDialog
        {
            Tag = "LibraryNotice",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = title,
            CloseButtonText = _strings["Wardrobe_ErrorDialogClose"],
            Content = new TextBlock { Text = body, TextWrapping = TextWrapping.Wrap },
        });
    }

    /// <summary>A failed open MUST speak (it used to vanish into the exception catch): the error
    /// dialog every action uses.</summary>
    private async void OnShowTextureOnDiskClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // A dialog appears only when the file exists and revealing it fails. A missing file or
            // a non-texture Tag does nothing.
            if ((sender as FrameworkElement)?.Tag is LibraryTextureRowViewModel row && File.Exists(row.FilePath)
                && !ShellLauncher.TryRevealInExplorer(row.FilePath))
            {
                await ShowShellOpenFailedAsync(_strings.Format("Shell_RevealFailedFormat", row.FilePath));
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// This dialog is shared by the asset and texture reveal paths; the caller supplies the already
    /// formatted message.
    /// </summary>
    private async Task ShowShellOpenFailedAsync(string message)
    {
        await DialogGate.TryShowAsync(new ContentDialog
        {
            Tag = "LibraryShellOpenFailed",
            RequestedTheme = TELNELIN.App.DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Shell_OpenFailedTitle"],
            CloseButtonText = _strings["Wardrobe_ErrorDialogClose"],
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap },
        });
    }

    /// <summary>Library's own plain confirm before a texture is removed.</summary>
    private async void OnRemoveTextureClicked(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not LibraryTextureRowViewModel row)
            return;
        // Close is the default button, so pressing Enter cancels.
        var result = await DialogGate.TryShowAsync(new ContentDialog
        {
            Tag = "LibraryRemoveTextureConfirm",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Library_RemoveTextureDialogTitle"],
            PrimaryButtonText = _strings["Library_RemoveTextureConfirm"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Close,
            Content = new TextBlock
            {
                Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, _strings["Library_RemoveTextureBodyFormat"], row.Name),
                TextWrapping = TextWrapping.Wrap,
            },
        });
        // Only an explicit Primary answer removes the texture.
        if (result == ContentDialogResult.Primary)
            Textures.Remove(row);
    }

    /// <summary>
    /// "Check this one" inspect-one: re-reads the archive the ledger recorded and shows the
    /// integrity outcome.
    /// </summary>
    private async void OnVerifyAssetClicked(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not WardrobeAssetViewModel row)
            return;
        // The Library re-reads the recorded archive and returns a report, or null when it could
        // not open it.
        var report = await Library.VerifyAssetAsync(row);
        if (report is null)
            return; // the open failure dialog already said it
        // Library.DescribeIntegrity turns the report into the dialog's text, under the asset's
        // name as title.
        await DialogGate.TryShowAsync(new ContentDialog
        {
            Tag = "LibraryVerifyAssetReport",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = row.Name,
            CloseButtonText = _strings["Wardrobe_ErrorDialogClose"],
            Content = new TextBlock
            {
                Text = Library.DescribeIntegrity(report),
                TextWrapping = TextWrapping.Wrap,
            },
        });
    }

    /// <summary>Confirm, then delete. The dependents warning lives inside
    /// the same dialog — the user confirms once with everything visible.</summary>
    private async void OnDeleteAssetClicked(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.Tag is not WardrobeAssetViewModel row)
            return;
        // If anything depends on this asset, the in-use format is used and the dependent names are
        // joined with ", ". For example, two dependents appear as "A, B" in the same confirm body.
        var dependents = Library.FindDependentNames(row);
        var confirmBody = dependents.Count > 0
            ? string.Format(System.Globalization.CultureInfo.CurrentCulture, _strings["Wardrobe_DeleteInUseBodyFormat"], row.Name, string.Join(", ", dependents))
            : string.Format(System.Globalization.CultureInfo.CurrentCulture, _strings["Wardrobe_DeleteBodyFormat"], row.Name);
        // Close is the default button, so pressing Enter keeps the asset.
        var confirm = await DialogGate.TryShowAsync(new ContentDialog
        {
            Tag = "LibraryDeleteAssetConfirm",
            RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Wardrobe_DeleteDialogTitle"],
            PrimaryButtonText = _strings["Wardrobe_DeleteConfirm"],
            CloseButtonText = _strings["Wardrobe_DialogCancel"],
            DefaultButton = ContentDialogButton.Close,
            Content = new TextBlock { Text = confirmBody, TextWrapping = TextWrapping.Wrap },
        });
        if (confirm != ContentDialogResult.Primary)
            return;
        try
        {
            // Only an IOException from the delete is turned into the delete-failed dialog.
            await Library.DeleteAssetAsync(row);
        }
        catch (IOException)
        {
            await DialogGate.TryShowAsync(new ContentDialog
            {
                Tag = "LibraryDeleteAssetFailed",
                RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme,
                XamlRoot = XamlRoot,
                Title = _strings["Wardrobe_DeleteFailedTitle"],
                CloseButtonText = _strings["Wardrobe_ErrorDialogClose"],
                Content = new TextBlock { Text = _strings["Wardrobe_DeleteFailedMessage"], TextWrapping = TextWrapping.Wrap },
            });
        }
    }
}
