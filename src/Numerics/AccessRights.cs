/*
 * Tracks a license-like state held in a flags field: an expiry date, a locked bit, and raw license
 * bytes with a Base64 text view. Each of these sets or clears its own flag bit. Getters call
 * EnsureLoaded first, and setters throw unless the instance is initialized. MonitorExpiry polls
 * until the expiry passes or a stop signal is set, then deactivates, reloads and raises
 * StateChanged. Validation errors are recorded per flag, and BuildStatusReport lists every flag
 * set in Status together with its recorded error message. DataEventArgs carries two byte arrays
 * plus Handled and Cancel flags for handlers.
 */
using System;
using System.Runtime.CompilerServices;

namespace Numerics
{
    internal sealed partial class AccessRights
    {
        internal void RaiseStateChanged()
        {
            if (stateChangedHandler != null)
                stateChangedHandler(this, EventArgs.Empty);
        }
        public OptionFlags Refresh()
        {
            // isRefreshing is true only while Reload runs. The finally block clears it even when
            // Reload throws, and in that case the exception propagates and no Status is returned.
            isRefreshing = true;
            try
            {
                Reload();
                return Status;
            }
            finally
            {
                isRefreshing = false;
            }
        }
        public bool TryValidate()
        {
            isValidating = true;
            try
            {
                // A failure does not escape: the exception is stored in errors under
                // OptionFlags.Visible, overwriting any earlier one, and false is returned.
                Validate();
                return true;
            }
            catch (Exception e)
            {
                errors[OptionFlags.Visible] = e;
            }
            finally
            {
                isValidating = false;
            }
            return false;
        }
        public event EventHandler StateChanged
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscriptions
            // do not lose handlers.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { stateChangedHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { stateChangedHandler -= value; }
        }
        private void MonitorExpiry()
        {
            while (true)
            {
                try
                {
                    int timeout;
                    const int delaytime = 1000;
                    const int minutes = 60;
                    // The base wait is 1000 * 60 = 60000 ms, cut down to the remaining time when
                    // expiry is nearer. The loop therefore wakes at least once a minute and again
                    // right at the expiry moment.
                    timeout = delaytime;
                    timeout *= minutes;
                    // When expired, the sequence runs deactivate, then reload, then notify, so
                    // StateChanged handlers observe the reloaded state. The loop then ends for
                    // good.
                    if (IsExpired())
                    {
                        SetActive(false);
                        Reload();
                        RaiseStateChanged();
                        break;
                    }
                    TimeSpan ts;
                    ts = expiryDate - DateTime.Now;
                    if (ts.TotalMilliseconds < timeout)
                        timeout = (int)ts.TotalMilliseconds;
                    // A signalled stopSignal ends monitoring early. A timeout just loops back to
                    // recheck expiry.
                    if (stopSignal.WaitOne(timeout, false))
                        break;
                }
                catch (Exception)
                { // Keep going
                }
            }
        }
        public DateTime ExpiryDate
        {
            get
            {
                EnsureLoaded();
                return expiryDate;
            }
            set
            {
                if (!isInitialized)
                    throw new InvalidOperationException(ReadOnlyErrorMessage);
                expiryDate = value;
                // DateTime.MaxValue means no expiry: it clears the Right bit that HasExpiry reads,
                // and any earlier date sets that bit.
                if (expiryDate < DateTime.MaxValue)
                {
                    licenseFlags |= OutputMode.Right;
                }
                else
                {
                    licenseFlags &= ~ OutputMode.Right;
                }
            }
        }
        public bool HasExpiry
        {
            get
            {
                EnsureLoaded();
                return (licenseFlags & OutputMode.Right) != 0;
            }
        }
        internal bool IsLocked
        {
            get
            {
                EnsureLoaded();
                return (licenseFlags & OutputMode.Bottom) != 0;
            }
            set
            {
                if (!isInitialized)
                    throw new InvalidOperationException(ReadOnlyErrorMessage);
                if (value)
                {
                    licenseFlags |= OutputMode.Bottom;
                }
                else
                {
                    licenseFlags &= ~ OutputMode.Bottom;
                }
            }
        }
        internal bool IsExpired()
        {
            // This goes through the ExpiryDate getter, so it also triggers EnsureLoaded, and it is
            // true only when the expiry is strictly before the current local time.
            return ExpiryDate.CompareTo(DateTime.Now) < 0;
        }
        public byte[] LicenseBytes
        {
            get
            {
                EnsureLoaded();
                return licenseData;
            }
            set
            {
                if (!isInitialized)
                    throw new InvalidOperationException(ReadOnlyErrorMessage);
                // A null or empty array clears both the stored data and the Center bit that
                // HasLicenseData reads.
                if (value == null || value.Length == 0)
                {
                    licenseData = null;
                    licenseFlags &= ~ OutputMode.Center;
                }
                else
                {
                    licenseData = value;
                    licenseFlags |= OutputMode.Center;
                }
            }
        }
        public string LicenseText
        {
            get
            {
                EnsureLoaded();
                if (HasLicenseData)
                {
                    return Convert.ToBase64String(licenseData);
                }
                return String.Empty;
            }
            set
            {
                if (!isInitialized)
                    throw new InvalidOperationException(ReadOnlyErrorMessage);
                // A null or empty string leaves the current data as it is, unlike LicenseBytes,
                // which clears it. Text that is not valid Base64 makes Convert.FromBase64String
                // throw before anything is stored.
                if (String.IsNullOrEmpty(value))
                    return;
                byte[] data;
                data = Convert.FromBase64String(value);
                LicenseBytes = data;
            }
        }

