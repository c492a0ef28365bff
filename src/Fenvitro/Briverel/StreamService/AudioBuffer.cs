using System;

namespace Fenvitro.Briverel.StreamService
{
    /// <summary>
    /// Class to handle an audio buffer, uses doubles values
    /// </summary>
    public class AudioBuffer
    {
        
        double _gain;

        /// <summary>
        /// gain to apply to the buffer data
        /// </summary>
        public double gain
        {
            get { return _gain; }
            set { _gain = value; }
        }

        double[] _data;

        /// <summary>
        /// buffer data
        /// </summary>
        public double[] data
        {
            get { return _data; }
            set { _data = value; }
        }



        /// <summary>
        /// Constructor, sets unit gain and no data
        /// </summary>
        public AudioBuffer()
        {
            gain = 1.0;
            data = null;
        }
       
        /// <summary>
        /// Scales inputBuffer2 into inputBuffer1's gain and writes the sum to outputBuffer, whose
        /// previous contents and gain are overwritten. Only inputBuffer1 and outputBuffer lengths
        /// are compared, so inputBuffer2 must be at least that long.
        /// </summary>
        public static void AddTwoBuffersAndCopyToDest(AudioBuffer inputBuffer1, AudioBuffer inputBuffer2, AudioBuffer outputBuffer)
        {
            //check that lengths matches
            if (inputBuffer1.data.Length != outputBuffer.data.Length)
            {
                throw new Exception("Error : AddBuffer: input and output buffer length don't match");
            }
            //set the output gain to the first one
            outputBuffer.gain = inputBuffer1.gain;

            int len = inputBuffer1.data.Length;

            double[] dIn1 = inputBuffer1.data;
            double[] dIn2 = inputBuffer2.data;
            double[] dOut = outputBuffer.data;

            // With gains 2.0 and 1.0 the ratio is 0.5, so the stored sum is relative to gain 2.0.
            // A zero gain on inputBuffer1 gives an infinite or NaN ratio.
            double ratio = inputBuffer2.gain / inputBuffer1.gain;

            for (int i = 0; i < len; i++)
            {
                dOut[i] = dIn1[i] + ratio * dIn2[i];
            }

        }

        /// <summary>
        /// adds the input buffer to the output buffer, this function gives more potential optimization
        /// than passing outputBuffer as input buffer as well. 
        /// </summary>
        public static void AddBuffer(AudioBuffer inputBuffer, AudioBuffer outputBuffer)
        {
            //check that lengths matches
            if (inputBuffer.data.Length != outputBuffer.data.Length)
            {
                throw new Exception("Error : AddBuffer: input and output buffer length don't match");
            }

            
            int len = inputBuffer.data.Length;

            double[] dIn1 = inputBuffer.data;
            double[] dOut = outputBuffer.data;

            // The output keeps its own gain and the input is rescaled into it. For example, input
            // gain 0.5 and output gain 2.0 give a ratio of 0.25.
            double ratio = inputBuffer.gain / outputBuffer.gain;

            for (int i = 0; i < len; i++)
            {
                dOut[i] += ratio * dIn1[i];
            }

        }
    }
}
