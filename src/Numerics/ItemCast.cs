namespace Numerics
{
  sealed class ItemCast
  {
    /// <summary>
    /// A hard cast to SettingsWindow; a value of another type throws InvalidCastException.
    /// </summary>
    internal static SettingsWindow ToItem(object value)
    {
      return (SettingsWindow) value;
    }
  }
}
