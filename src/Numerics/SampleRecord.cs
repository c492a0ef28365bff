/*
 * Defines a sample record with a weight, two nested values and a fixed-size label, laid out for
 * interop.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace Numerics
{
  [StructLayout(LayoutKind.Sequential, Pack=4)]
  internal struct SampleRecord
  {
    /// <summary>
    /// With four-byte packing, this double may sit on a four-byte rather than an eight-byte
    /// boundary.
    /// </summary>
    public double Weight;
    public VersionInfo Origin;
    public StreamOptions Target;
    /// <summary>
    /// The label is marshaled inline as a fixed 64-character buffer, and longer strings are
    /// truncated.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
    public string Label;
  }
}
