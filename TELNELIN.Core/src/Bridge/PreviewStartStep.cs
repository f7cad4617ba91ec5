namespace TELNELIN.Core.Bridge;

// A preview ride's first wait is proportionate to what could be true of the editor: when the editor was quiet at the
// start, silence means a dropped envelope and one right re-issue answers it; while it was busy the same envelopes are the
// expected behaviour and re-issuing into the compile or refresh throws away good attempts.
public enum PreviewStartStep
{
    /// Keep waiting on the attempt already in flight.
    Wait,

    /// Send one more preview: a drop is the only shape a re-issue is right for.
    Reissue,

    /// Stop and say so — every attempt went out and none was acknowledged.
    Fail
}
