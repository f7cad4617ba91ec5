namespace TELNELIN.Core.Bridge;

// Where Unity says it is spending this launch. The five values mirror Unity's own EditorLifecycleStage,
// minus `Ready`, which only ever applies to a project that was already open.
public enum EditorStartupPhase
{
    /// <summary>
    /// Declaration order follows the launch sequence from process start to project open; code
    /// comparing these by order depends on it.
    /// </summary>
    Launching,
    ResolvingPackages,
    ImportingAssets,
    CompilingScripts,
    CompilingShaders,
    OpeningProject
}
