using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

public static class SocketWeightPresets
{
    public const double MinWeight = 0.25;
    public const double NeutralWeight = 1.0;
    public const double MaxWeight = 4.0;
    public const double OwnedWeight = 2.0;

    // The paths TELNELIN mints for ITS OWN sockets. Overweight by default, so
    // TELNELIN-authored attachment math is not lost to the source armature.
    public static string OwnedSocketPath(Socket socket)
    {
        ArgumentNullException.ThrowIfNull(socket);
        // An empty bone path gives a root-level path such as "TELNELIN Socket: Hand", with no leading
        // slash.
        return socket.BonePath.Length == 0
            ? "TELNELIN Socket: " + socket.Name
            : socket.BonePath + "/TELNELIN Socket: " + socket.Name;
    }

    // One entry list holds the clamped values, so the applied values and the
    // reported values cannot drift.
    public static IReadOnlyList<BridgeSocketWeight>? ToWeightEntries(
        IEnumerable<SocketWeight> weights, IEnumerable<Socket>? ownedSockets = null)
    {
        List<BridgeSocketWeight>? entries = null;
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // A null sequence is treated as empty; with nothing to apply, the result is null rather
        // than an empty list.
        foreach (SocketWeight weight in weights ?? [])
        {
            if (weight is null || string.IsNullOrWhiteSpace(weight.Path) || double.IsNaN(weight.Weight))
                continue;
            // Duplicates are dropped before clamping, so the first entry at a path wins even if it
            // clamps to neutral and is omitted.
            if (!seen.Add(weight.Path))
                continue;

            // Values outside the range are clamped first, so 10 becomes 4.0 and 0.1 becomes 0.25;
            // only a weight that ends up exactly 1.0 is dropped.
            double value = Math.Clamp(weight.Weight, MinWeight, MaxWeight);
            if (value == NeutralWeight)
                continue;
            (entries ??= []).Add(new BridgeSocketWeight(weight.Path, value));
        }

        // Selection wins over ownership: a user-authored weight is the stronger
        // claim, and the `seen` set makes the first entry at a path authoritative.
        foreach (Socket socket in ownedSockets ?? [])
        {
            if (socket is null || string.IsNullOrWhiteSpace(socket.Name))
                continue;
            string path = OwnedSocketPath(socket);
            // A user weight at this path, including a neutral one that was dropped, suppresses the
            // owned 2.0 weight.
            if (!seen.Add(path))
                continue;
            (entries ??= []).Add(new BridgeSocketWeight(path, OwnedWeight));
        }
        return entries;
    }
}
