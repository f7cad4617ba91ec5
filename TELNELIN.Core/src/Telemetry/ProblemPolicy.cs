/*
 * Turns a problem-report mode and the crash-upload setting into a send-or-drop decision, where an
 * explicit mode overrides the setting.
 */
namespace TELNELIN.Core.Telemetry
{
    public static class ProblemPolicy
    {
        public static ProblemDecision Decide(ProblemReportMode mode, bool crashUploadEnabled)
        {
            // Any mode other than Always or Never follows the crash-upload setting, so uploads off
            // gives Drop.
            return mode switch
            {
                ProblemReportMode.Always => ProblemDecision.Send,
                ProblemReportMode.Never => ProblemDecision.Drop,
                _ => crashUploadEnabled ? ProblemDecision.Send : ProblemDecision.Drop
            };
        }
    }
}
