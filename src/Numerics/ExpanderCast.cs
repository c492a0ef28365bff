/*
 * Converts an arbitrary object to a WPF Expander.
 */
using System.Windows.Controls;

namespace Numerics
{
  sealed class ExpanderCast
  {
    internal static Expander ToExpander(object value)
    {
      // A null value passes through; any other type throws InvalidCastException.
      return (Expander) value;
    }
  }
}
