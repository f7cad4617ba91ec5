/*
 * Gathers renderer groups under one header and passes query and collapse calls on to each of them.
 * Its visibility depends on its children, so SetQuery updates every child first and then raises
 * GroupVisibility.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

public sealed class CustomizeMaterialOutfitGroupViewModel : BoundObject
{
	public string Header { get; }

	public BoundCollection<CustomizeMaterialGroupViewModel> Groups { get; }

	public Visibility GroupVisibility
	{
		get
		{
			// Collapsed when Groups is empty or no child is visible, so an outfit with no matching
			// renderer is hidden.
			if (!Groups.Any((CustomizeMaterialGroupViewModel g) => g.GroupVisibility == Visibility.Visible))
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}
	}

	public CustomizeMaterialOutfitGroupViewModel(string header)
	{
		Header = header;
		Groups = new BoundCollection<CustomizeMaterialGroupViewModel>();
	}

	internal void SetQuery(string query)
	{
		foreach (CustomizeMaterialGroupViewModel group in Groups)
		{
			group.SetQuery(query);
		}
		OnPropertyChanged("GroupVisibility");
	}

	internal void CollapseToDefault()
	{
		foreach (CustomizeMaterialGroupViewModel group in Groups)
		{
			group.CollapseToDefault();
		}
	}
}
