/*
 * Converts an arbitrary object to a WPF ComboBox.
 */
using System.Windows.Controls;

namespace Numerics
{
  sealed class ComboBoxCast
  {
    internal static ComboBox ToComboBox(object value)
    {
      // A hard cast: a null value passes through, and any other type throws InvalidCastException.
      return (ComboBox) value;
    }
  }
}
