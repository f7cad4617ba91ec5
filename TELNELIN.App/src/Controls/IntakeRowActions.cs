using System.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Import;

namespace TELNELIN.App.Controls;

/// <summary>
/// The action buttons of one import row: open its store page, show its archive in the file
/// manager, and dismiss the row. Each button shows only while the row's own visibility for it says
/// so, and follows the row as it changes.
/// </summary>
public sealed partial class IntakeRowActions : UserControl
{
    private readonly Button _openInStore = new();
    private readonly Button _showInFolder = new();
    private readonly Button _dismiss = new();
    private ImportItemViewModel? _item;

    public IntakeRowActions()
    {
        var strings = App.Services.GetRequiredService<ILocalizedStrings>();
        _openInStore.Content = strings["Library_IntakeOpenInStore"];
        _showInFolder.Content = strings["Library_IntakeShowInFolder"];
        _dismiss.Content = strings["Library_IntakeDismiss"];
        _openInStore.Click += (_, _) =>
        {
            if (_item?.ProductUrl is { } url)
                App.Services.GetRequiredService<IStoreNavigator>().OpenInStore(url);
        };
        _showInFolder.Click += (_, _) =>
        {
            if (_item?.Item.ArchivePath is { Length: > 0 } path)
                ShellLauncher.TryRevealInExplorer(path);
        };
        _dismiss.Click += (_, _) =>
        {
            if (_item is not null)
                App.Services.GetRequiredService<IImportIntakeService>().Dismiss(_item.Item);
        };
        Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { _openInStore, _showInFolder, _dismiss },
        };
    }

    /// <summary>The row whose actions these are.</summary>
    public ImportItemViewModel? Item
    {
        get => _item;
        set
        {
            if (ReferenceEquals(_item, value))
                return;
            if (_item is not null)
                _item.PropertyChanged -= OnItemChanged;
            _item = value;
            if (_item is not null)
                _item.PropertyChanged += OnItemChanged;
            Refresh();
        }
    }

    private void OnItemChanged(object? sender, PropertyChangedEventArgs e) => Refresh();

    private void Refresh()
    {
        _openInStore.Visibility = _item?.ProductLinkVisibility ?? Visibility.Collapsed;
        _showInFolder.Visibility = _item?.ShowInFolderVisibility ?? Visibility.Collapsed;
        _dismiss.Visibility = _item?.DismissVisibility ?? Visibility.Collapsed;
    }
}
