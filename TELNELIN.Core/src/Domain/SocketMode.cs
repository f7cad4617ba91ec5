/*
 * Socket modes: auto, hole, ring, or one-way ring.
 */
namespace TELNELIN.Core.Domain;

public enum SocketMode
{
    Auto,
    Hole,
    Ring,
    RingOneWay
}
