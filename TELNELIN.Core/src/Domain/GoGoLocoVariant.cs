/*
 * Variant passed to SetGoGoLocoAsync: none, all, or beyond.
 */
namespace TELNELIN.Core.Domain;

public enum GoGoLocoVariant
{
    None,

    All,

    Beyond
}
