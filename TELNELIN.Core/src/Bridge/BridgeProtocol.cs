/*
 * Immutable records for a body material, a setup request and a reported state, where the request
 * and the state both embed the body record and a colors record.
 */
using System.Text.Json.Serialization;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeLollipopBody(
    string Path,
    int MaterialIndex,
    string? MaterialName = null,
    string? Shader = null);

/// <summary>
/// Mode is an unchecked string; the constants below give its two named values.
/// </summary>
public sealed record BridgeLollipopSetupRequest(
    string Mode,
    BridgeLollipopColors? Colors = null,
    BridgeLollipopBody? Body = null,
    bool Preview = false)
{
    public const string ModeEasy = "easy";

    public const string ModeGeneric = "generic";
}

/// <summary>
/// Only BodyFallback has a default of null, so every other member must be supplied.
/// </summary>
public sealed record BridgeLollipopState(
    string Path,
    bool Available,
    string? Version,
    bool Configurator,
    string? Variant,
    bool Specific,
    bool Applied,
    bool Previewing,
    bool PoiyomiBody,
    string? BodyReason,
    BridgeLollipopBody? Body,
    string? TexturePath,
    string? MaterialPath,
    string? MeshPath,
    BridgeLollipopColors? Colors,
    string? BodyFallback = null);
