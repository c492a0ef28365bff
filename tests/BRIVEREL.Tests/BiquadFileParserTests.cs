/*
 * Tests BiquadFileParser by writing lines to a temporary file and checking the sections and the
 * sample rate it reads back. The formats covered are named blocks of b0 to a2 lines, rows of five
 * numbers with any separator, rows of six divided through by a0, and lines stating the sample
 * rate; other lines are skipped. Coefficients are kept as written and read in the invariant
 * culture whatever the thread's culture. A file with no complete section gives an empty result and
 * a rate of 0.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Fenvitro.Briverel.Models;
using Numerics;
using Xunit;

namespace BRIVEREL.Tests
{
    public class BiquadFileParserTests
    {
        // Parses a file written as the given lines.
        static IIRFilter.ImportedBiquad[] Parse(out int rate, params string[] lines)
        {
            // Each call uses its own temporary file, deleted even if parsing throws; ToArray runs
            // inside the try so the whole parse finishes before the file goes.
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            try
            {
                return new BiquadFileParser().ParseFile(path, out rate).ToArray();
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Puts the five coefficients in the order the tests write them, so one array comparison
        /// checks a whole section.
        /// </summary>
        static double[] Coefficients(IIRFilter.ImportedBiquad b)
        {
            return new[] { b.b0, b.b1, b.b2, b.a1, b.a2 };
        }

        [Fact]
        public void ReadsBiquadBlocksAsWrittenWithoutInvertingA1A2()
        {
            int rate;
            var biquads = Parse(out rate,
                "biquad1,", "b0=0.5,", "b1=-0.25,", "b2=0.125,", "a1=1.5,", "a2=-0.75,",
                "biquad2,", "b0=1,", "b1=0,", "b2=0,", "a1=0,", "a2=0");

            Assert.Equal(2, biquads.Length);
            Assert.Equal("biquad1", biquads[0].description);
            Assert.Equal(new[] { 0.5, -0.25, 0.125, 1.5, -0.75 }, Coefficients(biquads[0]));
            Assert.Equal(new[] { 1.0, 0, 0, 0, 0 }, Coefficients(biquads[1]));
            // With no rate line the rate stays 0.
            Assert.Equal(0, rate);
        }

        [Fact]
        public void ReadsRowsOfFiveWithAnySeparator()
        {
            int rate;
            // Space, tab, comma, and semicolon followed by a space all split a row the same way.
            var biquads = Parse(out rate, "1 2 3 4 5", "1\t2\t3\t4\t5", "1,2,3,4,5", "1; 2; 3; 4; 5");

            Assert.Equal(4, biquads.Length);
            Assert.All(biquads, b => Assert.Equal(new[] { 1.0, 2, 3, 4, 5 }, Coefficients(b)));
        }

        [Fact]
        public void RowOfSixIsNormalisedByA0()
        {
            int rate;
            var biquads = Parse(out rate, "2 4 6 2 -1 0.5");

            // Traced: a0 is the fourth value, 2, so b0 to b2 become 1, 2, 3, and a1 and a2 become
            // -1/2 = -0.5 and 0.5/2 = 0.25.
            Assert.Equal(new[] { 1.0, 2, 3, -0.5, 0.25 }, Coefficients(biquads.Single()));
        }

        [Theory]
        [InlineData("# Sample rate: 48000 Hz", 48000)]
        [InlineData("SampleRate=96000", 96000)]
        [InlineData("fs: 44.1 kHz", 44100)]
        public void RateLineSetsTheSampleRate(string rateLine, int expected)
        {
            int rate;
            var biquads = Parse(out rate, rateLine, "1 0 0 0 0");

            Assert.Equal(expected, rate);
            Assert.Single(biquads);
        }

        [Fact]
        public void JunkLinesAreSkipped()
        {
            int rate;
            // Rows of four or seven values, a row with a non-numeric field, and a b0 line with no
            // biquad header all count as junk; only the last line is a section.
            var biquads = Parse(out rate,
                "Filter settings file", "", "# Stage 1: PeakingEq, 1000 Hz, Q 0.707, 3 dB",
                "1 2 3 4", "1 2 3 4 5 6 7", "1 2 x 4 5", "b0=1,", "0.5 0.25 0.125 0.0625 0.03125");

            Assert.Equal(new[] { 0.5, 0.25, 0.125, 0.0625, 0.03125 }, Coefficients(biquads.Single()));
            Assert.Equal(0, rate);
        }

        [Fact]
        public void FileWithNoSectionGivesNone()
        {
            int rate;
            // A biquad header with no coefficient lines and a row of three values both give
            // nothing.
            var biquads = Parse(out rate, "nothing here", "biquad1,", "1 2 3");

            Assert.Empty(biquads);
            Assert.Equal(0, rate);
        }

        [Fact]
        public void NumbersAreReadWithTheInvariantCulture()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-dependent parse would
            // misread 1.5E-05 and 1.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                int rate;
                // A block and a row in one file give two sections, the second taken from the row.
                var biquads = Parse(out rate, "biquad1,", "b0=1.5E-05,", "b1=0.5,", "b2=0.25,", "a1=-1.25,", "a2=0.5", "1.5 0 0 0 0");

                Assert.Equal(new[] { 1.5E-05, 0.5, 0.25, -1.25, 0.5 }, Coefficients(biquads[0]));
                Assert.Equal(1.5, biquads[1].b0);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        // The text BiquadExportWindow writes (comments on, a1/a2 inverted, padded with a unity
        // section) for the sections b0..a2 = 0.9, -1.7, 0.8, -1.75, 0.85 at 48000 Hz, in each of
        // its formats; the window can't run here, so its output is written out.
        [Theory]
        [InlineData("# Sample rate: 48000 Hz\n# a1 and a2 inverted\n# Stage 1: PeakingEq, 1000 Hz, Q 0.707, -3 dB\n" +
            "biquad1,\nb0=0.9,\nb1=-1.7,\nb2=0.8,\na1=1.75,\na2=-0.85,\n" +
            "# Unity section (padding)\nbiquad2,\nb0=1,\nb1=0,\nb2=0,\na1=0,\na2=0")]
        [InlineData("# Sample rate: 48000 Hz\n# b0 b1 b2 a1 a2\n# a1 and a2 inverted\n# Stage 1: PeakingEq, 1000 Hz, Q 0.707, -3 dB\n" +
            "0.9\t-1.7\t0.8\t1.75\t-0.85\n# Unity section (padding)\n1\t0\t0\t0\t0")]
        [InlineData("# Sample rate: 48000 Hz\n# b0 b1 b2 a0 a1 a2\n# a1 and a2 inverted\n# Stage 1: PeakingEq, 1000 Hz, Q 0.707, -3 dB\n" +
            "0.9\t-1.7\t0.8\t1\t1.75\t-0.85\n# Unity section (padding)\n1\t0\t0\t1\t0\t0")]
        public void ExportTextReadsBack(string text)
        {
            int rate;
            // Each case is split into lines on newlines, and all three must give the same two
            // sections. A1 and a2 stay as written, 1.75 and -0.85, though the header says they are
            // inverted, and in the six-value case a0 of 1 leaves every value unchanged.
            var biquads = Parse(out rate, text.Split('\n'));

            Assert.Equal(48000, rate);
            Assert.Equal(2, biquads.Length);
            Assert.Equal(new[] { 0.9, -1.7, 0.8, 1.75, -0.85 }, Coefficients(biquads[0]));
            Assert.Equal(new[] { 1.0, 0, 0, 0, 0 }, Coefficients(biquads[1]));
        }
    }
}
