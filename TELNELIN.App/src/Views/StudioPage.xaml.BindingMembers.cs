// Members of StudioPage's x:Bind binding classes that the XAML compiler output in this folder uses and no
// piece of it holds: each binding object's data root, state flags, phase constants, element fields and
// the update steps its pieces call.
#nullable disable
#pragma warning disable 1591, 0169, 0414, 0649

namespace TELNELIN.App.Views
{
    partial class StudioPage
    {
        private partial class StudioPage_obj1_Bindings
        {
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private void Update_Abilities_AutoSyncStatusText(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.AutoSyncStatusText, so the compiler has no target to set.
            }
            private void Update_Abilities_AutoSyncStatusVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.AutoSyncStatusVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_BudgetBarVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.BudgetBarVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_BudgetBreakdownText(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.BudgetBreakdownText, so the compiler has no target to set.
            }
            private void Update_Abilities_BudgetBreakdownVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.BudgetBreakdownVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_BudgetMax(double obj, int phase)
            {
                // No element of the page's markup binds Abilities.BudgetMax, so the compiler has no target to set.
            }
            private void Update_Abilities_BudgetText(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.BudgetText, so the compiler has no target to set.
            }
            private void Update_Abilities_BudgetValue(double obj, int phase)
            {
                // No element of the page's markup binds Abilities.BudgetValue, so the compiler has no target to set.
            }
            private void Update_Abilities_BusyText(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.BusyText, so the compiler has no target to set.
            }
            private void Update_Abilities_EmptyHintVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.EmptyHintVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_GoGoLocoBuiltInVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.GoGoLocoBuiltInVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_GoGoLocoIndex(int obj, int phase)
            {
                // No element of the page's markup binds Abilities.GoGoLocoIndex, so the compiler has no target to set.
            }
            private void Update_Abilities_GoGoLocoStatusText(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.GoGoLocoStatusText, so the compiler has no target to set.
            }
            private void Update_Abilities_GoGoLocoStatusVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.GoGoLocoStatusVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_GoGoLocoWhyNot(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.GoGoLocoWhyNot, so the compiler has no target to set.
            }
            private void Update_Abilities_IsBusy(bool obj, int phase)
            {
                // No element of the page's markup binds Abilities.IsBusy, so the compiler has no target to set.
            }
            private void Update_Abilities_IsGoGoLocoBusy(bool obj, int phase)
            {
                // No element of the page's markup binds Abilities.IsGoGoLocoBusy, so the compiler has no target to set.
            }
            private void Update_Abilities_IsOverBudget(bool obj, int phase)
            {
                // No element of the page's markup binds Abilities.IsOverBudget, so the compiler has no target to set.
            }
            private void Update_Abilities_IsSkippedNoticeOpen(bool obj, int phase)
            {
                // No element of the page's markup binds Abilities.IsSkippedNoticeOpen, so the compiler has no target to set.
            }
            private void Update_Abilities_IsSyncErrorOpen(bool obj, int phase)
            {
                // No element of the page's markup binds Abilities.IsSyncErrorOpen, so the compiler has no target to set.
            }
            private void Update_Abilities_NotInMenuHeaderText(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.NotInMenuHeaderText, so the compiler has no target to set.
            }
            private void Update_Abilities_NotInMenuRows(global::System.Collections.Generic.IReadOnlyList<global::TELNELIN.App.ViewModels.FxAbilityRowViewModel> obj, int phase)
            {
                // No element of the page's markup binds Abilities.NotInMenuRows, so the compiler has no target to set.
            }
            private void Update_Abilities_NotInMenuVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.NotInMenuVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_OutfitSwitchDisabledReason(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.OutfitSwitchDisabledReason, so the compiler has no target to set.
            }
            private void Update_Abilities_ShippedGateVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.ShippedGateVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_ShippedPlayModeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.ShippedPlayModeVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_ShippedStaleVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.ShippedStaleVisibility, so the compiler has no target to set.
            }
            private void Update_Abilities_SkippedNoticeText(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.SkippedNoticeText, so the compiler has no target to set.
            }
            private void Update_Abilities_SyncErrorText(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.SyncErrorText, so the compiler has no target to set.
            }
            private void Update_Abilities_TestAbilitiesWhyNot(string obj, int phase)
            {
                // No element of the page's markup binds Abilities.TestAbilitiesWhyNot, so the compiler has no target to set.
            }
            private void Update_Abilities_TopLevelDropVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Abilities.TopLevelDropVisibility, so the compiler has no target to set.
            }
            private void Update_FilteredBases(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.WardrobeAssetViewModel> obj, int phase)
            {
                // No element of the page's markup binds FilteredBases, so the compiler has no target to set.
            }
            private void Update_Transform_AttachIndex(int obj, int phase)
            {
                // No element of the page's markup binds Transform.AttachIndex, so the compiler has no target to set.
            }
            private void Update_Transform_AttachLegacyVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.AttachLegacyVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_AttachOptions(global::TELNELIN.App.ViewModels.BoundCollection<string> obj, int phase)
            {
                // No element of the page's markup binds Transform.AttachOptions, so the compiler has no target to set.
            }
            private void Update_Transform_AttachVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.AttachVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_AttachedLockedText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.AttachedLockedText, so the compiler has no target to set.
            }
            private void Update_Transform_AttachedLockedVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.AttachedLockedVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_AttachmentText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.AttachmentText, so the compiler has no target to set.
            }
            private void Update_Transform_BreadcrumbText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.BreadcrumbText, so the compiler has no target to set.
            }
            private void Update_Transform_BreadcrumbVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.BreadcrumbVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_EditInsteadText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.EditInsteadText, so the compiler has no target to set.
            }
            private void Update_Transform_EditInsteadVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.EditInsteadVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_EditTargetText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.EditTargetText, so the compiler has no target to set.
            }
            private void Update_Transform_EditTargetVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.EditTargetVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_Groups(global::System.Collections.Generic.IReadOnlyList<global::TELNELIN.App.ViewModels.TransformGroupViewModel> obj, int phase)
            {
                // No element of the page's markup binds Transform.Groups, so the compiler has no target to set.
            }
            private void Update_Transform_IsAddingStandardSockets(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.IsAddingStandardSockets, so the compiler has no target to set.
            }
            private void Update_Transform_IsLollipopBusy(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.IsLollipopBusy, so the compiler has no target to set.
            }
            private void Update_Transform_LollipopControlsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.LollipopControlsVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_LollipopReasonText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.LollipopReasonText, so the compiler has no target to set.
            }
            private void Update_Transform_LollipopReasonVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.LollipopReasonVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_LollipopSectionVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.LollipopSectionVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_LollipopStatusText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.LollipopStatusText, so the compiler has no target to set.
            }
            private void Update_Transform_LollipopStatusVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.LollipopStatusVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_LollipopWells(global::System.Collections.Generic.IReadOnlyList<global::TELNELIN.App.ViewModels.LollipopColorWellViewModel> obj, int phase)
            {
                // No element of the page's markup binds Transform.LollipopWells, so the compiler has no target to set.
            }
            private void Update_Transform_LollipopWhyNot(string obj, int phase)
            {
                // No element of the page's markup binds Transform.LollipopWhyNot, so the compiler has no target to set.
            }
            private void Update_Transform_PlugAutoLength(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugAutoLength, so the compiler has no target to set.
            }
            private void Update_Transform_PlugAutoRadius(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugAutoRadius, so the compiler has no target to set.
            }
            private void Update_Transform_PlugAutorig(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugAutorig, so the compiler has no target to set.
            }
            private void Update_Transform_PlugAutorigHeader(global::TELNELIN.App.ViewModels.PlugSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugAutorigHeader, so the compiler has no target to set.
            }
            private void Update_Transform_PlugAxisVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugAxisVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugCarriedSeveralText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugCarriedSeveralText, so the compiler has no target to set.
            }
            private void Update_Transform_PlugCarriedSeveralVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugCarriedSeveralVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugDeformation(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugDeformation, so the compiler has no target to set.
            }
            private void Update_Transform_PlugDeformationHeader(global::TELNELIN.App.ViewModels.PlugSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugDeformationHeader, so the compiler has no target to set.
            }
            private void Update_Transform_PlugDeformationSettingsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugDeformationSettingsVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugHipAvoidance(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugHipAvoidance, so the compiler has no target to set.
            }
            private void Update_Transform_PlugHipAvoidanceHeader(global::TELNELIN.App.ViewModels.PlugSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugHipAvoidanceHeader, so the compiler has no target to set.
            }
            private void Update_Transform_PlugHipAvoidanceVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugHipAvoidanceVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugLength(double obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugLength, so the compiler has no target to set.
            }
            private void Update_Transform_PlugLengthFieldVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugLengthFieldVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugLengthHeader(global::TELNELIN.App.ViewModels.PlugSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugLengthHeader, so the compiler has no target to set.
            }
            private void Update_Transform_PlugNoMeshText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugNoMeshText, so the compiler has no target to set.
            }
            private void Update_Transform_PlugNoMeshVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugNoMeshVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugOnBoneText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugOnBoneText, so the compiler has no target to set.
            }
            private void Update_Transform_PlugOverrun(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugOverrun, so the compiler has no target to set.
            }
            private void Update_Transform_PlugOverrunHeader(global::TELNELIN.App.ViewModels.PlugSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugOverrunHeader, so the compiler has no target to set.
            }
            private void Update_Transform_PlugPoseEditedVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugPoseEditedVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugRadius(double obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugRadius, so the compiler has no target to set.
            }
            private void Update_Transform_PlugRadiusFieldVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugRadiusFieldVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugRadiusHeader(global::TELNELIN.App.ViewModels.PlugSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugRadiusHeader, so the compiler has no target to set.
            }
            private void Update_Transform_PlugResolvedText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugResolvedText, so the compiler has no target to set.
            }
            private void Update_Transform_PlugResolvedVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugResolvedVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugSettingsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugSettingsVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugStateText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugStateText, so the compiler has no target to set.
            }
            private void Update_Transform_PlugStateVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugStateVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugTargetVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugTargetVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_PlugTitle(string obj, int phase)
            {
                // No element of the page's markup binds Transform.PlugTitle, so the compiler has no target to set.
            }
            private void Update_Transform_PrimaryOnly(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.PrimaryOnly, so the compiler has no target to set.
            }
            private void Update_Transform_RemovePlugVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.RemovePlugVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_RemoveSocketVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.RemoveSocketVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_RemoveStandardSocketsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.RemoveStandardSocketsVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_ResetAllVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.ResetAllVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_RestorePlugVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.RestorePlugVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_RestoreSocketVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.RestoreSocketVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_SelectedBoneName(string obj, int phase)
            {
                // No element of the page's markup binds Transform.SelectedBoneName, so the compiler has no target to set.
            }
            private void Update_Transform_SelectedBoneRole(string obj, int phase)
            {
                // No element of the page's markup binds Transform.SelectedBoneRole, so the compiler has no target to set.
            }
            private void Update_Transform_SelectedBoneRoleVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.SelectedBoneRoleVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_SelectionKindText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.SelectionKindText, so the compiler has no target to set.
            }
            private void Update_Transform_ShowItemBones(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.ShowItemBones, so the compiler has no target to set.
            }
            private void Update_Transform_SocketAutoHeader(global::TELNELIN.App.ViewModels.SocketSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketAutoHeader, so the compiler has no target to set.
            }
            private void Update_Transform_SocketIconClearVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketIconClearVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_SocketIconHeader(global::TELNELIN.App.ViewModels.SocketSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketIconHeader, so the compiler has no target to set.
            }
            private void Update_Transform_SocketIconImage(global::Microsoft.UI.Xaml.Media.ImageSource obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketIconImage, so the compiler has no target to set.
            }
            private void Update_Transform_SocketIconText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketIconText, so the compiler has no target to set.
            }
            private void Update_Transform_SocketIncludeInAuto(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketIncludeInAuto, so the compiler has no target to set.
            }
            private void Update_Transform_SocketMenuHeader(global::TELNELIN.App.ViewModels.SocketSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketMenuHeader, so the compiler has no target to set.
            }
            private void Update_Transform_SocketMenuName(string obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketMenuName, so the compiler has no target to set.
            }
            private void Update_Transform_SocketMenuNameHeader(global::TELNELIN.App.ViewModels.SocketSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketMenuNameHeader, so the compiler has no target to set.
            }
            private void Update_Transform_SocketMenuNameVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketMenuNameVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_SocketMenuToggle(bool obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketMenuToggle, so the compiler has no target to set.
            }
            private void Update_Transform_SocketModeHeader(global::TELNELIN.App.ViewModels.SocketSettingHeaderViewModel obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketModeHeader, so the compiler has no target to set.
            }
            private void Update_Transform_SocketModeHintText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketModeHintText, so the compiler has no target to set.
            }
            private void Update_Transform_SocketModeHintVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketModeHintVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_SocketModeIndex(int obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketModeIndex, so the compiler has no target to set.
            }
            private void Update_Transform_SocketModeNames(global::System.Collections.Generic.IReadOnlyList<string> obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketModeNames, so the compiler has no target to set.
            }
            private void Update_Transform_SocketName(string obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketName, so the compiler has no target to set.
            }
            private void Update_Transform_SocketTitle(string obj, int phase)
            {
                // No element of the page's markup binds Transform.SocketTitle, so the compiler has no target to set.
            }
            private void Update_Transform_StandardSocketsStatusText(string obj, int phase)
            {
                // No element of the page's markup binds Transform.StandardSocketsStatusText, so the compiler has no target to set.
            }
            private void Update_Transform_StandardSocketsStatusVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Transform.StandardSocketsStatusVisibility, so the compiler has no target to set.
            }
            private void Update_Transform_StandardSocketsWhyNot(string obj, int phase)
            {
                // No element of the page's markup binds Transform.StandardSocketsWhyNot, so the compiler has no target to set.
            }
            private void Update_Vm_Customize(global::TELNELIN.App.ViewModels.CustomizePanelViewModel obj, int phase)
            {
                // No element of the page's markup binds Vm.Customize, so the compiler has no target to set.
            }
            private void Update_Vm_LightBaked(bool obj, int phase)
            {
                // No element of the page's markup binds Vm.LightBaked, so the compiler has no target to set.
            }
            private void Update_Vm_LightBakedNoteVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Vm.LightBakedNoteVisibility, so the compiler has no target to set.
            }
            private void Update_Vm_LightBakedSwitchVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Vm.LightBakedSwitchVisibility, so the compiler has no target to set.
            }
            private void Update_Vm_LightColorWheelVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Vm.LightColorWheelVisibility, so the compiler has no target to set.
            }
            private void Update_Vm_LightCustomVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Vm.LightCustomVisibility, so the compiler has no target to set.
            }
            private void Update_Vm_LightSceneMode(bool obj, int phase)
            {
                // No element of the page's markup binds Vm.LightSceneMode, so the compiler has no target to set.
            }
            private void Update_Vm_LightWorldIndex(int obj, int phase)
            {
                // No element of the page's markup binds Vm.LightWorldIndex, so the compiler has no target to set.
            }
            private void Update_Vm_PlayModeNoticeOpen(bool obj, int phase)
            {
                // No element of the page's markup binds Vm.PlayModeNoticeOpen, so the compiler has no target to set.
            }
            private void Update_Vm_PlayModeNoticeText(string obj, int phase)
            {
                // No element of the page's markup binds Vm.PlayModeNoticeText, so the compiler has no target to set.
            }
            private void Update_Vm_PlayModeStopVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds Vm.PlayModeStopVisibility, so the compiler has no target to set.
            }
            private StudioPage_obj1_BindingsTracking bindingsTracking;

            public StudioPage_obj1_Bindings()
            {
                this.bindingsTracking = new StudioPage_obj1_BindingsTracking(this);
            }
            private global::TELNELIN.App.Views.StudioPage dataRoot;
            private bool initialized = false;
            private global::Microsoft.UI.Xaml.UIElement obj129;
            private global::Microsoft.UI.Xaml.UIElement obj130;
            private global::Microsoft.UI.Xaml.UIElement obj131;
            private global::Microsoft.UI.Xaml.UIElement obj132;
            private global::Microsoft.UI.Xaml.UIElement obj133;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj136;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj137;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj138;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj139;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj140;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj141;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj142;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj143;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj144;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj145;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj146;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj147;
            private global::Microsoft.UI.Xaml.Controls.TeachingTip obj148;
            private global::Microsoft.UI.Xaml.UIElement obj155;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj156;
            private global::Microsoft.UI.Xaml.UIElement obj160;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj161;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj162;
            private global::Microsoft.UI.Xaml.Controls.Control obj163;
            private global::Microsoft.UI.Xaml.Controls.Control obj166;
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj167;
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj168;
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj169;
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj170;
            private global::Microsoft.UI.Xaml.Controls.Control obj171;
            private global::Microsoft.UI.Xaml.Controls.Control obj172;
            private global::Microsoft.UI.Xaml.Controls.Control obj198;
            private global::Microsoft.UI.Xaml.Controls.Control obj207;
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj208;
            private global::Microsoft.UI.Xaml.UIElement obj209;
            private global::Microsoft.UI.Xaml.Controls.Control obj210;
            private global::Microsoft.UI.Xaml.UIElement obj211;
            private global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj212;
            private global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj213;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj214;
            private global::Microsoft.UI.Xaml.UIElement obj236;
            private global::Microsoft.UI.Xaml.UIElement obj237;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj238;
            private global::Microsoft.UI.Xaml.UIElement obj239;
            private global::Microsoft.UI.Xaml.UIElement obj240;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj241;
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj242;
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj243;
            private global::Microsoft.UI.Xaml.UIElement obj244;
            private global::Microsoft.UI.Xaml.Controls.Expander obj245;
            private global::Microsoft.UI.Xaml.Controls.Expander obj246;
            private global::Microsoft.UI.Xaml.Controls.Expander obj247;
            private global::Microsoft.UI.Xaml.Controls.Expander obj248;
            private global::Microsoft.UI.Xaml.Controls.Expander obj249;
            private global::Microsoft.UI.Xaml.Controls.Expander obj250;
            private global::Microsoft.UI.Xaml.Controls.Expander obj251;
            private global::Microsoft.UI.Xaml.Controls.Expander obj252;
            private global::Microsoft.UI.Xaml.UIElement obj253;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj254;
            private global::Microsoft.UI.Xaml.UIElement obj255;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj256;
            private global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj257;
            private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj258;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj259;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj260;
            private global::Microsoft.UI.Xaml.UIElement obj261;
            private global::Microsoft.UI.Xaml.UIElement obj262;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj263;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj264;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj265;
            private global::Microsoft.UI.Xaml.UIElement obj268;
            private global::Microsoft.UI.Xaml.UIElement obj269;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj270;
            private global::Microsoft.UI.Xaml.UIElement obj271;
            private global::Microsoft.UI.Xaml.UIElement obj272;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj273;
            private global::Microsoft.UI.Xaml.UIElement obj274;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj275;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj276;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj277;
            private global::Microsoft.UI.Xaml.UIElement obj278;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj279;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj280;
            private global::Microsoft.UI.Xaml.UIElement obj504;
            private global::Microsoft.UI.Xaml.UIElement obj505;
            private global::Microsoft.UI.Xaml.Controls.Control obj506;
            private global::Microsoft.UI.Xaml.UIElement obj507;
            private global::Microsoft.UI.Xaml.UIElement obj508;
            private global::Microsoft.UI.Xaml.Controls.TextBox obj509;
            private global::Microsoft.UI.Xaml.UIElement obj510;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj511;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj512;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj515;
            private global::Microsoft.UI.Xaml.Controls.ContentControl obj516;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj520;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj522;
            private global::Microsoft.UI.Xaml.Controls.Control obj534;
            private global::Microsoft.UI.Xaml.Controls.Control obj555;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj569;
            private global::Microsoft.UI.Xaml.UIElement obj572;
            private global::Microsoft.UI.Xaml.UIElement obj573;
            private global::Microsoft.UI.Xaml.UIElement obj574;
            private global::Microsoft.UI.Xaml.UIElement obj575;
            private global::Microsoft.UI.Xaml.UIElement obj576;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj577;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj578;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj579;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj580;
            private global::Microsoft.UI.Xaml.Controls.Primitives.Selector obj581;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj582;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj583;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj584;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj585;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj586;
            private global::Microsoft.UI.Xaml.UIElement obj587;
            private global::Microsoft.UI.Xaml.UIElement obj588;
            private global::Microsoft.UI.Xaml.UIElement obj589;
            private global::Microsoft.UI.Xaml.UIElement obj590;
            private global::Microsoft.UI.Xaml.Media.SolidColorBrush obj591;
            private global::Microsoft.UI.Xaml.Media.SolidColorBrush obj592;
            private global::Microsoft.UI.Xaml.Media.SolidColorBrush obj593;
            private global::Microsoft.UI.Xaml.Media.SolidColorBrush obj594;
            private global::Microsoft.UI.Xaml.Controls.Control obj599;
            private global::Microsoft.UI.Xaml.Controls.Control obj601;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj602;
            private global::Microsoft.UI.Xaml.UIElement obj603;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj604;
            private global::Microsoft.UI.Xaml.UIElement obj605;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj607;
            private global::Microsoft.UI.Xaml.Controls.InfoBar obj645;
            private global::Microsoft.UI.Xaml.Controls.Control obj647;
            private global::Microsoft.UI.Xaml.Controls.Control obj648;
            private global::Microsoft.UI.Xaml.UIElement obj650;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj651;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj652;
            private global::Microsoft.UI.Xaml.UIElement obj654;
            private global::Microsoft.UI.Xaml.UIElement obj655;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj656;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj663;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj664;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj668;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj669;
            private global::Microsoft.UI.Xaml.Controls.Control obj670;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj671;
            private global::Microsoft.UI.Xaml.Controls.Control obj672;
            private global::Microsoft.UI.Xaml.Controls.Control obj673;
            private global::Microsoft.UI.Xaml.Controls.Control obj674;
            private global::Microsoft.UI.Xaml.UIElement obj675;
            private global::Microsoft.UI.Xaml.Controls.ProgressRing obj676;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj677;
            private global::Microsoft.UI.Xaml.UIElement obj678;
        }

        private partial class StudioPage_obj1_Bindings
        {
            private partial class StudioPage_obj1_BindingsTracking
            {
                private global::System.WeakReference<StudioPage_obj1_Bindings> weakRefToBindingObj;

                public StudioPage_obj1_BindingsTracking(StudioPage_obj1_Bindings obj)
                {
                    this.weakRefToBindingObj = new global::System.WeakReference<StudioPage_obj1_Bindings>(obj);
                }

                public StudioPage_obj1_Bindings TryGetBindingObject()
                {
                    StudioPage_obj1_Bindings bindingObject = null;
                    if (this.weakRefToBindingObj != null)
                    {
                        this.weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            this.weakRefToBindingObj = null;
                            this.ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }
            }
        }

        private partial class StudioPage_obj216_Bindings
        {
            private bool initialized = false;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private StudioPage_obj216_BindingsTracking bindingsTracking;

            public StudioPage_obj216_Bindings()
            {
                this.bindingsTracking = new StudioPage_obj216_BindingsTracking(this);
            }
            private global::TELNELIN.App.ViewModels.TestMenuItemViewModel dataRoot;
            private global::System.WeakReference obj216;
            private global::Microsoft.UI.Xaml.UIElement obj217;
            private global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj218;
            private global::Microsoft.UI.Xaml.UIElement obj219;
            private global::Microsoft.UI.Xaml.UIElement obj220;
            private global::Microsoft.UI.Xaml.UIElement obj221;
            private global::Microsoft.UI.Xaml.Controls.Image obj222;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj223;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj224;
            private global::Microsoft.UI.Xaml.UIElement obj225;
            private global::Microsoft.UI.Xaml.UIElement obj226;
            private global::Microsoft.UI.Xaml.Controls.Image obj227;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj228;
            private global::Microsoft.UI.Xaml.Controls.Image obj229;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj230;
            private global::Microsoft.UI.Xaml.Controls.Image obj231;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj232;
            private global::Microsoft.UI.Xaml.Controls.FontIcon obj233;
            private global::Microsoft.UI.Xaml.Controls.Image obj234;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj235;
        }

        private partial class StudioPage_obj43_Bindings
        {
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private StudioPage_obj43_BindingsTracking bindingsTracking;

            public StudioPage_obj43_Bindings()
            {
                this.bindingsTracking = new StudioPage_obj43_BindingsTracking(this);
            }
            private global::TELNELIN.App.ViewModels.StudioModuleViewModel dataRoot;
            private bool initialized = false;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj44;
            private global::Microsoft.UI.Xaml.UIElement obj45;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj46;
            private global::Microsoft.UI.Xaml.Controls.ItemsControl obj47;
            private global::Microsoft.UI.Xaml.UIElement obj48;
            private global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase obj49;
            private global::Microsoft.UI.Xaml.UIElement obj50;
        }

        private partial class StudioPage_obj472_Bindings
        {
            private global::TELNELIN.App.ViewModels.CustomizeChainViewModel dataRoot;
            private bool initialized = false;
            private bool removedDataContextHandler = false;
            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private global::System.WeakReference obj472;
            private StudioPage_obj472_BindingsTracking bindingsTracking;

            public StudioPage_obj472_Bindings()
            {
                this.bindingsTracking = new StudioPage_obj472_BindingsTracking(this);
            }
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj473;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj474;
            private global::Microsoft.UI.Xaml.Controls.TextBlock obj475;
            private global::TELNELIN.App.Controls.ScrollSafeComboBox obj476;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj477;
            private global::Microsoft.UI.Xaml.Controls.Slider obj478;
            private global::Microsoft.UI.Xaml.Controls.Slider obj479;
            private global::Microsoft.UI.Xaml.Controls.Slider obj480;
            private global::Microsoft.UI.Xaml.Controls.Slider obj481;
            private global::Microsoft.UI.Xaml.Controls.StackPanel obj482;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj483;
            private global::Microsoft.UI.Xaml.Controls.ToggleSwitch obj484;
            private global::Microsoft.UI.Xaml.Controls.Slider obj485;

            private void Update_RowVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj472.Target as global::Microsoft.UI.Xaml.Controls.StackPanel, obj);
                }
            }
            private void Update_Name(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj473, obj, null);
                }
            }
            private void Update_Detail(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj474, obj, null);
                }
            }
            private void Update_AssetBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj475, obj);
                }
            }
            private void Update_PresetOptions(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.ChainPresetOption> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj476, obj, null);
                }
            }
            private void Update_SelectedPreset(global::TELNELIN.App.ViewModels.ChainPresetOption obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedItem(this.obj476, obj, null);
                }
            }
            private void Update_CustomKnobsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj477, obj);
                }
            }
            private void Update_Pull(double obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj478, obj);
                }
            }
            private void Update_Spring(double obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj479, obj);
                }
            }
            private void Update_Immobile(double obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj480, obj);
                }
            }
        }

        private partial class StudioPage_obj496_Bindings
        {
            private void Update_(global::TELNELIN.App.ViewModels.CustomizeBlendshapeOutfitGroupViewModel obj, int phase)
            {
                this.bindingsTracking.UpdateChildListeners_(obj);
                if (obj != null)
                {
                    this.Update_Header(obj.Header, phase);
                    this.Update_Groups(obj.Groups, phase);
                    this.Update_GroupVisibility(obj.GroupVisibility, phase);
                }
            }
            private void Update_Header(string obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj497, obj, null);
                }
            }
            private void Update_Groups(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.CustomizeBlendshapeGroupViewModel> obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj498, obj, null);
                }
            }
            private void Update_GroupVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj496.Target as global::Microsoft.UI.Xaml.Controls.StackPanel, obj);
                }
            }
        }

        private partial class StudioPage_obj536_Bindings
        {
            private bool initialized = false;
            private StudioPage_obj536_BindingsTracking bindingsTracking;

            public StudioPage_obj536_Bindings()
            {
                this.bindingsTracking = new StudioPage_obj536_BindingsTracking(this);
            }

            private const int NOT_PHASED = (1 << 31);
            private const int DATA_CHANGED = (1 << 30);
            private void Update_ApplyBaseVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds ApplyBaseVisibility, so the compiler has no target to set.
            }
            private void Update_CannotAutoSetupBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds CannotAutoSetupBadgeVisibility, so the compiler has no target to set.
            }
            private void Update_ChooseVersionVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds ChooseVersionVisibility, so the compiler has no target to set.
            }
            private void Update_CorruptBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds CorruptBadgeVisibility, so the compiler has no target to set.
            }
            private void Update_CurrentBaseVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds CurrentBaseVisibility, so the compiler has no target to set.
            }
            private void Update_LegacySdk2BadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds LegacySdk2BadgeVisibility, so the compiler has no target to set.
            }
            private void Update_MissingBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds MissingBadgeVisibility, so the compiler has no target to set.
            }
            private void Update_NeedsMaterialsBadgeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds NeedsMaterialsBadgeVisibility, so the compiler has no target to set.
            }
            private void Update_PlaceholderVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds PlaceholderVisibility, so the compiler has no target to set.
            }
            private void Update_RemoveBaseVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds RemoveBaseVisibility, so the compiler has no target to set.
            }
            private void Update_Thumbnail(global::Microsoft.UI.Xaml.Media.ImageSource obj, int phase)
            {
                // No element of the page's markup binds Thumbnail, so the compiler has no target to set.
            }
            private void Update_ThumbnailVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                // No element of the page's markup binds ThumbnailVisibility, so the compiler has no target to set.
            }
            private global::TELNELIN.App.ViewModels.WardrobeAssetViewModel dataRoot;
        }

        private partial class StudioPage_obj536_Bindings
        {
            private partial class StudioPage_obj536_BindingsTracking
            {
                private global::System.WeakReference<StudioPage_obj536_Bindings> weakRefToBindingObj;

                public StudioPage_obj536_BindingsTracking(StudioPage_obj536_Bindings obj)
                {
                    this.weakRefToBindingObj = new global::System.WeakReference<StudioPage_obj536_Bindings>(obj);
                }

                public StudioPage_obj536_Bindings TryGetBindingObject()
                {
                    StudioPage_obj536_Bindings bindingObject = null;
                    if (this.weakRefToBindingObj != null)
                    {
                        this.weakRefToBindingObj.TryGetTarget(out bindingObject);
                        if (bindingObject == null)
                        {
                            this.weakRefToBindingObj = null;
                            this.ReleaseAllListeners();
                        }
                    }
                    return bindingObject;
                }
            }
        }

        private partial class StudioPage_obj53_Bindings
        {
            private void Update_AlphaBarWidth(double obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_FrameworkElement_Width(this.obj68, obj);
                }
            }
            private void Update_OpaqueColor(global::Windows.UI.Color obj, int phase)
            {
                if ((phase & ((1 << 0) | NOT_PHASED | DATA_CHANGED)) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_SolidColorBrush_Color(this.obj69, obj);
                }
            }
            private void UpdateFallback_Texture(int phase)
            {
                this.Update_Texture(default(global::TELNELIN.App.ViewModels.StudioTextureViewModel), phase);
            }
            private void UpdateFallback_Texture_ClearVisibility(int phase)
            {
                this.Update_Texture_ClearVisibility(global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
            }
            private void UpdateFallback_Texture_EmptyVisibility(int phase)
            {
                this.Update_Texture_EmptyVisibility(global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
            }
            private void UpdateFallback_Texture_FileName(int phase)
            {
                this.Update_Texture_FileName(default(global::System.String), phase);
            }
            private void UpdateFallback_Texture_ResetVisibility(int phase)
            {
                this.Update_Texture_ResetVisibility(global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
            }
            private void UpdateFallback_Texture_Thumbnail(int phase)
            {
                this.Update_Texture_Thumbnail(default(global::Microsoft.UI.Xaml.Media.ImageSource), phase);
            }
        }

    }
}
#pragma warning restore 1591, 0169, 0414, 0649
