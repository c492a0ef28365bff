/*
 * Allocates a new byte buffer of a requested size.
 */
namespace Numerics
{
  sealed class ByteArrayFactory
  {
    internal static byte[] CreateBytes(int size)
    {
      // The buffer starts zero-filled; zero gives an empty array, and a negative size throws
      // OverflowException.
      return new byte[size];
    }
  }
}
