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
    internal const string c45eaf9a5ab6f054bfe4bd0fb38fd0e73 = "`";

    internal static bool IsNullOrEmpty(string value)
    {
      return value == null || value.Length == 0;
    }

    /// <summary>
    /// Escapes an entry.
    /// </summary>
    internal static string c31a800ce26c2234e5b46d6b1b64bee3b(string value)
    {
      return value.Replace("~", "~-").Replace("`", "~`");
    }

    /// <summary>
    /// Undoes c31a800ce26c2234e5b46d6b1b64bee3b.
    /// </summary>
    internal static string ce998954221af20b3890ba92fbe438f9c(string value)
    {
      return value.Replace("~`", "`").Replace("~-", "~");
    }
  }
}
