/*
 * Implements a second-order IIR (biquad) audio filter that processes fixed-size sample buffers,
 * reports its frequency response and computes its own coefficients from design parameters. Every
 * design method ends in setBiquadFilter, which divides by a0 and stores five normalized
 * coefficients. While the filter state is Running, setBiquadFilter also fills 32-entry ramp
 * tables, so RT_ProcessBuffer moves from the old coefficients to the new ones one step per sample.
 * RT_ProcessBuffer keeps two state values across buffers and computes only on the first successful
 * call after RT_ResetOutputBuffers. getTransfertFunction evaluates the same stored coefficients,
 * and IsDirty forwards change notices to subscribers and to parent filters.
 */
using Fenvitro.Briverel.StreamService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Numerics;
using Fenvitro.Briverel.Models;
using System.Xml.Serialization;

namespace Numerics
{
    /// <summary>
    /// The coefficients realize y[n] = b0 x[n] + b1 x[n-1] + b2 x[n-2] - a1 y[n-1] - a2 y[n-2],
    /// with a0 already divided out. The default values make the filter an identity.
    /// </summary>
    sealed class BiquadFilter : IFilter, ITransfer
    {
        #region "Private Attributes"
        /// <summary>
        /// This is the number of coefficient sets in a change ramp. Index 31 holds the set one step
        /// from the old coefficients and index 0 holds the new ones, so a change settles over 32
        /// samples.
        /// </summary>
        private const int PROCESS_COEF_COUNT = 32;

        /// <summary>
        /// These are normalized values, with a0 divided out. Processing, the transfer function and
        /// the ramp start point all read them.
        /// </summary>
        private double my_a1, my_a2;
        private double my_b0, my_b1, my_b2;

        //process
        private double[] process_a1 = new double[PROCESS_COEF_COUNT];
        /// <summary>
        /// setBiquadFilter fills these ramp tables while Running. Entry i holds new -
        /// i*(new-old)/32, and processing reads them from processCoefIndex downwards.
        /// </summary>
        private double[] process_a2 = new double[PROCESS_COEF_COUNT];
        private double[] process_b0 = new double[PROCESS_COEF_COUNT];
        private double[] process_b1 = new double[PROCESS_COEF_COUNT];
        private double[] process_b2 = new double[PROCESS_COEF_COUNT];

        /// <summary>
        /// This is the state of the transposed direct form II. x0 is added to the next sample's
        /// output and x1 feeds the next sample's x0. Both are reset to zero on null input and on
        /// entering Running.
        /// </summary>
        private double x0;
        private double x1;
        /// <summary>
        /// A nonzero value means RT_ProcessBuffer takes its coefficients from the ramp tables at
        /// this index. Processing decrements it once per sample down to 0, where it stays.
        /// </summary>
        private int processCoefIndex;
        /// <summary>
        /// This output storage is reused every cycle. Its data array is replaced each time
        /// bufferSize is set, so earlier references to the old array no longer receive output.
        /// </summary>
        private AudioBuffer my_localOutputBuffer;
        /// <summary>
        /// This is what RT_ProcessBuffer hands out for the current cycle: the input buffer itself
        /// on bypass, the local buffer after filtering, or null.
        /// </summary>
        private AudioBuffer my_outputBufferRef;
        private bool outputIsProcessed;

        //observer
        private List<IFilter> my_parents = new List<IFilter>();
        public event EventHandler OnIsDirty;

        //business
        private int my_bufferSize;
        /// <summary>
        /// setBiquadFilter compares this with Running to choose between a ramped and an immediate
        /// coefficient update. It is written only through the state setter.
        /// </summary>
        private FilterState.State my_state;
        #endregion

        /// <summary>
        /// The filter starts as an identity (b0 = 1, all others 0), which RT_ProcessBuffer
        /// recognizes and bypasses.
        /// </summary>
        public BiquadFilter()
   	    {
		    my_a1 = 0;
		    my_a2 = 0;
		    my_b0 = 1;
		    my_b1 = 0;
		    my_b2 = 0;
		    processCoefIndex = 0;
            my_localOutputBuffer = new AudioBuffer();
            my_outputBufferRef = null;
            outputIsProcessed = false;
	    }

        #region "Properties"
        /// <summary>
        /// These setters write straight to the fields, with no ramp, lock or dirty notice. Only
        /// setBiquadFilter builds a ramp.
        /// </summary>
        public double FeedbackA1
        {
            get { return my_a1; }
            set { my_a1 = value; }
        }

        public double FeedbackA2
        {
            get { return my_a2; }
            set { my_a2 = value; }
        }

        public double FeedforwardB0
        {
            get { return my_b0; }
            set { my_b0 = value; }
        }

        public double FeedforwardB1
        {
            get { return my_b1; }
            set { my_b1 = value; }
        }

        public double FeedforwardB2
        {
            get { return my_b2; }
            set { my_b2 = value; }
        }

        /// <summary>
        /// The list instance is fixed and the private setter ignores assignments, so parents are
        /// added or removed through the returned list. XmlIgnore keeps it out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public List<IFilter> parents
        {
            get { return my_parents; }

            private set
            {
                // do nothing
            }
        }

        /// <summary>
        /// When non-null, setBiquadFilter holds this monitor while it rewrites the coefficients and
        /// ramp tables during Running.
        /// </summary>
        [XmlIgnore]
        public LockObject lockObject
        {
            get;
            set;
        }

        /// <summary>
        /// Only getTransfertFunction reads this, to turn hertz into radians per sample. The design
        /// methods take Fs as an argument.
        /// </summary>
        [XmlIgnore]
        public int sampleRate
        {
            get;
            set;
        }

