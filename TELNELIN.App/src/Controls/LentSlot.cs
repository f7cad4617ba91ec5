namespace TELNELIN.App.Controls;

/// <summary>
/// One dependency-property slot a host <i>owns</i> but momentarily <i>lends</i> to a
/// wrapped child: remember what was there, put our value in, and on return decide.
/// <para>
/// The decision is the whole point. A plain "restore what I found" strands the lender
/// the moment its owner re-binds *while the child wears the loan* — the owner's refresh
/// writes into the child, the child changes nothing, so the child's change event never
/// fires and the slot stays the child's forever. The class then believes it lent a slot
/// it no longer holds, nothing ever puts the value back, and the event never wires.
/// </para>
/// <para>
/// Nor is an unconditional "mine now" the answer: <i>programmatically</i> setting a
/// binding expression's target value does not detach the binding, so a child whose
/// illustration or value is bound stays bound underneath our loan, and an unconditional
/// return would pin the host to the first thing it ever lent. Hence <see cref="OwnerWrote"/>:
/// a write that is not ours is the owner/binding having spoken, overwrites this lent value,
/// and reports that it did.
/// </para>
/// </summary>
internal sealed class LentSlot
{
    /// <summary>What the slot holds right now.</summary>
    public enum Kind
    {
        /// <summary>Not lent — the host simply sees its own value.</summary>
        None = 0,
        /// <summary>Lent a plain value; <see cref="Return"/> puts back what was saved.</summary>
        Value = 2,
        /// <summary>Lent while the child held a binding; <see cref="Return"/> puts back just the expression.</summary>
        Binding = 3,
        /// <summary>Lent while the child had no value and no binding; <see cref="Return"/> puts back the sentinel.</summary>
        Unset = 1,
    }

    /// <summary>What the slot holds right now. Read straight back onto a dependency object on return.</summary>
    public Kind Held { get; private set; }

    /// <summary>For <see cref="Kind.Value"/>/<see cref="Kind.Binding"/>: the expression or value to put back.</summary>
    public object? Saved { get; private set; }

    /// <summary>Whether we have lent anything out.</summary>
    public bool IsLent => Held != Kind.None;

    /// <summary>
    /// Lend the slot out. <paramref name="binding"/> is a caller's own read of the slot's
    /// *binding* — not <c>ReadLocalValue</c>, which answers a <c>DeferredExpression</c>
    /// rather than the binding expression, so a lender reading the slot that way would put
    /// the deferred marker back later instead of this binding. <paramref name="local"/>
    /// and <paramref name="unset"/> are the slot's own <c>ReadLocalValue</c> and the
    /// property's sentinel, giving the true detach on return.
    /// </summary>
    public void Lend(object? binding, object? local, object unset)
    {
        // A second lend while one is outstanding is ignored, so the first saved state survives;
        // otherwise the loan's own value would be saved and put back as if it were the original.
        if (IsLent)
            return;
        (Held, Saved) = binding is not null
            ? (Kind.Binding, (object?)binding)
            : local == unset ? (Kind.Unset, null) : (Kind.Value, local);
    }

    /// <summary>
    /// The owner wrote this slot while we were lending, and the write was not ours. Adopt
    /// the host's value as what to put back (a saved binding is kept), so the value returns edited rather than lost.
    /// Returns false when the write <i>was</i> ours (or nothing was lent), so the caller
    /// knows whether this was the owner speaking.
    /// </summary>
    public bool OwnerWrote(object? value, object? ours)
    {
        // A write equal to the lent value is taken as our own echo and does not replace what is
        // saved.
        if (!IsLent || Equals(value, ours))
            return false;
        if (Held != Kind.Binding)
            (Held, Saved) = (Kind.Value, value);
        return true;
    }

    /// <summary>
    /// Take back what was lent — <i>and stop lending</i>. Returns the held kind and saved
    /// value for the caller to restore onto the slot; the caller decides how, because a
    /// binding expression has to be put back through <c>SetBinding</c>, not set.
    /// </summary>
    public (Kind Held, object? Saved) Return()
    {
        // The state is read before it is reset, so the caller receives what was held and the slot
        // is already back to None.
        var back = (Held, Saved);
        (Held, Saved) = (Kind.None, null);
        return back;
    }
}
