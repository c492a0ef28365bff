/*
 * Names the two signs of a polarity.
 */
using System.Windows.Forms;

namespace Numerics
{
  internal enum Polarity : int
  {
    /// <summary>
    /// Negative is zero, so it is the value of any unset field of this type.
    /// </summary>
    Negative = 0,
    Positive = 1,
  }
}
