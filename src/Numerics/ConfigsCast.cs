/*
 * Converts an arbitrary object to a Configs instance.
 */
using Fenvitro.Briverel.Models;

namespace Numerics
{
  sealed class ConfigsCast
  {
    internal static Configs ToConfigs(object value)
    {
      // A null value passes through; a value of any other type throws InvalidCastException.
      return (Configs) value;
    }
  }
}
