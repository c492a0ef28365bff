/*
 * Reports how many angle frequency lines an array holds, as a native-sized unsigned count.
 */
using System;
using Fenvitro.Briverel.Models;

namespace Numerics
{
  sealed class AngleLineCounter
  {
    internal static nuint CountAngleLines(OutputSelectionElement.AngleFrequencyLine[] lines)
    {
      // Array length is never negative, so the widening conversion cannot overflow; a null array
      // throws instead of returning zero.
      return (nuint) lines.Length;
    }
  }
}
