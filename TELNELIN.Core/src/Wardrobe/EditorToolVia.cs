/*
 * Holds two fixed string values, grouped under one static class for shared use.
 */
namespace TELNELIN.Core.Wardrobe;

public static class EditorToolVia
{
    public const string EditorFolder = "editorFolder";
    public const string EditorAssembly = "editorAssembly";
}
