using System.Numerics;
using Fenvitro.Briverel.Models;



namespace Numerics
{
    /// <summary>
    /// Caches the transfer function of another ITransfer
    /// </summary>
    sealed class CachedTransfer : ITransfer
    {
        private ITransfer A;
        private PolarComplex[] A_transfer;     // cache for optimum resource utilisation


        /// <summary>
        /// Cached version of a transfer function, 
        /// this is usefull for 
        /// combined measurements when all frequencies are the same
        /// during all measurements
        /// </summary>
        /// <param name="a">Transfer function to cache</param>
        public CachedTransfer(ITransfer a)
        {
            A = a;
            A_transfer = null;
        }

        public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfer)
        {
            // The first call fills the cache. Later calls return that same array whatever
            // frequencies they pass, so callers must use one frequency set throughout.
            if (A_transfer == null)
            {
                A.getTransfertFunction(frequencies, out A_transfer);
            }
            // Callers receive the cached array itself, so writing to its elements alters what
            // every later call returns.
            transfer = A_transfer;
        }
    }
}
