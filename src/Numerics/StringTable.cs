using System;

namespace Numerics
{
  /// <summary>
  /// Stand-in: the program's hidden string table is not part of this source. This class decodes
  /// nothing; every read throws an InvalidOperationException naming the missing table.
  /// </summary>
  internal static class StringTable
  {
    internal static string ReadString(int index)
    {
      throw new InvalidOperationException("The hidden string table is missing from this build; string " + index + " cannot be read.");
    }
  }
}
