/*
 * Provides a single-valued mode enumeration whose only member is zero.
 */
namespace Numerics
{
  internal enum DefaultMode : int
  {
    /// <summary>
    /// Zero also makes this the value of any uninitialized field of this type.
    /// </summary>
    Default = 0,
  }
}
