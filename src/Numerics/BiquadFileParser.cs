namespace Numerics
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;

    using Fenvitro.Briverel.Models;

    /// <summary>
    /// Reads biquad sections from a text file, line by line, in any mix of these forms:
    /// blocks headed "biquadN," followed by lines "b0=…," "b1=…," "b2=…," "a1=…," "a2=…,";
    /// rows of 5 numbers (b0 b1 b2 a1 a2) or 6 (b0 b1 b2 a0 a1 a2, divided by a0), separated by
    /// spaces, tabs, commas or semicolons. A line naming the sample rate ("Sample rate: 48000 Hz",
    /// "fs=44.1 kHz") sets it; every other line is skipped. Coefficients are returned as written:
    /// the caller decides whether a1/a2 are inverted.
    /// </summary>
    internal sealed class BiquadFileParser
    {
        private static readonly Regex headerLine = new Regex(@"^\s*(biquad\s*\d+)\s*,?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex coefficientLine = new Regex(@"^\s*([ab][012])\s*=\s*([^,;\s]+)\s*[,;]?\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex sampleRateLine = new Regex(@"\b(?:sample\s*rate|sampling\s*rate|samplerate|fs)\b\s*[:=]?\s*(\d+(?:\.\d+)?)\s*(khz)?", RegexOptions.IgnoreCase);
        private static readonly char[] separators = new char[] { ' ', '\t', ',', ';' };

        public IEnumerable<IIRFilter.ImportedBiquad> ParseFile(string path, out int detectedSampleRate)
        {
            List<IIRFilter.ImportedBiquad> biquads = new List<IIRFilter.ImportedBiquad>();
            detectedSampleRate = 0;

            // The block being read: added when its first coefficient is read, filled by the lines
            // that follow until the next header.
            string blockName = null;
            IIRFilter.ImportedBiquad block = null;

            foreach (string line in File.ReadAllLines(path))
            {
                Match match = headerLine.Match(line);
                if (match.Success)
                {
                    blockName = match.Groups[1].Value;
                    block = null;
                    continue;
                }

                match = coefficientLine.Match(line);
                double value;
                if (match.Success && blockName != null && tryParse(match.Groups[2].Value, out value))
                {
                    if (block == null)
                    {
                        block = new IIRFilter.ImportedBiquad() { description = blockName };
                        biquads.Add(block);
                    }
                    switch (match.Groups[1].Value.ToLowerInvariant())
                    {
                        case "b0": block.b0 = value; break;
                        case "b1": block.b1 = value; break;
                        case "b2": block.b2 = value; break;
                        case "a1": block.a1 = value; break;
                        case "a2": block.a2 = value; break;
                    }
                    continue;
                }

                match = sampleRateLine.Match(line);
                if (match.Success)
                {
                    double rate = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    detectedSampleRate = (int)Math.Round(match.Groups[2].Success ? rate * 1000 : rate);
                    continue;
                }

                string[] fields = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length != 5 && fields.Length != 6)
                    continue;

                double[] numbers = new double[fields.Length];
                bool allNumbers = true;
                for (int i = 0; i < fields.Length && allNumbers; i++)
                {
                    allNumbers = tryParse(fields[i], out numbers[i]);
                }
                if (!allNumbers)
                    continue;

                // b0 b1 b2 a1 a2, or b0 b1 b2 a0 a1 a2 brought to a0 = 1.
                double a0 = fields.Length == 6 ? numbers[3] : 1;
                if (a0 == 0)
                    continue;
                biquads.Add(new IIRFilter.ImportedBiquad()
                {
                    description = "biquad" + (biquads.Count + 1),
                    b0 = numbers[0] / a0,
                    b1 = numbers[1] / a0,
                    b2 = numbers[2] / a0,
                    a1 = numbers[fields.Length - 2] / a0,
                    a2 = numbers[fields.Length - 1] / a0
                });
            }

            return biquads;
        }

        private static bool tryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
