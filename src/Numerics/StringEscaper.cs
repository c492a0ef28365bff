namespace Numerics
{
  /// <summary>
  /// The escaping of StateWriter and SessionStateManager.SplitEntries: each entry ends with the
  /// terminator "`"; inside an entry "~" is written "~-" and "`" is written "~`", so every "`" of
  /// data follows a "~" and no entry ends in "~".
  /// </summary>
  sealed class StringEscaper
  {
    /// <summary>
    /// The entry terminator.
    /// </summary>
    internal const string EntryTerminator = "`";

    internal static bool IsNullOrEmpty(string value)
    {
      return value == null || value.Length == 0;
    }

    /// <summary>
    /// Escapes an entry.
    /// </summary>
    internal static string Escape(string value)
    {
      return value.Replace("~", "~-").Replace("`", "~`");
    }

    /// <summary>
    /// Undoes Escape.
    /// </summary>
    internal static string Unescape(string value)
    {
      return value.Replace("~`", "`").Replace("~-", "~");
    }
  }
}
