/*
 * Converts an arbitrary object to a SettingsWindow.
 */
namespace Numerics
{
  sealed class SettingsWindowCast
  {
    internal static SettingsWindow ToSettingsWindow(object value)
    {
      // A null value passes through; any other type throws InvalidCastException.
      return (SettingsWindow) value;
    }
  }
}