        [XmlIgnore]
        public int bufferSize
        {
            get
            {
                return my_bufferSize;
            }
            set
            {
                my_bufferSize = value;
                // The output array is reallocated to the new length. RT_ProcessBuffer accepts only
                // inputs of exactly this length.
                my_localOutputBuffer.data = new double[this.my_bufferSize];
            }
        }

        [XmlIgnore]
        public StreamInputBuffers RT_inputBuffers { private get; set; }

        [XmlIgnore]
        public StreamOutputBuffers RT_outputBuffers { private get; set; }

        /// <summary>
        /// This property is write-only. Entering Running clears the filter memory and any pending
        /// ramp, so later changes ramp from the coefficients already stored. Writing the current
        /// state again does nothing.
        /// </summary>
        [XmlIgnore]
        public FilterState.State state
        {
            set
            {
                if (value != my_state)
                {
                    my_state = value;
                    if (my_state == FilterState.State.Running)
                    {
                        x0 = 0;
                        x1 = 0;
                        processCoefIndex = 0;
                    }
                }
            }
        }

        [XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioInputs { get; set; }

        [XmlIgnore]
        public ObservableCollection<AudioIODescriptor> audioOutputs { get; set; }
        #endregion

        #region "Public Methods"

        /// <summary>
        /// Call this once per processing cycle, before RT_ProcessBuffer, so that the next call
        /// computes fresh output.
        /// </summary>
        public void RT_ResetOutputBuffers()
        {
            outputIsProcessed = false;
        }

        /// <summary>
        /// Filters one buffer of exactly bufferSize samples using bypass, fixed coefficients or
        /// ramped coefficients, and returns the result through outputBuffer. The returned local
        /// buffer is overwritten in the next processed cycle.
        /// </summary>
        public void RT_ProcessBuffer(AudioBuffer inputBuffer, out AudioBuffer outputBuffer)
        {
            // The outputIsProcessed flag is set after the first call in a cycle, whether the
            // input was null or not. That first call decides the output for the whole cycle.
            if (!outputIsProcessed)
            {
                // A null input gives a null output. The filter memory and the ramp are cleared, so
                // a later signal starts from silence.
                if (inputBuffer == null)
                {
                    my_outputBufferRef = null;
                    x0 = 0;
                    x1 = 0;
                    processCoefIndex = 0;
                }
                else
                {
                    double[] Input = inputBuffer.data;
                    double[] Output = my_localOutputBuffer.data;

                    int localBufferSize = this.bufferSize;
                    if (Input.Length == localBufferSize)
                    {
                        // Index 0 means no ramp is pending, so the stored coefficients are used
                        // directly.
                        if (processCoefIndex == 0)
                        {
                            #region Default coef update
                            // process with the current coefficients
                            double local_b0 = this.FeedforwardB0;
                            double local_b1 = this.FeedforwardB1;
                            double local_b2 = this.FeedforwardB2;
                            double local_a1 = this.FeedbackA1;
                            double local_a2 = this.FeedbackA2;

                            // Exact identity coefficients pass the input through. The caller
                            // receives the upstream buffer object itself, and x0 and x1 are left
                            // untouched.
                            if (local_b0 == 1 && local_b1 == 0 && local_b2 == 0 && local_a1 == 0 && local_a2 == 0)
                            {
                                my_outputBufferRef = inputBuffer;
                            }
                            else
                            {
                                // The state is copied into locals for the loop and written back
                                // once at the end.
                                double local_x0 = x0;
                                double local_x1 = x1;

                                // The output carries the input's gain unchanged; only the samples
                                // are filtered.
                                my_localOutputBuffer.gain = inputBuffer.gain;

                                for (int i = 0; i < localBufferSize; i++)
                                {
                                    double input = Input[i];
                                    // The output uses the current input plus the stored x0, and
                                    // then x0 and x1 advance for the next sample. Example: with b0
                                    // = b1 = 0.5, all others 0 and zero state, inputs 1, 1 give
                                    // outputs 0.5 and then 1.0.
                                    double output = local_b0 * input + local_x0;
                                    local_x0 = local_b1 * input - local_a1 * output + local_x1;
                                    local_x1 = local_b2 * input - local_a2 * output;
                                    Output[i] = output;
                                }

                                x0 = local_x0;
                                x1 = local_x1;
                                my_outputBufferRef = my_localOutputBuffer;
                            }
                            #endregion
                        }
                        else
                        {
                            #region Update coef with process vector
                            // update coefficients with process vector
                            double local_x0 = x0;
                            // This uses the same recurrence, but each sample takes its
                            // coefficients from the ramp tables at the current index. This path
                            // never bypasses, even when the target is the identity.
                            double local_x1 = x1;
                            int local_processCoefIndex = processCoefIndex;
                            int local_bufferSize = this.bufferSize;

                            my_localOutputBuffer.gain = inputBuffer.gain;

                            for (int i = 0; i < local_bufferSize; i++)
                            {
                                double input = Input[i];
                                double output = process_b0[local_processCoefIndex] * input + local_x0;
                                local_x0 = process_b1[local_processCoefIndex] * input - process_a1[local_processCoefIndex] * output + local_x1;
                                local_x1 = process_b2[local_processCoefIndex] * input - process_a2[local_processCoefIndex] * output;

                                Output[i] = output;

                                // The index stops at 0, whose entry equals the new coefficients. A
                                // ramp that is shorter than the buffer ends inside it; otherwise
                                // it continues into the next call. Example: with bufferSize 16, a
                                // ramp starting at 31 leaves the index at 15 for the next buffer.
                                if (local_processCoefIndex > 0)
                                {
                                    local_processCoefIndex--;
                                }
                            }

                            x0 = local_x0;
                            x1 = local_x1;
                            processCoefIndex = local_processCoefIndex;
                            my_outputBufferRef = my_localOutputBuffer;
                            #endregion
                        }
                 }
                 else
                 {
                     // The input length differs from bufferSize. outputIsProcessed stays false, so
                     // a later call in the same cycle tries again.
                     throw (new Exception("Erreur : processBuffer() ne peut pas s'exécuter, la longueur du buffer est erronée"));
                 }
             }

             outputIsProcessed = true;
         }

           outputBuffer = my_outputBufferRef;
         }

        /// <summary>
        /// Evaluates H(z) = (b0 + b1 z^-1 + b2 z^-2)/(1 + a1 z^-1 + a2 z^-2) at z =
        /// e^(j*2*pi*f/sampleRate) for each frequency f in hertz. It returns one entry per
        /// frequency, with amplitude as a linear ratio and phase in degrees, unwrapped along the
        /// array order. sampleRate must be set first.
        /// </summary>
        public void getTransfertFunction(double[] frequencies, out PolarComplex[] out_transfer)
        {
            if (my_b0 == 1 && my_b1 == 0 && my_b2 == 0 && my_a1 == 0 && my_a2 == 0)
            {
                out_transfer = null;
            }
            
            double local_a1 = my_a1;
            double local_a2 = my_a2;
            double local_b0 = my_b0;
            double local_b1 = my_b1;
            double local_b2 = my_b2;

            int integration_steps = frequencies.Length;
            
            { // calc result
                PolarComplex[] result = new PolarComplex[integration_steps];
                // The negative sign makes cos(phi) + j sin(phi) equal e^(-j omega), the z^-1 term.
                double omega = -2.0 * Math.PI / sampleRate;

                for (int w = 0; w < integration_steps; w++)
                {
                    double to = frequencies[w];
                    // Frequencies above Nyquist are clamped just below it. sampleRate / 2 is
                    // integer division, so for 44100 the cap is 22049.9.
                    if (to > sampleRate / 2) to = sampleRate / 2 - 0.1;

                    // cphi2 and sphi2 are cos(2phi) and sin(2phi) from the double-angle
                    // identities, which give the z^-2 term without another trig call.
                    double phi = omega * to, cphi = Math.Cos(phi), cphi2 = 2.0 * cphi * cphi - 1.0, sphi = Math.Sin(phi), sphi2 = 2.0 * sphi * cphi;

                    // realDen and imDen are built from the feedback terms and realNum and imNum
                    // from the feedforward terms. The amplitude below divides the second by the
                    // first, giving |B|/|A|.
                    double realDen = 1.0 + local_a1 * cphi + local_a2 * cphi2;
                    double imDen = local_a1 * sphi + local_a2 * sphi2;
                    double realNum = local_b0 + local_b1 * cphi + local_b2 * cphi2;
                    double imNum = local_b1 * sphi + local_b2 * sphi2;

                    result[w].amplitude = Math.Sqrt((realNum * realNum + imNum * imNum) / (realDen * realDen + imDen * imDen));
                    // The phase of B minus the phase of A is converted to degrees. Each atan2 lies
                    // in [-180, 180], so neighbouring values can jump by more than 180 and are
                    // unwrapped below.
                    result[w].phase = (Math.Atan2(imNum, realNum) - Math.Atan2(imDen, realDen)) * 180 / Math.PI;
                }

                // unwrapphase
                double offset = 0;
                // Each raw phase plus the running offset is compared with the already unwrapped
                // previous value, and the offset shifts by 360 when the step exceeds 180. Example:
                // previous -170 and raw 175 give a step of 345, so the offset becomes -360 and the
                // value -185.
                for (int i = 1; i < result.Length; i++)
                {
                    if (result[i].phase + offset - result[i - 1].phase > 180)
                    {
                        offset -= 360;
                    }
                    else if (result[i].phase + offset - result[i - 1].phase < -180)
                    {
                        offset += 360;
                    }

                    result[i].phase = result[i].phase + offset;
                }
 
                out_transfer = result;
            }
        }

        /// <summary>
        /// Notifies local subscribers, then calls IsDirty on every parent, so a notice climbs
        /// through all ancestors. A filter reachable by two paths is notified once per path.
        /// </summary>
        public void IsDirty()
        {
            if (OnIsDirty != null)
            {
                OnIsDirty(this, System.EventArgs.Empty);
            }

            foreach (IFilter parent in parents)
            {
                parent.IsDirty();
            }
        }
        #endregion

        #region BRIVEREL conception methods

        /// <summary>
        /// Passing a0 = 1, b0 = 1 and zeros for the rest gives the identity that RT_ProcessBuffer
        /// bypasses. While Running, the bypass resumes only after the ramp has finished.
        /// </summary>
        public void ResetToIdentity()
        {
            setBiquadFilter(1, 0, 0, 1, 0, 0);
        }

        #region Low pass filter 
        /*! 
         * @brief  Calcul des coeff
         * @param[in] LowPass fréquence de coupure en Hertz
         * @param[in] Fs fréquence d'échanitillonage
         * 
         * @return void
         */
        public void SetOnePoleLowPass(double lowPass, int Fs)
        {
            // This is a first-order bilinear low pass. With K = tan(Omega/2) = Sin/(1 + Cos),
            // dividing by Sin + Cos + 1 gives b0 = b1 = K/(1+K) and a1 = (K-1)/(K+1). The DC gain
            // is (b0 + b1)/(1 + a1) = 2 Sin / 2 Sin = 1. Example: lowPass = Fs/4 gives a1 = 0 and
            // b0 = b1 = 0.5.
            double Omega = 2 * Math.PI * lowPass / Fs;
            double Sin = Math.Sin(Omega);
            double Cos = Math.Cos(Omega);

            double divider = Sin + Cos + 1;

            double param_a1 = (Sin - Cos - 1) / divider;
            double param_a2 = 0;
            double param_b0 = Sin / divider;
            double param_b1 = Sin / divider;
            double param_b2 = 0;

            setBiquadFilter(1, param_a1, param_a2, param_b0, param_b1, param_b2);
        }
        #endregion

        #region Passe haut
        /// <summary>
        /// This uses the same pole as SetOnePoleLowPass, and b1 = -b0 puts a zero at DC. At Nyquist
        /// (z = -1) the gain is 2(1 + Cos)/(2 + 2 Cos) = 1.
        /// </summary>
        public void SetOnePoleHighPass(double highPass, int Fs)
        {
            double Omega = 2 * Math.PI * highPass / Fs;
            double Sin = Math.Sin(Omega);
            double Cos = Math.Cos(Omega);

            double divider = Sin + Cos + 1;

            double param_a1 = (Sin - Cos - 1) / divider;
            double param_a2 = 0;
            double param_b0 = (1 + Cos) / divider;
            double param_b1 = -(1 + Cos) / divider;
            double param_b2 = 0;

            setBiquadFilter(1, param_a1, param_a2, param_b0, param_b1, param_b2);
        }
        #endregion

        #region Butterworth
        /// <summary>
        /// This is a second-order low pass with Q = 1/sqrt(2). Coefficients are divided by a0 here,
        /// so setBiquadFilter receives a0 = 1. The DC gain is 1, because the b coefficients and 1 +
        /// a1 + a2 both sum to 2(1 - Cos)/a0.
        /// </summary>
        public void SetButterworthLowPass(double centerFrequency, int Fs)
        {
            double Omega = 2 * Math.PI * centerFrequency / Fs;
            double alpha;
            double Cos = Math.Cos(Omega);
            double Sin = Math.Sin(Omega);
            // 2 * (1 / sqrt 2) is 2Q for Q = 0.7071, so alpha = Sin / 1.4142.
            alpha = Sin / (2 * (1 / Math.Pow(2, 0.5)));

            double a0 = 1 + alpha;
            double a1 = -(2 * Cos) / a0;
            double a2 = (1 - alpha) / a0;
            double b1 = (1 - Cos) / a0;
            double b0 = b1 / 2;
            double b2 = b0;

            setBiquadFilter(1, a1, a2, b0, b1, b2);
        }

        /// <summary>
        /// This is the high-pass counterpart: b0 = b2 = (1 + Cos)/(2 a0) and b1 = -2 b0, so the
        /// numerator sums to zero at DC.
        /// </summary>
        public void SetButterworthHighPass(double centerFrequency, int Fs)
        {
            double Omega = 2 * Math.PI * centerFrequency / Fs;
            double alpha;
            double Cos = Math.Cos(Omega);
            double Sin = Math.Sin(Omega);
            alpha = Sin / (2 * (1 / Math.Pow(2, 0.5)));

            double a0 = 1 + alpha;
            double a1 = -(2 * Cos) / a0;
            double a2 = (1 - alpha) / a0;
            double b1 = -(1 + Cos) / a0;
            double b0 = -b1 / 2;
            double b2 = b0;

            setBiquadFilter(1, a1, a2, b0, b1, b2);
        }
        #endregion

        #region Etage d'un filtre d'ordre supérieur
        /// <summary>
        /// Builds one second-order section of an order-N Butterworth low pass, with the Q of pole
        /// pair number stage. That Q is 1/(2 sin(poleAngle)), so alpha reduces to Sin *
        /// sin(poleAngle).
        /// </summary>
        public void SetButterworthLowPassStage(double centerFrequency, int order, int stage, int Fs)
        {
            double Omega = 2 * Math.PI * (centerFrequency / Fs);
            double alpha;
            double Cos = Math.Cos(Omega);
            double Sin = Math.Sin(Omega);
            // Example: order 4 gives pi/8 for stage 0 (Q 1.307) and 3pi/8 for stage 1 (Q 0.541).
            // Order 2, stage 0 gives pi/4 and Q 0.7071, the same filter as SetButterworthLowPass.
            double poleAngle = Math.PI / order * (stage + 0.5);
            alpha = Sin / (2 * (1 / (2 * Math.Sin(poleAngle))));

            double a0 = 1 + alpha;
            double a1 = -(2 * Cos) / a0;
            double a2 = (1 - alpha) / a0;
            double b1 = (1 - Cos) / a0;
            double b0 = b1 / 2;
            double b2 = b0;

            setBiquadFilter(1, a1, a2, b0, b1, b2);
        }

        /// <summary>
        /// This uses the same per-stage Q as SetButterworthLowPassStage, with the numerator of
        /// SetButterworthHighPass.
        /// </summary>
        public void SetButterworthHighPassStage(double centerFrequency, int order, int stage, int Fs)
        {
            double Omega = 2 * Math.PI * centerFrequency / Fs;
            double alpha;
            double Cos = Math.Cos(Omega);
            double Sin = Math.Sin(Omega);
            double poleAngle = Math.PI / order * (stage + 0.5);
            alpha = Sin / (2 * (1 / (2 * Math.Sin(poleAngle))));

            double a0 = 1 + alpha;
            double a1 = -(2 * Cos) / a0;
            double a2 = (1 - alpha) / a0;
            double b1 = -(1 + Cos) / a0;
            double b0 = -b1 / 2;
            double b2 = b0;

            setBiquadFilter(1, a1, a2, b0, b1, b2);
        }
        #endregion

        #region Filtre paramétrique en cloche
        /// <summary>
        /// Builds a bell filter whose numerator and denominator are both divided by 1 + alpha/A. At
        /// centerFrequency the response is A^2. gainInDB = 0 makes the numerator equal the
        /// denominator, a flat response of 1.
        /// </summary>
        public void SetPeakingEq(double centerFrequency, double gainInDB, double qFactor, int Fs)
        {
            // A = 10^(gainInDB/40) is the square root of the linear gain. Example: +6 dB gives A =
            // 1.413 and a peak gain near 1.995.
            double gain = Math.Pow(10, gainInDB / 40);
            double alpha;
            double omega = 2 * Math.PI * centerFrequency / Fs;
            double Sin = Math.Sin(omega);
            double Cos = Math.Cos(omega);
            alpha = Sin / (2 * qFactor);

            double divider = 1 + (alpha / gain);

            double param_a1 = -(2 * Cos) / divider;
            double param_a2 = (1 - alpha / gain) / divider;
            double param_b0 = (1 + (alpha * gain)) / divider;
            double param_b1 = -(2 * Cos) / divider;
            double param_b2 = (1 - (alpha * gain)) / divider;
            setBiquadFilter(1, param_a1, param_a2, param_b0, param_b1, param_b2);
        }
        #endregion

        #region Filtre paramétrique passe bas
        /// <summary>
        /// Builds a resonant second-order low pass. The raw coefficients go to setBiquadFilter,
        /// which divides all of them by a0 = 1 + alpha. qFactor 0.7071 reproduces
        /// SetButterworthLowPass.
        /// </summary>
        public void SetLowPass(double cutOffFrequency, double qFactor, int Fs)
        {
            double Omega = 2 * Math.PI * cutOffFrequency / Fs;
            double Sin = Math.Sin(Omega);
            double Cos = Math.Cos(Omega);
            double alpha = Sin / (2 * qFactor);

            double param_a0, param_a1, param_a2;

            double param_b0 = (1 - Cos) / 2;
            double param_b1 = 1 - Cos;
            double param_b2 = (1 - Cos) / 2;

            param_a0 = 1 + alpha;
            param_a1 = -2 * Cos;
            param_a2 = 1 - alpha;

            setBiquadFilter(param_a0, param_a1, param_a2, param_b0, param_b1, param_b2);
        }
        #endregion

        #region Filtre paramétrique passe haut
        /// <summary>
        /// This is the high-pass counterpart. Its numerator (1+Cos)/2, -(1+Cos), (1+Cos)/2 sums to
        /// 0, so the gain at DC is zero.
        /// </summary>
        public void SetHighPass(double cutOffFrequency, double qFactor, int Fs)
        {
            double Omega = 2 * Math.PI * cutOffFrequency / Fs;
            double Sin = Math.Sin(Omega);
            double Cos = Math.Cos(Omega);
            double alpha = Sin / (2 * qFactor);

            double param_a0, param_a1, param_a2;

            double param_b0 = (1 + Cos) / 2;
            double param_b1 = -(1 + Cos);
            double param_b2 = (1 + Cos) / 2;

            param_a0 = 1 + alpha;
            param_a1 = -2 * Cos;
            param_a2 = 1 - alpha;

            setBiquadFilter(param_a0, param_a1, param_a2, param_b0, param_b1, param_b2);
        }
        #endregion

        #region Filtres en plateau
        /// <summary>
        /// Builds a low shelf with A = 10^(gainInDB/40). At DC the numerator sums to 4A^2(1 - Cos)
        /// and the denominator to 4(1 - Cos), a gain of A^2 (about 1.995 for +6 dB). At Nyquist
        /// both equal 4A(1 + Cos), a gain of 1.
        /// </summary>
        public void SetLowShelf(double cutOffFrequency, double gainInDB, double qFactor, int Fs)
        {
            double Omega = 2 * Math.PI * cutOffFrequency / Fs;
            double Sin = Math.Sin(Omega);
            double Cos = Math.Cos(Omega);
            double alpha = Sin / (2 * qFactor);
            double A = Math.Pow(10, gainInDB / 40);
            double sqrtA = Math.Sqrt(A);

            double param_a0, param_a1, param_a2;

            double param_b0 = A * (A + 1 - (A - 1) * Cos + 2 * sqrtA * alpha);
            double param_b1 = 2 * A * (A - 1 - (A + 1) * Cos);
            double param_b2 = A * (A + 1 - (A - 1) * Cos - 2 * sqrtA * alpha);

            param_a0 = A + 1 + (A - 1) * Cos + 2 * sqrtA * alpha;
            param_a1 = -2 * (A - 1 + (A + 1) * Cos);
            param_a2 = A + 1 + (A - 1) * Cos - 2 * sqrtA * alpha;

            setBiquadFilter(param_a0, param_a1, param_a2, param_b0, param_b1, param_b2);
        }

        /// <summary>
        /// This mirrors SetLowShelf: the gain is 1 at DC and A^2 at Nyquist.
        /// </summary>
        public void SetHighShelf(double cutOffFrequency, double gainInDB, double qFactor, int Fs)
        {
            double Omega = 2 * Math.PI * cutOffFrequency / Fs;
            double Sin = Math.Sin(Omega);
            double Cos = Math.Cos(Omega);
            double alpha = Sin / (2 * qFactor);
            double A = Math.Pow(10, gainInDB / 40);
            double sqrtA = Math.Sqrt(A);

            double param_a0, param_a1, param_a2;

            double param_b0 = A * (A + 1 + (A - 1) * Cos + 2 * sqrtA * alpha);
            double param_b1 = -2 * A * (A - 1 + (A + 1) * Cos);
            double param_b2 = A * (A + 1 + (A - 1) * Cos - 2 * sqrtA * alpha);

            param_a0 = A + 1 - (A - 1) * Cos + 2 * sqrtA * alpha;
            param_a1 = 2 * (A - 1 - (A + 1) * Cos);
            param_a2 = A + 1 - (A - 1) * Cos - 2 * sqrtA * alpha;

            setBiquadFilter(param_a0, param_a1, param_a2, param_b0, param_b1, param_b2);
        }
        #endregion

        #region Filtres passe-tout
        /// <summary>
        /// Builds a second-order all-pass. The numerator is the denominator reversed (b0 = a2, b1 =
        /// a1, b2 = a0), so the magnitude is 1 at every frequency and only the phase varies.
        /// </summary>
        public void SetAllPass(double cutOffFrequency, double qFactor, int Fs)
        {
            double Omega = 2 * Math.PI * cutOffFrequency / Fs;
            double Sin = Math.Sin(Omega);
            double Cos = Math.Cos(Omega);
            double alpha = Sin / (2 * qFactor);

            double param_a0, param_a1, param_a2;

            double param_b0 = 1 - alpha;
            double param_b1 = -2 * Cos;
            double param_b2 = 1 + alpha;

            param_a0 = 1 + alpha;
            param_a1 = -2 * Cos;
            param_a2 = 1 - alpha;

            setBiquadFilter(param_a0, param_a1, param_a2, param_b0, param_b1, param_b2);
        }

        /// <summary>
        /// Builds the first-order all-pass H = (coef + z^-1)/(1 + coef z^-1), whose magnitude is 1
        /// everywhere. Example: cutOffFrequency = Fs/4 gives Tan = 1 and coef = 0, a pure
        /// one-sample delay.
        /// </summary>
        public void SetFirstOrderAllPass(double cutOffFrequency, int Fs)
        {
            double Omega = 2 * Math.PI * cutOffFrequency / Fs;
            double Tan = Math.Tan(Omega / 2);
            // A NaN or infinite tangent is replaced by 1e6, which gives coef ≈ 0.999998 instead of
            // a NaN coefficient.
            if (double.IsNaN(Tan) || double.IsInfinity(Tan))
            {
                Tan = 1e6;
            }

            double coef = (Tan - 1) / (Tan + 1);

            double param_a0 = 1;
            double param_a1 = coef;
            double param_a2 = 0;
            double param_b0 = coef;
            double param_b1 = 1;
            double param_b2 = 0;

            setBiquadFilter(param_a0, param_a1, param_a2, param_b0, param_b1, param_b2);
        }
        #endregion

        #region Matching Method
        /// <summary>
        /// Delegates to DesignMatchedLowPass with qFactor as given.
        /// </summary>
        public void SetMatchedLowPass(double cutOffFrequency, double scale, double qFactor, int Fs)
        {
            DesignMatchedLowPass(cutOffFrequency, qFactor, Fs);
        }

        public void SetMatchedLowPassScaled(double cutOffFrequency, double scale, double qFactor, int Fs)
        {
            // Q is divided by scale before the design. Example: scale 2 turns Q 0.7071 into
            // 0.3536, and below Q 0.5 the analog poles are real.
            DesignMatchedLowPass(cutOffFrequency, qFactor / scale, Fs);
            // Re-applies the normalized coefficients just stored, with a0 = 1. While Running, the
            // old and new values are equal in this second call, so every ramp entry equals the new
            // set and the index restarts at 31.
            setBiquadFilter(1, FeedbackA1, FeedbackA2, FeedforwardB0, FeedforwardB1, FeedforwardB2);
        }

        /// <summary>
        /// Builds a matched low pass from the analog prototype 1/(s^2/w0^2 + s/(Q w0) + 1), with w0
        /// in radians per sample. Its poles are mapped to z through exp, and the numerator is
        /// solved so the digital magnitude equals the analog one at 0, pi/3 and 2pi/3 rad/sample.
        /// </summary>
        public void DesignMatchedLowPass(double cutOffFrequency, double qFactor, int Fs)
        {
            double w0 = 2 * Math.PI * cutOffFrequency / Fs;
            double af = 1 / qFactor;

            double b0_p, b1_p, b2_p, a0_p, a1_p, a2_p;
        
            double[] radianFreqTab = new double[3];

            //racines pôles de l'analogique
            radianFreqTab[0] = 1 / (w0 * w0);
            // Coefficients run from the highest power first, as rootFinder and
            // evalueAnalogTFAtFrequencies expect.
            radianFreqTab[1] = (af / w0);
            radianFreqTab[2] = 1;

            // Example: a 1000 Hz cutoff at 48000 Hz with Q 0.7071 gives w0 ≈ 0.1309 and poles ≈
            // -0.0926 ± 0.0926j.
            Complex[] racine = rootFinder(radianFreqTab);

            Complex[] z_inverse_denominator = new Complex[2];
            Complex[] z_inverse_numerator = new Complex[2];

            // Each pole p becomes the factor 1 - e^p z^-1. z_inverse_numerator holds the factor
            // for the second root.
            z_inverse_denominator[0] = 1;
            z_inverse_denominator[1] = -Complex.Exp(racine[0]);

            z_inverse_numerator[0] = 1;
            z_inverse_numerator[1] = -Complex.Exp(racine[1]);

            // The product is [1, -(e^p0 + e^p1), e^(p0+p1)], the digital denominator 1 + a1 z^-1 +
            // a2 z^-2. For a conjugate pair or two real roots these terms are real, so only their
            // Real parts are kept below.
            Complex[] multiplicator = multiplyPoly(z_inverse_denominator, z_inverse_numerator);

            // The match points, in radians per sample, are DC, one sixth and one third of the
            // sampling rate.
            double[] i_fTab = { 0, 1 * Math.PI / 3 , 2 * Math.PI / 3};

            Complex[] analogNumerator = new Complex[1];
            analogNumerator[0] = new Complex(1.0, 0);

            Complex[] analogDenominator = new Complex[radianFreqTab.Length];
            analogDenominator[0] = new Complex(radianFreqTab[0], 0);
            analogDenominator[1] = new Complex(radianFreqTab[1], 0);
            analogDenominator[2] = new Complex(radianFreqTab[2], 0);

            // Gives the analog response 1/D(jw) at the three points; at w = 0 it is 1.
            Complex[] coeffTab = evalueAnalogTFAtFrequencies(analogNumerator, analogDenominator, i_fTab);

            Complex[] digitalNumerator = new Complex[1];
            digitalNumerator[0] = new Complex(1.0, 0);

            // Gives the digital response 1/(z^2 + a1 z + a2) at z = e^(jw), which has the same
            // magnitude as 1/A(z^-1) because |z^2| = 1.
            Complex[] evalues = evalueDigitalTFAtFrequencies(digitalNumerator, multiplicator, i_fTab);

            // The ratio |H_analog| / |1/A| = |H_analog|·|A| is the magnitude the numerator must
            // reach at each match point.
            double[] DP_coeffTab = convertComplexArrayToMagnitudes(divideComplexArray(coeffTab, evalues));

            // This is a closed-form solve for three numerator coefficients from the target
            // magnitudes DP_coeffTab[0], [1] and [2].
            b0_p = 0.5 * (DP_coeffTab[0] - Math.Sqrt(DP_coeffTab[0] * DP_coeffTab[0] - 2 * (DP_coeffTab[1] * DP_coeffTab[1]) + 2 * (DP_coeffTab[2] * DP_coeffTab[2])));
            b1_p = (3 * (DP_coeffTab[0] - b0_p) - Math.Sqrt(-3 * DP_coeffTab[0] * DP_coeffTab[0] + 12 * DP_coeffTab[1] * DP_coeffTab[1] - 6 * DP_coeffTab[0] * b0_p - 3 * b0_p * b0_p)) / 6;
            // b2_p makes the three values sum to DP_coeffTab[0] = |A(1)|. For stable poles A(1) =
            // (1 - e^p0)(1 - e^p1) is positive, so the DC gain is exactly 1.
            b2_p = DP_coeffTab[0] - b0_p - b1_p;

            // a0_p is 1, from the leading terms of both factors.
            a0_p = multiplicator[0].Real;
            a1_p = multiplicator[1].Real;
            a2_p = multiplicator[2].Real;

            // The solved values are passed with b2_p as b0, b0_p as b1 and b1_p as b2. The sum,
            // and with it the DC gain, does not depend on this order.
            setBiquadFilter(a0_p, a1_p, a2_p, b2_p, b0_p, b1_p);
        }

        #region Root finder of quadratic equations
        /// <summary>
        /// Returns the roots of a x^2 + b x + c from [a, b, c]; a zero leading coefficient throws.
        /// Real roots come smaller first when a &gt; 0.
        /// </summary>
        private Complex[] rootFinder(double[] equationCoeffs)
        {
            double param_a = equationCoeffs[0];
            double param_b = equationCoeffs[1];
            double param_c = equationCoeffs[2];

            if (param_a == 0) { throw new Exception(); }

            Complex[] z = new Complex[2];

            // on calcule le discriminant
            double discriminant = param_b * param_b - 4 * param_a * param_c;

            /* on calcule les racines suivant la valeur du discriminant */
            if (discriminant < 0)
            {
                // A negative discriminant gives a conjugate pair with the negative imaginary part
                // first. In DesignMatchedLowPass this happens exactly when Q > 0.5.
                double rdisc = Math.Sqrt(-discriminant);
                z[0] = (-param_b + new Complex(0, -rdisc)) / (2 * param_a);
                z[1] = (-param_b + new Complex(0, rdisc)) / (2 * param_a);
            }
            else
            {
                double rdisc = Math.Sqrt(discriminant);
                z[0] = new Complex((-param_b - rdisc) / (2 * param_a), 0);
                z[1] = new Complex((-param_b + rdisc) / (2 * param_a), 0);

            }
            return z;
        }
        #endregion

        #region Multiply two Complex polynomial
        /// <summary>
        /// Multiplies two polynomials by convolution. The result has length x.Length + y.Length -
        /// 1, and entry j sums y[k]·x[j-k] over valid k. Example: [1, -u] times [1, -v] gives [1,
        /// -(u+v), uv].
        /// </summary>
        private Complex[] multiplyPoly(Complex[] x, Complex[] y)
        {
            Complex[] tempPoly = new Complex[x.Length + y.Length - 1];
            for (int j = 0; j < tempPoly.Length; j++)
            {
                tempPoly[j] = 0.0;
                for (int k = 0; k < y.Length; k++)
                    if ((j - k) >= 0 && (j - k) <= (x.Length - 1))
                        tempPoly[j] = tempPoly[j] + (y[k] * x[j - k]);
            }

            return tempPoly;
        }
        #endregion

        #region Evalue the value of a transfert function for several frequencies
        /// <summary>
        /// Evaluates the numerator over the denominator at s = j·f for each value f, with
        /// coefficients highest power first. f is used directly as angular frequency, so here it is
        /// in radians per sample.
        /// </summary>
        private Complex[] evalueAnalogTFAtFrequencies(Complex[] numerator, Complex[] denominator, double[] frequencyVector)
        {
            Complex numerateurComplex, denominatorComplex;
            Complex[] tab_tf = new Complex[frequencyVector.Length];

            for (int i = 0; i < frequencyVector.Length; i++)
            {
                numerateurComplex = 0d;
                for (int j = 0; j < numerator.Length ; j++)
                {
                    Complex temp = new Complex(0, (frequencyVector[i]));
                    numerateurComplex = numerateurComplex + (Complex.Pow(temp, (numerator.Length - j - 1)) * numerator[j]);
                }

                denominatorComplex = 0;
                for (int j = 0; j < denominator.Length; j++)
                {
                    Complex temp = new Complex(0, (frequencyVector[i]));
                    denominatorComplex = denominatorComplex + (Complex.Pow(temp, (denominator.Length - j - 1)) * denominator[j]);
                }

                tab_tf[i] = numerateurComplex / denominatorComplex;
            }

            return tab_tf;
        }

        /// <summary>
        /// This is the same evaluation with z = e^(j·f) in place of s. Coefficients again run
        /// highest power first, so [1, a1, a2] is read as z^2 + a1 z + a2.
        /// </summary>
        private Complex[] evalueDigitalTFAtFrequencies(Complex[] numerator, Complex[] denominator, double[] frequencyVector)
        {
            Complex numerateurComplex, denominatorComplex;
            Complex[] tab_tf = new Complex[frequencyVector.Length];

            for (int i = 0; i < frequencyVector.Length; i++)
            {
                numerateurComplex = 0;
                for (int j = 0; j < numerator.Length; j++)
                {
                    Complex temp = new Complex(0, (frequencyVector[i]));
                    numerateurComplex = numerateurComplex + (Complex.Pow(Complex.Exp(temp), (numerator.Length - j - 1)) * numerator[j]);
                }

                denominatorComplex = 0;
                for (int j = 0; j < denominator.Length; j++)
                {
                    Complex temp = new Complex(0, (frequencyVector[i]));
                    denominatorComplex = denominatorComplex + (Complex.Pow(Complex.Exp(temp), (denominator.Length - j - 1)) * denominator[j]);
                }

                tab_tf[i] = numerateurComplex / denominatorComplex;
            }


            return tab_tf;
        }

        /// <summary>
        /// Divides element by element; arrays of different length throw.
        /// </summary>
        private Complex[] divideComplexArray(Complex[] numerator, Complex[] denominator)
        {
            if (numerator.Length != denominator.Length)
            {
                throw new Exception();
            }

            Complex[] ret = new Complex[numerator.Length];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = numerator[i] / denominator[i];
            }

            return ret;
        }

