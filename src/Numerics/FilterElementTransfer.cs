using Fenvitro.Briverel.Models;


namespace Numerics
{
    /// <summary>
    /// ITransfer of a filter followed by a measured response, such as a routed output through
    /// its measured speaker
    /// </summary>
    sealed class FilterElementTransfer : ITransfer
    {
        private ITransfer A;
        private FrequencyResponseFile B;


        /// <summary>
        /// Chains a filter and a measured response: amplitudes are multiplied and phases added.
        /// </summary>
        /// <param name="filter">Filter</param>
        /// <param name="response">Measured response</param>
        public FilterElementTransfer(ITransfer filter, FrequencyResponseFile response)
        {
            A = filter;
            B = response;
        }

        public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfer)
        {
            PolarComplex[] A_transfer;
            A.getTransfertFunction(frequencies, out A_transfer);
            PolarComplex[] B_transfer;
            B.getTransfertFunction(frequencies, out B_transfer);

            // A new array, since A may be a CachedTransfer that hands out its own.
            transfer = new PolarComplex[frequencies.Length];

            // The filter's phase is unwrapped as CombinedTransfer does: diff gathers ±360 so each
            // of its points differs from the already unwrapped previous one by at most 180, e.g.
            // 170 then -170 become 170 then 190. The response's phase is continuous already (a
            // delay gives a linear phase that may step by more than 180 between two points), so
            // it is added as it is. Group delay differentiates the sum.
            double diff = 0;
            double previous = 0;
            for (int i = 0; i < frequencies.Length; i++)
            {
                double A_phase = A_transfer[i].phase + diff;
                if (i > 0)
                {
                    if (A_phase - previous > 180)
                    {
                        diff -= 360;
                        A_phase -= 360;
                    }
                    else if (A_phase - previous < -180)
                    {
                        diff += 360;
                        A_phase += 360;
                    }
                }
                previous = A_phase;

                transfer[i].amplitude = A_transfer[i].amplitude * B_transfer[i].amplitude;
                transfer[i].phase = A_phase + B_transfer[i].phase;
            }
        }
    }
}