        public bool HasLicenseData
        {
            get
            {
                EnsureLoaded();
                return (licenseFlags & OutputMode.Center) != 0;
            }
        }
        /// <summary>
        /// Compares licenseData byte by byte with ComputeExpectedBytes and requires equal length.
        /// Any exception along the way, including one from reading licenseData, yields false rather
        /// than propagating.
        /// </summary>
        public bool Verify()
        {
            try
            {
                byte[] rgb;
                rgb = ComputeExpectedBytes();
                if (licenseData.Length != rgb.Length)
                    return false;
                int i;
                for (i = 0; i < licenseData.Length; i++)
                {
                    if (rgb[i] != licenseData[i])
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        public string BuildStatusReport()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Tests each single-bit value from 1 upward, doubling up to the bound. For example, a
            // Status with bits 1 and 4 set yields "A: msg. B: <no additional information>", where
            // A and B are those flags' names.
            for (int i = 1; i <= 67108864; i *= 2)
            {
                if ((i & (int)Status) != 0)
                {
                    if (sb.Length > 0)
                        sb.Append(". ");
                    sb.Append(((OptionFlags)i).ToString());
                    sb.Append(": ");
                    Exception e = GetError((OptionFlags)i);
                    if (e != null && !StringEscaper.IsNullOrEmpty(e.Message))
                    {
                        sb.Append(e.Message);
                    }
                    else
                    {
                        sb.Append("<no additional information>");
                    }
                }
            }
            return sb.ToString();
        }
    }
    /// <summary>
    /// Handlers can set Handled and Cancel. The two arrays are exposed read-only, but they are the
    /// same array instances passed to the constructor.
    /// </summary>
    internal sealed class DataEventArgs : EventArgs
    {
        internal byte[] primaryData;
        internal byte[] secondaryData;
        internal bool handledFlag = false;
        internal bool cancelFlag = false;
        internal DataEventArgs(byte[] primaryData, byte[] secondaryData)
        {
            this.primaryData = primaryData;
            this.secondaryData = secondaryData;
        }
        public bool Handled
        {
            get
            {
                return handledFlag;
            }
            set
            {
                handledFlag = value;
            }
        }
        public byte[] PrimaryData
        {
            get
            {
                return primaryData;
            }
        }
        public byte[] SecondaryData
        {
            get
            {
                return secondaryData;
            }
        }
        public bool Cancel
        {
            get
            {
                return cancelFlag;
            }
            set
            {
                cancelFlag = value;
            }
        }
    }
}
