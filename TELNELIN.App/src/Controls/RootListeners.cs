namespace TELNELIN.App.Controls;

/// <summary>
/// Joins each member to the <i>root</i> visual tree it is in, listening for that tree's theme switch
/// once.
///
/// <para>
/// Skin application used to begin at the chip's <i>own</i> root, so a chip in a pop-over or a
/// satellite window simply never heard an outer app's theme switch, and its
/// <see cref="Microsoft.UI.Xaml.FrameworkElement.ActualTheme"/> stayed wherever it was when first
/// shown. That cannot be fixed by reaching further up: a pop-over and a window's content are not in
/// the app's visual tree at all — their popup/window root is their parent — so no walk crosses that
/// boundary.
/// </para>
/// <para>
/// Membership is kept per root rather than edge-detected — a root is listened to when its first
/// member joins and released only when its last member leaves.
/// </para>
/// </summary>
internal sealed class RootListeners<TRoot, TMember>
    where TRoot : class
    where TMember : class
{
    private readonly Action<TRoot> _listen;
    private readonly Action<TRoot> _stop;
    /// <summary>
    /// Roots are keyed by reference, so two roots that compare equal under their own Equals still
    /// get separate entries and separate listen and stop calls.
    /// </summary>
    private readonly Dictionary<TRoot, List<TMember>> _members =
        new(ReferenceEqualityComparer.Instance);

    public RootListeners(Action<TRoot> listen, Action<TRoot> stop)
    {
        _listen = listen;
        _stop = stop;
    }

    /// <summary>The roots currently holding at least one member.</summary>
    public int Roots => _members.Count;

    /// <summary>
    /// Add <paramref name="member"/> to <paramref name="root"/>, listening for the root's theme
    /// switch if it was the first. A root already live for another member is not listened to again;
    /// one whose last member left and that is joined again is.
    /// </summary>
    public void Join(TRoot root, TMember member)
    {
        // A root without an entry gets its list and exactly one listen call; any later join to the
        // same root finds the entry and never listens again.
        if (!_members.TryGetValue(root, out var members))
        {
            members = [];
            _members[root] = members;
            _listen(root);
        }

        // A duplicate join is ignored, so a single leave always empties that member's place and a
        // repeated join cannot hold the root open.
        if (!members.Contains(member))
            members.Add(member);
    }

    /// <summary>
    /// Remove <paramref name="member"/> from <paramref name="root"/>, releasing the root's theme hook
    /// once its last member has gone. Removing a member that was never joined, or from a root that
    /// holds none, is a no-op — a control may be left twice (a tear-down pass may still be looking
    /// at it, or a chip may be hosted by two views in turn).
    /// </summary>
    public void Leave(TRoot root, TMember member)
    {
        if (!_members.TryGetValue(root, out var members))
            return;

        // A member that was not in the list changes nothing, so a repeated leave can never trigger
        // a second stop for the root.
        if (!members.Remove(member))
            return;

        // The entry is removed before stop runs, so the root counts as gone while the stop
        // callback runs, and a later join listens to it afresh.
        if (members.Count == 0)
        {
            _members.Remove(root);
            _stop(root);
        }
    }

    /// <summary>
    /// The members currently joined to <paramref name="root"/> — a snapshot, which is why this
    /// returns a fixed array rather than the internal roster.
    ///
    /// <para>
    /// When the root repaints, every chip on it can be asked to skin again, each against
    /// <i>that root</i>. It is a snapshot rather than the roster itself because a redo may join or
    /// leave, and that must not be able to mutate the roster under the loop that is performing it.
    /// </para>
    /// </summary>
    public IReadOnlyList<TMember> MembersOf(TRoot root)
        => _members.TryGetValue(root, out var members) ? [.. members] : [];
}
