/*
 * Copies values from the StudioPage, its view models and several of its named elements onto page
 * elements, and keeps track of when that copy has to be redone. Activated and Loading both go
 * through Initialize, which runs Update only while the initialized flag is false; Update hands
 * dataRoot and NOT_PHASED to Update_. Update_ fans out to per-source methods such as Update_Vm,
 * Update_Library and Update_Abilities, and those call leaf methods that each write one property
 * onto one or more stored elements. Every step is gated by ANDing phase with one of two fixed
 * masks, and it is skipped when no bits are shared. Before reading a view model, its per-source
 * method hands the instance, null included, to bindingsTracking. StopTracking and SetDataRoot
 * release the tracked listeners, and StopTracking clears the flag so that a later Initialize
 * refreshes everything again.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using TELNELIN.App.ViewModels;
using Windows.Graphics;
using Windows.Storage.Pickers;
using Windows.System;
namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost, Microsoft.UI.Xaml.Markup.IComponentConnector
{
    private partial class StudioPage_obj1_Bindings :
        global::Microsoft.UI.Xaml.Markup.IComponentConnector,
        global::TELNELIN.App.Views.StudioPage.IStudioPage_Bindings
    {
        /// <summary>
        /// Returns null for every connectionId and target, so this binding object never supplies a
        /// separate connector for any element.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", "3.0.0.2606")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            return null;
        }
        /// <summary>
        /// Acts as a once-only guard. Activated and Loading can both reach it, but only the first
        /// call after construction or after StopTracking does a full Update, and later calls return
        /// at once while initialized stays true.
        /// </summary>
        public void Initialize()
        {
            if (!this.initialized)
            {
                this.Update();
            }
        }
/// <summary>
/// Refreshes every binding from dataRoot with NOT_PHASED, then marks the bindings as initialized.
/// dataRoot may be null, in which case Update_ only runs the Vm fallback.
/// </summary>
public void Update()
        {
this.Update_((global::TELNELIN.App.Views.StudioPage) this.dataRoot, NOT_PHASED);
            // This runs after Update_ returns. If Update_ throws, the flag stays false and the
            // next Initialize tries the whole refresh again.
            this.initialized = true;
        }
        /// <summary>
        /// Releases the listeners first and then clears the flag. The next Activated or Loading
        /// call then rebuilds every value through Initialize and Update rather than leaving stale
        /// ones in place.
        /// </summary>
        public void StopTracking()
        {
            this.bindingsTracking.ReleaseAllListeners();
            this.initialized = false;
        }
        /// <summary>
        /// Throws ArgumentException for every connectionId, so nothing may route an unload request
        /// through this object.
        /// </summary>
        public void DisconnectUnloadedObject(int connectionId)
        {
            throw new global::System.ArgumentException("No unloadable elements to disconnect.");
        }
        /// <summary>
        /// Listeners are released before the null check, so even a rejected null root drops the
        /// current tracking. On null the method returns false and dataRoot keeps its old value. The
        /// method leaves initialized as it is, so after a successful swap while initialized is
        /// true, Initialize will not re-read anything, and Update must be called to show the new
        /// root.
        /// </summary>
        public bool SetDataRoot(object newDataRoot)
        {
            this.bindingsTracking.ReleaseAllListeners();
            if (newDataRoot != null)
            {
                // Casts through the WinRT cast extension rather than a plain C# cast, so the
                // stored root is typed as StudioPage for every later Update_ call.
                this.dataRoot = global::WinRT.CastExtensions.As<global::TELNELIN.App.Views.StudioPage>(newDataRoot);
                return true;
            }
            return false;
        }
        /// <summary>
        /// The window and event arguments are ignored. Activation only triggers the once-only
        /// Initialize.
        /// </summary>
        public void Activated(object obj, global::Microsoft.UI.Xaml.WindowActivatedEventArgs data)
        {
            this.Initialize();
        }
        /// <summary>
        /// The source element and data are ignored. Loading only triggers the once-only Initialize,
        /// which shares its flag with Activated.
        /// </summary>
        public void Loading(global::Microsoft.UI.Xaml.FrameworkElement src, object data)
        {
            this.Initialize();
        }

        // Update_ methods
        private void Update_(global::TELNELIN.App.Views.StudioPage obj, int phase)
        {
            // A non-null page is walked source by source in a fixed order: Vm, then the element
            // references used as TeachingTip targets, then Library, Abilities, Transform,
            // FilteredBases and History.
            if (obj != null)
            {
                // Each block runs only when phase shares at least one bit with its mask. With
                // NOT_PHASED from Update, whichever blocks match its bits run in this order.
                if((phase & -1073741823) != 0)
                {
                    this.Update_Vm(obj.Vm, phase);
                }
                // These pass page elements themselves, not view-model values, as the targets of
                // TeachingTips. A tip therefore points at whichever element instance the page
                // property holds at the time of the update.
                if((phase & -2147483647) != 0)
                {
                    this.Update_RailBase(obj.RailBase, phase);
                    this.Update_RailWardrobe(obj.RailWardrobe, phase);
                    this.Update_RailStyle(obj.RailStyle, phase);
                    this.Update_RailTryIt(obj.RailTryIt, phase);
                    this.Update_CameraDock(obj.CameraDock, phase);
                    this.Update_RailGoLive(obj.RailGoLive, phase);
                    this.Update_TransformSocketSection(obj.TransformSocketSection, phase);
                    this.Update_TransformSocketModeCombo(obj.TransformSocketModeCombo, phase);
                }
                // Library, Abilities and Transform are each passed whole to their own method,
                // which registers listeners on that instance before it copies anything.
                if((phase & -1073741823) != 0)
                {
                    this.Update_Library(obj.Library, phase);
                    this.Update_Abilities(obj.Abilities, phase);
                    this.Update_Transform(obj.Transform, phase);
                }
                if((phase & -2147483647) != 0)
                {
                    // FilteredBases goes under the same mask as the other list and element values,
                    // separate from the block around it.
                    this.Update_FilteredBases(obj.FilteredBases, phase);
                }
                if((phase & -1073741823) != 0)
                {
                    this.Update_History(obj.History, phase);
                }
            }
            else
            {
                // With no page, only the Vm fallback runs. Library, Abilities, the TeachingTip
                // targets and the other sources are left untouched, and their elements keep
                // whatever they last showed.
                if((phase & -1073741823) != 0)
                {
                    this.UpdateFallback_Vm(phase);
                }
            }
        }

        private void Update_Vm(global::TELNELIN.App.ViewModels.PreviewViewModel obj, int phase)
        {
            // The tracker receives obj before the null check, so listener tracking follows the
            // current view model, including a change to null, before any of its values are read.
            this.bindingsTracking.UpdateChildListeners_Vm(obj);
            if(obj != null)
            {
                if((phase & -1073741823) != 0)
                {
                    // IsStreaming is a bool, so it is converted to a Visibility on the way in
                    // rather than set directly.
                    this.Update_Vm_IsStreaming(obj.IsStreaming, phase);
                    this.Update_Vm_StartVisibility(obj.StartVisibility, phase);
                    this.Update_Vm_CompileOfferVisibility(obj.CompileOfferVisibility, phase);
                    this.Update_Vm_RetryOfferVisibility(obj.RetryOfferVisibility, phase);
                    this.Update_Vm_RecoveryOverlayVisibility(obj.RecoveryOverlayVisibility, phase);
                    this.Update_Vm_ControlsVisibility(obj.ControlsVisibility, phase);
                    this.Update_Vm_DiagnosticsText(obj.DiagnosticsText, phase);
                    this.Update_Vm_TestWhyNot(obj.TestWhyNot, phase);
                    this.Update_Vm_TestButtonVisibility(obj.TestButtonVisibility, phase);
                    this.Update_Vm_TestStartErrorText(obj.TestStartErrorText, phase);
                    this.Update_Vm_TestStartErrorVisibility(obj.TestStartErrorVisibility, phase);
                    this.Update_Vm_TestStartCancelVisibility(obj.TestStartCancelVisibility, phase);
                    this.Update_Vm_BusyWhyNot(obj.BusyWhyNot, phase);
                    this.Update_Vm_ExitTestButtonVisibility(obj.ExitTestButtonVisibility, phase);
                    this.Update_Vm_TestPanelVisibility(obj.TestPanelVisibility, phase);
                }
                if((phase & -2147483647) != 0)
                {
                    // GestureNames is applied to the two selectors before LeftGestureIndex and
                    // RightGestureIndex. Each index is therefore set against the list just bound
                    // and not against the previous one.
                    this.Update_Vm_GestureNames(obj.GestureNames, phase);
                }
                if((phase & -1073741823) != 0)
                {
                    this.Update_Vm_LeftGestureIndex(obj.LeftGestureIndex, phase);
                    this.Update_Vm_RightGestureIndex(obj.RightGestureIndex, phase);
                }
                if((phase & -2147483647) != 0)
                {
                    // TestMenuItems is a list source and uses the other mask, like GestureNames,
                    // Backdrops and LightingPresets.
                    this.Update_Vm_TestMenuItems(obj.TestMenuItems, phase);
                }
                if((phase & -1073741823) != 0)
                {
                    this.Update_Vm_TestStartWardrobeVisibility(obj.TestStartWardrobeVisibility, phase);
                    this.Update_Vm_Customize(obj.Customize, phase);
                    this.Update_Vm_PlayModeNoticeOpen(obj.PlayModeNoticeOpen, phase);
                    this.Update_Vm_PlayModeNoticeText(obj.PlayModeNoticeText, phase);
                    this.Update_Vm_PlayModeStopVisibility(obj.PlayModeStopVisibility, phase);
                    this.Update_Vm_LightSceneMode(obj.LightSceneMode, phase);
                    this.Update_Vm_LightCustomVisibility(obj.LightCustomVisibility, phase);
                    this.Update_Vm_LightWorldIndex(obj.LightWorldIndex, phase);
                    this.Update_Vm_LightBaked(obj.LightBaked, phase);
                    this.Update_Vm_LightBakedSwitchVisibility(obj.LightBakedSwitchVisibility, phase);
                    this.Update_Vm_LightBakedNoteVisibility(obj.LightBakedNoteVisibility, phase);
                    this.Update_Vm_LightColorWheelVisibility(obj.LightColorWheelVisibility, phase);
                }
                if((phase & -2147483647) != 0)
                {
                    // Backdrops is set after the lighting scene values above and before the
                    // visibility notes below, under the list mask.
                    this.Update_Vm_Backdrops(obj.Backdrops, phase);
                }
                if((phase & -1073741823) != 0)
                {
                    this.Update_Vm_LightBackgroundVisibility(obj.LightBackgroundVisibility, phase);
                    this.Update_Vm_PostFxOffNoteVisibility(obj.PostFxOffNoteVisibility, phase);
                    this.Update_Vm_LightVolumesNoteVisibility(obj.LightVolumesNoteVisibility, phase);
                    this.Update_Vm_PostProcessingNoteVisibility(obj.PostProcessingNoteVisibility, phase);
                    this.Update_Vm_BakedUnavailableNoteVisibility(obj.BakedUnavailableNoteVisibility, phase);
                    this.Update_Vm_LightKeyAmbientVisibility(obj.LightKeyAmbientVisibility, phase);
                    this.Update_Vm_LightWorldLights(obj.LightWorldLights, phase);
                    this.Update_Vm_LightWorldLightsVisibility(obj.LightWorldLightsVisibility, phase);
                    this.Update_Vm_LightEffectsOn(obj.LightEffectsOn, phase);
                    this.Update_Vm_LightBloom(obj.LightBloom, phase);
                    this.Update_Vm_LightEffectsWhyNot(obj.LightEffectsWhyNot, phase);
                    this.Update_Vm_LightBloomThreshold(obj.LightBloomThreshold, phase);
                    this.Update_Vm_LightToneIndex(obj.LightToneIndex, phase);
                    this.Update_Vm_LightKeyYaw(obj.LightKeyYaw, phase);
                    this.Update_Vm_LightKeyPitch(obj.LightKeyPitch, phase);
                    this.Update_Vm_LightKeyIntensity(obj.LightKeyIntensity, phase);
                    this.Update_Vm_LightKeyShadows(obj.LightKeyShadows, phase);
                    this.Update_Vm_LightAmbientIntensity(obj.LightAmbientIntensity, phase);
                    this.Update_Vm_LightAmbientGround(obj.LightAmbientGround, phase);
                    this.Update_Vm_LightAmbientSky(obj.LightAmbientSky, phase);
                    this.Update_Vm_LightKeyColor(obj.LightKeyColor, phase);
                    this.Update_Vm_BackdropColor(obj.BackdropColor, phase);
                    this.Update_Vm_LightingSaveWhyNot(obj.LightingSaveWhyNot, phase);
                    this.Update_Vm_LightSaveVisibility(obj.LightSaveVisibility, phase);
                    this.Update_Vm_LightingRevertWhyNot(obj.LightingRevertWhyNot, phase);
                    this.Update_Vm_LightingPresetName(obj.LightingPresetName, phase);
                    this.Update_Vm_LightingDirtyVisibility(obj.LightingDirtyVisibility, phase);
                }
                if((phase & -2147483647) != 0)
                {
                    // LightingPresets is applied after LightingPresetName, in its own block under
                    // the list mask.
                    this.Update_Vm_LightingPresets(obj.LightingPresets, phase);
                }
                if((phase & -1073741823) != 0)
                {
                    // IsRecovering has a block of its own. The mask is the same as in the blocks
                    // around it, so it runs in the same cases.
                    this.Update_Vm_IsRecovering(obj.IsRecovering, phase);
                }
                if((phase & -1073741823) != 0)
                {
                    this.Update_Vm_StatusText(obj.StatusText, phase);
                    this.Update_Vm_CompileOfferText(obj.CompileOfferText, phase);
                    this.Update_Vm_CompileRemoveVisibility(obj.CompileRemoveVisibility, phase);
                    this.Update_Vm_CompileRepairVisibility(obj.CompileRepairVisibility, phase);
                    this.Update_Vm_CompileTakeOffVisibility(obj.CompileTakeOffVisibility, phase);
                    this.Update_Vm_CompileShowVisibility(obj.CompileShowVisibility, phase);
                    this.Update_Vm_IsBusy(obj.IsBusy, phase);
                    this.Update_Vm_NotPreviewableHintVisibility(obj.NotPreviewableHintVisibility, phase);
                }
            }
            else
            {
                // A null view model runs only the Customize fallback. Every other element fed from
                // Vm keeps its previous value.
                if((phase & -1073741823) != 0)
                {
                    this.UpdateFallback_Vm_Customize(phase);
                }
            }
        }
        /// <summary>
        /// Example: IsStreaming true becomes Visible and the element in obj129 is shown. false
        /// becomes Collapsed, which removes that element from layout instead of only hiding it.
        /// </summary>
        private void Update_Vm_IsStreaming(bool obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                this.Update_Vm_IsStreaming_Cast_IsStreaming_To_Visibility(
                    obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
            }
        }
        /// <summary>
        /// The mask test is repeated here, so a direct call whose phase misses the mask sets
        /// nothing.
        /// </summary>
        private void Update_Vm_IsStreaming_Cast_IsStreaming_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj129, obj);
            }
        }
        /// <summary>
        /// The view model already exposes a Visibility, so it is written without conversion.
        /// </summary>
        private void Update_Vm_StartVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj130, obj);
            }
        }
        private void Update_Vm_CompileOfferVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj131, obj);
            }
        }
        private void Update_Vm_RetryOfferVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj132, obj);
            }
        }
        private void Update_Vm_RecoveryOverlayVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj133, obj);
            }
        }
        /// <summary>
        /// RailBase is one page element passed as the Target of the TeachingTip in obj136. A null
        /// RailBase is passed through as is.
        /// </summary>
        private void Update_RailBase(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj136, obj, null);
            }
        }
        private void Update_RailWardrobe(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj137, obj, null);
            }
        }
        /// <summary>
        /// One toggle button anchors two tips, obj138 and obj139, so both point at the same
        /// element.
        /// </summary>
        private void Update_RailStyle(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj138, obj, null);
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj139, obj, null);
            }
        }
        /// <summary>
        /// RailTryIt anchors five separate tips: obj140, obj141, obj142, obj144 and obj146. Every
        /// one of them gets the same element on each update.
        /// </summary>
        private void Update_RailTryIt(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj140, obj, null);
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj141, obj, null);
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj142, obj, null);
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj144, obj, null);
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj146, obj, null);
            }
        }
        /// <summary>
        /// The target here is a Border rather than a toggle button, so the tip in obj143 is
        /// anchored to that dock container.
        /// </summary>
        private void Update_CameraDock(global::Microsoft.UI.Xaml.Controls.Border obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj143, obj, null);
            }
        }
        private void Update_RailGoLive(global::Microsoft.UI.Xaml.Controls.Primitives.ToggleButton obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj145, obj, null);
            }
        }
        /// <summary>
        /// The section panel and the combo box below anchor two different tips, obj147 and obj148,
        /// so each tip has its own element.
        /// </summary>
        private void Update_TransformSocketSection(global::Microsoft.UI.Xaml.Controls.StackPanel obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj147, obj, null);
            }
        }
        private void Update_TransformSocketModeCombo(global::TELNELIN.App.Controls.ScrollSafeComboBox obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TeachingTip_Target(this.obj148, obj, null);
            }
        }
        private void Update_Vm_ControlsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj155, obj);
            }
        }
        /// <summary>
        /// The string goes to the TextBlock in obj156 unchanged, with null passed as the setter's
        /// extra argument.
        /// </summary>
        private void Update_Vm_DiagnosticsText(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj156, obj, null);
            }
        }
        private void Update_Library(global::TELNELIN.App.ViewModels.WardrobeLibraryViewModel obj, int phase)
        {
            // The tracker is handed the new library instance, null included, before any values are
            // read, in the same way as Update_Vm.
            this.bindingsTracking.UpdateChildListeners_Library(obj);
            // A null library has no fallback branch, so every element fed from it keeps what it
            // last showed.
            if(obj != null)
            {
                if((phase & -1073741823) != 0)
                {
                    this.Update_Library_IsBusy(obj.IsBusy, phase);
                    this.Update_Library_BusyText(obj.BusyText, phase);
                    this.Update_Library_BusyWhyNot(obj.BusyWhyNot, phase);
                    this.Update_Library_OutfitSwitchVisibility(obj.OutfitSwitchVisibility, phase);
                    this.Update_Library_ShaderNoticeOpen(obj.ShaderNoticeOpen, phase);
                    this.Update_Library_ShaderNoticeSeverity(obj.ShaderNoticeSeverity, phase);
                    this.Update_Library_ShaderNoticeText(obj.ShaderNoticeText, phase);
                    this.Update_Library_CompanionNoticeOpen(obj.CompanionNoticeOpen, phase);
                    this.Update_Library_CompanionNoticeText(obj.CompanionNoticeText, phase);
                    this.Update_Library_AttachNoticeOpen(obj.AttachNoticeOpen, phase);
                    this.Update_Library_AttachNoticeText(obj.AttachNoticeText, phase);
                    this.Update_Library_TapRefusedOpen(obj.TapRefusedOpen, phase);
                    this.Update_Library_TapRefusedText(obj.TapRefusedText, phase);
                }
            }
        }
        /// <summary>
        /// One bool drives two elements. For example, IsBusy true shows obj160 and sets obj161's
        /// ring IsActive to true, and false collapses obj160 and stops the ring.
        /// </summary>
        private void Update_Library_IsBusy(bool obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                this.Update_Library_IsBusy_Cast_IsBusy_To_Visibility(
                    obj ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed, phase);
            }
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(this.obj161, obj);
            }
        }
        private void Update_Library_IsBusy_Cast_IsBusy_To_Visibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj160, obj);
            }
        }
        private void Update_Library_BusyText(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj162, obj, null);
            }
        }
        /// <summary>
        /// The same reason text goes to five DisabledReason elements, so one busy state explains
        /// the disabled state in several places.
        /// </summary>
        private void Update_Library_BusyWhyNot(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj163, obj, null);
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj166, obj, null);
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj171, obj, null);
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj172, obj, null);
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj534, obj, null);
            }
        }
        /// <summary>
        /// obj166 also receives BusyWhyNot text above, so that element carries both its visibility
        /// from OutfitSwitchVisibility and its reason text from this view model.
        /// </summary>
        private void Update_Library_OutfitSwitchVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj166, obj);
            }
        }
        /// <summary>
        /// The InfoBar in obj167 is fed by three properties: IsOpen here, Severity and Message
        /// below. All three come from the same library view model.
        /// </summary>
        private void Update_Library_ShaderNoticeOpen(bool obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj167, obj);
            }
        }
        private void Update_Library_ShaderNoticeSeverity(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Severity(this.obj167, obj);
            }
        }
        private void Update_Library_ShaderNoticeText(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj167, obj, null);
            }
        }
        /// <summary>
        /// The companion notice uses obj168 with IsOpen and Message only, so its severity is not
        /// driven from here.
        /// </summary>
        private void Update_Library_CompanionNoticeOpen(bool obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj168, obj);
            }
        }
        private void Update_Library_CompanionNoticeText(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj168, obj, null);
            }
        }
        /// <summary>
        /// The attach notice in obj169 follows the same open-plus-message pattern as the companion
        /// notice.
        /// </summary>
        private void Update_Library_AttachNoticeOpen(bool obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj169, obj);
            }
        }
        private void Update_Library_AttachNoticeText(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj169, obj, null);
            }
        }
        /// <summary>
        /// The tap-refused notice in obj170 is likewise opened and filled from two properties.
        /// </summary>
        private void Update_Library_TapRefusedOpen(bool obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj170, obj);
            }
        }
        private void Update_Library_TapRefusedText(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj170, obj, null);
            }
        }
        private void Update_Abilities(global::TELNELIN.App.ViewModels.AbilitiesViewModel obj, int phase)
        {
            // The abilities view model is handed to the tracker before its values are read. A null
            // instance is still passed, and then nothing is copied.
            this.bindingsTracking.UpdateChildListeners_Abilities(obj);
            if(obj != null)
            {
                if((phase & -1073741823) != 0)
                {
                    this.Update_Abilities_SyncWhyNot(obj.SyncWhyNot, phase);
                    this.Update_Abilities_BudgetText(obj.BudgetText, phase);
                    this.Update_Abilities_BudgetMax(obj.BudgetMax, phase);
                    this.Update_Abilities_BudgetValue(obj.BudgetValue, phase);
                    this.Update_Abilities_BudgetBarVisibility(obj.BudgetBarVisibility, phase);
                    this.Update_Abilities_BudgetBreakdownText(obj.BudgetBreakdownText, phase);
                    this.Update_Abilities_BudgetBreakdownVisibility(obj.BudgetBreakdownVisibility, phase);
                    this.Update_Abilities_GoGoLocoIndex(obj.GoGoLocoIndex, phase);
                    this.Update_Abilities_GoGoLocoWhyNot(obj.GoGoLocoWhyNot, phase);
                    this.Update_Abilities_GoGoLocoStatusVisibility(obj.GoGoLocoStatusVisibility, phase);
                    this.Update_Abilities_GoGoLocoBuiltInVisibility(obj.GoGoLocoBuiltInVisibility, phase);
                    this.Update_Abilities_OutfitSwitchDisabledReason(obj.OutfitSwitchDisabledReason, phase);
                    this.Update_Abilities_TestAbilitiesWhyNot(obj.TestAbilitiesWhyNot, phase);
                    this.Update_Abilities_ShippedGateVisibility(obj.ShippedGateVisibility, phase);
                    this.Update_Abilities_ShippedStaleVisibility(obj.ShippedStaleVisibility, phase);
                    this.Update_Abilities_ShippedPlayModeVisibility(obj.ShippedPlayModeVisibility, phase);
                    this.Update_Abilities_AutoSyncStatusText(obj.AutoSyncStatusText, phase);
                    this.Update_Abilities_AutoSyncStatusVisibility(obj.AutoSyncStatusVisibility, phase);
                    this.Update_Abilities_IsOverBudget(obj.IsOverBudget, phase);
                    this.Update_Abilities_IsSyncErrorOpen(obj.IsSyncErrorOpen, phase);
                    this.Update_Abilities_SyncErrorText(obj.SyncErrorText, phase);
                    this.Update_Abilities_IsSkippedNoticeOpen(obj.IsSkippedNoticeOpen, phase);
                    this.Update_Abilities_SkippedNoticeText(obj.SkippedNoticeText, phase);
                    this.Update_Abilities_IsBusy(obj.IsBusy, phase);
                    this.Update_Abilities_BusyText(obj.BusyText, phase);
                    this.Update_Abilities_EmptyHintVisibility(obj.EmptyHintVisibility, phase);
                    this.Update_Abilities_TopLevelDropVisibility(obj.TopLevelDropVisibility, phase);
                    this.Update_Abilities_NotInMenuVisibility(obj.NotInMenuVisibility, phase);
                    this.Update_Abilities_NotInMenuHeaderText(obj.NotInMenuHeaderText, phase);
                }
                // NotInMenuRows is a list and takes the list mask. It sits between the header text
                // and the GoGoLoco values in update order.
                if((phase & -2147483647) != 0)
                {
                    this.Update_Abilities_NotInMenuRows(obj.NotInMenuRows, phase);
                }
                if((phase & -1073741823) != 0)
                {
                    this.Update_Abilities_IsGoGoLocoBusy(obj.IsGoGoLocoBusy, phase);
                    this.Update_Abilities_GoGoLocoStatusText(obj.GoGoLocoStatusText, phase);
                }
            }
        }
        /// <summary>
        /// The sync reason text goes only to the DisabledReason element in obj198.
        /// </summary>
        private void Update_Abilities_SyncWhyNot(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj198, obj, null);
            }
        }
        /// <summary>
        /// obj207 gets its reason text from TestWhyNot and its visibility from TestButtonVisibility
        /// below, so one element is driven by two properties.
        /// </summary>
        private void Update_Vm_TestWhyNot(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj207, obj, null);
            }
        }
        private void Update_Vm_TestButtonVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj207, obj);
            }
        }
        /// <summary>
        /// The InfoBar in obj208 gets its message here, but it is shown and hidden through
        /// UIElement Visibility below rather than through IsOpen.
        /// </summary>
        private void Update_Vm_TestStartErrorText(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj208, obj, null);
            }
        }
        private void Update_Vm_TestStartErrorVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj208, obj);
            }
        }
        private void Update_Vm_TestStartCancelVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj209, obj);
            }
        }
        /// <summary>
        /// The busy reason from the preview view model fans out to six DisabledReason elements.
        /// obj210 among them also takes its visibility from ExitTestButtonVisibility.
        /// </summary>
        private void Update_Vm_BusyWhyNot(string obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj210, obj, null);
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj555, obj, null);
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj670, obj, null);
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj672, obj, null);
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj673, obj, null);
                StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(this.obj674, obj, null);
            }
        }
        private void Update_Vm_ExitTestButtonVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj210, obj);
            }
        }
        private void Update_Vm_TestPanelVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj211, obj);
            }
        }
        /// <summary>
        /// The same list instance becomes the ItemsSource of both selectors obj212 and obj213, so
        /// the two choices are offered from identical items.
        /// </summary>
        private void Update_Vm_GestureNames(global::System.Collections.Generic.IReadOnlyList<string> obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj212, obj, null);
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj213, obj, null);
            }
        }
        /// <summary>
        /// Sets the selected position in obj212. A value of -1 is the Selector convention for no
        /// selection.
        /// </summary>
        private void Update_Vm_LeftGestureIndex(int obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj212, obj);
            }
        }
        /// <summary>
        /// Sets the selected position in obj213 independently of the left selector, against the
        /// same gesture list.
        /// </summary>
        private void Update_Vm_RightGestureIndex(int obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj213, obj);
            }
        }
        /// <summary>
        /// The BoundCollection instance itself becomes the ItemsSource of obj214. This happens only
        /// in the list-mask pass.
        /// </summary>
        private void Update_Vm_TestMenuItems(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.TestMenuItemViewModel> obj, int phase)
        {
            if((phase & -2147483647) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(this.obj214, obj, null);
            }
        }
        /// <summary>
        /// Writes the view model's Visibility to the element in obj236 with no conversion.
        /// </summary>
        private void Update_Vm_TestStartWardrobeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
        {
            if((phase & -1073741823) != 0)
            {
                StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj236, obj);
            }
        }
    }
}
