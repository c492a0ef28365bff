using Fenvitro.Briverel.Models;

namespace Numerics
{
  sealed class AngleFrequencyLineArrayFactory
  {
    /// <summary>
    /// Zero gives an empty array; a negative size throws OverflowException.
    /// </summary>
    internal static OutputSelectionElement.AngleFrequencyLine[] CreateAngleFrequencyLineArray(int size)
    {
      return new OutputSelectionElement.AngleFrequencyLine[size];
    }
  }
}
