namespace Numerics
{
  sealed class ArrayFactory
  {
    /// <summary>
    /// Zero gives an empty array; a negative size throws OverflowException.
    /// </summary>
    internal static string[] CreateStringArray(int size)
    {
      return new string[size];
    }
  }
}
