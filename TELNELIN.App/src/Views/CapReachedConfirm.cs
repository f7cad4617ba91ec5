/*
 * Asks the user to confirm an action once a cap is reached. CapReachedCopy turns the dialog
 * outcome into a proceed flag and an answer token, and the answer is journaled before the flag
 * goes back to the caller.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.Core.Telemetry;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

internal static class CapReachedConfirm
{
    public static async Task<bool> AskAsync(
        XamlRoot xamlRoot,
        ILocalizedStrings strings,
        ISessionJournal journal,
        CapReachedAction action,
        int cap)
    {
        var dialog = new ContentDialog
        {
            Tag = "CapReachedConfirm",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = xamlRoot,
            Title = strings["CapReached_Title"],
            Content = new TextBlock
            {
                Text = strings.Format(CapReachedCopy.MessageKey(action), cap),
                TextWrapping = TextWrapping.Wrap,
            },
            PrimaryButtonText = strings["CapReached_PlansButton"],
            CloseButtonText = strings["CapReached_CancelButton"],
            DefaultButton = ContentDialogButton.Primary,
        };

        var result = await DialogGate.TryShowAsync(dialog);
        // A null result from the gate stays null instead of becoming false, so Read gets three
        // distinct cases: primary, another button, or null.
        var (proceed, answer) = CapReachedCopy.Read(result is null
            ? null
            : result == ContentDialogResult.Primary);

        // The entry is written however the dialog ended, before the flag is returned.
        journal.Record(JournalEventKind.UserAction, "CapReachedAnswered", new Dictionary<string, string>
        {
            ["action"] = CapReachedCopy.ActionToken(action),
            ["answer"] = answer,
        });

        return proceed;
    }
}
