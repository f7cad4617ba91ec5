#pragma warning disable 1591
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0649
#pragma warning disable 8765
#pragma warning disable 8600
#pragma warning disable 8603
#pragma warning disable 8604
#pragma warning disable 8625

namespace TELNELIN.App.TELNELIN_App_XamlTypeInfo
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Runtime.InteropServices.WindowsRuntime;
    using global::System.Xml.Serialization;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Automation;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml.Markup;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;
    // Template Control Namespaces (Default + Custom)
    using global::TELNELIN.App.Controls;
    using global::WinRT;

    /// <summary>
    /// XamlTypeInfoProvider.
    /// </summary>
partial class XamlTypeInfoProvider
{
    private  global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> OtherProviders
    {
        get
        {
            if (_otherProviders is null)
            {
                List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> otherProviders = new();

                global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider providerXamlControlsXamlMetaDataProvider = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
                otherProviders.Add(providerXamlControlsXamlMetaDataProvider);

                _otherProviders = otherProviders;
            }

            return _otherProviders;
        }
    }

    IXamlType CheckOtherMetadataProvidersForName(string typeName)
    {
        IXamlType? type = default;
        IXamlType? releaseCatalogType = default;

        foreach (IXamlMetadataProvider provider in OtherProviders)
        {
            type = provider.GetXamlType(typeName);
            if (type is not null)
            {
                if (type.IsConstructible)
                {
                    return type;
                }

                releaseCatalogType = type;
            }
        }

        return releaseCatalogType;
    }

    IXamlType CheckOtherMetadataProvidersForType(Type type)
    {
        IXamlType? xamlType = default;
        IXamlType? releaseCatalogType = default;

        foreach (IXamlMetadataProvider provider in OtherProviders)
        {
            xamlType = provider.GetXamlType(type);
            if (xamlType is not null)
            {
                if (xamlType.IsConstructible)
                {
                    return xamlType;
                }

                releaseCatalogType = xamlType;
            }
        }

        return releaseCatalogType;
    }

