/*
 * Copies the current values of a TransformViewModel onto the controls of the studio page's
 * transform panel. Update_Transform is the entry point. It first refreshes the tracker's child
 * listeners for the given view model. Then, if the view model is not null, it reads each property
 * and hands the value to a per-property method, which checks the phase bitmask again and calls one
 * XamlBindingSetters helper on one cached control field. Two masks are used: most properties run
 * when bit 31, 30 or 0 is set, while headers, option lists and collections run only when bit 31 or
 * 0 is set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Detection;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Sentry;

#nullable enable

namespace TELNELIN.App.Views
{
    public sealed partial class StudioPage : ITitleBarHost
    {
        private partial class StudioPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, StudioPage.IStudioPage_Bindings
        {
            /// <summary>
            /// Pushes every transform-panel property of obj onto its control in a fixed order,
            /// grouped into blocks that alternate between two phase masks. The wide mask is (1
            /// &lt;&lt; 31) | (1 &lt;&lt; 30) | (1 &lt;&lt; 0), which is 0xC0000001 as an int. The
            /// narrow mask is (1 &lt;&lt; 31) | (1 &lt;&lt; 0), which is 0x80000001. For example,
            /// phase = 1 &lt;&lt; 30 runs every wide block and skips every narrow one. Phase = 1 or
            /// phase = 1 &lt;&lt; 31 runs both kinds. Phase = 0 runs nothing.
            /// </summary>
            private void Update_Transform(global::TELNELIN.App.ViewModels.TransformViewModel obj, int phase)
            {
                // The tracker is updated before the null test, so a null view model still reaches
                // UpdateChildListeners_Transform even though no control value is written
                // afterwards.
                this.bindingsTracking.UpdateChildListeners_Transform(obj);
                // With a null view model, no setter below runs and every control keeps whatever
                // value it last received. Clearing the panel therefore depends on the tracker call
                // above and on whatever calls this method, not on this method.
                if (obj != null)
                {
                    // Worked check for the wide mask: phase 0x40000000 & 0xC0000001 gives
                    // 0x40000000, which is non-zero, so this block runs. Phase 2 & 0xC0000001
                    // gives 0, so it is skipped. Each called method repeats the same test, so for
                    // calls from here that inner test always passes.
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // The property is read from obj before the call, so each getter on the
                        // view model runs once per pass through this block, even if the callee's
                        // own mask would reject the phase.
                        Update_Transform_HeaderVisibility(obj.HeaderVisibility, phase);
                        Update_Transform_IntroText(obj.IntroText, phase);
                        Update_Transform_BonesGateVisibility(obj.BonesGateVisibility, phase);
                        Update_Transform_NotHumanoidVisibility(obj.NotHumanoidVisibility, phase);
                        // AutoSyncStatusText and AutoSyncStatusVisibility both target obj241, one
                        // as TextBlock text and one as element visibility. Removing either line
                        // leaves that control showing a stale value for that half.
                        Update_Transform_AutoSyncStatusText(obj.AutoSyncStatusText, phase);
                        Update_Transform_AutoSyncStatusVisibility(obj.AutoSyncStatusVisibility, phase);
                        Update_Transform_IsAvatarNotInScene(obj.IsAvatarNotInScene, phase);
                        // IsErrorOpen and ErrorText both land on the InfoBar in obj243: the first
                        // sets IsOpen and the second sets Message. In one call the bar is opened
                        // before its message is replaced.
                        Update_Transform_IsErrorOpen(obj.IsErrorOpen, phase);
                        Update_Transform_ErrorText(obj.ErrorText, phase);
                        Update_Transform_NoBoneHintVisibility(obj.NoBoneHintVisibility, phase);
                        // From here through IsSurfaceExpanded, each expander field (obj245 to
                        // obj252) receives two values in a row: IsExpanded from an Is…Expanded
                        // property, then UIElement.Visibility from the matching …Visibility
                        // property. Expanded state and visibility are independent, so an expander
                        // can be collapsed but shown, or expanded but hidden.
                        Update_Transform_IsSkeletonExpanded(obj.IsSkeletonExpanded, phase);
                        Update_Transform_TreeVisibility(obj.TreeVisibility, phase);
                        Update_Transform_IsObjectsExpanded(obj.IsObjectsExpanded, phase);
                        Update_Transform_ObjectsVisibility(obj.ObjectsVisibility, phase);
                        Update_Transform_IsTransformExpanded(obj.IsTransformExpanded, phase);
                        Update_Transform_RowsVisibility(obj.RowsVisibility, phase);
                        Update_Transform_IsAttachmentExpanded(obj.IsAttachmentExpanded, phase);
                        Update_Transform_AttachmentVisibility(obj.AttachmentVisibility, phase);
                        Update_Transform_IsPlugExpanded(obj.IsPlugExpanded, phase);
                        Update_Transform_PlugsSectionVisibility(obj.PlugsSectionVisibility, phase);
                        Update_Transform_IsSocketExpanded(obj.IsSocketExpanded, phase);
                        Update_Transform_SocketsSectionVisibility(obj.SocketsSectionVisibility, phase);
                        Update_Transform_IsAnchorsExpanded(obj.IsAnchorsExpanded, phase);
                        Update_Transform_AnchorsSectionVisibility(obj.AnchorsSectionVisibility, phase);
                        Update_Transform_IsSurfaceExpanded(obj.IsSurfaceExpanded, phase);
                        Update_Transform_SurfaceVisibility(obj.SurfaceVisibility, phase);
                        Update_Transform_ResetEverythingVisibility(obj.ResetEverythingVisibility, phase);
                        Update_Transform_SurfaceStateText(obj.SurfaceStateText, phase);
                        Update_Transform_SurfaceSettingsVisibility(obj.SurfaceSettingsVisibility, phase);
                        Update_Transform_SurfaceTargetText(obj.SurfaceTargetText, phase);
                        // SurfaceUpIndex is an int pushed straight into Selector.SelectedIndex on
                        // obj257. Nothing here checks it against the number of items, so the view
                        // model must keep it in range.
                        Update_Transform_SurfaceUpIndex(obj.SurfaceUpIndex, phase);
                        Update_Transform_SurfaceKeepRotation(obj.SurfaceKeepRotation, phase);
                        // SurfaceOffsetCm and SurfaceOffsetText are separate view model members
                        // sent to different controls (obj259 and obj260). This method never
                        // formats the number into the text, so the two agree only if the view
                        // model keeps them in step.
                        Update_Transform_SurfaceOffsetCm(obj.SurfaceOffsetCm, phase);
                        Update_Transform_SurfaceOffsetText(obj.SurfaceOffsetText, phase);
                        Update_Transform_AddAnchorVisibility(obj.AddAnchorVisibility, phase);
                        Update_Transform_AnchorEditVisibility(obj.AnchorEditVisibility, phase);
                        Update_Transform_AnchorStateText(obj.AnchorStateText, phase);
                        Update_Transform_AnchorStateVisibility(obj.AnchorStateVisibility, phase);
                        Update_Transform_AnchorOnBoneText(obj.AnchorOnBoneText, phase);
                        Update_Transform_AnchorName(obj.AnchorName, phase);
                        Update_Transform_AddSocketVisibility(obj.AddSocketVisibility, phase);
                        Update_Transform_SocketEditVisibility(obj.SocketEditVisibility, phase);
                        Update_Transform_SocketOnBoneText(obj.SocketOnBoneText, phase);
                        Update_Transform_OwnedSocketVisibility(obj.OwnedSocketVisibility, phase);
                        Update_Transform_ShippedSocketVisibility(obj.ShippedSocketVisibility, phase);
                        Update_Transform_SocketStateText(obj.SocketStateText, phase);
                        Update_Transform_SocketStateVisibility(obj.SocketStateVisibility, phase);
                        Update_Transform_SocketSettingsVisibility(obj.SocketSettingsVisibility, phase);
                        Update_Transform_SocketPassthroughText(obj.SocketPassthroughText, phase);
                        Update_Transform_SocketPassthroughVisibility(obj.SocketPassthroughVisibility, phase);
                    }
                    // Narrow mask 0x80000001: unlike the wide mask, bit 30 alone does not qualify.
                    // For example, phase 0x40000000 & 0x80000001 gives 0, so headers like
                    // SocketDeformationHeader keep their previous content during a bit-30-only
                    // pass. Phase 1 gives 1, which is non-zero, so they refresh.
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        // The header is a SocketSettingHeaderViewModel object set as
                        // ContentControl.Content on obj276. Changing fields inside that object is
                        // not picked up by this narrow-mask block unless the property itself is
                        // read again in a qualifying phase.
                        Update_Transform_SocketDeformationHeader(obj.SocketDeformationHeader, phase);
                    }
                    // The blocks alternate between the two masks so that, in a full pass (bit 31
                    // or 0 set), every property is pushed in the order listed here. In a
                    // bit-30-only pass, the narrow blocks drop out and the wide ones keep their
                    // relative order.
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // SocketDeformation is a Boolean sent to ToggleSwitch.IsOn on obj277, and
                        // SocketModeVisibility goes to obj278. They are written back to back, so
                        // the switch and the mode area change in the same pass.
                        Update_Transform_SocketDeformation(obj.SocketDeformation, phase);
                        Update_Transform_SocketModeVisibility(obj.SocketModeVisibility, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketLegacyHeader(obj.SocketLegacyHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketLegacyCompatible(obj.SocketLegacyCompatible, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketMenuHeader(obj.SocketMenuHeader, phase);
                    }
                    // SocketMenuToggle and SocketMenuNameVisibility are forwarded independently.
                    // Whether the name field is shown while the toggle is off is decided entirely
                    // by the view model.
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketMenuToggle(obj.SocketMenuToggle, phase);
                        Update_Transform_SocketMenuNameVisibility(obj.SocketMenuNameVisibility, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketAutoHeader(obj.SocketAutoHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketIncludeInAuto(obj.SocketIncludeInAuto, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketIconHeader(obj.SocketIconHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketIconClearVisibility(obj.SocketIconClearVisibility, phase);
                        Update_Transform_SocketIconText(obj.SocketIconText, phase);
                        Update_Transform_SocketIconImage(obj.SocketIconImage, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketMenuNameHeader(obj.SocketMenuNameHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        Update_Transform_SocketMenuName(obj.SocketMenuName, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        // SocketModeHeader and SocketModeNames sit in a narrow block, so during a
                        // bit-30-only pass the list of mode names is not refreshed even though
                        // SocketModeIndex below is.
                        Update_Transform_SocketModeHeader(obj.SocketModeHeader, phase);
                        Update_Transform_SocketModeNames(obj.SocketModeNames, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // SocketModeIndex is pushed only after SocketModeNames in a full pass, so
                        // the index reaches its control after the names have been handled. Keep
                        // this order if the blocks are rearranged.
                        Update_Transform_SocketModeIndex(obj.SocketModeIndex, phase);
                        Update_Transform_SocketModeHintText(obj.SocketModeHintText, phase);
                        Update_Transform_SocketModeHintVisibility(obj.SocketModeHintVisibility, phase);
                        // This long wide block covers both socket and plug members. Splitting it
                        // is only safe if each new block uses the same wide mask; moving a member
                        // into a narrow block stops it refreshing on bit-30-only phases.
                        Update_Transform_SocketTitle(obj.SocketTitle, phase);
                        Update_Transform_RemoveSocketVisibility(obj.RemoveSocketVisibility, phase);
                        Update_Transform_RestoreSocketVisibility(obj.RestoreSocketVisibility, phase);
                        Update_Transform_SocketName(obj.SocketName, phase);
                        Update_Transform_StandardSocketsWhyNot(obj.StandardSocketsWhyNot, phase);
                        Update_Transform_RemoveStandardSocketsVisibility(obj.RemoveStandardSocketsVisibility, phase);
                        Update_Transform_StandardSocketsStatusVisibility(obj.StandardSocketsStatusVisibility, phase);
                        // IsAddingStandardSockets is a plain Boolean read at this moment. If the
                        // view model flips it without raising a change that leads back here, the
                        // control keeps the old state.
                        Update_Transform_IsAddingStandardSockets(obj.IsAddingStandardSockets, phase);
                        Update_Transform_StandardSocketsStatusText(obj.StandardSocketsStatusText, phase);
                        Update_Transform_PlugCarriedSeveralText(obj.PlugCarriedSeveralText, phase);
                        Update_Transform_PlugCarriedSeveralVisibility(obj.PlugCarriedSeveralVisibility, phase);
                        Update_Transform_PlugTitle(obj.PlugTitle, phase);
                        Update_Transform_PlugTargetVisibility(obj.PlugTargetVisibility, phase);
                        Update_Transform_PlugOnBoneText(obj.PlugOnBoneText, phase);
                        Update_Transform_RemovePlugVisibility(obj.RemovePlugVisibility, phase);
                        Update_Transform_RestorePlugVisibility(obj.RestorePlugVisibility, phase);
                        Update_Transform_PlugAxisVisibility(obj.PlugAxisVisibility, phase);
                        Update_Transform_PlugPoseEditedVisibility(obj.PlugPoseEditedVisibility, phase);
                        Update_Transform_PlugStateText(obj.PlugStateText, phase);
                        Update_Transform_PlugStateVisibility(obj.PlugStateVisibility, phase);
                        Update_Transform_PlugSettingsVisibility(obj.PlugSettingsVisibility, phase);
                        Update_Transform_PlugResolvedText(obj.PlugResolvedText, phase);
                        Update_Transform_PlugResolvedVisibility(obj.PlugResolvedVisibility, phase);
                        Update_Transform_PlugNoMeshText(obj.PlugNoMeshText, phase);
                        Update_Transform_PlugNoMeshVisibility(obj.PlugNoMeshVisibility, phase);
                    }
                    // PlugDeformationHeader follows the same narrow-mask rule as the socket
                    // headers, so its content object changes only on phases with bit 31 or 0.
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_PlugDeformationHeader(obj.PlugDeformationHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // PlugDeformation and PlugDeformationSettingsVisibility are written one
                        // after the other. Any link between the toggle and the visibility of the
                        // settings lives in the view model, not here.
                        Update_Transform_PlugDeformation(obj.PlugDeformation, phase);
                        Update_Transform_PlugDeformationSettingsVisibility(obj.PlugDeformationSettingsVisibility, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_PlugLengthHeader(obj.PlugLengthHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // PlugAutoLength, PlugLength and PlugLengthFieldVisibility are forwarded
                        // as three independent values. This method does not hide the length field
                        // when auto length is on; PlugLengthFieldVisibility must already reflect
                        // that.
                        Update_Transform_PlugAutoLength(obj.PlugAutoLength, phase);
                        Update_Transform_PlugLength(obj.PlugLength, phase);
                        Update_Transform_PlugLengthFieldVisibility(obj.PlugLengthFieldVisibility, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_PlugRadiusHeader(obj.PlugRadiusHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // The radius trio mirrors the length trio above: PlugAutoRadius,
                        // PlugRadius and PlugRadiusFieldVisibility each come straight from the
                        // view model, with no derivation in this method.
                        Update_Transform_PlugAutoRadius(obj.PlugAutoRadius, phase);
                        Update_Transform_PlugRadius(obj.PlugRadius, phase);
                        Update_Transform_PlugRadiusFieldVisibility(obj.PlugRadiusFieldVisibility, phase);
                        Update_Transform_PlugHipAvoidanceVisibility(obj.PlugHipAvoidanceVisibility, phase);
                        // From here the Lollipop section's visibility, reason, controls, status,
                        // busy flag and text all refresh together on wide phases. A bit-30-only
                        // pass therefore updates the section state without touching LollipopWells
                        // below.
                        Update_Transform_LollipopSectionVisibility(obj.LollipopSectionVisibility, phase);
                        Update_Transform_LollipopReasonText(obj.LollipopReasonText, phase);
                        Update_Transform_LollipopReasonVisibility(obj.LollipopReasonVisibility, phase);
                        Update_Transform_LollipopControlsVisibility(obj.LollipopControlsVisibility, phase);
                        Update_Transform_LollipopStatusVisibility(obj.LollipopStatusVisibility, phase);
                        Update_Transform_IsLollipopBusy(obj.IsLollipopBusy, phase);
                        Update_Transform_LollipopStatusText(obj.LollipopStatusText, phase);
                        Update_Transform_LollipopWhyNot(obj.LollipopWhyNot, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        // LollipopWells and PlugHipAvoidanceHeader use the narrow mask, so the
                        // wells collection object is replaced only on phases with bit 31 or 0.
                        Update_Transform_LollipopWells(obj.LollipopWells, phase);
                        Update_Transform_PlugHipAvoidanceHeader(obj.PlugHipAvoidanceHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // PlugHipAvoidance is refreshed on wide phases while its header above is
                        // not. A bit-30-only pass can change the value under an unchanged header.
                        Update_Transform_PlugHipAvoidance(obj.PlugHipAvoidance, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_PlugAutorigHeader(obj.PlugAutorigHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        Update_Transform_PlugAutorig(obj.PlugAutorig, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_Transform_PlugOverrunHeader(obj.PlugOverrunHeader, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // PlugOverrun ends the plug settings, and the same block then moves on to
                        // the attachment members. AttachmentText, EditInsteadText and
                        // EditInsteadVisibility therefore share the plug settings' refresh timing.
                        Update_Transform_PlugOverrun(obj.PlugOverrun, phase);
                        Update_Transform_AttachmentText(obj.AttachmentText, phase);
                        Update_Transform_EditInsteadText(obj.EditInsteadText, phase);
                        Update_Transform_EditInsteadVisibility(obj.EditInsteadVisibility, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        // AttachOptions is an option set pushed only on narrow-mask phases, before
                        // AttachIndex in the next block. As with the socket modes, the index
                        // reaches its control after the options in a full pass.
                        Update_Transform_AttachOptions(obj.AttachOptions, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // AttachIndex refreshes on bit-30-only phases even though AttachOptions
                        // does not. The view model must keep the index valid for whichever options
                        // were last pushed.
                        Update_Transform_AttachIndex(obj.AttachIndex, phase);
                        Update_Transform_AttachVisibility(obj.AttachVisibility, phase);
                        Update_Transform_AttachLegacyVisibility(obj.AttachLegacyVisibility, phase);
                        Update_Transform_AttachedLockedText(obj.AttachedLockedText, phase);
                        Update_Transform_AttachedLockedVisibility(obj.AttachedLockedVisibility, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        // Groups is a collection property and is replaced only on narrow-mask
                        // phases. Changes inside the collection do not pass through this method at
                        // all.
                        Update_Transform_Groups(obj.Groups, phase);
                    }
                    if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        // This last block carries the selection and breadcrumb members.
                        // SelectedBoneName, EditTargetText and SelectionKindText are pushed last,
                        // after all section states above.
                        Update_Transform_ResetAllVisibility(obj.ResetAllVisibility, phase);
                        Update_Transform_ShowItemBones(obj.ShowItemBones, phase);
                        Update_Transform_PrimaryOnly(obj.PrimaryOnly, phase);
                        Update_Transform_SelectedBoneName(obj.SelectedBoneName, phase);
                        Update_Transform_EditTargetText(obj.EditTargetText, phase);
                        Update_Transform_EditTargetVisibility(obj.EditTargetVisibility, phase);
                        Update_Transform_SelectedBoneRole(obj.SelectedBoneRole, phase);
                        Update_Transform_SelectedBoneRoleVisibility(obj.SelectedBoneRoleVisibility, phase);
                        Update_Transform_BreadcrumbVisibility(obj.BreadcrumbVisibility, phase);
                        Update_Transform_BreadcrumbText(obj.BreadcrumbText, phase);
                        Update_Transform_SelectionKindText(obj.SelectionKindText, phase);
                    }
                }
            }

            /// <summary>
            /// Each per-property method repeats the wide mask, so calling it directly with a phase
            /// that lacks bits 31, 30 and 0 writes nothing. For example, phase 4 &amp; 0xC0000001
            /// gives 0, which leaves obj237's visibility unchanged.
            /// </summary>
            private void Update_Transform_HeaderVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj237, obj);
                }
            }
            /// <summary>
            /// IntroText is passed as a String to TextBlock.Text on obj238. Whatever string the
            /// view model returns, including null, goes straight to the setter helper.
            /// </summary>
            private void Update_Transform_IntroText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj238, obj, null);
                }
            }
            /// <summary>
            /// BonesGateVisibility drives obj239's UIElement.Visibility directly; the value is a
            /// Visibility already, so no conversion happens here.
            /// </summary>
            private void Update_Transform_BonesGateVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj239, obj);
                }
            }
            private void Update_Transform_NotHumanoidVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj240, obj);
                }
            }
            /// <summary>
            /// obj241 is shared with the next method: this one writes its TextBlock text, and the
            /// next writes its visibility.
            /// </summary>
            private void Update_Transform_AutoSyncStatusText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj241, obj, null);
                }
            }
            /// <summary>
            /// Second writer to obj241. A full pass sets the text first and the visibility second,
            /// as ordered in Update_Transform.
            /// </summary>
            private void Update_Transform_AutoSyncStatusVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj241, obj);
                }
            }
            /// <summary>
            /// IsAvatarNotInScene sets IsOpen on the InfoBar in obj242, so true opens the bar and
            /// false closes it.
            /// </summary>
            private void Update_Transform_IsAvatarNotInScene(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj242, obj);
                }
            }
            /// <summary>
            /// IsErrorOpen controls only whether the obj243 InfoBar is open. The message comes from
            /// ErrorText in the next method.
            /// </summary>
            private void Update_Transform_IsErrorOpen(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(this.obj243, obj);
                }
            }
            /// <summary>
            /// ErrorText becomes the Message of the same InfoBar, obj243, and can change while the
            /// bar stays open or closed.
            /// </summary>
            private void Update_Transform_ErrorText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(this.obj243, obj, null);
                }
            }
            private void Update_Transform_NoBoneHintVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj244, obj);
                }
            }
            /// <summary>
            /// IsSkeletonExpanded sets Expander.IsExpanded on obj245. The next method writes
            /// obj245's visibility from a separate property.
            /// </summary>
            private void Update_Transform_IsSkeletonExpanded(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded(this.obj245, obj);
                }
            }
            /// <summary>
            /// TreeVisibility hides or shows obj245 as a whole, whatever its expanded state.
            /// </summary>
            private void Update_Transform_TreeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj245, obj);
                }
            }
            /// <summary>
            /// obj246 follows the same pairing as obj245: IsObjectsExpanded sets the expander state
            /// here, and ObjectsVisibility below sets whether it is shown.
            /// </summary>
            private void Update_Transform_IsObjectsExpanded(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded(this.obj246, obj);
                }
            }
            private void Update_Transform_ObjectsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj246, obj);
                }
            }
            /// <summary>
            /// obj247 gets IsTransformExpanded here and RowsVisibility in the next method.
            /// </summary>
            private void Update_Transform_IsTransformExpanded(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded(this.obj247, obj);
                }
            }
            private void Update_Transform_RowsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj247, obj);
                }
            }
            /// <summary>
            /// obj248 pairs IsAttachmentExpanded with AttachmentVisibility, written in that order
            /// during a full pass.
            /// </summary>
            private void Update_Transform_IsAttachmentExpanded(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded(this.obj248, obj);
                }
            }
            private void Update_Transform_AttachmentVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj248, obj);
                }
            }
            /// <summary>
            /// obj249 pairs IsPlugExpanded with PlugsSectionVisibility.
            /// </summary>
            private void Update_Transform_IsPlugExpanded(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded(this.obj249, obj);
                }
            }
            private void Update_Transform_PlugsSectionVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj249, obj);
                }
            }
            /// <summary>
            /// obj250 pairs IsSocketExpanded with SocketsSectionVisibility.
            /// </summary>
            private void Update_Transform_IsSocketExpanded(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded(this.obj250, obj);
                }
            }
            private void Update_Transform_SocketsSectionVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj250, obj);
                }
            }
            /// <summary>
            /// obj251 pairs IsAnchorsExpanded with AnchorsSectionVisibility.
            /// </summary>
            private void Update_Transform_IsAnchorsExpanded(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded(this.obj251, obj);
                }
            }
            private void Update_Transform_AnchorsSectionVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj251, obj);
                }
            }
            /// <summary>
            /// obj252 pairs IsSurfaceExpanded with SurfaceVisibility. This is the last expander
            /// pair in the sequence.
            /// </summary>
            private void Update_Transform_IsSurfaceExpanded(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Expander_IsExpanded(this.obj252, obj);
                }
            }
            private void Update_Transform_SurfaceVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj252, obj);
                }
            }
            /// <summary>
            /// ResetEverythingVisibility targets obj253 alone; no other member in this method
            /// writes that field.
            /// </summary>
            private void Update_Transform_ResetEverythingVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj253, obj);
                }
            }
            private void Update_Transform_SurfaceStateText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj254, obj, null);
                }
            }
            /// <summary>
            /// SurfaceSettingsVisibility targets obj255, a different field from the surface
            /// expander obj252. Surface settings can be hidden while the surface expander itself is
            /// shown.
            /// </summary>
            private void Update_Transform_SurfaceSettingsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj255, obj);
                }
            }
            private void Update_Transform_SurfaceTargetText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj256, obj, null);
                }
            }
            /// <summary>
            /// The Int32 goes unchanged into Selector.SelectedIndex on obj257, and nothing here
            /// clamps or checks it.
            /// </summary>
            private void Update_Transform_SurfaceUpIndex(global::System.Int32 obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(this.obj257, obj);
                }
            }
            /// <summary>
            /// SurfaceKeepRotation is a non-nullable Boolean sent to ToggleButton.IsChecked on
            /// obj258. IsChecked can only become true or false here, never the indeterminate null
            /// state.
            /// </summary>
            private void Update_Transform_SurfaceKeepRotation(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_ToggleButton_IsChecked(this.obj258, obj, null);
                }
            }
            /// <summary>
            /// SurfaceOffsetCm is a Double sent to RangeBase.Value on obj259. The number is passed
            /// as is, with no unit conversion or rounding in this method.
            /// </summary>
            private void Update_Transform_SurfaceOffsetCm(global::System.Double obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(this.obj259, obj);
                }
            }
            /// <summary>
            /// SurfaceOffsetText goes to obj260 separately from the numeric value above. Any
            /// formatting of the offset is the view model's job.
            /// </summary>
            private void Update_Transform_SurfaceOffsetText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj260, obj, null);
                }
            }
            /// <summary>
            /// AddAnchorVisibility and AnchorEditVisibility target different fields (obj261 and
            /// obj262), so the add control and the edit area can be shown or hidden independently.
            /// </summary>
            private void Update_Transform_AddAnchorVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj261, obj);
                }
            }
            private void Update_Transform_AnchorEditVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj262, obj);
                }
            }
            /// <summary>
            /// obj263 receives AnchorStateText here and AnchorStateVisibility next, the same
            /// text-then-visibility pairing used for obj241.
            /// </summary>
            private void Update_Transform_AnchorStateText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj263, obj, null);
                }
            }
            private void Update_Transform_AnchorStateVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj263, obj);
                }
            }
            private void Update_Transform_AnchorOnBoneText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj264, obj, null);
                }
            }
            /// <summary>
            /// AnchorName fills TextBox.Text on obj265. Writing here during a pass replaces
            /// whatever text the control currently holds.
            /// </summary>
            private void Update_Transform_AnchorName(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(this.obj265, obj, null);
                }
            }
            /// <summary>
            /// AddSocketVisibility and SocketEditVisibility mirror the anchor pair, with separate
            /// targets obj268 and obj269.
            /// </summary>
            private void Update_Transform_AddSocketVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj268, obj);
                }
            }
            private void Update_Transform_SocketEditVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj269, obj);
                }
            }
            private void Update_Transform_SocketOnBoneText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj270, obj, null);
                }
            }
            /// <summary>
            /// OwnedSocketVisibility (obj271) and ShippedSocketVisibility (obj272) are separate
            /// controls, so both can be visible at once if the view model returns Visible for both.
            /// </summary>
            private void Update_Transform_OwnedSocketVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj271, obj);
                }
            }
            private void Update_Transform_ShippedSocketVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj272, obj);
                }
            }
            /// <summary>
            /// obj273 pairs SocketStateText with SocketStateVisibility, written text first.
            /// </summary>
            private void Update_Transform_SocketStateText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj273, obj, null);
                }
            }
            private void Update_Transform_SocketStateVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj273, obj);
                }
            }
            /// <summary>
            /// SocketSettingsVisibility drives obj274. It is independent of SocketEditVisibility,
            /// which drives obj269.
            /// </summary>
            private void Update_Transform_SocketSettingsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj274, obj);
                }
            }
            /// <summary>
            /// obj275 pairs SocketPassthroughText with SocketPassthroughVisibility, the last
            /// text-and-visibility pair in this part.
            /// </summary>
            private void Update_Transform_SocketPassthroughText(global::System.String obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(this.obj275, obj, null);
                }
            }
            private void Update_Transform_SocketPassthroughVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj275, obj);
                }
            }
            /// <summary>
            /// Unlike its neighbours, this method tests the narrow mask. For example, phase 1
            /// &lt;&lt; 30 leaves obj276's Content unchanged, while phase 1 sets it to the header
            /// object.
            /// </summary>
            private void Update_Transform_SocketDeformationHeader(global::TELNELIN.App.ViewModels.SocketSettingHeaderViewModel obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj276, obj, null);
                }
            }
            /// <summary>
            /// SocketDeformation sets ToggleSwitch.IsOn on obj277 under the wide mask, so it
            /// refreshes on bit-30-only phases even when its header does not.
            /// </summary>
            private void Update_Transform_SocketDeformation(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj277, obj);
                }
            }
            /// <summary>
            /// SocketModeVisibility shows or hides obj278 and is written right after the
            /// deformation switch in a full pass.
            /// </summary>
            private void Update_Transform_SocketModeVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(this.obj278, obj);
                }
            }
            /// <summary>
            /// SocketLegacyHeader uses the narrow mask like the other header objects, setting
            /// ContentControl.Content on obj279 only on phases with bit 31 or 0.
            /// </summary>
            private void Update_Transform_SocketLegacyHeader(global::TELNELIN.App.ViewModels.SocketSettingHeaderViewModel obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(this.obj279, obj, null);
                }
            }
            /// <summary>
            /// SocketLegacyCompatible sets ToggleSwitch.IsOn on obj280 under the wide mask, the
            /// same split as SocketDeformation and its header.
            /// </summary>
            private void Update_Transform_SocketLegacyCompatible(global::System.Boolean obj, int phase)
            {
                if ((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    global::TELNELIN.App.Views.StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(this.obj280, obj);
                }
            }
        }
    }
}
