using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.App.Services;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// ObservableObject whose notifications stop once its window has ended, for the same reason as
/// BoundCollection: a continuation landing after the window is gone would raise on an object
/// whose bindings are already being freed.
/// </summary>
public abstract class BoundObject : ObservableObject
{
    private readonly UiLifetime _lifetime;

    /// <summary>An object on the application's clock.</summary>
    protected BoundObject() : this(UiLifetime.App)
    {
    }

    /// <summary>An object on <paramref name="lifetime"/>'s clock.</summary>
    private protected BoundObject(UiLifetime lifetime)
    {
        ArgumentNullException.ThrowIfNull(lifetime);
        _lifetime = lifetime;
    }

    /// <summary>Whether <paramref name="site"/>'s window has ended, for continuations to test before raising.</summary>
    protected bool UiEnded(string site) => _lifetime.Ended(site);

    /// <summary>
    /// Changing is suppressed alongside changed, so a listener never sees one half of the pair.
    /// </summary>
    protected override void OnPropertyChanging(PropertyChangingEventArgs e)
    {
        if (!_lifetime.Ended("bindings"))
            base.OnPropertyChanging(e);
    }

    /// <summary>
    /// The property value is still set; only the notice is skipped after the window ends.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (!_lifetime.Ended("bindings"))
            base.OnPropertyChanged(e);
    }
}
