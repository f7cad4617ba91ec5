#pragma warning disable 1591

namespace TELNELIN.App.TELNELIN_App_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlMember CreateXamlMember(string longMemberName)
        {
            global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember xamlMember = null;
            switch (longMemberName)
            {
                case "Microsoft.UI.Xaml.Controls.XamlControlsResources.UseCompactResources":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.XamlControlsResources");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "UseCompactResources", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_0_XamlControlsResources_UseCompactResources;
                    xamlMember.Setter = set_0_XamlControlsResources_UseCompactResources;
                    break;
                case "TELNELIN.App.Controls.BasePicker.SelectedSlug":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.BasePicker");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectedSlug", "String");
                    xamlMember.Getter = get_1_BasePicker_SelectedSlug;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.BasePicker.IsNewBaseSelected":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.BasePicker");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsNewBaseSelected", "Boolean");
                    xamlMember.Getter = get_2_BasePicker_IsNewBaseSelected;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.BasePicker.IsDetectedBasesSelected":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.BasePicker");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsDetectedBasesSelected", "Boolean");
                    xamlMember.Getter = get_3_BasePicker_IsDetectedBasesSelected;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.BasePicker.IsAnswered":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.BasePicker");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsAnswered", "Boolean");
                    xamlMember.Getter = get_4_BasePicker_IsAnswered;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.Target":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Target", "Microsoft.UI.Xaml.FrameworkElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_5_TeachingTip_Target;
                    xamlMember.Setter = set_5_TeachingTip_Target;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.PreferredPlacement":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "PreferredPlacement", "Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_6_TeachingTip_PreferredPlacement;
                    xamlMember.Setter = set_6_TeachingTip_PreferredPlacement;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.ActionButtonCommand":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ActionButtonCommand", "System.Windows.Input.ICommand");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_7_TeachingTip_ActionButtonCommand;
                    xamlMember.Setter = set_7_TeachingTip_ActionButtonCommand;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.ActionButtonCommandParameter":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ActionButtonCommandParameter", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_8_TeachingTip_ActionButtonCommandParameter;
                    xamlMember.Setter = set_8_TeachingTip_ActionButtonCommandParameter;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.ActionButtonContent":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ActionButtonContent", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_9_TeachingTip_ActionButtonContent;
                    xamlMember.Setter = set_9_TeachingTip_ActionButtonContent;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.ActionButtonStyle":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ActionButtonStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_10_TeachingTip_ActionButtonStyle;
                    xamlMember.Setter = set_10_TeachingTip_ActionButtonStyle;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.CloseButtonCommand":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CloseButtonCommand", "System.Windows.Input.ICommand");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_11_TeachingTip_CloseButtonCommand;
                    xamlMember.Setter = set_11_TeachingTip_CloseButtonCommand;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.CloseButtonCommandParameter":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CloseButtonCommandParameter", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_12_TeachingTip_CloseButtonCommandParameter;
                    xamlMember.Setter = set_12_TeachingTip_CloseButtonCommandParameter;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.CloseButtonContent":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CloseButtonContent", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_13_TeachingTip_CloseButtonContent;
                    xamlMember.Setter = set_13_TeachingTip_CloseButtonContent;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.CloseButtonStyle":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CloseButtonStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_14_TeachingTip_CloseButtonStyle;
                    xamlMember.Setter = set_14_TeachingTip_CloseButtonStyle;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.HeroContent":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HeroContent", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_15_TeachingTip_HeroContent;
                    xamlMember.Setter = set_15_TeachingTip_HeroContent;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.HeroContentPlacement":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HeroContentPlacement", "Microsoft.UI.Xaml.Controls.TeachingTipHeroContentPlacementMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_16_TeachingTip_HeroContentPlacement;
                    xamlMember.Setter = set_16_TeachingTip_HeroContentPlacement;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.IconSource":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_17_TeachingTip_IconSource;
                    xamlMember.Setter = set_17_TeachingTip_IconSource;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.IsLightDismissEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsLightDismissEnabled", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_18_TeachingTip_IsLightDismissEnabled;
                    xamlMember.Setter = set_18_TeachingTip_IsLightDismissEnabled;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.IsOpen":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsOpen", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_19_TeachingTip_IsOpen;
                    xamlMember.Setter = set_19_TeachingTip_IsOpen;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.PlacementMargin":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "PlacementMargin", "Microsoft.UI.Xaml.Thickness");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_20_TeachingTip_PlacementMargin;
                    xamlMember.Setter = set_20_TeachingTip_PlacementMargin;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.ShouldConstrainToRootBounds":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ShouldConstrainToRootBounds", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_21_TeachingTip_ShouldConstrainToRootBounds;
                    xamlMember.Setter = set_21_TeachingTip_ShouldConstrainToRootBounds;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.Subtitle":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Subtitle", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_22_TeachingTip_Subtitle;
                    xamlMember.Setter = set_22_TeachingTip_Subtitle;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.TailVisibility":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TailVisibility", "Microsoft.UI.Xaml.Controls.TeachingTipTailVisibility");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_23_TeachingTip_TailVisibility;
                    xamlMember.Setter = set_23_TeachingTip_TailVisibility;
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.TemplateSettings":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.TeachingTipTemplateSettings");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_24_TeachingTip_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.TeachingTip.Title":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TeachingTip");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Title", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_25_TeachingTip_Title;
                    xamlMember.Setter = set_25_TeachingTip_Title;
                    break;
                case "TELNELIN.App.Controls.DisabledReason.Text":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.DisabledReason");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Text", "String");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.Controls.Control");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_26_DisabledReason_Text;
                    xamlMember.Setter = set_26_DisabledReason_Text;
                    break;
                case "TELNELIN.App.Controls.DisabledReason.Primary":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.DisabledReason");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Primary", "String");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.Controls.ContentDialog");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_27_DisabledReason_Primary;
                    xamlMember.Setter = set_27_DisabledReason_Primary;
                    break;
                case "TELNELIN.App.Controls.DisabledReason.Secondary":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.DisabledReason");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Secondary", "String");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.Controls.ContentDialog");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_28_DisabledReason_Secondary;
                    xamlMember.Setter = set_28_DisabledReason_Secondary;
                    break;
                case "TELNELIN.App.Controls.IntakeRowActions.Item":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.IntakeRowActions");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Item", "TELNELIN.App.ViewModels.ImportItemViewModel");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_29_IntakeRowActions_Item;
                    xamlMember.Setter = set_29_IntakeRowActions_Item;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Content":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Content", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_30_InfoBar_Content;
                    xamlMember.Setter = set_30_InfoBar_Content;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IsOpen":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsOpen", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_31_InfoBar_IsOpen;
                    xamlMember.Setter = set_31_InfoBar_IsOpen;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IsClosable":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsClosable", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_32_InfoBar_IsClosable;
                    xamlMember.Setter = set_32_InfoBar_IsClosable;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Severity":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Severity", "Microsoft.UI.Xaml.Controls.InfoBarSeverity");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_33_InfoBar_Severity;
                    xamlMember.Setter = set_33_InfoBar_Severity;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.ActionButton":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ActionButton", "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_34_InfoBar_ActionButton;
                    xamlMember.Setter = set_34_InfoBar_ActionButton;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommand":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CloseButtonCommand", "System.Windows.Input.ICommand");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_35_InfoBar_CloseButtonCommand;
                    xamlMember.Setter = set_35_InfoBar_CloseButtonCommand;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonCommandParameter":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CloseButtonCommandParameter", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_36_InfoBar_CloseButtonCommandParameter;
                    xamlMember.Setter = set_36_InfoBar_CloseButtonCommandParameter;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.CloseButtonStyle":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CloseButtonStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_37_InfoBar_CloseButtonStyle;
                    xamlMember.Setter = set_37_InfoBar_CloseButtonStyle;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.ContentTemplate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ContentTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_38_InfoBar_ContentTemplate;
                    xamlMember.Setter = set_38_InfoBar_ContentTemplate;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IconSource":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IconSource", "Microsoft.UI.Xaml.Controls.IconSource");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_39_InfoBar_IconSource;
                    xamlMember.Setter = set_39_InfoBar_IconSource;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.IsIconVisible":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsIconVisible", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_40_InfoBar_IsIconVisible;
                    xamlMember.Setter = set_40_InfoBar_IsIconVisible;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Message":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Message", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_41_InfoBar_Message;
                    xamlMember.Setter = set_41_InfoBar_Message;
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.TemplateSettings":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_42_InfoBar_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.InfoBar.Title":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.InfoBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Title", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_43_InfoBar_Title;
                    xamlMember.Setter = set_43_InfoBar_Title;
                    break;
                case "TELNELIN.App.Controls.LowDiskPreflightBar.IsAsking":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.LowDiskPreflightBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsAsking", "Boolean");
                    xamlMember.Getter = get_44_LowDiskPreflightBar_IsAsking;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.IsIndeterminate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsIndeterminate", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_45_ProgressBar_IsIndeterminate;
                    xamlMember.Setter = set_45_ProgressBar_IsIndeterminate;
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowError":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ShowError", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_46_ProgressBar_ShowError;
                    xamlMember.Setter = set_46_ProgressBar_ShowError;
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.ShowPaused":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ShowPaused", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_47_ProgressBar_ShowPaused;
                    xamlMember.Setter = set_47_ProgressBar_ShowPaused;
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressBar.TemplateSettings":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressBar");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings");
                    xamlMember.Getter = get_48_ProgressBar_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.UnitySetupSteps.HubPanelShown":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.UnitySetupSteps");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HubPanelShown", "System.Action`2<Boolean, TELNELIN.Core.Setup.UnityHubCheckpoint>");
                    xamlMember.Getter = get_49_UnitySetupSteps_HubPanelShown;
                    xamlMember.Setter = set_49_UnitySetupSteps_HubPanelShown;
                    break;
                case "TELNELIN.App.Controls.UnitySetupSteps.HubContinued":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.UnitySetupSteps");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HubContinued", "System.Action`1<Boolean>");
                    xamlMember.Getter = get_50_UnitySetupSteps_HubContinued;
                    xamlMember.Setter = set_50_UnitySetupSteps_HubContinued;
                    break;
                case "TELNELIN.App.Controls.UnitySetupSteps.ProgressTarget":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.UnitySetupSteps");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ProgressTarget", "Microsoft.UI.Xaml.FrameworkElement");
                    xamlMember.Getter = get_51_UnitySetupSteps_ProgressTarget;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.UnitySetupSteps.StartSetupTarget":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.UnitySetupSteps");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "StartSetupTarget", "Microsoft.UI.Xaml.FrameworkElement");
                    xamlMember.Getter = get_52_UnitySetupSteps_StartSetupTarget;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.UnitySetupSteps.HubContinueTarget":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.UnitySetupSteps");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HubContinueTarget", "Microsoft.UI.Xaml.FrameworkElement");
                    xamlMember.Getter = get_53_UnitySetupSteps_HubContinueTarget;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.UnitySetupSteps.IsProgressShowing":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.UnitySetupSteps");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsProgressShowing", "Boolean");
                    xamlMember.Getter = get_54_UnitySetupSteps_IsProgressShowing;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.UnitySetupSteps.IsBriefShowing":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.UnitySetupSteps");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsBriefShowing", "Boolean");
                    xamlMember.Getter = get_55_UnitySetupSteps_IsBriefShowing;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.UnitySetupSteps.IsHubShowing":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.UnitySetupSteps");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsHubShowing", "Boolean");
                    xamlMember.Getter = get_56_UnitySetupSteps_IsHubShowing;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.ViewportHost.Source":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.ViewportHost");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Source", "TELNELIN.App.Controls.IViewportFrameSource");
                    xamlMember.Getter = get_57_ViewportHost_Source;
                    xamlMember.Setter = set_57_ViewportHost_Source;
                    break;
                case "TELNELIN.App.Controls.ViewportHost.PointerSink":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.ViewportHost");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "PointerSink", "TELNELIN.Core.Bridge.IViewportPointerSink");
                    xamlMember.Getter = get_58_ViewportHost_PointerSink;
                    xamlMember.Setter = set_58_ViewportHost_PointerSink;
                    break;
                case "TELNELIN.App.Controls.ViewportHost.ClickSink":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.ViewportHost");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ClickSink", "TELNELIN.Core.Bridge.IViewportClickSink");
                    xamlMember.Getter = get_59_ViewportHost_ClickSink;
                    xamlMember.Setter = set_59_ViewportHost_ClickSink;
                    break;
                case "TELNELIN.App.Controls.ViewportHost.TakesPointer":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.ViewportHost");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TakesPointer", "Boolean");
                    xamlMember.Getter = get_60_ViewportHost_TakesPointer;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.ViewportHost.IsPaused":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.ViewportHost");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsPaused", "Boolean");
                    xamlMember.Getter = get_61_ViewportHost_IsPaused;
                    xamlMember.Setter = set_61_ViewportHost_IsPaused;
                    break;
                case "TELNELIN.App.Controls.ViewportHost.CanReplayPointer":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.ViewportHost");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CanReplayPointer", "Boolean");
                    xamlMember.Getter = get_62_ViewportHost_CanReplayPointer;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.ViewportHost.ModalStatus":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.ViewportHost");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ModalStatus", "TELNELIN.Core.Bridge.ViewportModalStatus");
                    xamlMember.Getter = get_63_ViewportHost_ModalStatus;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Controls.WheelColorPicker.IsAlphaEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Controls.WheelColorPicker");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsAlphaEnabled", "Boolean");
                    xamlMember.Getter = get_64_WheelColorPicker_IsAlphaEnabled;
                    xamlMember.Setter = set_64_WheelColorPicker_IsAlphaEnabled;
                    break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.GradientStops":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "GradientStops", "Windows.Foundation.Collections.IObservableVector`1<Microsoft.UI.Xaml.Media.GradientStop>");
                    xamlMember.Getter = get_65_RadialGradientBrush_GradientStops;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.Center":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Center", "Windows.Foundation.Point");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_66_RadialGradientBrush_Center;
                    xamlMember.Setter = set_66_RadialGradientBrush_Center;
                    break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.GradientOrigin":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "GradientOrigin", "Windows.Foundation.Point");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_67_RadialGradientBrush_GradientOrigin;
                    xamlMember.Setter = set_67_RadialGradientBrush_GradientOrigin;
                    break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.InterpolationSpace":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "InterpolationSpace", "Microsoft.UI.Composition.CompositionColorSpace");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_68_RadialGradientBrush_InterpolationSpace;
                    xamlMember.Setter = set_68_RadialGradientBrush_InterpolationSpace;
                    break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.MappingMode":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "MappingMode", "Microsoft.UI.Xaml.Media.BrushMappingMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_69_RadialGradientBrush_MappingMode;
                    xamlMember.Setter = set_69_RadialGradientBrush_MappingMode;
                    break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.RadiusX":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "RadiusX", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_70_RadialGradientBrush_RadiusX;
                    xamlMember.Setter = set_70_RadialGradientBrush_RadiusX;
                    break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.RadiusY":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "RadiusY", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_71_RadialGradientBrush_RadiusY;
                    xamlMember.Setter = set_71_RadialGradientBrush_RadiusY;
                    break;
                case "Microsoft.UI.Xaml.Media.RadialGradientBrush.SpreadMethod":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Media.RadialGradientBrush");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SpreadMethod", "Microsoft.UI.Xaml.Media.GradientSpreadMethod");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_72_RadialGradientBrush_SpreadMethod;
                    xamlMember.Setter = set_72_RadialGradientBrush_SpreadMethod;
                    break;
                case "Microsoft.UI.Xaml.Thickness.Left":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Left", "Double");
                    xamlMember.Getter = get_73_Thickness_Left;
                    xamlMember.Setter = set_73_Thickness_Left;
                    break;
                case "Microsoft.UI.Xaml.Thickness.Top":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Top", "Double");
                    xamlMember.Getter = get_74_Thickness_Top;
                    xamlMember.Setter = set_74_Thickness_Top;
                    break;
                case "Microsoft.UI.Xaml.Thickness.Right":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Right", "Double");
                    xamlMember.Getter = get_75_Thickness_Right;
                    xamlMember.Setter = set_75_Thickness_Right;
                    break;
                case "Microsoft.UI.Xaml.Thickness.Bottom":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Thickness");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Bottom", "Double");
                    xamlMember.Getter = get_76_Thickness_Bottom;
                    xamlMember.Setter = set_76_Thickness_Bottom;
                    break;
                case "Microsoft.UI.Xaml.CornerRadius.TopLeft":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TopLeft", "Double");
                    xamlMember.Getter = get_77_CornerRadius_TopLeft;
                    xamlMember.Setter = set_77_CornerRadius_TopLeft;
                    break;
                case "Microsoft.UI.Xaml.CornerRadius.TopRight":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TopRight", "Double");
                    xamlMember.Getter = get_78_CornerRadius_TopRight;
                    xamlMember.Setter = set_78_CornerRadius_TopRight;
                    break;
                case "Microsoft.UI.Xaml.CornerRadius.BottomRight":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "BottomRight", "Double");
                    xamlMember.Getter = get_79_CornerRadius_BottomRight;
                    xamlMember.Setter = set_79_CornerRadius_BottomRight;
                    break;
                case "Microsoft.UI.Xaml.CornerRadius.BottomLeft":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.CornerRadius");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "BottomLeft", "Double");
                    xamlMember.Getter = get_80_CornerRadius_BottomLeft;
                    xamlMember.Setter = set_80_CornerRadius_BottomLeft;
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.Items":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Items", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_81_RadioButtons_Items;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.Header":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_82_RadioButtons_Header;
                    xamlMember.Setter = set_82_RadioButtons_Header;
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.HeaderTemplate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_83_RadioButtons_HeaderTemplate;
                    xamlMember.Setter = set_83_RadioButtons_HeaderTemplate;
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.ItemTemplate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemTemplate", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_84_RadioButtons_ItemTemplate;
                    xamlMember.Setter = set_84_RadioButtons_ItemTemplate;
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.ItemsSource":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_85_RadioButtons_ItemsSource;
                    xamlMember.Setter = set_85_RadioButtons_ItemsSource;
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.MaxColumns":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "MaxColumns", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_86_RadioButtons_MaxColumns;
                    xamlMember.Setter = set_86_RadioButtons_MaxColumns;
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedIndex":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectedIndex", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_87_RadioButtons_SelectedIndex;
                    xamlMember.Setter = set_87_RadioButtons_SelectedIndex;
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioButtons.SelectedItem":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioButtons");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectedItem", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_88_RadioButtons_SelectedItem;
                    xamlMember.Setter = set_88_RadioButtons_SelectedItem;
                    break;
                case "TELNELIN.App.Views.AbilityEditorDialog.ConvertRequested":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.AbilityEditorDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ConvertRequested", "Boolean");
                    xamlMember.Getter = get_89_AbilityEditorDialog_ConvertRequested;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.AbilityEditorDialog.OpenSocketRequested":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.AbilityEditorDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "OpenSocketRequested", "Boolean");
                    xamlMember.Getter = get_90_AbilityEditorDialog_OpenSocketRequested;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.AppSettingsOverlay.ViewModel":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.AppSettingsOverlay");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ViewModel", "TELNELIN.App.ViewModels.SettingsViewModel");
                    xamlMember.Getter = get_91_AppSettingsOverlay_ViewModel;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.AppSettingsOverlay.ZoomPercent":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.AppSettingsOverlay");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ZoomPercent", "Double");
                    xamlMember.Getter = get_92_AppSettingsOverlay_ZoomPercent;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.AppSettingsOverlay.TextSize":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.AppSettingsOverlay");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TextSize", "Double");
                    xamlMember.Getter = get_93_AppSettingsOverlay_TextSize;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.AppSettingsOverlay.ViewportFrameRate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.AppSettingsOverlay");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ViewportFrameRate", "String");
                    xamlMember.Getter = get_94_AppSettingsOverlay_ViewportFrameRate;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.NewsOverlay.Cards":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.NewsOverlay");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Cards", "TELNELIN.App.ViewModels.BoundCollection`1<TELNELIN.App.ViewModels.NewsCardItem>");
                    xamlMember.Getter = get_95_NewsOverlay_Cards;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.AutomationId":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "AutomationId", "String");
                    xamlMember.Getter = get_96_NewsCardItem_AutomationId;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.Title":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Title", "String");
                    xamlMember.Getter = get_97_NewsCardItem_Title;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.Summary":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Summary", "String");
                    xamlMember.Getter = get_98_NewsCardItem_Summary;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.KindText":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "KindText", "String");
                    xamlMember.Getter = get_99_NewsCardItem_KindText;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.DateText":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "DateText", "String");
                    xamlMember.Getter = get_100_NewsCardItem_DateText;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.NewVisibility":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "NewVisibility", "Microsoft.UI.Xaml.Visibility");
                    xamlMember.Getter = get_101_NewsCardItem_NewVisibility;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.Body":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Body", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.Getter = get_102_NewsCardItem_Body;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.CoverAlt":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CoverAlt", "String");
                    xamlMember.Getter = get_103_NewsCardItem_CoverAlt;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.Cover":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Cover", "Microsoft.UI.Xaml.Media.ImageSource");
                    xamlMember.Getter = get_104_NewsCardItem_Cover;
                    xamlMember.Setter = set_104_NewsCardItem_Cover;
                    break;
                case "TELNELIN.App.ViewModels.NewsCardItem.CoverVisibility":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.ViewModels.NewsCardItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CoverVisibility", "Microsoft.UI.Xaml.Visibility");
                    xamlMember.Getter = get_105_NewsCardItem_CoverVisibility;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.Expander.ExpandDirection":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ExpandDirection", "Microsoft.UI.Xaml.Controls.ExpandDirection");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_106_Expander_ExpandDirection;
                    xamlMember.Setter = set_106_Expander_ExpandDirection;
                    break;
                case "Microsoft.UI.Xaml.Controls.Expander.Header":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_107_Expander_Header;
                    xamlMember.Setter = set_107_Expander_Header;
                    break;
                case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_108_Expander_HeaderTemplate;
                    xamlMember.Setter = set_108_Expander_HeaderTemplate;
                    break;
                case "Microsoft.UI.Xaml.Controls.Expander.HeaderTemplateSelector":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HeaderTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_109_Expander_HeaderTemplateSelector;
                    xamlMember.Setter = set_109_Expander_HeaderTemplateSelector;
                    break;
                case "Microsoft.UI.Xaml.Controls.Expander.IsExpanded":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_110_Expander_IsExpanded;
                    xamlMember.Setter = set_110_Expander_IsExpanded;
                    break;
                case "Microsoft.UI.Xaml.Controls.Expander.TemplateSettings":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Expander");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ExpanderTemplateSettings");
                    xamlMember.Getter = get_111_Expander_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.AppShell.TitleBarDragRegion":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.AppShell");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TitleBarDragRegion", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.Getter = get_112_AppShell_TitleBarDragRegion;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.AppShell.ZoomPercent":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.AppShell");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ZoomPercent", "Double");
                    xamlMember.Getter = get_113_AppShell_ZoomPercent;
                    xamlMember.Setter = set_113_AppShell_ZoomPercent;
                    break;
                case "TELNELIN.App.Views.FeedbackPage.TitleBarDragRegion":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.FeedbackPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TitleBarDragRegion", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.Getter = get_114_FeedbackPage_TitleBarDragRegion;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.HomePage.ViewModel":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.HomePage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ViewModel", "TELNELIN.App.ViewModels.ProjectsViewModel");
                    xamlMember.Getter = get_115_HomePage_ViewModel;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.HomePage.SelectedProjectId":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.HomePage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectedProjectId", "System.Nullable`1<Guid>");
                    xamlMember.Getter = get_116_HomePage_SelectedProjectId;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.HomePage.TitleBarDragRegion":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.HomePage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TitleBarDragRegion", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.Getter = get_117_HomePage_TitleBarDragRegion;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.DesignSystem.CardHover.IsEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.DesignSystem.CardHover");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsEnabled", "Boolean");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_118_CardHover_IsEnabled;
                    xamlMember.Setter = set_118_CardHover_IsEnabled;
                    break;
                case "TELNELIN.App.DesignSystem.CardHover.HoverBackground":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.DesignSystem.CardHover");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HoverBackground", "Microsoft.UI.Xaml.Media.Brush");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_119_CardHover_HoverBackground;
                    xamlMember.Setter = set_119_CardHover_HoverBackground;
                    break;
                case "TELNELIN.App.DesignSystem.CardHover.HoverBorderBrush":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.DesignSystem.CardHover");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HoverBorderBrush", "Microsoft.UI.Xaml.Media.Brush");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_120_CardHover_HoverBorderBrush;
                    xamlMember.Setter = set_120_CardHover_HoverBorderBrush;
                    break;
                case "TELNELIN.App.DesignSystem.Density.RowPadding":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.DesignSystem.Density");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "RowPadding", "Microsoft.UI.Xaml.Thickness");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_121_Density_RowPadding;
                    xamlMember.Setter = set_121_Density_RowPadding;
                    break;
                case "TELNELIN.App.DesignSystem.Density.RowMargin":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.DesignSystem.Density");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "RowMargin", "Microsoft.UI.Xaml.Thickness");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.DependencyObject");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_122_Density_RowMargin;
                    xamlMember.Setter = set_122_Density_RowMargin;
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.IsActive":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsActive", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_123_ProgressRing_IsActive;
                    xamlMember.Setter = set_123_ProgressRing_IsActive;
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.IsIndeterminate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsIndeterminate", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_124_ProgressRing_IsIndeterminate;
                    xamlMember.Setter = set_124_ProgressRing_IsIndeterminate;
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.Maximum":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Maximum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_125_ProgressRing_Maximum;
                    xamlMember.Setter = set_125_ProgressRing_Maximum;
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.Minimum":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Minimum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_126_ProgressRing_Minimum;
                    xamlMember.Setter = set_126_ProgressRing_Minimum;
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.TemplateSettings":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TemplateSettings", "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings");
                    xamlMember.Getter = get_127_ProgressRing_TemplateSettings;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.ProgressRing.Value":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ProgressRing");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Value", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_128_ProgressRing_Value;
                    xamlMember.Setter = set_128_ProgressRing_Value;
                    break;
                case "TELNELIN.App.Views.LibraryPage.Library":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.LibraryPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Library", "TELNELIN.App.ViewModels.WardrobeLibraryViewModel");
                    xamlMember.Getter = get_129_LibraryPage_Library;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.LibraryPage.Intake":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.LibraryPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Intake", "TELNELIN.App.ViewModels.WardrobeViewModel");
                    xamlMember.Getter = get_130_LibraryPage_Intake;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.LibraryPage.Textures":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.LibraryPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Textures", "TELNELIN.App.ViewModels.LibraryTexturesViewModel");
                    xamlMember.Getter = get_131_LibraryPage_Textures;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.LibraryPage.TitleBarDragRegion":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.LibraryPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TitleBarDragRegion", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.Getter = get_132_LibraryPage_TitleBarDragRegion;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.PrivacyPromptDialog.CrashReportingEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.PrivacyPromptDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CrashReportingEnabled", "Boolean");
                    xamlMember.Getter = get_133_PrivacyPromptDialog_CrashReportingEnabled;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.PrivacyPromptDialog.CrashUploadEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.PrivacyPromptDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CrashUploadEnabled", "Boolean");
                    xamlMember.Getter = get_134_PrivacyPromptDialog_CrashUploadEnabled;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.PrivacyPromptDialog.DetectionTelemetryEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.PrivacyPromptDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "DetectionTelemetryEnabled", "Boolean");
                    xamlMember.Getter = get_135_PrivacyPromptDialog_DetectionTelemetryEnabled;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.PrivacyPromptDialog.SessionReplayEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.PrivacyPromptDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SessionReplayEnabled", "Boolean");
                    xamlMember.Getter = get_136_PrivacyPromptDialog_SessionReplayEnabled;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.PrivacyPromptDialog.UsageCountsEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.PrivacyPromptDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "UsageCountsEnabled", "Boolean");
                    xamlMember.Getter = get_137_PrivacyPromptDialog_UsageCountsEnabled;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StandardSocketsDialog.Result":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StandardSocketsDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Result", "TELNELIN.Core.Domain.StandardSocketSet");
                    xamlMember.Getter = get_138_StandardSocketsDialog_Result;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.SplitButton.Flyout":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Flyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_139_SplitButton_Flyout;
                    xamlMember.Setter = set_139_SplitButton_Flyout;
                    break;
                case "Microsoft.UI.Xaml.Controls.SplitButton.Command":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Command", "System.Windows.Input.ICommand");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_140_SplitButton_Command;
                    xamlMember.Setter = set_140_SplitButton_Command;
                    break;
                case "Microsoft.UI.Xaml.Controls.SplitButton.CommandParameter":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.SplitButton");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CommandParameter", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_141_SplitButton_CommandParameter;
                    xamlMember.Setter = set_141_SplitButton_CommandParameter;
                    break;
                case "TELNELIN.App.Views.StoreHubPage.Intake":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StoreHubPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Intake", "TELNELIN.App.ViewModels.WardrobeViewModel");
                    xamlMember.Getter = get_142_StoreHubPage_Intake;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StoreHubPage.TitleBarDragRegion":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StoreHubPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TitleBarDragRegion", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.Getter = get_143_StoreHubPage_TitleBarDragRegion;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemTemplate", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_144_ItemsRepeater_ItemTemplate;
                    xamlMember.Setter = set_144_ItemsRepeater_ItemTemplate;
                    break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSource":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_145_ItemsRepeater_ItemsSource;
                    xamlMember.Setter = set_145_ItemsRepeater_ItemsSource;
                    break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Background":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Background", "Microsoft.UI.Xaml.Media.Brush");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_146_ItemsRepeater_Background;
                    xamlMember.Setter = set_146_ItemsRepeater_Background;
                    break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.HorizontalCacheLength":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HorizontalCacheLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_147_ItemsRepeater_HorizontalCacheLength;
                    xamlMember.Setter = set_147_ItemsRepeater_HorizontalCacheLength;
                    break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTransitionProvider":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemTransitionProvider", "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_148_ItemsRepeater_ItemTransitionProvider;
                    xamlMember.Setter = set_148_ItemsRepeater_ItemTransitionProvider;
                    break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemsSourceView":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemsSourceView", "Microsoft.UI.Xaml.Controls.ItemsSourceView");
                    xamlMember.Getter = get_149_ItemsRepeater_ItemsSourceView;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.Layout":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Layout", "Microsoft.UI.Xaml.Controls.Layout");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_150_ItemsRepeater_Layout;
                    xamlMember.Setter = set_150_ItemsRepeater_Layout;
                    break;
                case "Microsoft.UI.Xaml.Controls.ItemsRepeater.VerticalCacheLength":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemsRepeater");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "VerticalCacheLength", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_151_ItemsRepeater_VerticalCacheLength;
                    xamlMember.Setter = set_151_ItemsRepeater_VerticalCacheLength;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SpinButtonPlacementMode":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SpinButtonPlacementMode", "Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_152_NumberBox_SpinButtonPlacementMode;
                    xamlMember.Setter = set_152_NumberBox_SpinButtonPlacementMode;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SmallChange":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SmallChange", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_153_NumberBox_SmallChange;
                    xamlMember.Setter = set_153_NumberBox_SmallChange;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Value":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Value", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_154_NumberBox_Value;
                    xamlMember.Setter = set_154_NumberBox_Value;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Header":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Header", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_155_NumberBox_Header;
                    xamlMember.Setter = set_155_NumberBox_Header;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Minimum":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Minimum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_156_NumberBox_Minimum;
                    xamlMember.Setter = set_156_NumberBox_Minimum;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.AcceptsExpression":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "AcceptsExpression", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_157_NumberBox_AcceptsExpression;
                    xamlMember.Setter = set_157_NumberBox_AcceptsExpression;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Description":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Description", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_158_NumberBox_Description;
                    xamlMember.Setter = set_158_NumberBox_Description;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.HeaderTemplate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HeaderTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_159_NumberBox_HeaderTemplate;
                    xamlMember.Setter = set_159_NumberBox_HeaderTemplate;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.IsWrapEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsWrapEnabled", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_160_NumberBox_IsWrapEnabled;
                    xamlMember.Setter = set_160_NumberBox_IsWrapEnabled;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.LargeChange":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "LargeChange", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_161_NumberBox_LargeChange;
                    xamlMember.Setter = set_161_NumberBox_LargeChange;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Maximum":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Maximum", "Double");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_162_NumberBox_Maximum;
                    xamlMember.Setter = set_162_NumberBox_Maximum;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.NumberFormatter":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "NumberFormatter", "Windows.Globalization.NumberFormatting.INumberFormatter2");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_163_NumberBox_NumberFormatter;
                    xamlMember.Setter = set_163_NumberBox_NumberFormatter;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.PlaceholderText":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "PlaceholderText", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_164_NumberBox_PlaceholderText;
                    xamlMember.Setter = set_164_NumberBox_PlaceholderText;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.PreventKeyboardDisplayOnProgrammaticFocus":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "PreventKeyboardDisplayOnProgrammaticFocus", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_165_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                    xamlMember.Setter = set_165_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionFlyout":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectionFlyout", "Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_166_NumberBox_SelectionFlyout;
                    xamlMember.Setter = set_166_NumberBox_SelectionFlyout;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.SelectionHighlightColor":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectionHighlightColor", "Microsoft.UI.Xaml.Media.SolidColorBrush");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_167_NumberBox_SelectionHighlightColor;
                    xamlMember.Setter = set_167_NumberBox_SelectionHighlightColor;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.Text":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Text", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_168_NumberBox_Text;
                    xamlMember.Setter = set_168_NumberBox_Text;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.TextReadingOrder":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TextReadingOrder", "Microsoft.UI.Xaml.TextReadingOrder");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_169_NumberBox_TextReadingOrder;
                    xamlMember.Setter = set_169_NumberBox_TextReadingOrder;
                    break;
                case "Microsoft.UI.Xaml.Controls.NumberBox.ValidationMode":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NumberBox");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ValidationMode", "Microsoft.UI.Xaml.Controls.NumberBoxValidationMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_170_NumberBox_ValidationMode;
                    xamlMember.Setter = set_170_NumberBox_ValidationMode;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.SelectionMode":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectionMode", "Microsoft.UI.Xaml.Controls.TreeViewSelectionMode");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_171_TreeView_SelectionMode;
                    xamlMember.Setter = set_171_TreeView_SelectionMode;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.CanDragItems":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CanDragItems", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_172_TreeView_CanDragItems;
                    xamlMember.Setter = set_172_TreeView_CanDragItems;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.CanReorderItems":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "CanReorderItems", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_173_TreeView_CanReorderItems;
                    xamlMember.Setter = set_173_TreeView_CanReorderItems;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.ItemTemplate":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemTemplate", "Microsoft.UI.Xaml.DataTemplate");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_174_TreeView_ItemTemplate;
                    xamlMember.Setter = set_174_TreeView_ItemTemplate;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.ItemContainerStyle":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemContainerStyle", "Microsoft.UI.Xaml.Style");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_175_TreeView_ItemContainerStyle;
                    xamlMember.Setter = set_175_TreeView_ItemContainerStyle;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.ItemContainerStyleSelector":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemContainerStyleSelector", "Microsoft.UI.Xaml.Controls.StyleSelector");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_176_TreeView_ItemContainerStyleSelector;
                    xamlMember.Setter = set_176_TreeView_ItemContainerStyleSelector;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.ItemContainerTransitions":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemContainerTransitions", "Microsoft.UI.Xaml.Media.Animation.TransitionCollection");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_177_TreeView_ItemContainerTransitions;
                    xamlMember.Setter = set_177_TreeView_ItemContainerTransitions;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.ItemTemplateSelector":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemTemplateSelector", "Microsoft.UI.Xaml.Controls.DataTemplateSelector");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_178_TreeView_ItemTemplateSelector;
                    xamlMember.Setter = set_178_TreeView_ItemTemplateSelector;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.ItemsSource":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ItemsSource", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_179_TreeView_ItemsSource;
                    xamlMember.Setter = set_179_TreeView_ItemsSource;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.RootNodes":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "RootNodes", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                    xamlMember.Getter = get_180_TreeView_RootNodes;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Children":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Children", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                    xamlMember.Getter = get_181_TreeViewNode_Children;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Content":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Content", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_182_TreeViewNode_Content;
                    xamlMember.Setter = set_182_TreeViewNode_Content;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Depth":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Depth", "Int32");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_183_TreeViewNode_Depth;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasChildren":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HasChildren", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_184_TreeViewNode_HasChildren;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.HasUnrealizedChildren":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "HasUnrealizedChildren", "Boolean");
                    xamlMember.Getter = get_185_TreeViewNode_HasUnrealizedChildren;
                    xamlMember.Setter = set_185_TreeViewNode_HasUnrealizedChildren;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsExpanded", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_186_TreeViewNode_IsExpanded;
                    xamlMember.Setter = set_186_TreeViewNode_IsExpanded;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeViewNode.Parent":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Parent", "Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember.Getter = get_187_TreeViewNode_Parent;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.SelectedItem":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectedItem", "Object");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_188_TreeView_SelectedItem;
                    xamlMember.Setter = set_188_TreeView_SelectedItem;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.SelectedItems":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectedItems", "System.Collections.Generic.IList`1<Object>");
                    xamlMember.Getter = get_189_TreeView_SelectedItems;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.SelectedNode":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectedNode", "Microsoft.UI.Xaml.Controls.TreeViewNode");
                    xamlMember.Getter = get_190_TreeView_SelectedNode;
                    xamlMember.Setter = set_190_TreeView_SelectedNode;
                    break;
                case "Microsoft.UI.Xaml.Controls.TreeView.SelectedNodes":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeView");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "SelectedNodes", "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>");
                    xamlMember.Getter = get_191_TreeView_SelectedNodes;
                    xamlMember.SetIsReadOnly();
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.GroupName":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "GroupName", "String");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_192_RadioMenuFlyoutItem_GroupName;
                    xamlMember.Setter = set_192_RadioMenuFlyoutItem_GroupName;
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.IsChecked":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsChecked", "Boolean");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.Getter = get_193_RadioMenuFlyoutItem_IsChecked;
                    xamlMember.Setter = set_193_RadioMenuFlyoutItem_IsChecked;
                    break;
                case "Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.AreCheckStatesEnabled":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "AreCheckStatesEnabled", "Boolean");
                    xamlMember.SetTargetTypeName("Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem");
                    xamlMember.SetIsDependencyProperty();
                    xamlMember.SetIsAttachable();
                    xamlMember.Getter = get_194_RadioMenuFlyoutItem_AreCheckStatesEnabled;
                    xamlMember.Setter = set_194_RadioMenuFlyoutItem_AreCheckStatesEnabled;
                    break;
                case "TELNELIN.App.Views.StudioPage.Vm":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Vm", "TELNELIN.App.ViewModels.PreviewViewModel");
                    xamlMember.Getter = get_195_StudioPage_Vm;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StudioPage.Library":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Library", "TELNELIN.App.ViewModels.WardrobeLibraryViewModel");
                    xamlMember.Getter = get_196_StudioPage_Library;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StudioPage.Abilities":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Abilities", "TELNELIN.App.ViewModels.AbilitiesViewModel");
                    xamlMember.Getter = get_197_StudioPage_Abilities;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StudioPage.Transform":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Transform", "TELNELIN.App.ViewModels.TransformViewModel");
                    xamlMember.Getter = get_198_StudioPage_Transform;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StudioPage.History":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "History", "TELNELIN.App.ViewModels.HistoryViewModel");
                    xamlMember.Getter = get_199_StudioPage_History;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StudioPage.TitleBarDragRegion":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "TitleBarDragRegion", "Microsoft.UI.Xaml.UIElement");
                    xamlMember.Getter = get_200_StudioPage_TitleBarDragRegion;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StudioPage.ActiveProjectId":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ActiveProjectId", "System.Nullable`1<Guid>");
                    xamlMember.Getter = get_201_StudioPage_ActiveProjectId;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StudioPage.ActiveProjectName":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ActiveProjectName", "String");
                    xamlMember.Getter = get_202_StudioPage_ActiveProjectName;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StudioPage.LeaveBlock":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "LeaveBlock", "TELNELIN.App.Services.ProjectLeaveBlock");
                    xamlMember.Getter = get_203_StudioPage_LeaveBlock;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.StudioPage.IsProjectLoading":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.StudioPage");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "IsProjectLoading", "Boolean");
                    xamlMember.Getter = get_204_StudioPage_IsProjectLoading;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.UnityRepairDialog.BrokenEditor":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.UnityRepairDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "BrokenEditor", "TELNELIN.Core.Setup.UnityInstallation");
                    xamlMember.Getter = get_205_UnityRepairDialog_BrokenEditor;
                    xamlMember.Setter = set_205_UnityRepairDialog_BrokenEditor;
                    break;
                case "TELNELIN.App.Views.UploadWizardDialog.Uploaded":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.UploadWizardDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "Uploaded", "Boolean");
                    xamlMember.Getter = get_206_UploadWizardDialog_Uploaded;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.UploadWizardDialog.LiteRequest":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.UploadWizardDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "LiteRequest", "System.Nullable`1<TELNELIN.Core.Domain.LiteRank>");
                    xamlMember.Getter = get_207_UploadWizardDialog_LiteRequest;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.UploadWizardDialog.LiteUpdateRequest":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.UploadWizardDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "LiteUpdateRequest", "System.Nullable`1<Guid>");
                    xamlMember.Getter = get_208_UploadWizardDialog_LiteUpdateRequest;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.UploadWizardDialog.ReachedRank":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.UploadWizardDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "ReachedRank", "String");
                    xamlMember.Getter = get_209_UploadWizardDialog_ReachedRank;
                    xamlMember.SetIsReadOnly();
                    break;
                case "TELNELIN.App.Views.UploadWizardDialog.DeleteLiteRequested":
                    _ = (global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlUserType)GetXamlTypeByName("TELNELIN.App.Views.UploadWizardDialog");
                    xamlMember = new global::TELNELIN.App.TELNELIN_App_XamlTypeInfo.XamlMember(this, "DeleteLiteRequested", "Boolean");
                    xamlMember.Getter = get_210_UploadWizardDialog_DeleteLiteRequested;
                    xamlMember.SetIsReadOnly();
                    break;
            }
            return xamlMember;
        }
    }
}