        /// <summary>
        /// Returns the magnitude of each complex value, in order.
        /// </summary>
        private double[] convertComplexArrayToMagnitudes(Complex[] input)
        {
            double[] ret = new double[input.Length];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = input[i].Magnitude;
            }

            return ret;
        }

        #endregion
        #endregion

        #endregion

        #region Atomic filter method
        /// <summary>
        /// Every design method sends its coefficient change through here. All parameters are
        /// divided by param_a0 and five results are stored. When not Running, the change applies
        /// from the next processed sample. When Running, it also builds the 32-step ramp and sets
        /// processCoefIndex to 31.
        /// </summary>
        private void setBiquadFilter(double param_a0, double param_a1, double param_a2, double param_b0, double param_b1, double param_b2)
        {
            if (my_state == FilterState.State.Running)
            {
                double old_b0 = this.FeedforwardB0;
                double old_b1 = this.FeedforwardB1;
                double old_b2 = this.FeedforwardB2;
                double old_a1 = this.FeedbackA1;
                double old_a2 = this.FeedbackA2;

                // The monitor covers the coefficient writes, the ramp tables and the index, so
                // code that takes the same lock sees either the old set or the complete new one.
                if (lockObject != null)
                {
                    System.Threading.Monitor.Enter(lockObject);
                }
                    double a0Inverted = 1/param_a0;

                    this.FeedforwardB0 = param_b0*a0Inverted;
                    this.FeedforwardB1 = param_b1*a0Inverted;
                    this.FeedforwardB2 = param_b2*a0Inverted;
                    this.FeedbackA1 = param_a1*a0Inverted;
                    this.FeedbackA2 = param_a2*a0Inverted;

                    double local_b0 = this.FeedforwardB0;
                    double local_b1 = this.FeedforwardB1;
                    double local_b2 = this.FeedforwardB2;
                    double local_a1 = this.FeedbackA1;
                    double local_a2 = this.FeedbackA2;


                    // This is the step per entry. Example: b0 going from 1 to 0.5 gives a step of
                    // -0.015625, so entry 31 is 0.984375 and entry 0 is 0.5.
                    double temp_b0 = (local_b0 - old_b0) / PROCESS_COEF_COUNT;
                    double temp_b1 = (local_b1 - old_b1) / PROCESS_COEF_COUNT;
                    double temp_b2 = (local_b2 - old_b2) / PROCESS_COEF_COUNT;
                    double temp_a1 = (local_a1 - old_a1) / PROCESS_COEF_COUNT;
                    double temp_a2 = (local_a2 - old_a2) / PROCESS_COEF_COUNT;

                    for (int i = 0; i < PROCESS_COEF_COUNT; i++)
                    {				
                        process_b0[i] = local_b0 - i * temp_b0;
                        process_b1[i] = local_b1 - i * temp_b1;
                        process_b2[i] = local_b2 - i * temp_b2;
                        process_a1[i] = local_a1 - i * temp_a1;
                        process_a2[i] = local_a2 - i * temp_a2;
                    }

                    // Processing starts at entry 31 and walks down to entry 0.
                    processCoefIndex = PROCESS_COEF_COUNT - 1;

                if (lockObject != null)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
            else
            {
                // When not Running, the new coefficients apply at once and any pending ramp is
                // dropped.
                double a0Inverted = 1/param_a0;

                this.FeedforwardB0 = param_b0*a0Inverted;
                this.FeedforwardB1 = param_b1*a0Inverted;
                this.FeedforwardB2 = param_b2*a0Inverted;
                this.FeedbackA1 = param_a1*a0Inverted;
                this.FeedbackA2 = param_a2*a0Inverted;

                processCoefIndex = 0;
            }

        }
        #endregion
    }
}
