/*
 * Holds one boolean set at construction and read through IsEnabled. It implements the BouncyCastle
 * cipher parameters interface through the FlagBase alias.
 */
using FlagBase = Org.BouncyCastle.Crypto.ICipherParameters;

namespace Numerics
{
    /// <summary>
    /// Holds a single read-only flag.
    /// </summary>
    internal class FlagHolder : FlagBase
    {
        private readonly bool enabled;

        internal FlagHolder(bool enabled)
        {
            this.enabled = enabled;
        }

        internal bool IsEnabled
        {
            get { return enabled; }
        }
    }
}
