/*
 * Tries to view an arbitrary object as a WPF FrameworkElement.
 */
using System.Windows;

namespace Numerics
{
  sealed class FrameworkElementCast
  {
    internal static FrameworkElement AsFrameworkElement(object value)
    {
      // Unlike a hard cast, a mismatched type yields null, so callers must check the result.
      return value as FrameworkElement;
    }
  }
}
