/*
 * Store an asset came from, with Unknown as the zero default.
 */
using System.Text.Json.Serialization;

namespace TELNELIN.Core.Domain;

public enum AssetStore
{
    Unknown,
    Booth,
    Jinxxy,
    Gumroad,
    Local,
    Payhip,
    Sellfy
}
