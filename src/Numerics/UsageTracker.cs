/*
 * Builds and checks license data for one scope, tracks trial usage, and provides two color
 * helpers. LicenseScope assembles an AccessRights identity from table strings placed in an order
 * read from a resource blob, runs Check, and records the result in the static Mode. UsageTracker
 * keeps install and last-use dates plus day, run and extra counters. It loads them lazily from the
 * AccessRights on first access and writes them back as a 28-byte record after every change. It
 * pins all counters at their maximum when loading fails or a stored date lies in the future.
 * ColorPicker edits a WPF color through a Windows Forms dialog, and HslColor converts between RGB
 * bytes and hue, saturation and lightness.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Runtime;
using System.Drawing.Design;
using System.Resources;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Numerics
{
    /// <summary>
    /// Creates and initializes the license data for one scope.
    /// </summary>
    internal sealed class LicenseScope : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so all five strings are read
        /// whenever an instance is created.
        /// </summary>
        private readonly string part1 = StringTable.ReadString(1);
        private readonly string part2 = StringTable.ReadString(50);
        private readonly string part3 = StringTable.ReadString(63);
        private readonly string part4 = StringTable.ReadString(90);
        private readonly string part5 = StringTable.ReadString(115);
        public AccessRights Info;
        /// <summary>
        /// The licence mode found by the last check: 2 with a valid licence (full), 0 without
        /// (demo). App sets it by creating a LicenseScope at start, the licence window after each
        /// change; AbxWindow.getMode and BiquadExportWindow.GetMode read it.
        /// </summary>
        internal static int Mode;

        /// <summary>
        /// Sets up the license data
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerStepThrough]
        public LicenseScope()
        {
            Info = new AccessRights();

            AccessRights rights = Info;
            // The blob's first integer gives the array length and the next five give each part's
            // slot. The slots must be distinct and within that length, or a part is lost or an
            // IndexOutOfRangeException is thrown.
            string[] parts = ArrayFactory.CreateStringArray(ResourceBlob.ReadInt32(0));
            parts[ResourceBlob.ReadInt32(4)] = part2;
            parts[ResourceBlob.ReadInt32(8)] = part4;
            parts[ResourceBlob.ReadInt32(12)] = part3;
            parts[ResourceBlob.ReadInt32(16)] = part1;
            parts[ResourceBlob.ReadInt32(20)] = part5;
            rights.Identity = StringArrayConcat.Concat(parts);
            Info.StorageName = StringTable.ReadString(166);
            Info.Filter = (FilterKind)ResourceBlob.ReadInt32(24);
            // Mode is static, so the most recently created scope decides it for every reader.
            bool valid = Info.Check();
            Mode = valid ? 2 : 0;
        }

        [DebuggerNonUserCode]
        [DebuggerStepThrough]
        public void Dispose()
        {
            // Releases the rights but leaves Mode as it was.
            Info.Release();
        }
    }

    /// <summary>
    /// This class collects the licensing usage state data.
    /// </summary>
    internal sealed class UsageTracker
    {
        /// <summary>
        /// Used as the last-use date of a fresh record and as the install date once usage is
        /// pinned.
        /// </summary>
        private static readonly DateTime BaseDate = new DateTime(1982, 3, 10);
        internal AccessRights license;
        private DateTime installDate = DateTime.Now;
        private DateTime lastUseDate = BaseDate;
        private int dayCount = 0;
        private int runCount = 0;
        private int extraCount = 0;
        private bool loaded = false;
        internal bool DayIncremented = false;
        internal bool RunIncremented = false;
        /// <summary>
        /// A value of -1 means not yet computed, 1 means tampered and 0 means clean. It is computed
        /// once and never cleared, not even by Reset or Load.
        /// </summary>
        internal int cachedStatus = -1;

        public UsageTracker(AccessRights license)
        {
            this.license = license;
        }

        /// <summary>
        /// Load sets the flag itself before doing any work. The tamper check it runs therefore
        /// reaches this method without recursing. After a failed load, later reads return the
        /// pinned values without retrying.
        /// </summary>
        private void EnsureLoaded()
        {
            if (!this.loaded)
            {
                this.Load();
                this.loaded = true;
            }
        }

        internal DateTime InstallDate
        {
            get
            {
                this.EnsureLoaded();
                return this.installDate;
            }
        }

        internal DateTime LastUseDate
        {
            get
            {
                this.EnsureLoaded();
                return this.lastUseDate;
            }
        }

        internal int DayCount
        {
            get
            {
                this.EnsureLoaded();
                return this.dayCount;
            }
            // Every setter saves the whole record at once, so each assignment costs one write.
            set
            {
                this.EnsureLoaded();
                this.dayCount = value;
                this.Save();
            }
        }

        internal int RunCount
        {
            get
            {
                this.EnsureLoaded();
                return this.runCount;
            }
            set
            {
                this.EnsureLoaded();
                this.runCount = value;
                this.Save();
            }
        }

        internal int DaysSinceInstall
        {
            get
            {
                this.EnsureLoaded();
                // Counts calendar days inclusively: installed today gives 1 and yesterday gives 2.
                // An install date in the future, or more than 32767 days back, gives 32767.
                TimeSpan elapsed = DateTime.Now.Date - this.InstallDate.Date;
                int days = 0;
                if (elapsed.Days < 0 || elapsed.Days > 32767)
                {
                    days = 32767;
                }
                else
                {
                    days = elapsed.Days + 1;
                }
                return days;
            }
            set
            {
                this.EnsureLoaded();
                // Time of day drops out through the getter's .Date. Setting 5 places the install 5
                // days back, so the getter then returns 6.
                this.installDate = DateTime.Now.AddDays(-value);
                this.Save();
            }
        }

        internal int ExtraCount
        {
            get
            {
                this.EnsureLoaded();
                return this.extraCount;
            }
            set
            {
                this.EnsureLoaded();
                this.extraCount = value;
                this.Save();
            }
        }

        /// <summary>
        /// Writes a fresh record without loading first, so a later first access reads these values
        /// back. The cached tamper status and the increment flags are left untouched.
        /// </summary>
        public void Reset()
        {
            this.installDate = DateTime.Now;
            this.lastUseDate = BaseDate;
            this.dayCount = 0;
            this.runCount = 0;
            this.extraCount = 0;
            this.Save();
        }

        /// <summary>
        /// Serialize always produces a buffer, so each call hands a full 28-byte record to the
        /// AccessRights.
        /// </summary>
        internal bool Save()
        {
            byte[] data = this.Serialize();
            if (data != null)
            {
                this.license.Save(data);
            }
            return false;
        }

        /// <summary>
        /// Pins every counter at 32767, the same cap RecordRun respects, and moves the install date
        /// back to BaseDate. This changes memory only; nothing is written until the next Save.
        /// </summary>
        private void MarkExhausted()
        {
            this.runCount = 32767;
            this.dayCount = 32767;
            this.extraCount = 32767;
            this.installDate = BaseDate;
        }

        /// <summary>
        /// A load failure pins the counters and rethrows. A missing record is created by saving the
        /// defaults. Stored dates lying in the future also pin the counters.
        /// </summary>
        internal void Load()
        {
            this.loaded = true;
            byte[] data = null;
            try
            {
                data = this.license.Load();
            }
            catch
            {
                this.MarkExhausted();
                throw;
            }
            if (data != null)
            {
                this.Deserialize(data);
            }
            else
            {
                this.Save();
            }
            if (this.IsTampered)
            {
                this.MarkExhausted();
            }
        }

        /// <summary>
        /// Reverts whatever the last RecordRun added. Moving the last-use date before the install
        /// date normally makes the next RecordRun count the day again.
        /// </summary>
        internal void UndoIncrements()
        {
            if (this.DayIncremented)
            {
                this.DayIncremented = false;
                this.dayCount--;
                this.lastUseDate = this.installDate.AddDays(-1);
            }
            if (this.RunIncremented)
            {
                this.RunIncremented = false;
                this.runCount--;
            }
            this.Save();
        }

        /// <summary>
        /// IsTampered loads the record through DetectTampering on first use, so the counters are
        /// current before they change. Two runs on one day raise runCount by 2 but dayCount by only
        /// 1. Each counter stops at 32767.
        /// </summary>
        internal void RecordRun()
        {
            if (!this.IsTampered)
            {
                DateTime now = DateTime.Now;
                if (this.runCount < 32767)
                {
                    this.runCount++;
                    this.RunIncremented = true;
                }
                if (now.Date != this.lastUseDate.Date)
                {
                    if (this.dayCount < 32767)
                    {
                        this.DayIncremented = true;
                        this.dayCount++;
                    }
                    this.lastUseDate = now;
                }
                this.Save();
            }
        }

        internal bool IsTampered
        {
            get
            {
                if (this.cachedStatus == -1)
                {
                    this.cachedStatus = this.DetectTampering() ? 1 : 0;
                }
                return this.cachedStatus == 1;
            }
        }

        /// <summary>
        /// Records whose rights do not allow saving are never reported as tampered. Otherwise any
        /// stored date later than now counts as tampering.
        /// </summary>
        internal bool DetectTampering()
        {
            this.EnsureLoaded();
            if (!this.license.AllowSave)
            {
                return false;
            }
            DateTime now = DateTime.Now;
            if (this.installDate > now || this.lastUseDate > now)
            {
                return true;
            }
            return false;
        }

        private byte[] Serialize()
        {
            // Layout: install time as FILETIME at offset 0, last-use time at 8, then dayCount at
            // 16, runCount at 20 and extraCount at 24. All values use the machine's byte order,
            // and Deserialize must read the same offsets.
            byte[] buffer = new byte[28];
            int offset = 0;
            byte[] bytes = BitConverter.GetBytes(this.installDate.ToFileTime());
            bytes.CopyTo(buffer, offset);
            offset += 8;
            bytes = BitConverter.GetBytes(this.lastUseDate.ToFileTime());
            bytes.CopyTo(buffer, offset);
            offset += 8;
            bytes = BitConverter.GetBytes(this.dayCount);
            bytes.CopyTo(buffer, offset);
            offset += 4;
            bytes = BitConverter.GetBytes(this.runCount);
            bytes.CopyTo(buffer, offset);
            offset += 4;
            bytes = BitConverter.GetBytes(this.extraCount);
            bytes.CopyTo(buffer, offset);
            offset += 4;
            return buffer;
        }

        /// <summary>
        /// A payload shorter than 28 bytes makes BitConverter throw, and Load passes that exception
        /// on.
        /// </summary>
        private void Deserialize(byte[] payload)
        {
            int offset = 0; // handle individual fields
            long fileTime = BitConverter.ToInt64(payload, offset);
            this.installDate = DateTime.FromFileTime(fileTime);
            offset += 8;
            fileTime = BitConverter.ToInt64(payload, offset);
            this.lastUseDate = DateTime.FromFileTime(fileTime);
            offset += 8;
            this.dayCount = BitConverter.ToInt32(payload, offset);
            offset += 4;
            this.runCount = BitConverter.ToInt32(payload, offset);
            offset += 4;
            this.extraCount = BitConverter.ToInt32(payload, offset);
            offset += 4;
        }
    }

    internal static class ColorPicker
    {
        /// <summary>
        /// Shared by all calls, so custom colors chosen in one dialog appear in the next. They are
        /// kept only when the user confirms with OK.
        /// </summary>
        private static int[] customColors;

        public static void PickColor(ref System.Windows.Media.Color color)
        {
            using (ColorDialog dialog = new ColorDialog()) {
                dialog.AllowFullOpen = true;
                dialog.FullOpen = true;
                dialog.CustomColors = customColors;
                dialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    customColors = dialog.CustomColors;
                    // Copied channel by channel into the ref parameter, so the caller's color
                    // changes only on OK.
                    color.A = dialog.Color.A;
                    color.B = dialog.Color.B;
                    color.G = dialog.Color.G;
                    color.R = dialog.Color.R;
                }
            }
        }
    }

    internal sealed class HslColor
    {
        private double alpha;
        private double hue;
        private double lightness;
        private double saturation;

        public HslColor()
        {
        }
        public double Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        public double Hue
        {
            get { return hue; }
            set { hue = value; }
        }

        public double Lightness
        {
            get { return lightness; }
            set { lightness = value; }
        }

        public double Saturation
        {
            get { return saturation; }
            set { saturation = value; }
        }

        /// <summary>
        /// Channels are scaled to 0..1. The result has hue in degrees 0..360 and saturation and
        /// lightness in 0..1. Pure red (255,0,0) gives max 1, min 0, lightness 0.5, saturation
        /// 1/(2-1-0)=1 and hue 0.
        /// </summary>
        public static HslColor FromColor(System.Windows.Media.Color color)
        {
            HslColor result = new HslColor();
            double red = color.R / 255d;
            double green = color.G / 255d;
            double blue = color.B / 255d;
            double alpha = color.A / 255d;
            double min = Math.Min(red, Math.Min(green, blue));
            double max = Math.Max(red, Math.Max(green, blue));
            double delta = max - min;
            // Gray: all channels are equal, so hue and saturation are zero and lightness is the
            // shared channel value.
            if (max == min)
            {
                result.Hue = 0;
                result.Saturation = 0;
                result.Lightness = max;
                result.Alpha = alpha;
                return result;
            }
            else
            {
                result.Lightness = (min + max) / 2;
                if (result.Lightness < 0.5)
                {
                    result.Saturation = delta / (max + min);
                }
                else
                {
                    result.Saturation = delta / (2 - max - min);
                }
                // The three tests are not exclusive, so when channels tie for the maximum the
                // later branch wins: green over red, and blue over both.
                if (red == max)
                {
                    result.Hue = (green - blue) / delta;
                }
                if (green == max)
                {
                    result.Hue = 2 + ((blue - red) / delta);
                }
                if (blue == max)
                {
                    result.Hue = 4 + ((red - green) / delta);
                }
                result.Hue *= 60;
                // Hue can come out negative when red is the maximum: (255,0,128) gives about -30
                // degrees, which wraps to about 330.
                if (result.Hue < 0)
                {
                    result.Hue += 360;
                }
                result.Alpha = alpha;
            }
            return result;
        }

        public System.Windows.Media.Color ToColor()
        {
            System.Windows.Media.Color result;
            result = new System.Windows.Media.Color();
            // With zero saturation every channel equals lightness. The cast truncates, so 0.5
            // gives 127.
            if (Saturation == 0)
            {
                result.R = (byte)(Lightness * 255);
                result.G = (byte)(Lightness * 255);
                result.B = (byte)(Lightness * 255);
                result.A = (byte)(Alpha * 255);
                return result;
            }
            double high;
            if (Lightness < 0.5)
            {
                high = Lightness * (1d + Saturation);
            }
            else
            {
                high = Lightness + Saturation - (Lightness * Saturation);
            }
            // Red is sampled a third of a turn ahead of the hue and blue a third behind. Hue 0 at
            // lightness 0.5 and saturation 1 gives high 1, low 0, and channels 255, 0, 0.
            double low = 2 * Lightness - high;
            double hueFraction = Hue / 360;
            double redHue = hueFraction + 0.33333333333333331;
            double red = HueToChannel(high, low, redHue);
            double greenHue = hueFraction;
            double green = HueToChannel(high, low, greenHue);
            double blueHue = hueFraction - 0.33333333333333331;
            double blue = HueToChannel(high, low, blueHue);
            result.R = (byte)(red * 255);
            result.G = (byte)(green * 255);
            result.B = (byte)(blue * 255);
            result.A = (byte)(Alpha * 255);
            return result;
        }

        /// <summary>
        /// t is wrapped into 0..1 once, which is enough for the ±1/3 offsets ToColor adds to a 0..1
        /// hue. The channel rises from low to high over the first sixth, stays high until one half,
        /// falls back by two thirds, and is low after that.
        /// </summary>
        private static double HueToChannel(double high, double low, double t)
        {
            if (t < 0d)
            {
                t += 1d;
            }
            if (t > 1d)
            {
                t -= 1d;
            }
            double value;
            if (6d * t < 1d)
            {
                value = low + (high - low) * 6 * t;
            }
            else if (2 * t < 1d)
            {
                value = high;
            }
            else if (3 * t < 2d)
            {
                value = low + (high - low) * (0.66666666666666663 - t) * 6;
            }
            else
            {
                value = low;
            }
            return value;
        }
    }
}
