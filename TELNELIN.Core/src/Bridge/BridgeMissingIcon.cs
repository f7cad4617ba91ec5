/*
 * Immutable value-equality record holding an optional Guid, a path and an icon path.
 */
using System;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeMissingIcon(Guid? Id, string Path, string IconPath);
