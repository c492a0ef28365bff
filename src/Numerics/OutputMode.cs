/*
 * Enumerates output placement positions.
 */
using Fenvitro.Briverel.Models;

namespace Numerics
{
  internal enum OutputMode : int
  {
    /// <summary>
    /// The values are powers of two, but there is no Flags attribute, so a combined value prints as
    /// a number.
    /// </summary>
    None = 0,
    Left = 1,
    Right = 2,
    Center = 4,
    Top = 8,
    Bottom = 16,
  }
}
