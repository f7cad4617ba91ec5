/*
 * Models sockets the user places on existing bones, per-path overrides for standard sockets, and
 * the record of which standard sockets one Add created. Socket and StandardSocketSet clone
 * themselves, copying their vectors and name list so that editing a copy leaves the original
 * unchanged. SocketOverride layers nullable settings over a standard socket, where null keeps the
 * existing value, and offers per-setting Has and Clear keyed by SocketSetting. UnitPathOf maps a
 * socket path back to the path of the unit it sits in.
 */
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>A socket at a position and rotation on a bone already in the avatar.</summary>
public sealed class Socket
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Name { get; set; } = string.Empty;

    public string BonePath { get; set; } = string.Empty;

    public string BoneDisplayName { get; set; } = string.Empty;

    public TransformVector Position { get; set; } = TransformVector.Zero();

    public TransformVector Rotation { get; set; } = TransformVector.Zero();

    public bool Deformation { get; set; } = true;

    public SocketMode Mode { get; set; }

    public bool LegacyCompatible { get; set; } = true;

    public bool MenuToggle { get; set; } = true;

    public string MenuName { get; set; } = string.Empty;

    public bool IncludeInAuto { get; set; } = true;

    public string? IconSourcePath { get; set; }

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Position and Rotation go through Copy, so changing the clone's vectors leaves this socket
    /// unchanged. Id is kept, so the clone still names the same socket.
    /// </summary>
    public Socket Clone() => new()
    {
        Id = Id,
        Name = Name,
        BonePath = BonePath,
        BoneDisplayName = BoneDisplayName,
        Position = Position.Copy(),
        Rotation = Rotation.Copy(),
        Deformation = Deformation,
        Mode = Mode,
        LegacyCompatible = LegacyCompatible,
        MenuToggle = MenuToggle,
        MenuName = MenuName,
        IncludeInAuto = IncludeInAuto,
        IconSourcePath = IconSourcePath,
        CreatedAt = CreatedAt,
        UpdatedAt = UpdatedAt,
    };
}

/// <summary>The user's edits to one standard socket, found by its path; a null field keeps what is there.</summary>
public sealed class SocketOverride
{
    /// <summary>
    /// Backing field for Path. The setter turns null into empty, so Path is never null, even when
    /// deserialised JSON sets it to null.
    /// </summary>
    private string path = string.Empty;

    public Guid Id { get; set; } = Guid.NewGuid();

    public string Path
    {
        get => path;
        set => path = value ?? string.Empty;
    }

    /// <summary>
    /// Counts in HasAnyField only when true, while the other fields count once they hold any value.
    /// It has no case in Has or Clear.
    /// </summary>
    public bool? Removed { get; set; }
    public bool? Deformation { get; set; }

    public SocketMode? Mode { get; set; }

    public bool? LegacyCompatible { get; set; }

    public bool? MenuToggle { get; set; }

    public string? MenuName { get; set; }

    public bool? IncludeInAuto { get; set; }

    public string? IconSourcePath { get; set; }

    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// For example, Removed set to false with every other field null gives false, so that override
    /// sets nothing.
    /// </summary>
    public bool HasAnyField() => Removed is true || Deformation is not null || Mode is not null || LegacyCompatible is not null || MenuToggle is not null || MenuName is not null || IncludeInAuto is not null || IconSourcePath is not null;

    /// <summary>Whether this layer sets <paramref name="setting"/>.</summary>
    public bool Has(SocketSetting setting) => setting switch
    {
        SocketSetting.Deformation => Deformation is not null,
        SocketSetting.Mode => Mode is not null,
        SocketSetting.LegacyCompatible => LegacyCompatible is not null,
        SocketSetting.MenuToggle => MenuToggle is not null,
        SocketSetting.MenuName => MenuName is not null,
        SocketSetting.IncludeInAuto => IncludeInAuto is not null,
        SocketSetting.Icon => IconSourcePath is not null,
        _ => false,
    };

    /// <summary>Takes one setting back off the override.</summary>
    public void Clear(SocketSetting setting)
    {
        // A setting with no case here, which Has reports as unset, is left as it is. Removed is
        // never cleared by this method.
        switch (setting)
        {
            case SocketSetting.Deformation: Deformation = null; break;
            case SocketSetting.Mode: Mode = null; break;
            case SocketSetting.LegacyCompatible: LegacyCompatible = null; break;
            case SocketSetting.MenuToggle: MenuToggle = null; break;
            case SocketSetting.MenuName: MenuName = null; break;
            case SocketSetting.IncludeInAuto: IncludeInAuto = null; break;
            case SocketSetting.Icon: IconSourcePath = null; break;
        }
    }
}

/// <summary>The standard sockets one Add created.</summary>
public sealed class StandardSocketSet
{
    public IList<string> Names { get; set; } = [];

    /// <summary>The path of the unit a socket belongs to: the socket path with its "/name Socket" ending trimmed when the parent bears that name; otherwise the socket path itself.</summary>
    public static string UnitPathOf(string name, string socketPath)
    {
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(socketPath);
        var suffix = "/" + name + " Socket";
        // The ordinal comparison means the name's case must match exactly.
        if (!socketPath.EndsWith(suffix, StringComparison.Ordinal))
        {
            return socketPath;
        }
        // For example, name X and path Body/X/X Socket: the suffix /X Socket is cut, leaving
        // Body/X, whose last segment is X, so Body/X is returned. For Body/Y/X Socket the last
        // segment is Y, so the socket path comes back unchanged.
        var unitPath = socketPath[..^suffix.Length];
        var slash = unitPath.LastIndexOf('/');
        // A unit path with no slash is taken whole as the unit name.
        var unitName = slash < 0 ? unitPath : unitPath[(slash + 1)..];
        return string.Equals(unitName, name, StringComparison.Ordinal) ? unitPath : socketPath;
    }

    public string Version { get; set; } = string.Empty;
    public bool SoundEffects { get; set; }

    public string? BodyMeshPath { get; set; }

    public string? HeadMeshPath { get; set; }

    public string? BlowjobBlendshape { get; set; }

    public string? PussyBlendshape { get; set; }

    public string? AnalBlendshape { get; set; }

    public DateTimeOffset AddedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// A fixed, ordered list of twelve standard socket names, shared by every instance.
    /// </summary>
    public static readonly IReadOnlyList<string> AllNames =
    [
        "Blowjob",
        "Handjob Left",
        "Handjob Right",
        "Double Handjob",
        "Pussy",
        "Anal",
        "Titjob",
        "Assjob",
        "Thighjob",
        "Footjob",
        "Steppies Left",
        "Steppies Right",
    ];

    /// <summary>
    /// Names is copied into a new list, so adding or removing a name on the clone leaves this set's
    /// list unchanged.
    /// </summary>
    public StandardSocketSet Clone() => new()
    {
        Names = [.. Names],
        Version = Version,
        SoundEffects = SoundEffects,
        BodyMeshPath = BodyMeshPath,
        HeadMeshPath = HeadMeshPath,
        BlowjobBlendshape = BlowjobBlendshape,
        PussyBlendshape = PussyBlendshape,
        AnalBlendshape = AnalBlendshape,
        AddedAt = AddedAt,
    };
}
