/*
 * Enumerates filter categories numbered from zero upward.
 */
using System.Windows.Forms;

namespace Numerics
{
  internal enum FilterKind : int
  {
    /// <summary>
    /// None is zero, so an unset field of this type reads as None.
    /// </summary>
    None = 0,
    Primary = 1,
    Secondary = 2,
    Tertiary = 3,
  }
}
