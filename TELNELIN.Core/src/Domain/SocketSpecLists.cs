using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>Domain sockets to bridge wire specs — the shared uncomposed-socket serialization the apply and verify paths reuse instead of re-deriving.</summary>
public static class SocketSpecLists
{
    /// <summary>
    /// Bridging the project's sockets to the wire.
    /// <paramref name="iconPaths"/> (keyed by <see cref="Socket.Id"/>) rides each socket's spec as <see cref="BridgeSocketSpec.IconPath"/>,
    /// absent for sockets with no entry.
    /// </summary>
    public static List<BridgeSocketSpec> Build(
        IEnumerable<Socket> sockets,
        IReadOnlyDictionary<Guid, string>? iconPaths = null) =>
        sockets.Select(s =>
            new BridgeSocketSpec(
                s.Id,
                s.Name,
                s.BonePath,
                ToBridge(s.Position),
                ToBridge(s.Rotation),
                s.Deformation,
                ToBridge(s.Mode),
                s.LegacyCompatible,
                s.MenuToggle,
                s.MenuName,
                s.IncludeInAuto,
                iconPaths != null && iconPaths.TryGetValue(s.Id, out string? icon) ? icon : null)
        ).ToList();

    /// <summary>The scene path the bridge creates this socket's GameObject at — the socket's bone parent, then its object name. Apply and verify resolve scene objects through it.</summary>
    public static string ScenePath(Socket socket) =>
        ScenePathSegments.Child(socket.BonePath, BridgeSocketNames.ObjectName(socket.Name));

    /// <summary>Domain socket mode to its bridge wire mirror — the two enums stay separate so the bridge contract owes the domain layer nothing.</summary>
    internal static BridgeSocketMode ToBridge(SocketMode mode) => mode switch
    {
        SocketMode.Hole => BridgeSocketMode.Hole,
        SocketMode.Ring => BridgeSocketMode.Ring,
        SocketMode.RingOneWay => BridgeSocketMode.RingOneWay,
        _ => BridgeSocketMode.Auto,
    };

    /// <summary>
    /// Copies the three components straight across; no unit or axis conversion happens here.
    /// </summary>
    private static BridgeVector3 ToBridge(TransformVector vector) => new(vector.X, vector.Y, vector.Z);
}
