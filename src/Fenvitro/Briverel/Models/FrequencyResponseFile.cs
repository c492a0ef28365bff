/*
 * Supplies a frequency-dependent transfer function built from a measured amplitude response in a
 * text file, adjusted by a gain offset and a delay. Setting filename loads the file at once into a
 * sorted array of points with linear amplitude and zero phase. getTransfertFunction then reads
 * that array for each requested frequency, either interpolating between neighbouring points or
 * averaging over a fractional-octave band chosen by smoothing. Gain is applied as a cached linear
 * factor and delay as a phase slope, and both apply even when no response is loaded, which gives a
 * flat response. loadPoints fills the same array from computed values instead of a file, and the
 * setters clamp their values and raise PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using Numerics;


namespace Fenvitro.Briverel.Models
{
    public class FrequencyResponseFile : ITransfer, INotifyPropertyChanged
    {
        /// <summary>
        /// Every field is set through its property, so the empty name runs loadFile and clears the
        /// response. Zero gain and delay equal the fields' defaults, so those setters do nothing,
        /// which is why _gainOffsetK has its own starting value of 1.
        /// </summary>
        public FrequencyResponseFile()
        {
            filename = "";
            gainOffsetDb = 0;
            delayMs = 0;
            smoothing = 0;
            microphoneReponse = null;
        }
        private string _filename;
        /// <summary>
        /// Public read/write, so XmlSerializer writes it and, when reading a config back, assigns
        /// it, which loads the file during deserialization.
        /// </summary>
        public string filename
        {
            get { return _filename; }
            set 
            { 
                // There is no equality check here, so assigning the same name again rereads the
                // file and raises the notification again.
                _filename = value; 
                // Loading happens on assignment. A null or empty name clears the response, and a
                // name that cannot be opened clears it too and is reported by loadFile, so the name
                // is kept and the rest of a config still loads.
                loadFile(_filename);
                NotifyPropertyChanged("filename");
            }
        }
        private double _gainOffsetDb;
        public double gainOffsetDb
        {
            get { return _gainOffsetDb; }
            set
            {
                if (value != _gainOffsetDb)
                {
                    // Rounds to 0.1 dB, then limits to ±150 dB; for example 3.47 becomes 3.5 and
                    // 200 becomes 150. The linear factor is cached here so getTransfertFunction
                    // multiplies instead of converting at every frequency.
                    _gainOffsetDb = Clamp(value, -150, +150, 1);
                    _gainOffsetK = DecibelConverter.FromDecibels(_gainOffsetDb);
                    NotifyPropertyChanged("gainOffsetDb");
                }
            }
        }
        /// <summary>
        /// Linear gain for the current offset. It starts at 1 to match the 0 dB default, which the
        /// setter never converts because it skips unchanged values.
        /// </summary>
        private double _gainOffsetK = 1;
        private double _delayMs;
        public double delayMs
        {
            get { return _delayMs; }
            set
            {
                if (value != _delayMs)
                {
                    // Rounded to 0.01 ms and limited to ±150 ms, so 1.234 becomes 1.23. A negative
                    // delay gives a rising phase slope.
                    _delayMs = Clamp(value, -150, +150, 2);
                    NotifyPropertyChanged("delayMs");
                }
            }
        }
        private int _smoothing;
        /// <summary>
        /// Kept out of XML, so a config read back always starts with smoothing 0.
        /// </summary>
        [XmlIgnore]
        public int smoothing
        {
            get { return _smoothing; }
            set
            {
                if (value != _smoothing)
                {
                    // 0 means plain interpolation; 1 to 5 select band widths in
                    // getTransfertFunction, from narrowest to widest.
                    _smoothing = Clamp(value, 0, 5);
                    NotifyPropertyChanged("smoothing");
                }
            }
        }

        /// <summary>
        /// One measured point. Amplitude is linear, not dB, and Phase is in degrees, like the delay
        /// term; loadFile sets it to zero and loadPoints copies it from its input.
        /// </summary>
        private struct FrequencyPoint
        {
            public double Frequency;
            public double Amplitude;
            public double Phase;
        }

        /// <summary>
        /// Sorted by ascending frequency. null means no response, and then the transfer is flat
        /// apart from gain and delay.
        /// </summary>
        private FrequencyPoint[] microphoneReponse;


        /// <summary>
        /// Returns one amplitude and phase per requested frequency. kscan only moves forward across
        /// the loop, so frequencies must be ascending for each one to be bracketed by the right
        /// pair of points.
        /// </summary>
        public void getTransfertFunction(double[] frequencies, out PolarComplex[] transfert)
        {
            transfert = new PolarComplex[frequencies.Length];
            if (microphoneReponse != null)
            {
                if (smoothing == 0)
                {
                    int kscan = 0;
                    for (int i = 0; i < frequencies.Length; i++)
                    {
                        double f = frequencies[i];
                        // Below the first or above the last measured point, the end value is held
                        // rather than extrapolated.
                        if (f <= microphoneReponse[0].Frequency)
                        {
                            transfert[i].amplitude = microphoneReponse[0].Amplitude;
                            transfert[i].phase = microphoneReponse[0].Phase;
                        }
                        else if (f >= microphoneReponse[microphoneReponse.Length - 1].Frequency)
                        {
                            transfert[i].amplitude = microphoneReponse[microphoneReponse.Length - 1].Amplitude;
                            transfert[i].phase = microphoneReponse[microphoneReponse.Length - 1].Phase;
                        }
                        else //   microphoneReponse.frequency[kscan-1] < f < microphoneReponse.frequency[kscan]
                        {
                            // Stops at the first point at or above f. The point before it lies
                            // below f, so f0 < f <= f1 and the width is never zero. Example:
                            // points (100 Hz, 1.0) and (200 Hz, 2.0) at f = 150 Hz give amplitude
                            // 1.5.
                            while (kscan < microphoneReponse.Length)
                            {
                                if (microphoneReponse[kscan].Frequency >= f)
                                {
                                    break;
                                }
                                kscan++;
                            }
                            double f0 = microphoneReponse[kscan - 1].Frequency;
                            double f1 = microphoneReponse[kscan - 0].Frequency;
                            double amp0 = microphoneReponse[kscan - 1].Amplitude;
                            double amp1 = microphoneReponse[kscan - 0].Amplitude;
                            double phase0 = microphoneReponse[kscan - 1].Phase;
                            double phase1 = microphoneReponse[kscan - 0].Phase;
                            transfert[i].amplitude = amp0 + (f - f0) * (amp1 - amp0) / (f1 - f0);
                            transfert[i].phase = phase0 + (f - f0) * (phase1 - phase0) / (f1 - f0);
                        }

                        // Gain and delay are applied after interpolation, so they also affect the
                        // held end values.
                        transfert[i].amplitude *= _gainOffsetK;
                        // Delay becomes a linear phase lag in degrees: 1 ms at 1000 Hz subtracts
                        // 360 degrees.
                        transfert[i].phase += -1.0 * f * (_delayMs / 1000.0) * 360.0;
                    }
                }
                else
                {
                    // smoothed version
                    int n=0;
                    // n sets the band width to 1/n octave, from 1/24 octave for smoothing 1 to one
                    // full octave for 5.
                    switch (smoothing)
                    {
                        case 1: n = 24; break;
                        case 2: n = 12; break;
                        case 3: n = 6; break;
                        case 4: n = 3; break;
                        case 5: n = 1; break;
                        default:
                            new Exception("Error : invalid smoothing value"); break;
                    }
                    // The band extends half its width on each side of the centre on a log scale.
                    // With n = 3, fmin ≈ 0.891 and fmax ≈ 1.122, so at 1000 Hz the average runs
                    // over about 891 to 1122 Hz.
                    double fmin = Math.Pow(2, -1.0 / (2.0 * n));
                    double fmax = Math.Pow(2, 1.0 / (2.0 * n));
                    int kscan = 0;
                    for (int i = 0; i < frequencies.Length; i++)
                    {
                        double fshift = frequencies[i];
                        double fa = fshift * fmin;
                        double fb = fshift * fmax;
                        double area_amplitude = 0;
                        double area_phase = 0;


                        // Resumes from the first point of the previous band and finds the first
                        // point at or above the lower edge fa.
                        for (; kscan < microphoneReponse.Length; kscan++)
                        {
                            if (microphoneReponse[kscan].Frequency >= fa) break;
                        }
                        int kfound = kscan;

                        // If every point lies below fa, the last measured value is held.
                        if (kscan >= microphoneReponse.Length)
                        {
                            // after registered values
                            transfert[i].amplitude = microphoneReponse[kscan - 1].Amplitude;
                            transfert[i].phase = microphoneReponse[kscan - 1].Phase;

                            transfert[i].amplitude *= _gainOffsetK;
                            transfert[i].phase += -1.0 * fshift * (_delayMs / 1000.0) * 360.0;
                        }
                        else if (fa > microphoneReponse[kscan].Frequency)
                        {
                            transfert[i].amplitude = microphoneReponse[kscan].Amplitude;
                            transfert[i].phase = microphoneReponse[kscan].Phase;

                            transfert[i].amplitude *= _gainOffsetK;
                            transfert[i].phase += -1.0 * fshift * (_delayMs / 1000.0) * 360.0;
                        }
                        else
                        {
                            double faa;
                            double fbb;
                            double amplitudeaa;
                            double amplitudebb;
                            double phaseaa;
                            double phasebb;
                            // Value at fa: the first point's value when fa lies below all data,
                            // otherwise interpolated between the points around fa.
                            if (kscan == 0) 
                            {
                                amplitudeaa = microphoneReponse[kscan].Amplitude;
                                phaseaa = microphoneReponse[kscan].Phase;
                            }
                            else
                            {
                                double f0 = microphoneReponse[kscan - 1].Frequency;
                                double f1 = microphoneReponse[kscan - 0].Frequency;
                                double amp0 = microphoneReponse[kscan - 1].Amplitude;
                                double amp1 = microphoneReponse[kscan - 0].Amplitude;
                                double phase0 = microphoneReponse[kscan - 1].Phase;
                                double phase1 = microphoneReponse[kscan - 0].Phase;
                                amplitudeaa = amp0 + (fa - f0) * (amp1 - amp0) / (f1 - f0);
                                phaseaa = phase0 + (fa - f0) * (phase1 - phase0) / (f1 - f0);
                            }
                                                        
                            fbb = fa;
                            phasebb = phaseaa;
                            amplitudebb = amplitudeaa;


                            // Trapezoid rule over the band. Each step adds the area from the
                            // previous edge to the next measured point below fb. The break at the
                            // last point keeps kscan in range when the data end inside the band.
                            while (microphoneReponse[kscan].Frequency < fb )
                            {
                                faa = fbb;
                                amplitudeaa = amplitudebb;
                                phaseaa = phasebb;

                                fbb = microphoneReponse[kscan].Frequency;
                                amplitudebb =  microphoneReponse[kscan].Amplitude;
                                phasebb = microphoneReponse[kscan].Phase;

                                area_amplitude += 0.5 * (amplitudeaa + amplitudebb) * (fbb - faa);
                                area_phase += 0.5 * (phaseaa + phasebb) * (fbb - faa);
                                if (kscan + 1 >= microphoneReponse.Length) break; 
                                kscan++;
                            }

                            faa = fbb;
                            amplitudeaa = amplitudebb;
                            phaseaa = phasebb;

                            // Closes the band at fb. If the data ended before fb, the last value
                            // is held flat up to fb; otherwise the value at fb is interpolated.
                            // kscan == 0 here means the whole band lies below the first point.
                            if (microphoneReponse[kscan].Frequency < fb)
                            {
                                amplitudebb = microphoneReponse[kscan].Amplitude;
                                phasebb = microphoneReponse[kscan].Phase;
                            }
                            else
                            {
                                if (kscan == 0)
                                {
                                    amplitudebb = microphoneReponse[kscan].Amplitude;
                                    phasebb = microphoneReponse[kscan].Phase;
                                }
                                else
                                {                                        
                                    double f0 = microphoneReponse[kscan - 1].Frequency;
                                    double f1 = microphoneReponse[kscan - 0].Frequency;
                                    double amp0 = microphoneReponse[kscan - 1].Amplitude;
                                    double amp1 = microphoneReponse[kscan - 0].Amplitude;
                                    double phase0 = microphoneReponse[kscan - 1].Phase;
                                    double phase1 = microphoneReponse[kscan - 0].Phase;
                                    amplitudebb = amp0 + (fb - f0) * (amp1 - amp0) / (f1 - f0);
                                    phasebb = phase0 + (fb - f0) * (phase1 - phase0) / (f1 - f0);
                                }
                            }
                            fbb = fb;
                            

                            area_amplitude += 0.5 * (amplitudeaa + amplitudebb) * (fbb - faa);
                            area_phase += 0.5 * (phaseaa + phasebb) * (fbb - faa);

                            // Dividing the area by the band width gives the mean; a band with one
                            // flat value returns that value.
                            transfert[i].amplitude = area_amplitude / (fb - fa);
                            transfert[i].phase = area_phase / (fb - fa);

                            transfert[i].amplitude *= _gainOffsetK;
                            transfert[i].phase += -1.0 * fshift * (_delayMs / 1000.0) * 360.0;

                            // Rewinds to this band's first point, since the next band overlaps
                            // this one and may need the same points.
                            kscan = kfound;
                        }                            


                    }
                }
            }
            else
            {
                // No response loaded: the amplitude is the gain factor alone and the phase comes
                // from the delay alone.
                for (int i = 0; i < frequencies.Length; i++)
                {
                    transfert[i].amplitude = 1.0 * _gainOffsetK;
                    transfert[i].phase = -1.0 * frequencies[i] * (_delayMs / 1000.0) * 360.0;
                }
            }
        }

        
        #region load file

        void loadFile(string file)
        {
            // A null or empty name means no file, and the response is cleared.
            if (string.IsNullOrEmpty(file))
            {
                microphoneReponse = null;
                return;
            }

            StreamReader sr;
            try
            {
                sr = new StreamReader(file);
            }
            catch (IOException ex)
            {
                // A moved or deleted measurement file leaves this response empty. The report goes
                // to the trace listeners, since this model holds no window type.
                microphoneReponse = null;
                System.Diagnostics.Trace.TraceWarning("Error while reading file:\n" + ex.Message);
                return;
            }
            List<FrequencyPoint> samples = new List<FrequencyPoint>();

            // Each line must hold exactly two numbers, frequency then dB amplitude, separated by
            // spaces, tabs or commas and read in invariant culture; headers and any other lines
            // are skipped. Because the comma is a separator, it can never act as a decimal mark.
            // Example: "1000<tab>-3.5" gives a point at 1000 Hz.
            while (sr.EndOfStream == false)
            {
                FrequencyPoint sample;
                string[] kvs = sr.ReadLine().Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                double f, amp;

                if (kvs.Length != 2 || !double.TryParse(kvs[0], NumberStyles.Float, CultureInfo.InvariantCulture, out f) || !double.TryParse(kvs[1], NumberStyles.Float, CultureInfo.InvariantCulture, out amp))
                {
                    continue;
                }

                sample.Frequency = f;
                // Stored as linear amplitude, so interpolation and gain work on linear values. The
                // file has no phase column, so phase is zero.
                sample.Amplitude = DecibelConverter.FromDecibels(amp);
                sample.Phase = 0;
                samples.Add(sample);
            }

            sr.Close();

            // A file with no usable line counts as no response, so the array is never left empty
            // by this method.
            if (samples.Count == 0)
            {
                microphoneReponse = null;
                return;
            }

            // Sorting lets the file list points in any order; the scans in getTransfertFunction
            // need ascending frequency.
            samples.Sort(delegate(FrequencyPoint l, FrequencyPoint r) { return l.Frequency.CompareTo(r.Frequency); });
            microphoneReponse = samples.ToArray();
        }

        /// <summary>
        /// Takes computed points in place of a file, phases included, so that SmoothedTransfer
        /// smooths any transfer as a measured file is smoothed. Frequencies must be ascending and
        /// not empty.
        /// </summary>
        internal void loadPoints(double[] frequencies, PolarComplex[] transfert)
        {
            // Replaces any loaded response without touching filename. transfert must have at least
            // as many entries as frequencies.
            microphoneReponse = new FrequencyPoint[frequencies.Length];
            for (int i = 0; i < frequencies.Length; i++)
            {
                microphoneReponse[i].Frequency = frequencies[i];
                microphoneReponse[i].Amplitude = transfert[i].amplitude;
                microphoneReponse[i].Phase = transfert[i].phase;
            }
        }


        #endregion


        #region Events
        /// <summary>
        /// Targets the event's backing field, so subscribers are left out of binary serialization.
        /// </summary>
        [field: NonSerializedAttribute()] 
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot cause a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Assigns and notifies only when the value differs, and returns whether it changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyPropertyChanged(propertyName); 
            return true;
        }

        #endregion


        /// <summary>
        /// Rounds before limiting, so the result is both in range and at the given precision.
        /// </summary>
        private double Clamp(double x, double min, double max, int decimals)
        {
            x = System.Math.Round(x, decimals);
            if (x > max)
            {
                x = max;
            }
            else if (x < min)
            {
                x = min;
            }
            return x;
        }
        /// <summary>
        /// Integer form with no rounding, used for smoothing.
        /// </summary>
        private int Clamp(int x, int min, int max)
        {
            if (x > max)
            {
                x = max;
            }
            else if (x < min)
            {
                x = min;
            }
            return x;
        }

    }
}
