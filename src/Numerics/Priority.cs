/*
 * Ranks priority levels from off to high.
 */
namespace Numerics
{
  internal enum Priority : int
  {
    /// <summary>
    /// The values rise with importance, so ordinary integer comparison orders Off below Low below
    /// High.
    /// </summary>
    Off = 0,
    Low = 1,
    High = 2,
  }
}
