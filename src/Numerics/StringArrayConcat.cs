namespace Numerics
{
  sealed class StringArrayConcat
  {
    /// <summary>
    /// Joins the parts in order with no separator; null parts count as empty.
    /// </summary>
    internal static string Concat(string[] parts)
    {
      return string.Concat(parts);
    }
  }
}
