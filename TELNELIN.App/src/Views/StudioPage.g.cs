#pragma warning disable 1591

namespace TELNELIN.App.Views
{
    public sealed partial class StudioPage : global::Microsoft.UI.Xaml.Controls.Page, global::TELNELIN.App.Views.ITitleBarHost, global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        private  partial class StudioPage_obj1_Bindings : global::Microsoft.UI.Xaml.Markup.IComponentConnector, IStudioPage_Bindings
        {
            private void Update_Vm_Backdrops(global::System.Collections.Generic.IReadOnlyList<global::TELNELIN.App.ViewModels.BackdropSwatch> obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj569, obj, null);
                }
            }
            private void Update_Vm_LightBackgroundVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj569, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj587, obj);
                }
            }
            private void Update_Vm_PostFxOffNoteVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj572, obj);
                }
            }
            private void Update_Vm_LightVolumesNoteVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj573, obj);
                }
            }
            private void Update_Vm_PostProcessingNoteVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj574, obj);
                }
            }
            private void Update_Vm_BakedUnavailableNoteVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj575, obj);
                }
            }
            private void Update_Vm_LightKeyAmbientVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj576, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj588, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj589, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj590, obj);
                }
            }
            private void Update_Vm_LightWorldLights(double obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj577, obj);
                }
            }
            private void Update_Vm_LightWorldLightsVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj577, obj);
                }
            }
            private void Update_Vm_LightEffectsOn(bool obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj578, obj);
                }
            }
            private void Update_Vm_LightBloom(double obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj579, obj);
                }
            }
            private void Update_Vm_LightEffectsWhyNot(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(obj579, obj, null);
                    StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(obj580, obj, null);
                    StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(obj581, obj, null);
                }
            }
            private void Update_Vm_LightBloomThreshold(double obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj580, obj);
                }
            }
            private void Update_Vm_LightToneIndex(int obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_Selector_SelectedIndex(obj581, obj);
                }
            }
            private void Update_Vm_LightKeyYaw(double obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj582, obj);
                }
            }
            private void Update_Vm_LightKeyPitch(double obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj583, obj);
                }
            }
            private void Update_Vm_LightKeyIntensity(double obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj584, obj);
                }
            }
            private void Update_Vm_LightKeyShadows(bool obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj585, obj);
                }
            }
            private void Update_Vm_LightAmbientIntensity(double obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_Primitives_RangeBase_Value(obj586, obj);
                }
            }
            private void Update_Vm_LightAmbientGround(global::Windows.UI.Color obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_SolidColorBrush_Color(obj591, obj);
                }
            }
            private void Update_Vm_LightAmbientSky(global::Windows.UI.Color obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_SolidColorBrush_Color(obj592, obj);
                }
            }
            private void Update_Vm_LightKeyColor(global::Windows.UI.Color obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_SolidColorBrush_Color(obj593, obj);
                }
            }
            private void Update_Vm_BackdropColor(global::Windows.UI.Color obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Media_SolidColorBrush_Color(obj594, obj);
                }
            }
            private void Update_Vm_LightingSaveWhyNot(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(obj599, obj, null);
                }
            }
            private void Update_Vm_LightSaveVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj599, obj);
                }
            }
            private void Update_Vm_LightingRevertWhyNot(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(obj601, obj, null);
                }
            }
            private void Update_Vm_LightingPresetName(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj602, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj604, obj, null);
                }
            }
            private void Update_Vm_LightingDirtyVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj603, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj605, obj);
                }
            }
            private void Update_Vm_LightingPresets(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.LightingPresetRow> obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj607, obj, null);
                }
            }
            private void Update_History(global::TELNELIN.App.ViewModels.HistoryViewModel obj, int phase)
            {
                bindingsTracking.UpdateChildListeners_History(obj);
                
                if (obj != null)
                {
                    if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        Update_History_HasStatus(obj.HasStatus, phase);
                        Update_History_StatusText(obj.StatusText, phase);
                        Update_History_UndoWhyNot(obj.UndoWhyNot, phase);
                        Update_History_UndoTip(obj.UndoTip, phase);
                        Update_History_RedoWhyNot(obj.RedoWhyNot, phase);
                        Update_History_RedoTip(obj.RedoTip, phase);
                        Update_History_ProgressVisibility(obj.ProgressVisibility, phase);
                        Update_History_IsBusy(obj.IsBusy, phase);
                        Update_History_ProgressText(obj.ProgressText, phase);
                        Update_History_EmptyVisibility(obj.EmptyVisibility, phase);
                    }
                    if((phase & ((1 << 31) | (1 << 0))) != 0)
                    {
                        Update_History_Steps(obj.Steps, phase);
                    }
                    if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                    {
                        Update_History_JumpWhyNot(obj.JumpWhyNot, phase);
                    }
                }
            }
            private void Update_History_HasStatus(bool obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_IsOpen(obj645, obj);
                }
            }
            private void Update_History_StatusText(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_InfoBar_Message(obj645, obj, null);
                }
            }
            private void Update_History_UndoWhyNot(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(obj647, obj, null);
                }
            }
            private void Update_History_UndoTip(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj647, obj, null);
                }
            }
            private void Update_History_RedoWhyNot(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(obj648, obj, null);
                }
            }
            private void Update_History_RedoTip(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToolTipService_ToolTip(obj648, obj, null);
                }
            }
            private void Update_History_ProgressVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj650, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj654, obj);
                }
            }
            private void Update_History_IsBusy(bool obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj651, obj);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj663, obj);
                }
            }
            private void Update_History_ProgressText(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj652, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj664, obj, null);
                }
            }
            private void Update_History_EmptyVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj655, obj);
                }
            }
            private void Update_History_Steps(global::TELNELIN.App.ViewModels.BoundCollection<global::TELNELIN.App.ViewModels.HistoryStepViewModel> obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ItemsControl_ItemsSource(obj656, obj, null);
                }
            }
            private void Update_History_JumpWhyNot(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(obj656, obj, null);
                }
            }
            private void Update_Vm_IsRecovering(bool obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj668, obj);
                }
            }
            private void Update_Vm_StatusText(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj669, obj, null);
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj677, obj, null);
                }
            }
            private void Update_Vm_CompileOfferText(string obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj671, obj, null);
                }
            }
            private void Update_Vm_CompileRemoveVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj672, obj);
                }
            }
            private void Update_Vm_CompileRepairVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj673, obj);
                }
            }
            private void Update_Vm_CompileTakeOffVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj674, obj);
                }
            }
            private void Update_Vm_CompileShowVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj675, obj);
                }
            }
            private void Update_Vm_IsBusy(bool obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj676, obj);
                }
            }
            private void Update_Vm_NotPreviewableHintVisibility(global::Microsoft.UI.Xaml.Visibility obj, int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj678, obj);
                }
            }
            private void UpdateFallback_Vm(int phase)
            {
                UpdateFallback_Vm_Customize(phase);
            }
            private void UpdateFallback_Vm_Customize(int phase)
            {
                UpdateFallback_Vm_Customize_Studio(phase);
            }
            private void UpdateFallback_Vm_Customize_Studio(int phase)
            {
                UpdateFallback_Vm_Customize_Studio_LockedBannerVisibility(phase);
                UpdateFallback_Vm_Customize_Studio_LinkRowVisibility(phase);
                UpdateFallback_Vm_Customize_Studio_ContentWhyNot(phase);
                UpdateFallback_Vm_Customize_Studio_ContentOpacity(phase);
                UpdateFallback_Vm_Customize_Studio_SimpleVisibility(phase);
                UpdateFallback_Vm_Customize_Studio_AdvancedVisibility(phase);
                UpdateFallback_Vm_Customize_Studio_AdvancedSearchText(phase);
                UpdateFallback_Vm_Customize_Studio_AdvancedSearchHintVisibility(phase);
                UpdateFallback_Vm_Customize_Studio_AdvancedLoading(phase);
                UpdateFallback_Vm_Customize_Studio_AdvancedStatus(phase);
                UpdateFallback_Vm_Customize_Studio_LinkCaption(phase);
                UpdateFallback_Vm_Customize_Studio_LinkActionLabel(phase);
                UpdateFallback_Vm_Customize_Studio_Title(phase);
                UpdateFallback_Vm_Customize_Studio_AdvancedMode(phase);
            }
            private void UpdateFallback_Vm_Customize_Studio_LockedBannerVisibility(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj504, (global::Microsoft.UI.Xaml.Visibility)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Visibility), "Collapsed"));
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_LinkRowVisibility(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj505, (global::Microsoft.UI.Xaml.Visibility)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Visibility), "Collapsed"));
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_ContentWhyNot(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_TELNELIN_App_Controls_DisabledReason_Text(obj506, null, null);
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_ContentOpacity(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Opacity(obj506, (double)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(double), "1"));
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_SimpleVisibility(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj507, (global::Microsoft.UI.Xaml.Visibility)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Visibility), "Collapsed"));
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_AdvancedVisibility(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj508, (global::Microsoft.UI.Xaml.Visibility)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Visibility), "Collapsed"));
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_AdvancedSearchText(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBox_Text(obj509, "", null);
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_AdvancedSearchHintVisibility(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_UIElement_Visibility(obj510, (global::Microsoft.UI.Xaml.Visibility)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(global::Microsoft.UI.Xaml.Visibility), "Collapsed"));
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_AdvancedLoading(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ProgressRing_IsActive(obj511, (bool)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(bool), "False"));
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_AdvancedStatus(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj512, "", null);
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_LinkCaption(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj515, "", null);
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_LinkActionLabel(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ContentControl_Content(obj516, (object)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(object), ""), null);
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_Title(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_TextBlock_Text(obj520, "", null);
                }
            }
            private void UpdateFallback_Vm_Customize_Studio_AdvancedMode(int phase)
            {
                if((phase & ((1 << 31) | (1 << 30) | (1 << 0))) != 0)
                {
                    StudioPage.XamlBindingSetters.Set_Microsoft_UI_Xaml_Controls_ToggleSwitch_IsOn(obj522, (bool)global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.ConvertValue(typeof(bool), "False"));
                }
            }
            private void UpdateTwoWay_168_IsOpen()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Library != null)
                {
                    this.dataRoot.Library.CompanionNoticeOpen = obj168.IsOpen;
                }
            }
            private void UpdateTwoWay_169_IsOpen()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Library != null)
                {
                    this.dataRoot.Library.AttachNoticeOpen = obj169.IsOpen;
                }
            }
            private void UpdateTwoWay_170_IsOpen()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Library != null)
                {
                    this.dataRoot.Library.TapRefusedOpen = obj170.IsOpen;
                }
            }
            private void UpdateTwoWay_212_SelectedIndex()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Vm != null)
                {
                    this.dataRoot.Vm.LeftGestureIndex = obj212.SelectedIndex;
                }
            }
            private void UpdateTwoWay_213_SelectedIndex()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Vm != null)
                {
                    this.dataRoot.Vm.RightGestureIndex = obj213.SelectedIndex;
                }
            }
            private void UpdateTwoWay_243_IsOpen()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.IsErrorOpen = obj243.IsOpen;
                }
            }
            private void UpdateTwoWay_245_IsExpanded()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.IsSkeletonExpanded = obj245.IsExpanded;
                }
            }
            private void UpdateTwoWay_246_IsExpanded()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.IsObjectsExpanded = obj246.IsExpanded;
                }
            }
            private void UpdateTwoWay_247_IsExpanded()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.IsTransformExpanded = obj247.IsExpanded;
                }
            }
            private void UpdateTwoWay_248_IsExpanded()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.IsAttachmentExpanded = obj248.IsExpanded;
                }
            }
            private void UpdateTwoWay_249_IsExpanded()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.IsPlugExpanded = obj249.IsExpanded;
                }
            }
            private void UpdateTwoWay_250_IsExpanded()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.IsSocketExpanded = obj250.IsExpanded;
                }
            }
            private void UpdateTwoWay_251_IsExpanded()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.IsAnchorsExpanded = obj251.IsExpanded;
                }
            }
            private void UpdateTwoWay_252_IsExpanded()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.IsSurfaceExpanded = obj252.IsExpanded;
                }
            }
            private void UpdateTwoWay_257_SelectedIndex()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.SurfaceUpIndex = obj257.SelectedIndex;
                }
            }
            private void UpdateTwoWay_258_IsChecked()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.SurfaceKeepRotation = obj258.IsChecked.Value;
                }
            }
            private void UpdateTwoWay_259_Value()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.SurfaceOffsetCm = obj259.Value;
                }
            }
            private void UpdateTwoWay_265_Text()
            {
                if (this.initialized && this.dataRoot != null && this.dataRoot.Transform != null)
                {
                    this.dataRoot.Transform.AnchorName = obj265.Text;
                }
            }
        }
    }
}

#pragma warning restore 1591
