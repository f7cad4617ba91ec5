#pragma warning disable 1591, 8032, 8308

namespace TELNELIN.App.TELNELIN_App_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private object get_89_AbilityEditorDialog_ConvertRequested(object instance)
        {
            return ((global::TELNELIN.App.Views.AbilityEditorDialog)instance).ConvertRequested;
        }

        private object get_90_AbilityEditorDialog_OpenSocketRequested(object instance)
        {
            return ((global::TELNELIN.App.Views.AbilityEditorDialog)instance).OpenSocketRequested;
        }

        private object get_91_AppSettingsOverlay_ViewModel(object instance)
        {
            return ((global::TELNELIN.App.Views.AppSettingsOverlay)instance).ViewModel;
        }

        private object get_92_AppSettingsOverlay_ZoomPercent(object instance)
        {
            return ((global::TELNELIN.App.Views.AppSettingsOverlay)instance).ZoomPercent;
        }

        private object get_93_AppSettingsOverlay_TextSize(object instance)
        {
            return ((global::TELNELIN.App.Views.AppSettingsOverlay)instance).TextSize;
        }

        private object get_94_AppSettingsOverlay_ViewportFrameRate(object instance)
        {
            return ((global::TELNELIN.App.Views.AppSettingsOverlay)instance).ViewportFrameRate;
        }

        private object get_95_NewsOverlay_Cards(object instance)
        {
            return ((global::TELNELIN.App.Views.NewsOverlay)instance).Cards;
        }

        private object get_96_NewsCardItem_AutomationId(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).AutomationId;
        }

        private object get_97_NewsCardItem_Title(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).Title;
        }

        private object get_98_NewsCardItem_Summary(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).Summary;
        }

        private object get_99_NewsCardItem_KindText(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).KindText;
        }

        private object get_100_NewsCardItem_DateText(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).DateText;
        }

        private object get_101_NewsCardItem_NewVisibility(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).NewVisibility;
        }

        private object get_102_NewsCardItem_Body(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).Body;
        }

        private object get_103_NewsCardItem_CoverAlt(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).CoverAlt;
        }

        private object get_104_NewsCardItem_Cover(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).Cover;
        }

        private void set_104_NewsCardItem_Cover(object instance, object Value)
        {
            ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).Cover = (global::Microsoft.UI.Xaml.Media.ImageSource) Value;
        }

        private object get_105_NewsCardItem_CoverVisibility(object instance)
        {
            return ((global::TELNELIN.App.ViewModels.NewsCardItem)instance).CoverVisibility;
        }

        private object get_106_Expander_ExpandDirection(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection;
        }

        private void set_106_Expander_ExpandDirection(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).ExpandDirection = (global::Microsoft.UI.Xaml.Controls.ExpandDirection) Value;
        }

        private object get_107_Expander_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header;
        }

        private void set_107_Expander_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).Header = Value;
        }

        private object get_108_Expander_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate;
        }

        private void set_108_Expander_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }

        private object get_109_Expander_HeaderTemplateSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector;
        }

        private void set_109_Expander_HeaderTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).HeaderTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector) Value;
        }

        private object get_110_Expander_IsExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded;
        }

        private void set_110_Expander_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.Expander)instance).IsExpanded = (bool) Value;
        }

        private object get_111_Expander_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.Expander)instance).TemplateSettings;
        }

        private object get_112_AppShell_TitleBarDragRegion(object instance)
        {
            return ((global::TELNELIN.App.Views.AppShell)instance).TitleBarDragRegion;
        }

        private object get_113_AppShell_ZoomPercent(object instance)
        {
            return ((global::TELNELIN.App.Views.AppShell)instance).ZoomPercent;
        }

        private void set_113_AppShell_ZoomPercent(object instance, object Value)
        {
            ((global::TELNELIN.App.Views.AppShell)instance).ZoomPercent = (double) Value;
        }

        private object get_114_FeedbackPage_TitleBarDragRegion(object instance)
        {
            return ((global::TELNELIN.App.Views.FeedbackPage)instance).TitleBarDragRegion;
        }

        private object get_115_HomePage_ViewModel(object instance)
        {
            return ((global::TELNELIN.App.Views.HomePage)instance).ViewModel;
        }

        private object get_116_HomePage_SelectedProjectId(object instance)
        {
            return ((global::TELNELIN.App.Views.HomePage)instance).SelectedProjectId;
        }

        private object get_117_HomePage_TitleBarDragRegion(object instance)
        {
            return ((global::TELNELIN.App.Views.HomePage)instance).TitleBarDragRegion;
        }

        private object get_118_CardHover_IsEnabled(object instance)
        {
            return global::TELNELIN.App.DesignSystem.CardHover.GetIsEnabled((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_118_CardHover_IsEnabled(object instance, object Value)
        {
            global::TELNELIN.App.DesignSystem.CardHover.SetIsEnabled((global::Microsoft.UI.Xaml.DependencyObject)instance, (bool) Value);
        }

        private object get_119_CardHover_HoverBackground(object instance)
        {
            return global::TELNELIN.App.DesignSystem.CardHover.GetHoverBackground((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_119_CardHover_HoverBackground(object instance, object Value)
        {
            global::TELNELIN.App.DesignSystem.CardHover.SetHoverBackground((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::Microsoft.UI.Xaml.Media.Brush) Value);
        }

        private object get_120_CardHover_HoverBorderBrush(object instance)
        {
            return global::TELNELIN.App.DesignSystem.CardHover.GetHoverBorderBrush((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_120_CardHover_HoverBorderBrush(object instance, object Value)
        {
            global::TELNELIN.App.DesignSystem.CardHover.SetHoverBorderBrush((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::Microsoft.UI.Xaml.Media.Brush) Value);
        }

        private object get_121_Density_RowPadding(object instance)
        {
            return global::TELNELIN.App.DesignSystem.Density.GetRowPadding((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_121_Density_RowPadding(object instance, object Value)
        {
            global::TELNELIN.App.DesignSystem.Density.SetRowPadding((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::Microsoft.UI.Xaml.Thickness) Value);
        }

        private object get_122_Density_RowMargin(object instance)
        {
            return global::TELNELIN.App.DesignSystem.Density.GetRowMargin((global::Microsoft.UI.Xaml.DependencyObject)instance);
        }

        private void set_122_Density_RowMargin(object instance, object Value)
        {
            global::TELNELIN.App.DesignSystem.Density.SetRowMargin((global::Microsoft.UI.Xaml.DependencyObject)instance, (global::Microsoft.UI.Xaml.Thickness) Value);
        }

        private object get_123_ProgressRing_IsActive(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive;
        }

        private void set_123_ProgressRing_IsActive(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsActive = (bool) Value;
        }

        private object get_124_ProgressRing_IsIndeterminate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate;
        }

        private void set_124_ProgressRing_IsIndeterminate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).IsIndeterminate = (bool) Value;
        }

        private object get_125_ProgressRing_Maximum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum;
        }

        private void set_125_ProgressRing_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Maximum = (double) Value;
        }

        private object get_126_ProgressRing_Minimum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum;
        }

        private void set_126_ProgressRing_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Minimum = (double) Value;
        }

        private object get_127_ProgressRing_TemplateSettings(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).TemplateSettings;
        }

        private object get_128_ProgressRing_Value(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value;
        }

        private void set_128_ProgressRing_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ProgressRing)instance).Value = (double) Value;
        }

        private object get_129_LibraryPage_Library(object instance)
        {
            return ((global::TELNELIN.App.Views.LibraryPage)instance).Library;
        }

        private object get_130_LibraryPage_Intake(object instance)
        {
            return ((global::TELNELIN.App.Views.LibraryPage)instance).Intake;
        }

        private object get_131_LibraryPage_Textures(object instance)
        {
            return ((global::TELNELIN.App.Views.LibraryPage)instance).Textures;
        }

        private object get_132_LibraryPage_TitleBarDragRegion(object instance)
        {
            return ((global::TELNELIN.App.Views.LibraryPage)instance).TitleBarDragRegion;
        }

        private object get_133_PrivacyPromptDialog_CrashReportingEnabled(object instance)
        {
            return ((global::TELNELIN.App.Views.PrivacyPromptDialog)instance).CrashReportingEnabled;
        }

        private object get_134_PrivacyPromptDialog_CrashUploadEnabled(object instance)
        {
            return ((global::TELNELIN.App.Views.PrivacyPromptDialog)instance).CrashUploadEnabled;
        }

        private object get_135_PrivacyPromptDialog_DetectionTelemetryEnabled(object instance)
        {
            return ((global::TELNELIN.App.Views.PrivacyPromptDialog)instance).DetectionTelemetryEnabled;
        }

        private object get_136_PrivacyPromptDialog_SessionReplayEnabled(object instance)
        {
            return ((global::TELNELIN.App.Views.PrivacyPromptDialog)instance).SessionReplayEnabled;
        }

        private object get_137_PrivacyPromptDialog_UsageCountsEnabled(object instance)
        {
            return ((global::TELNELIN.App.Views.PrivacyPromptDialog)instance).UsageCountsEnabled;
        }

        private object get_138_StandardSocketsDialog_Result(object instance)
        {
            return ((global::TELNELIN.App.Views.StandardSocketsDialog)instance).Result;
        }

        private object get_139_SplitButton_Flyout(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).Flyout;
        }

        private void set_139_SplitButton_Flyout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).Flyout = (global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase) Value;
        }

        private object get_140_SplitButton_Command(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).Command;
        }

        private void set_140_SplitButton_Command(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).Command = (global::System.Windows.Input.ICommand) Value;
        }

        private object get_141_SplitButton_CommandParameter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).CommandParameter;
        }

        private void set_141_SplitButton_CommandParameter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.SplitButton)instance).CommandParameter = (object) Value;
        }

        private object get_142_StoreHubPage_Intake(object instance)
        {
            return ((global::TELNELIN.App.Views.StoreHubPage)instance).Intake;
        }

        private object get_143_StoreHubPage_TitleBarDragRegion(object instance)
        {
            return ((global::TELNELIN.App.Views.StoreHubPage)instance).TitleBarDragRegion;
        }

        private object get_144_ItemsRepeater_ItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate;
        }

        private void set_144_ItemsRepeater_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTemplate = (object) Value;
        }

        private object get_145_ItemsRepeater_ItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource;
        }

        private void set_145_ItemsRepeater_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSource = (object) Value;
        }

        private object get_146_ItemsRepeater_Background(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background;
        }

        private void set_146_ItemsRepeater_Background(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Background = (global::Microsoft.UI.Xaml.Media.Brush) Value;
        }

        private object get_147_ItemsRepeater_HorizontalCacheLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength;
        }

        private void set_147_ItemsRepeater_HorizontalCacheLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).HorizontalCacheLength = (double) Value;
        }

        private object get_148_ItemsRepeater_ItemTransitionProvider(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider;
        }

        private void set_148_ItemsRepeater_ItemTransitionProvider(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemTransitionProvider = (global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider) Value;
        }

        private object get_149_ItemsRepeater_ItemsSourceView(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).ItemsSourceView;
        }

        private object get_150_ItemsRepeater_Layout(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout;
        }

        private void set_150_ItemsRepeater_Layout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).Layout = (global::Microsoft.UI.Xaml.Controls.Layout) Value;
        }

        private object get_151_ItemsRepeater_VerticalCacheLength(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength;
        }

        private void set_151_ItemsRepeater_VerticalCacheLength(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance).VerticalCacheLength = (double) Value;
        }

        private object get_152_NumberBox_SpinButtonPlacementMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode;
        }

        private void set_152_NumberBox_SpinButtonPlacementMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SpinButtonPlacementMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode) Value;
        }

        private object get_153_NumberBox_SmallChange(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange;
        }

        private void set_153_NumberBox_SmallChange(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SmallChange = (double) Value;
        }

        private object get_154_NumberBox_Value(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value;
        }

        private void set_154_NumberBox_Value(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Value = (double) Value;
        }

        private object get_155_NumberBox_Header(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header;
        }

        private void set_155_NumberBox_Header(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Header = (object) Value;
        }

        private object get_156_NumberBox_Minimum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum;
        }

        private void set_156_NumberBox_Minimum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Minimum = (double) Value;
        }

        private object get_157_NumberBox_AcceptsExpression(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression;
        }

        private void set_157_NumberBox_AcceptsExpression(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).AcceptsExpression = (bool) Value;
        }

        private object get_158_NumberBox_Description(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description;
        }

        private void set_158_NumberBox_Description(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Description = (object) Value;
        }

        private object get_159_NumberBox_HeaderTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate;
        }

        private void set_159_NumberBox_HeaderTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }

        private object get_160_NumberBox_IsWrapEnabled(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled;
        }

        private void set_160_NumberBox_IsWrapEnabled(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).IsWrapEnabled = (bool) Value;
        }

        private object get_161_NumberBox_LargeChange(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange;
        }

        private void set_161_NumberBox_LargeChange(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).LargeChange = (double) Value;
        }

        private object get_162_NumberBox_Maximum(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum;
        }

        private void set_162_NumberBox_Maximum(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Maximum = (double) Value;
        }

        private object get_163_NumberBox_NumberFormatter(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter;
        }

        private void set_163_NumberBox_NumberFormatter(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).NumberFormatter = (global::Windows.Globalization.NumberFormatting.INumberFormatter2) Value;
        }

        private object get_164_NumberBox_PlaceholderText(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText;
        }

        private void set_164_NumberBox_PlaceholderText(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PlaceholderText = (string) Value;
        }

        private object get_165_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus;
        }

        private void set_165_NumberBox_PreventKeyboardDisplayOnProgrammaticFocus(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).PreventKeyboardDisplayOnProgrammaticFocus = (bool) Value;
        }

        private object get_166_NumberBox_SelectionFlyout(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout;
        }

        private void set_166_NumberBox_SelectionFlyout(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionFlyout = (global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase) Value;
        }

        private object get_167_NumberBox_SelectionHighlightColor(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor;
        }

        private void set_167_NumberBox_SelectionHighlightColor(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).SelectionHighlightColor = (global::Microsoft.UI.Xaml.Media.SolidColorBrush) Value;
        }

        private object get_168_NumberBox_Text(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text;
        }

        private void set_168_NumberBox_Text(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).Text = (string) Value;
        }

        private object get_169_NumberBox_TextReadingOrder(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder;
        }

        private void set_169_NumberBox_TextReadingOrder(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).TextReadingOrder = (global::Microsoft.UI.Xaml.TextReadingOrder) Value;
        }

        private object get_170_NumberBox_ValidationMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode;
        }

        private void set_170_NumberBox_ValidationMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.NumberBox)instance).ValidationMode = (global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode) Value;
        }

        private object get_171_TreeView_SelectionMode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectionMode;
        }

        private void set_171_TreeView_SelectionMode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectionMode = (global::Microsoft.UI.Xaml.Controls.TreeViewSelectionMode) Value;
        }

        private object get_172_TreeView_CanDragItems(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanDragItems;
        }

        private void set_172_TreeView_CanDragItems(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanDragItems = (bool) Value;
        }

        private object get_173_TreeView_CanReorderItems(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanReorderItems;
        }

        private void set_173_TreeView_CanReorderItems(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).CanReorderItems = (bool) Value;
        }

        private object get_174_TreeView_ItemTemplate(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplate;
        }

        private void set_174_TreeView_ItemTemplate(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplate = (global::Microsoft.UI.Xaml.DataTemplate) Value;
        }

        private object get_175_TreeView_ItemContainerStyle(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyle;
        }

        private void set_175_TreeView_ItemContainerStyle(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyle = (global::Microsoft.UI.Xaml.Style) Value;
        }

        private object get_176_TreeView_ItemContainerStyleSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyleSelector;
        }

        private void set_176_TreeView_ItemContainerStyleSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerStyleSelector = (global::Microsoft.UI.Xaml.Controls.StyleSelector) Value;
        }

        private object get_177_TreeView_ItemContainerTransitions(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerTransitions;
        }

        private void set_177_TreeView_ItemContainerTransitions(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemContainerTransitions = (global::Microsoft.UI.Xaml.Media.Animation.TransitionCollection) Value;
        }

        private object get_178_TreeView_ItemTemplateSelector(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplateSelector;
        }

        private void set_178_TreeView_ItemTemplateSelector(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemTemplateSelector = (global::Microsoft.UI.Xaml.Controls.DataTemplateSelector) Value;
        }

        private object get_179_TreeView_ItemsSource(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemsSource;
        }

        private void set_179_TreeView_ItemsSource(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).ItemsSource = (object) Value;
        }

        private object get_180_TreeView_RootNodes(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).RootNodes;
        }

        private object get_181_TreeViewNode_Children(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Children;
        }

        private object get_182_TreeViewNode_Content(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content;
        }

        private void set_182_TreeViewNode_Content(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Content = (object) Value;
        }

        private object get_183_TreeViewNode_Depth(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Depth;
        }

        private object get_184_TreeViewNode_HasChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasChildren;
        }

        private object get_185_TreeViewNode_HasUnrealizedChildren(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren;
        }

        private void set_185_TreeViewNode_HasUnrealizedChildren(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).HasUnrealizedChildren = (bool) Value;
        }

        private object get_186_TreeViewNode_IsExpanded(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded;
        }

        private void set_186_TreeViewNode_IsExpanded(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).IsExpanded = (bool) Value;
        }

        private object get_187_TreeViewNode_Parent(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)instance).Parent;
        }

        private object get_188_TreeView_SelectedItem(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedItem;
        }

        private void set_188_TreeView_SelectedItem(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedItem = (object) Value;
        }

        private object get_189_TreeView_SelectedItems(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedItems;
        }

        private object get_190_TreeView_SelectedNode(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedNode;
        }

        private void set_190_TreeView_SelectedNode(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedNode = (global::Microsoft.UI.Xaml.Controls.TreeViewNode) Value;
        }

        private object get_191_TreeView_SelectedNodes(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.TreeView)instance).SelectedNodes;
        }

        private object get_192_RadioMenuFlyoutItem_GroupName(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)instance).GroupName;
        }

        private void set_192_RadioMenuFlyoutItem_GroupName(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)instance).GroupName = (string) Value;
        }

        private object get_193_RadioMenuFlyoutItem_IsChecked(object instance)
        {
            return ((global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)instance).IsChecked;
        }

        private void set_193_RadioMenuFlyoutItem_IsChecked(object instance, object Value)
        {
            ((global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem)instance).IsChecked = (bool) Value;
        }

        private object get_194_RadioMenuFlyoutItem_AreCheckStatesEnabled(object instance)
        {
            return global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.GetAreCheckStatesEnabled((global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem)instance);
        }

        private void set_194_RadioMenuFlyoutItem_AreCheckStatesEnabled(object instance, object Value)
        {
            global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem.SetAreCheckStatesEnabled((global::Microsoft.UI.Xaml.Controls.MenuFlyoutSubItem)instance, (bool) Value);
        }

        private object get_195_StudioPage_Vm(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).Vm;
        }

        private object get_196_StudioPage_Library(object instance)
        {
            return ((global::TELNELIN.App.Views.StudioPage)instance).Library;
        }
    }
}

#pragma warning restore 1591, 8032, 8308
