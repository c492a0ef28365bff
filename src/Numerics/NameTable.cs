/*
 * Holds one process-wide array of name strings.
 */
namespace Numerics
{
  sealed class NameTable
  {
    /// <summary>
    /// It is static and null until assigned, so every reader shares whatever array was last stored.
    /// </summary>
    internal static string[] Entries;
  }
}
