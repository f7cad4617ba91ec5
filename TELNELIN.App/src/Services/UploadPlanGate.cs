using TELNELIN.Core.Upload;

namespace TELNELIN.App.Services;

/// <summary>
/// Which plan the attest step's running sentence was composed from, and whether the person agreed to
/// that exact thing - the gate that keeps the button honest about what it submits.
/// </summary>
internal sealed class UploadPlanGate
{
    /// <summary>
    /// Bumped on every attempt, so a read racing a later read, or one finishing after its step has
    /// already gone, lands nothing.
    /// </summary>
    private int _read;

    /// <summary>
    /// The plan the attest step's running sentence was composed from, and so the only one an
    /// agreement may submit. Null while that read is in flight and after it fails.
    /// </summary>
    public UploadPlan? Shown { get; private set; }

    /// <summary>
    /// Whether the recorded agreement is the details-only one, independent of the Rebuild checkbox's
    /// live state afterward.
    /// </summary>
    public bool AgreedDetailsOnly { get; private set; }

    /// <summary>
    /// Stamps one plan read to land, clearing the last one.
    /// </summary>
    /// <returns>The number <see cref="Land"/> is later answered with.</returns>
    public int BeginRead()
    {
        Shown = null;
        // Clearing Shown first means the sentence from an older plan can't be agreed to while the
        // new read is running.
        return ++_read;
    }

    /// <summary>
    /// Discards the read in flight.
    /// </summary>
    public void Forget()
    {
        // Raising the counter without handing it out makes every read already begun fail the
        // equality check in Land.
        _read++;
        Shown = null;
    }

    /// <summary>
    /// Lands a finished read.
    /// </summary>
    /// <param name="onAttestStep">Whether the consent step is still on screen: a read that outlived it must not climb to it.</param>
    /// <param name="agreeInFlight">An agreement is being written - landing under it would show an old read's plan while the new one's scope is submitted.</param>
    /// <returns>
    /// <see langword="true"/> when the plan landed and the sentence should rise.
    /// </returns>
    public bool Land(int read, UploadPlan plan, bool onAttestStep, bool agreeInFlight)
    {
        ArgumentNullException.ThrowIfNull(plan);
        // A read lands only if it is the latest one begun, the consent step is still open and no
        // agreement is being written.
        if (read != _read || !onAttestStep || agreeInFlight)
        {
            return false;
        }
        Shown = plan;
        return true;
    }

    /// <summary>
    /// Records an agreement with <see cref="Shown"/>'s sentence and discards any read still in flight.
    /// </summary>
    /// <param name="rebuildTicked">
    /// The Rebuild checkbox, read once.
    /// </param>
    /// <returns>Whether the recorded agreement is the Details-only one.</returns>
    public bool Agree(bool rebuildTicked)
    {
        // Agreeing makes any read still in flight stale, so the plan agreed to can't be swapped
        // underneath the agreement.
        _read++;
        // The details-only verdict is fixed here from Shown and the checkbox as read now, so
        // changing the checkbox afterward does not change what was agreed.
        AgreedDetailsOnly = UploadPlanner.RunsDetailsOnly(Shown, rebuildTicked);
        return AgreedDetailsOnly;
    }
}
