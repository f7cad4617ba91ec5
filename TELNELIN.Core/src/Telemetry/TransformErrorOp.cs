using System.Collections.Generic;

namespace TELNELIN.Core.Telemetry
{
    /// <summary>
    /// What a transform failure was doing when it stopped, for the failure's own durable record:
    /// the same operation token the unexpected-error popup shows the user, so the journal line
    /// and the crash report file under one word.
    /// </summary>
    public static class TransformErrorOp
    {
        public const string RigRead = "rigRead";

        public const string ObjectRead = "objectRead";

        public const string Drain = "drain";

        public const string Convert = "convert";

        public const string Edit = "edit";

        public const string Reset = "reset";

        public const string Attach = "attach";

        public const string Anchor = "anchor";

        public const string Sockets = "sockets";

        public const string Plugs = "plugs";

        public const string Lollipop = "lollipop";

        /// <summary>
        /// Ordinal comparison, so a token matches only in this exact case.
        /// </summary>
        public static IReadOnlySet<string> All { get; } = new HashSet<string>(System.StringComparer.Ordinal)
        {
            RigRead, ObjectRead, Drain, Convert, Edit, Reset,
            Attach, Anchor, Sockets, Plugs, Lollipop,
        };
    }
}
