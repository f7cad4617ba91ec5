using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.Views
{
    public sealed partial class StudioPage : Page, ITitleBarHost
    {
        /// <summary>
        /// Runs one Studio wardrobe action (wear, take off, install or switch a base). A compile
        /// failure Unity traced to a project part offers that part's fix; any other wardrobe or
        /// editor failure shows in the wardrobe error dialog. <paramref name="takesOff"/> is the
        /// item the action takes off, if any.
        /// </summary>
        private async Task RunWardrobeOperationAsync(Func<Task> operation, Guid? takesOff = null)
        {
            try
            {
                await operation();
            }
            catch (BridgeException ex) when (ex.CompileCulprit is { } culprit
                && CompileCulpritCopy.Offer(_strings, culprit) is { } offer)
            {
                await OfferWardrobeCompileCulpritAsync(culprit, offer, takesOff);
            }
            catch (Exception ex) when (ex is WardrobeException or BridgeException or IOException
                or UnauthorizedAccessException)
            {
                await DialogGate.TryShowAsync(WardrobeErrorDialog(ex));
            }
        }

        // A piece that is itself a whole avatar is only worn after an explicit "apply anyway";
        // when something comes off in exchange, the swap runs as one history step.
        private async Task WearOutfitPiecesAsync(WardrobeAssetViewModel row,
            IReadOnlyCollection<string> rememberWith,
            IReadOnlyList<WardrobeAssetViewModel> takeOff,
            IReadOnlyList<string> pieces)
        {
            var confirmed = new List<string>();
            foreach (var piece in pieces)
            {
                // A null piece stands for the asset's main prefab, so the full-avatar check runs
                // against that path instead.
                var path = piece ?? row.Asset.Detection?.MainPrefabPath;
                var refused = path is not null && (row.Asset.Detection?.IsFullAvatarPrefab(path) ?? false);
                if (refused)
                {
                    refused = !await ConfirmAsync(_strings["Wardrobe_FullAvatarDialogTitle"],
                        string.Format(CultureInfo.CurrentCulture, _strings["Wardrobe_FullAvatarDialogBodyFormat"],
                            piece is null ? row.Name : Path.GetFileNameWithoutExtension(path)),
                        _strings["Wardrobe_DialogApplyAnyway"], null);
                }
                // Confirmed pieces may include null; it is passed on unchanged to mean the main
                // prefab.
                if (!refused) confirmed.Add(piece);
            }
            // If every full-avatar piece was declined, nothing is applied and no history step is
            // recorded.
            if (confirmed.Count == 0) return;

            var remembersAbilities = Library.RemembersAbilities(row);
            if (takeOff.Count == 0)
            {
                await RunWardrobeOperationAsync(
                    () => Library.ApplyOutfitPiecesAsync(row, confirmed, rememberWith), null);
                if (remembersAbilities) Abilities.OnPanelOpened();
                return;
            }

            // Ability names and paired shapes are read before the swap, while the pieces being
            // taken off are still worn.
            var projectId = Library.SelectedAvatar?.Id ?? Guid.Empty;
            var abilityNames = Library.AbilityNamesReferencing(takeOff);
            var paired = await CapturePairedShapesAsync(projectId, takeOff);
            using (var step = Library.BeginSwap(row, takeOff))
            {
                // A null step means the swap could not start; nothing has been changed yet, so
                // returning is enough.
                if (step is null) return;
                await RunWardrobeOperationAsync(
                    () => Library.SwapOutfitAsync(row, step, takeOff, confirmed,
                        () => RelaxPairedShapesAsync(projectId, paired), rememberWith), null);
            }
            // Non-short-circuit OR; either condition alone refreshes the panel.
            if (abilityNames.Count > 0 | remembersAbilities) Abilities.OnPanelOpened();
        }
    }
}
