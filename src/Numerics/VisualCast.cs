/*
 * Tries to view an arbitrary object as a WPF Visual.
 */
using System.Windows.Media;

namespace Numerics
{
  sealed class VisualCast
  {
    internal static Visual AsVisual(object value)
    {
      // A mismatched type yields null rather than throwing, so callers must check the result.
      return value as Visual;
    }
  }
}
