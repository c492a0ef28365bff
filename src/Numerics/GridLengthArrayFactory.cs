namespace Numerics
{
  sealed class GridLengthArrayFactory
  {
    /// <summary>
    /// Zero gives an empty array; a negative size throws OverflowException.
    /// </summary>
    internal static System.Windows.GridLength[] CreateGridLengthArray(int size)
    {
      return new System.Windows.GridLength[size];
    }
  }
}
