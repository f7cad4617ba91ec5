/*
 * Two choices when a transform read meets a busy editor: keep waiting or give up.
 */
namespace TELNELIN.Core.Customization;

public enum TransformBusyReadStep
{
    KeepWaiting,
    GiveUp
}
