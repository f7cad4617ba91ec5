namespace TELNELIN.App.ViewModels;

/// <summary>
/// Model-side explanations for HOME's disabled actions, expressed as translation keys
/// (`Strings/en/Resources.resw`) because HomeViewModel needs no strings service.
///
/// A running card-level job (delete, export, import, copy) takes priority over every other
/// reason, and a hero-less user is told they need a card BEFORE the folder problem.
/// </summary>
public static class HomeWhyNot
{
    /// <summary>
    /// Continue and menu use separate keys for the same no-hero state so each button can word it
    /// for its own action.
    /// </summary>
    public const string NoAvatarContinueKey = "DisabledReason_HomeNoAvatarContinue";
    public const string NoAvatarMenuKey = "DisabledReason_HomeNoAvatarMenu";
    public const string FolderMissingKey = "DisabledReason_HomeFolderMissing";
    public const string DeletingKey = "DisabledReason_HomeDeleting";
    public const string ExportingKey = "DisabledReason_HomeExporting";
    public const string ImportingKey = "DisabledReason_HomeImporting";
    public const string CopyingKey = "DisabledReason_HomeCopying";
    /// <summary>
    /// Only Create uses this key; the running-job keys never apply to the create-new card.
    /// </summary>
    public const string SettingUpKey = "DisabledReason_HomeSettingUp";

    /// <summary>
    /// Which card-level job is running, null when none is.
    /// </summary>
    public enum Flow
    {
        Deleting,
        Exporting,
        Importing,
        Copying,
    }

    /// <summary>
    /// Maps the running card job to its reason; null means no job runs, so callers fall through to
    /// their own rules via ??.
    /// </summary>
    public static ReasonKey? Card(Flow? running)
    {
        if (running is null)
        {
            return null;
        }

        // Copying is the default arm, so any flow not listed above reads as copying.
        return running.Value switch
        {
            Flow.Deleting => new ReasonKey(DeletingKey),
            Flow.Exporting => new ReasonKey(ExportingKey),
            Flow.Importing => new ReasonKey(ImportingKey),
            _ => new ReasonKey(CopyingKey),
        };
    }

    /// <summary>
    /// The CONTINUE button, which goes to the prepared plan's confirmation.
    /// </summary>
    public static ReasonKey? Continue(bool hasHero, Flow? running) =>
        Card(running) ?? (hasHero ? null : new ReasonKey(NoAvatarContinueKey));

    /// <summary>
    /// The HOME ⋮ menu's delete, export, and import commands.
    /// </summary>
    public static ReasonKey? HeroMenu(bool hasHero, Flow? running) =>
        Card(running) ?? (hasHero ? null : new ReasonKey(NoAvatarMenuKey));

    /// <summary>
    /// TRANSFER DATA: no hero first, then a missing avatar folder.
    /// </summary>
    public static ReasonKey? Transfer(bool hasAvatar, bool folderMissing) =>
        !hasAvatar ? new ReasonKey(NoAvatarMenuKey) : folderMissing ? new ReasonKey(FolderMissingKey) : null;

    /// <summary>The create-new card, while a first-run setup is still copying.</summary>
    public static ReasonKey? Create(bool settingUp) => settingUp ? new ReasonKey(SettingUpKey) : null;
}
