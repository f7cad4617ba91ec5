/*
 * Holds one renderer's material slots for display and decides from a search query whether the
 * group is shown and expanded. The constructor copies the slots and fixes the header, renderer
 * path and count label. SetQuery stores the query, expands the group only when it matches, and
 * raises GroupVisibility, which reads that stored query. CollapseToDefault restores the expansion
 * state given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Customization;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

public sealed partial class CustomizeMaterialGroupViewModel : BoundObject
{
	private readonly bool _defaultExpanded;

	private string _query = string.Empty;

	public BoundCollection<CustomizeMaterialViewModel> Slots { get; } = new BoundCollection<CustomizeMaterialViewModel>();

	internal string RendererPath { get; }

	public string Header { get; }

	public string CountLabel { get; }

	[ObservableProperty]
	public partial bool IsExpanded { get; set; }

	public Visibility GroupVisibility
	{
		get
		{
			// An empty query shows the group; otherwise the header, a slot's material name or its
			// family text must contain the query, ignoring case under the current culture.
			if (_query.Length == 0 || Matches())
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}
	}

	internal CustomizeMaterialGroupViewModel(CustomizePanelViewModel owner, MaterialGroupView view, IReadOnlyList<CustomizeMaterialViewModel> slots, bool defaultExpanded)
	{
		RendererPath = view.RendererPath;
		Header = view.RendererName;
		foreach (CustomizeMaterialViewModel slot in slots)
		{
			Slots.Add(slot);
		}
		// Computed once here, so slots added to Slots later don't change the label.
		CountLabel = owner.MaterialCountLabel(Slots.Count);
		_defaultExpanded = defaultExpanded;
		IsExpanded = defaultExpanded;
	}

	internal void SetQuery(string query)
	{
		_query = query;
		// An empty query leaves IsExpanded as it was; only CollapseToDefault restores the initial
		// state.
		if (query.Length > 0)
		{
			IsExpanded = Matches();
		}
		// GroupVisibility is a computed property, so bindings only re-read it when this change is
		// raised.
		OnPropertyChanged("GroupVisibility");
	}

	internal void CollapseToDefault()
	{
		IsExpanded = _defaultExpanded;
	}

	private bool Matches()
	{
		return Header.Contains(_query, StringComparison.CurrentCultureIgnoreCase) || Slots.Any((CustomizeMaterialViewModel s) => s.MaterialName.Contains(_query, StringComparison.CurrentCultureIgnoreCase) || s.View.Family.ToString().Contains(_query, StringComparison.CurrentCultureIgnoreCase));
	}
}
