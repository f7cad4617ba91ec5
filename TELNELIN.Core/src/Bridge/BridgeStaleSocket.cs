/*
 * Immutable value-equality record pairing a non-nullable Guid with a bone path string.
 */
using System;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeStaleSocket(Guid Id, string BonePath);
