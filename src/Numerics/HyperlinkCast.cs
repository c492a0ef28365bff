/*
 * Converts an arbitrary object to a WPF Hyperlink.
 */
using System.Windows.Documents;

namespace Numerics
{
  sealed class HyperlinkCast
  {
    internal static Hyperlink ToHyperlink(object value)
    {
      // A null value passes through; any other type throws InvalidCastException.
      return (Hyperlink) value;
    }
  }
}
