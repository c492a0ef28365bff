/*
 * Names a travel direction as a signed unit value.
 */
namespace Numerics
{
  internal enum Direction : int
  {
    /// <summary>
    /// Forward and Backward are opposite signs, so casting to int gives a step of +1 or -1.
    /// </summary>
    Forward = 1,
    Backward = -1,
  }
}
