using System.Runtime.InteropServices;

namespace WinRT.TELNELIN_AppVtableClasses;

// The WinRT interfaces that the App's types marked [WinRTExposedType] hand to native XAML. The first
// commit holds those attributes, so the App builds with CsWinRT's AOT optimizer off (it would add the
// same attributes again) and these details are kept here, one class for each type the attributes name.

/// <summary>The application object: its overrides and its XAML metadata provider.</summary>
internal sealed class TELNELIN_App_AppWinRTTypeDetails : IWinRTExposedTypeDetails
{
    public ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
    [
        new() { IID = ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.IID, Vtable = ABI.Microsoft.UI.Xaml.IApplicationOverridesMethods.AbiToProjectionVftablePtr },
        new() { IID = ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.IID, Vtable = ABI.Microsoft.UI.Xaml.Markup.IXamlMetadataProviderMethods.AbiToProjectionVftablePtr },
    ];
}

/// <summary>A data template's compiled bindings: the template extension, its component and its connector.</summary>
internal sealed class TELNELIN_App_Views_StudioPage_StudioPage_obj452_BindingsWinRTTypeDetails : IWinRTExposedTypeDetails
{
    public ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
    [
        new() { IID = ABI.Microsoft.UI.Xaml.IDataTemplateExtensionMethods.IID, Vtable = ABI.Microsoft.UI.Xaml.IDataTemplateExtensionMethods.AbiToProjectionVftablePtr },
        new() { IID = ABI.Microsoft.UI.Xaml.Markup.IDataTemplateComponentMethods.IID, Vtable = ABI.Microsoft.UI.Xaml.Markup.IDataTemplateComponentMethods.AbiToProjectionVftablePtr },
        new() { IID = ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID, Vtable = ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr },
    ];
}

/// <summary>A page's compiled bindings: its component connector.</summary>
internal sealed class TELNELIN_App_Views_AppSettingsOverlay_AppSettingsOverlay_obj1_BindingsWinRTTypeDetails : IWinRTExposedTypeDetails
{
    public ComWrappers.ComInterfaceEntry[] GetExposedInterfaces() =>
    [
        new() { IID = ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.IID, Vtable = ABI.Microsoft.UI.Xaml.Markup.IComponentConnectorMethods.AbiToProjectionVftablePtr },
    ];
}
