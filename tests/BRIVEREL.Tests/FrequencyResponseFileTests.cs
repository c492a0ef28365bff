/*
 * Checks reading a measured frequency response from text and evaluating it through
 * getTransfertFunction. Each line with a frequency and a dB value becomes a point. The points are
 * sorted and interpolated linearly in amplitude, and gain offset, delay and fractional-octave
 * smoothing are applied on top. The file is read as soon as filename is set, whether directly or
 * by XML deserialisation.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Fenvitro.Briverel.Models;
using Xunit;

namespace BRIVEREL.Tests
{
    public class FrequencyResponseFileTests
    {
        // Loads a measurement written as the given lines; the file is read when the name is set.
        static FrequencyResponseFile Load(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            var response = new FrequencyResponseFile();
            // Setting filename reads the file at once, which is why it can be deleted on the next
            // line.
            response.filename = path;
            File.Delete(path);
            return response;
        }

        static PolarComplex[] Transfer(FrequencyResponseFile response, params double[] frequencies)
        {
            PolarComplex[] transfer;
            response.getTransfertFunction(frequencies, out transfer);
            return transfer;
        }

        static double Db(double amplitude)
        {
            return 20 * Math.Log10(amplitude);
        }

        [Fact]
        public void ReadsFrequencyAndDbPerLineAndSkipsOtherLines()
        {
            // The title, "Hz dB" and "* note" lines are skipped. Space, tab and comma each
            // separate the two numbers of a point, and the three-field line yields no point.
            var response = Load("Frequency response", "Hz dB", "100 0", "500 6 0", "1000\t20", "* note", "10000,-20");

            var t = Transfer(response, 100, 550, 1000, 10000);

            // Amplitude is linear: 0 dB reads 1, 20 dB reads 10, −20 dB reads 0.1.
            Assert.Equal(1.0, t[0].amplitude, 9);
            // With no point read from the three-field line, 550 Hz lies between 100 and 1000 Hz.
            Assert.Equal(5.5, t[1].amplitude, 9);
            Assert.Equal(10.0, t[2].amplitude, 9);
            Assert.Equal(0.1, t[3].amplitude, 9);
            // With no delay set, a measured point has zero phase.
            Assert.Equal(0.0, t[2].phase, 9);
        }

        [Fact]
        public void ReadsDecimalPointsUnderACommaDecimalCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so "100.5" must be parsed apart from the thread
            // culture; the old culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var t = Transfer(Load("100.5 0", "1000 20.5"), 100.5, 1000);

                Assert.Equal(1.0, t[0].amplitude, 9);
                // 20.5 dB is 10^(20.5/20) ≈ 10.59 in amplitude.
                Assert.Equal(Math.Pow(10, 20.5 / 20), t[1].amplitude, 9);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void InterpolatesLinearAmplitudeBetweenSortedPoints()
        {
            // The lines are out of order; the points are sorted by frequency when read.
            var response = Load("10000 0", "100 0", "1000 20");

            // 550 Hz is halfway from 100 Hz (1) to 1000 Hz (10): 1 + 9·450/900 = 5.5. 5500 Hz is
            // halfway from 1000 Hz (10) to 10000 Hz (1): 10 − 9·0.5 = 5.5.
            var t = Transfer(response, 550, 5500);

            Assert.Equal(5.5, t[0].amplitude, 9);
            Assert.Equal(5.5, t[1].amplitude, 9);
        }

        [Fact]
        public void GainOffsetAndDelayApplyInsideAndOutsideTheMeasuredRange()
        {
            var response = Load("100 0", "1000 0");
            response.gainOffsetDb = 6;
            response.delayMs = 1;

            // 50 and 2000 Hz lie outside the 100–1000 Hz points, where the edge value is held, so
            // all three read the 6 dB offset.
            var t = Transfer(response, 50, 500, 2000);

            Assert.Equal(6.0, Db(t[0].amplitude), 9);
            Assert.Equal(6.0, Db(t[1].amplitude), 9);
            Assert.Equal(6.0, Db(t[2].amplitude), 9);
            // A 1 ms delay turns the phase by −360·f·0.001 degrees, left unwrapped: −18 at 50 Hz,
            // −180 at 500 Hz, −720 at 2000 Hz.
            Assert.Equal(-18.0, t[0].phase, 9);
            Assert.Equal(-180.0, t[1].phase, 9);
            Assert.Equal(-720.0, t[2].phase, 9);
        }

        [Fact]
        public void SmoothingAveragesTheAmplitudeOverEachBand()
        {
            // Amplitude f / 100: a straight line, so a band's average is its value at the band's
            // middle, (fa + fb) / 2, not at its centre frequency.
            var response = Load("100 0", "900 " + Db(9), "1000 20", "1100 " + Db(11), "10000 40");
            // The expected values take smoothing 4 as a third-octave band, from f·2^(−1/6) to
            // f·2^(1/6).
            response.smoothing = 4;

            var t = Transfer(response, 1000, 1100);

            double low = Math.Pow(2, -1.0 / 6), high = Math.Pow(2, 1.0 / 6);
            // Example: at 1000 Hz the band runs from about 890.9 to 1122.5 Hz; its middle, about
            // 1006.7 Hz, gives about 10.067.
            Assert.Equal(1000 * (low + high) / 2 / 100, t[0].amplitude, 9);
            Assert.Equal(1100 * (low + high) / 2 / 100, t[1].amplitude, 9);
        }

        [Fact]
        public void SmoothingHoldsTheFirstValueBelowTheMeasuredRange()
        {
            var response = Load("1000 0", "2000 20");
            // Smoothing 5 is taken as a one-octave band, from f/√2 to f·√2.
            response.smoothing = 5;

            var t = Transfer(response, 1000);

            // One-octave band around 1000 Hz: 1 held from fa to 1000 Hz, then the line to 10 at
            // 2000 Hz up to fb.
            double fa = 1000 / Math.Sqrt(2), fb = 1000 * Math.Sqrt(2);
            // fb ≈ 1414.2 Hz, where the line has reached 1 + 9·0.4142 ≈ 4.73; the band's average
            // comes to about 2.09.
            double atFb = 1 + 9 * (fb - 1000) / 1000;
            double area = (1000 - fa) * 1 + (fb - 1000) * (1 + atFb) / 2;
            Assert.Equal(area / (fb - fa), t[0].amplitude, 9);
        }

        [Fact]
        public void MissingFileLeavesTheResponseEmptyReportsItAndTheRestLoads()
        {
            // A fresh GUID directory ensures the path does not exist.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "moved.txt");
            string xml = "<FrequencyResponseFile><filename>" + missing + "</filename>"
                + "<gainOffsetDb>6</gainOffsetDb><delayMs>1</delayMs></FrequencyResponseFile>";
            var listener = new StringWriter();
            var traceListener = new TextWriterTraceListener(listener);
            // The listener captures what the loader traces about the missing file; removing it in
            // finally keeps it from lingering for other tests.
            Trace.Listeners.Add(traceListener);
            FrequencyResponseFile response;
            try
            {
                response = (FrequencyResponseFile)new XmlSerializer(typeof(FrequencyResponseFile)).Deserialize(new StringReader(xml));
                traceListener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(traceListener);
            }

            var t = Transfer(response, 1000);

            // The name stays set although the file could not be read, and the gain offset and
            // delay from the XML still load.
            Assert.Equal(missing, response.filename);
            Assert.Contains("moved.txt", listener.ToString());
            // No measured points: a flat response at the gain offset, with the delay's phase.
            Assert.Equal(6.0, Db(t[0].amplitude), 9);
            // For 1 ms at 1000 Hz the phase is one full turn, −360°.
            Assert.Equal(-360.0, t[0].phase, 9);
        }
    }
}