    private object get_0_XamlControlsResources_UseCompactResources(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.XamlControlsResources castInstance = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
        return castInstance.UseCompactResources;
    }
    private void set_0_XamlControlsResources_UseCompactResources(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.XamlControlsResources castInstance = (global::Microsoft.UI.Xaml.Controls.XamlControlsResources)instance;
        castInstance.UseCompactResources = (global::System.Boolean)Value;
    }
    private object get_1_BasePicker_SelectedSlug(object instance)
    {
        global::TELNELIN.App.Controls.BasePicker castInstance = (global::TELNELIN.App.Controls.BasePicker)instance;
        return castInstance.SelectedSlug;
    }
    private object get_2_BasePicker_IsNewBaseSelected(object instance)
    {
        global::TELNELIN.App.Controls.BasePicker castInstance = (global::TELNELIN.App.Controls.BasePicker)instance;
        return castInstance.IsNewBaseSelected;
    }
    private object get_3_BasePicker_IsDetectedBasesSelected(object instance)
    {
        global::TELNELIN.App.Controls.BasePicker castInstance = (global::TELNELIN.App.Controls.BasePicker)instance;
        return castInstance.IsDetectedBasesSelected;
    }
    private object get_4_BasePicker_IsAnswered(object instance)
    {
        global::TELNELIN.App.Controls.BasePicker castInstance = (global::TELNELIN.App.Controls.BasePicker)instance;
        return castInstance.IsAnswered;
    }
    private object get_5_TeachingTip_Target(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.Target;
    }
    private void set_5_TeachingTip_Target(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.Target = (global::Microsoft.UI.Xaml.FrameworkElement)Value;
    }
    private object get_6_TeachingTip_PreferredPlacement(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.PreferredPlacement;
    }
    private void set_6_TeachingTip_PreferredPlacement(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.PreferredPlacement = (global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode)Value;
    }
    private object get_7_TeachingTip_ActionButtonCommand(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.ActionButtonCommand;
    }
    private void set_7_TeachingTip_ActionButtonCommand(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.ActionButtonCommand = (global::System.Windows.Input.ICommand)Value;
    }
    private object get_8_TeachingTip_ActionButtonCommandParameter(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.ActionButtonCommandParameter;
    }
    private void set_8_TeachingTip_ActionButtonCommandParameter(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.ActionButtonCommandParameter = (global::System.Object)Value;
    }
    private object get_9_TeachingTip_ActionButtonContent(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.ActionButtonContent;
    }
    private void set_9_TeachingTip_ActionButtonContent(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.ActionButtonContent = (global::System.Object)Value;
    }
    private object get_10_TeachingTip_ActionButtonStyle(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.ActionButtonStyle;
    }
    private void set_10_TeachingTip_ActionButtonStyle(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.ActionButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
    }
    private object get_11_TeachingTip_CloseButtonCommand(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.CloseButtonCommand;
    }
    private void set_11_TeachingTip_CloseButtonCommand(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
    }
    private object get_12_TeachingTip_CloseButtonCommandParameter(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.CloseButtonCommandParameter;
    }
    private void set_12_TeachingTip_CloseButtonCommandParameter(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.CloseButtonCommandParameter = (global::System.Object)Value;
    }
    private object get_13_TeachingTip_CloseButtonContent(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.CloseButtonContent;
    }
    private void set_13_TeachingTip_CloseButtonContent(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.CloseButtonContent = (global::System.Object)Value;
    }
    private object get_14_TeachingTip_CloseButtonStyle(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.CloseButtonStyle;
    }
    private void set_14_TeachingTip_CloseButtonStyle(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.CloseButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
    }
    private object get_15_TeachingTip_HeroContent(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.HeroContent;
    }
    private void set_15_TeachingTip_HeroContent(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.HeroContent = (global::Microsoft.UI.Xaml.UIElement)Value;
    }
    private object get_16_TeachingTip_HeroContentPlacement(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.HeroContentPlacement;
    }
    private void set_16_TeachingTip_HeroContentPlacement(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.HeroContentPlacement = (global::Microsoft.UI.Xaml.Controls.TeachingTipHeroContentPlacementMode)Value;
    }
    private object get_17_TeachingTip_IconSource(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.IconSource;
    }
    private void set_17_TeachingTip_IconSource(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
    }
    private object get_18_TeachingTip_IsLightDismissEnabled(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.IsLightDismissEnabled;
    }
    private void set_18_TeachingTip_IsLightDismissEnabled(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.IsLightDismissEnabled = (global::System.Boolean)Value;
    }
    private object get_19_TeachingTip_IsOpen(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.IsOpen;
    }
    private void set_19_TeachingTip_IsOpen(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.IsOpen = (global::System.Boolean)Value;
    }
    private object get_20_TeachingTip_PlacementMargin(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.PlacementMargin;
    }
    private void set_20_TeachingTip_PlacementMargin(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.PlacementMargin = (global::Microsoft.UI.Xaml.Thickness)Value;
    }
    private object get_21_TeachingTip_ShouldConstrainToRootBounds(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.ShouldConstrainToRootBounds;
    }
    private void set_21_TeachingTip_ShouldConstrainToRootBounds(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.ShouldConstrainToRootBounds = (global::System.Boolean)Value;
    }
    private object get_22_TeachingTip_Subtitle(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.Subtitle;
    }
    private void set_22_TeachingTip_Subtitle(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.Subtitle = (global::System.String)Value;
    }
    private object get_23_TeachingTip_TailVisibility(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.TailVisibility;
    }
    private void set_23_TeachingTip_TailVisibility(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.TailVisibility = (global::Microsoft.UI.Xaml.Controls.TeachingTipTailVisibility)Value;
    }
    private object get_24_TeachingTip_TemplateSettings(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.TemplateSettings;
    }
    private object get_25_TeachingTip_Title(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        return castInstance.Title;
    }
    private void set_25_TeachingTip_Title(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.TeachingTip castInstance = (global::Microsoft.UI.Xaml.Controls.TeachingTip)instance;
        castInstance.Title = (global::System.String)Value;
    }
    private object get_26_DisabledReason_Text(object instance)
    {
        return global::TELNELIN.App.Controls.DisabledReason.GetText((global::Microsoft.UI.Xaml.Controls.Control)instance);
    }
    private void set_26_DisabledReason_Text(object instance, object Value)
    {
        global::TELNELIN.App.Controls.DisabledReason.SetText((global::Microsoft.UI.Xaml.Controls.Control)instance, (global::System.String)Value);
    }
    private object get_27_DisabledReason_Primary(object instance)
    {
        return global::TELNELIN.App.Controls.DisabledReason.GetPrimary((global::Microsoft.UI.Xaml.Controls.ContentDialog)instance);
    }
    private void set_27_DisabledReason_Primary(object instance, object Value)
    {
        global::TELNELIN.App.Controls.DisabledReason.SetPrimary((global::Microsoft.UI.Xaml.Controls.ContentDialog)instance, (global::System.String)Value);
    }
    private object get_28_DisabledReason_Secondary(object instance)
    {
        return global::TELNELIN.App.Controls.DisabledReason.GetSecondary((global::Microsoft.UI.Xaml.Controls.ContentDialog)instance);
    }
    private void set_28_DisabledReason_Secondary(object instance, object Value)
    {
        global::TELNELIN.App.Controls.DisabledReason.SetSecondary((global::Microsoft.UI.Xaml.Controls.ContentDialog)instance, (global::System.String)Value);
    }
    private object get_29_IntakeRowActions_Item(object instance)
    {
        global::TELNELIN.App.Controls.IntakeRowActions castInstance = (global::TELNELIN.App.Controls.IntakeRowActions)instance;
        return castInstance.Item;
    }
    private void set_29_IntakeRowActions_Item(object instance, object Value)
    {
        global::TELNELIN.App.Controls.IntakeRowActions castInstance = (global::TELNELIN.App.Controls.IntakeRowActions)instance;
        castInstance.Item = (global::TELNELIN.App.ViewModels.ImportItemViewModel)Value;
    }
    private object get_30_InfoBar_Content(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.Content;
    }
    private void set_30_InfoBar_Content(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.Content = (global::System.Object)Value;
    }
    private object get_31_InfoBar_IsOpen(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.IsOpen;
    }
    private void set_31_InfoBar_IsOpen(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.IsOpen = (global::System.Boolean)Value;
    }
    private object get_32_InfoBar_IsClosable(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.IsClosable;
    }
    private void set_32_InfoBar_IsClosable(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.IsClosable = (global::System.Boolean)Value;
    }
    private object get_33_InfoBar_Severity(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.Severity;
    }
    private void set_33_InfoBar_Severity(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)Value;
    }
    private object get_34_InfoBar_ActionButton(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.ActionButton;
    }
    private void set_34_InfoBar_ActionButton(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)Value;
    }
    private object get_35_InfoBar_CloseButtonCommand(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.CloseButtonCommand;
    }
    private void set_35_InfoBar_CloseButtonCommand(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
    }
    private object get_36_InfoBar_CloseButtonCommandParameter(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.CloseButtonCommandParameter;
    }
    private void set_36_InfoBar_CloseButtonCommandParameter(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.CloseButtonCommandParameter = (global::System.Object)Value;
    }
    private object get_37_InfoBar_CloseButtonStyle(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.CloseButtonStyle;
    }
    private void set_37_InfoBar_CloseButtonStyle(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.CloseButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
    }
    private object get_38_InfoBar_ContentTemplate(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.ContentTemplate;
    }
    private void set_38_InfoBar_ContentTemplate(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.ContentTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
    }
    private object get_39_InfoBar_IconSource(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.IconSource;
    }
    private void set_39_InfoBar_IconSource(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
    }
    private object get_40_InfoBar_IsIconVisible(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.IsIconVisible;
    }
    private void set_40_InfoBar_IsIconVisible(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.IsIconVisible = (global::System.Boolean)Value;
    }
    private object get_41_InfoBar_Message(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.Message;
    }
    private void set_41_InfoBar_Message(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.Message = (global::System.String)Value;
    }
    private object get_42_InfoBar_TemplateSettings(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.TemplateSettings;
    }
    private object get_43_InfoBar_Title(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        return castInstance.Title;
    }
    private void set_43_InfoBar_Title(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.InfoBar castInstance = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
        castInstance.Title = (global::System.String)Value;
    }
    private object get_44_LowDiskPreflightBar_IsAsking(object instance)
    {
        global::TELNELIN.App.Controls.LowDiskPreflightBar castInstance = (global::TELNELIN.App.Controls.LowDiskPreflightBar)instance;
        return castInstance.IsAsking;
    }
    private object get_45_ProgressBar_IsIndeterminate(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.ProgressBar castInstance = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
        return castInstance.IsIndeterminate;
    }
    private void set_45_ProgressBar_IsIndeterminate(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.ProgressBar castInstance = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
        castInstance.IsIndeterminate = (global::System.Boolean)Value;
    }
    private object get_46_ProgressBar_ShowError(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.ProgressBar castInstance = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
        return castInstance.ShowError;
    }
    private void set_46_ProgressBar_ShowError(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.ProgressBar castInstance = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
        castInstance.ShowError = (global::System.Boolean)Value;
    }
    private object get_47_ProgressBar_ShowPaused(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.ProgressBar castInstance = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
        return castInstance.ShowPaused;
    }
    private void set_47_ProgressBar_ShowPaused(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.ProgressBar castInstance = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
        castInstance.ShowPaused = (global::System.Boolean)Value;
    }
    private object get_48_ProgressBar_TemplateSettings(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.ProgressBar castInstance = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
        return castInstance.TemplateSettings;
    }
    private object get_49_UnitySetupSteps_HubPanelShown(object instance)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        return castInstance.HubPanelShown;
    }
    private void set_49_UnitySetupSteps_HubPanelShown(object instance, object Value)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        castInstance.HubPanelShown = (global::System.Action<System.Boolean, TELNELIN.Core.Setup.UnityHubCheckpoint>)Value;
    }
    private object get_50_UnitySetupSteps_HubContinued(object instance)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        return castInstance.HubContinued;
    }
    private void set_50_UnitySetupSteps_HubContinued(object instance, object Value)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        castInstance.HubContinued = (global::System.Action<System.Boolean>)Value;
    }
    private object get_51_UnitySetupSteps_ProgressTarget(object instance)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        return castInstance.ProgressTarget;
    }
    private object get_52_UnitySetupSteps_StartSetupTarget(object instance)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        return castInstance.StartSetupTarget;
    }
    private object get_53_UnitySetupSteps_HubContinueTarget(object instance)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        return castInstance.HubContinueTarget;
    }
    private object get_54_UnitySetupSteps_IsProgressShowing(object instance)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        return castInstance.IsProgressShowing;
    }
    private object get_55_UnitySetupSteps_IsBriefShowing(object instance)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        return castInstance.IsBriefShowing;
    }
    private object get_56_UnitySetupSteps_IsHubShowing(object instance)
    {
        global::TELNELIN.App.Controls.UnitySetupSteps castInstance = (global::TELNELIN.App.Controls.UnitySetupSteps)instance;
        return castInstance.IsHubShowing;
    }
    private object get_57_ViewportHost_Source(object instance)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        return castInstance.Source;
    }
    private void set_57_ViewportHost_Source(object instance, object Value)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        castInstance.Source = (global::TELNELIN.App.Controls.IViewportFrameSource)Value;
    }
    private object get_58_ViewportHost_PointerSink(object instance)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        return castInstance.PointerSink;
    }
    private void set_58_ViewportHost_PointerSink(object instance, object Value)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        castInstance.PointerSink = (global::TELNELIN.Core.Bridge.IViewportPointerSink)Value;
    }
    private object get_59_ViewportHost_ClickSink(object instance)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        return castInstance.ClickSink;
    }
    private void set_59_ViewportHost_ClickSink(object instance, object Value)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        castInstance.ClickSink = (global::TELNELIN.Core.Bridge.IViewportClickSink)Value;
    }
    private object get_60_ViewportHost_TakesPointer(object instance)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        return castInstance.TakesPointer;
    }
    private object get_61_ViewportHost_IsPaused(object instance)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        return castInstance.IsPaused;
    }
    private void set_61_ViewportHost_IsPaused(object instance, object Value)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        castInstance.IsPaused = (global::System.Boolean)Value;
    }
    private object get_62_ViewportHost_CanReplayPointer(object instance)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        return castInstance.CanReplayPointer;
    }
    private object get_63_ViewportHost_ModalStatus(object instance)
    {
        global::TELNELIN.App.Controls.ViewportHost castInstance = (global::TELNELIN.App.Controls.ViewportHost)instance;
        return castInstance.ModalStatus;
    }
    private object get_64_WheelColorPicker_IsAlphaEnabled(object instance)
    {
        global::TELNELIN.App.Controls.WheelColorPicker castInstance = (global::TELNELIN.App.Controls.WheelColorPicker)instance;
        return castInstance.IsAlphaEnabled;
    }
    private void set_64_WheelColorPicker_IsAlphaEnabled(object instance, object Value)
    {
        global::TELNELIN.App.Controls.WheelColorPicker castInstance = (global::TELNELIN.App.Controls.WheelColorPicker)instance;
        castInstance.IsAlphaEnabled = (global::System.Boolean)Value;
    }
    private object get_65_RadialGradientBrush_GradientStops(object instance)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        return castInstance.GradientStops;
    }
    private object get_66_RadialGradientBrush_Center(object instance)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        return castInstance.Center;
    }
    private void set_66_RadialGradientBrush_Center(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        castInstance.Center = (global::Windows.Foundation.Point)Value;
    }
    private object get_67_RadialGradientBrush_GradientOrigin(object instance)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        return castInstance.GradientOrigin;
    }
    private void set_67_RadialGradientBrush_GradientOrigin(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        castInstance.GradientOrigin = (global::Windows.Foundation.Point)Value;
    }
    private object get_68_RadialGradientBrush_InterpolationSpace(object instance)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        return castInstance.InterpolationSpace;
    }
    private void set_68_RadialGradientBrush_InterpolationSpace(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        castInstance.InterpolationSpace = (global::Microsoft.UI.Composition.CompositionColorSpace)Value;
    }
    private object get_69_RadialGradientBrush_MappingMode(object instance)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        return castInstance.MappingMode;
    }
    private void set_69_RadialGradientBrush_MappingMode(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        castInstance.MappingMode = (global::Microsoft.UI.Xaml.Media.BrushMappingMode)Value;
    }
    private object get_70_RadialGradientBrush_RadiusX(object instance)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        return castInstance.RadiusX;
    }
    private void set_70_RadialGradientBrush_RadiusX(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        castInstance.RadiusX = (global::System.Double)Value;
    }
    private object get_71_RadialGradientBrush_RadiusY(object instance)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        return castInstance.RadiusY;
    }
    private void set_71_RadialGradientBrush_RadiusY(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        castInstance.RadiusY = (global::System.Double)Value;
    }
    private object get_72_RadialGradientBrush_SpreadMethod(object instance)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        return castInstance.SpreadMethod;
    }
    private void set_72_RadialGradientBrush_SpreadMethod(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Media.RadialGradientBrush castInstance = (global::Microsoft.UI.Xaml.Media.RadialGradientBrush)instance;
        castInstance.SpreadMethod = (global::Microsoft.UI.Xaml.Media.GradientSpreadMethod)Value;
    }
    private object get_73_Thickness_Left(object instance)
    {
        return ((global::Microsoft.UI.Xaml.Thickness)instance).Left;
    }
    private void set_73_Thickness_Left(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Thickness thickness = (global::Microsoft.UI.Xaml.Thickness)instance;
        thickness.Left = (global::System.Double)Value;
    }
    private object get_74_Thickness_Top(object instance)
    {
        return ((global::Microsoft.UI.Xaml.Thickness)instance).Top;
    }
    private void set_74_Thickness_Top(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Thickness thickness = (global::Microsoft.UI.Xaml.Thickness)instance;
        thickness.Top = (global::System.Double)Value;
    }
    private object get_75_Thickness_Right(object instance)
    {
        return ((global::Microsoft.UI.Xaml.Thickness)instance).Right;
    }
    private void set_75_Thickness_Right(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Thickness thickness = (global::Microsoft.UI.Xaml.Thickness)instance;
        thickness.Right = (global::System.Double)Value;
    }
    private object get_76_Thickness_Bottom(object instance)
    {
        return ((global::Microsoft.UI.Xaml.Thickness)instance).Bottom;
    }
    private void set_76_Thickness_Bottom(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Thickness thickness = (global::Microsoft.UI.Xaml.Thickness)instance;
        thickness.Bottom = (global::System.Double)Value;
    }
    private object get_77_CornerRadius_TopLeft(object instance)
    {
        return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopLeft;
    }
    private void set_77_CornerRadius_TopLeft(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.CornerRadius cornerRadius = (global::Microsoft.UI.Xaml.CornerRadius)instance;
        cornerRadius.TopLeft = (global::System.Double)Value;
    }
    private object get_78_CornerRadius_TopRight(object instance)
    {
        return ((global::Microsoft.UI.Xaml.CornerRadius)instance).TopRight;
    }
    private void set_78_CornerRadius_TopRight(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.CornerRadius cornerRadius = (global::Microsoft.UI.Xaml.CornerRadius)instance;
        cornerRadius.TopRight = (global::System.Double)Value;
    }
    private object get_79_CornerRadius_BottomRight(object instance)
    {
        return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomRight;
    }
    private void set_79_CornerRadius_BottomRight(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.CornerRadius cornerRadius = (global::Microsoft.UI.Xaml.CornerRadius)instance;
        cornerRadius.BottomRight = (global::System.Double)Value;
    }
    private object get_80_CornerRadius_BottomLeft(object instance)
    {
        return ((global::Microsoft.UI.Xaml.CornerRadius)instance).BottomLeft;
    }
    private void set_80_CornerRadius_BottomLeft(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.CornerRadius cornerRadius = (global::Microsoft.UI.Xaml.CornerRadius)instance;
        cornerRadius.BottomLeft = (global::System.Double)Value;
    }
    private object get_81_RadioButtons_Items(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        return (global::System.Collections.Generic.IList<object>)castInstance.Items;
    }
    private object get_82_RadioButtons_Header(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        return castInstance.Header;
    }
    private void set_82_RadioButtons_Header(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        castInstance.Header = (global::System.Object)Value;
    }
    private object get_83_RadioButtons_HeaderTemplate(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        return castInstance.HeaderTemplate;
    }
    private void set_83_RadioButtons_HeaderTemplate(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        castInstance.HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
    }
    private object get_84_RadioButtons_ItemTemplate(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        return castInstance.ItemTemplate;
    }
    private void set_84_RadioButtons_ItemTemplate(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        castInstance.ItemTemplate = (global::System.Object)Value;
    }
    private object get_85_RadioButtons_ItemsSource(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        return castInstance.ItemsSource;
    }
    private void set_85_RadioButtons_ItemsSource(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        castInstance.ItemsSource = (global::System.Object)Value;
    }
    private object get_86_RadioButtons_MaxColumns(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        return castInstance.MaxColumns;
    }
    private void set_86_RadioButtons_MaxColumns(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        castInstance.MaxColumns = (global::System.Int32)Value;
    }
    private object get_87_RadioButtons_SelectedIndex(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        return castInstance.SelectedIndex;
    }
    private void set_87_RadioButtons_SelectedIndex(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        castInstance.SelectedIndex = (global::System.Int32)Value;
    }
    private object get_88_RadioButtons_SelectedItem(object instance)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        return castInstance.SelectedItem;
    }
    private void set_88_RadioButtons_SelectedItem(object instance, object Value)
    {
        global::Microsoft.UI.Xaml.Controls.RadioButtons castInstance = (global::Microsoft.UI.Xaml.Controls.RadioButtons)instance;
        castInstance.SelectedItem = (global::System.Object)Value;
    }
}
}
