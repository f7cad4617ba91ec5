// Part of the XamlFirstPass stand-in (see XamlFirstPassGenerator.cs): lets netstandard2.0 compile records.
namespace System.Runtime.CompilerServices;

internal static class IsExternalInit { }
