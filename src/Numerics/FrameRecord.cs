/*
 * Defines a frame description with dimensions and two embedded records, laid out for native
 * interop.
 */
using System.Runtime.InteropServices;
using System.Windows.Ink;

namespace Numerics
{
  /// <summary>
  /// Fields stay in declaration order with alignment capped at four bytes, so native code must use
  /// the same packing.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack=4)]
  internal struct FrameRecord
  {
    public int Width;
    public int Height;
    public int Depth;
    public int Stride;
    /// <summary>
    /// Header and Record are stored inline as nested values, not as references.
    /// </summary>
    public DriverInfo Header;
    public SampleRecord Record;
  }
}
