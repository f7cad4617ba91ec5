using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using TELNELIN.App.Services;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// An ObservableCollection that stops raising once the window behind it has ended. A list that
/// changes after the UI thread has freed its view can fault the process, and the VMs run plain
/// tasks whose continuations land on the thread pool. Vanishing is right for a window that is
/// gone; the work still runs, only the notice after the window is a no-op.
/// </summary>
public sealed class BoundCollection<T> : ObservableCollection<T>
{
    private readonly UiLifetime _lifetime;

    /// <summary>A list on the application's clock.</summary>
    public BoundCollection() : this(UiLifetime.App)
    {
    }

    /// <summary>A list filled with <paramref name="items"/>, which raises nothing.</summary>
    public BoundCollection(IEnumerable<T> items) : base(items)
    {
        // The items go in through the base constructor before any notice can be raised, so filling
        // it raises nothing.
        _lifetime = UiLifetime.App;
    }

    /// <summary>A list on <paramref name="lifetime"/>'s clock.</summary>
    internal BoundCollection(UiLifetime lifetime)
    {
        ArgumentNullException.ThrowIfNull(lifetime);
        _lifetime = lifetime;
    }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        // Changes still apply to the list while the window is gone; only the notice is dropped, so
        // a bound view never sees them.
        if (!_lifetime.Ended("lists"))
            base.OnCollectionChanged(e);
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // Count and indexer notices are dropped with the collection notices, so the two cannot
        // disagree for a listener.
        if (!_lifetime.Ended("lists"))
            base.OnPropertyChanged(e);
    }
}
