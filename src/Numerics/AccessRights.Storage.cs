using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace Numerics
{
    /// <summary>
    /// The licence of the program: licence data signed by the licence issuer, checked against the
    /// validation key (Identity) and kept under the storage name (StorageName) in the storage the
    /// storage kind (Filter) picks, beside the usage counters and the session state.
    /// Licence data is a payload followed by its RSA signature (PKCS#1 v1.5 over SHA-256, as long as
    /// the key's modulus). The payload is the expiry date (8 bytes of DateTime.ToBinary,
    /// DateTime.MaxValue for none) followed by the machine code it is bound to in UTF-8 (empty for
    /// any machine). The licence code the user enters is the licence data in base 64.
    /// </summary>
    internal sealed partial class AccessRights
    {
        private const string ReadOnlyErrorMessage = "The licence fields are set only while licence data is read.";
        private const string LicenceSlot = "Licence";
        private const string UsageSlot = "Usage";
        private const string StateSlot = "State";

        /// <summary>
        /// The validation key: the issuer's RSA public key in the XML form of RSA.ToXmlString.
        /// </summary>
        public string Identity;
        /// <summary>
        /// The name the data is stored under.
        /// </summary>
        public string StorageName;
        /// <summary>
        /// Where the data is stored: None keeps nothing; Primary in values of the registry key
        /// HKEY_CURRENT_USER\Software\StorageName; Secondary in files StorageName.Licence, .Usage and
        /// .State of the user's application data folder; Tertiary the same in the local application
        /// data folder. A rooted StorageName names the files' place itself.
        /// </summary>
        public FilterKind Filter;
        /// <summary>
        /// The address of the online activation service; LicenseWindow sets it from the
        /// WebSiteAddress setting.
        /// </summary>
        public string ServiceAddress;

        private EventHandler stateChangedHandler;
        internal bool isRefreshing;
        internal bool isValidating;
        /// <summary>
        /// True only while licence data is being taken in; the licence fields are read-only otherwise.
        /// </summary>
        private bool isInitialized;
        private bool loaded;
        private DateTime expiryDate = DateTime.MaxValue;
        private OutputMode licenseFlags;
        private byte[] licenseData;
        private readonly Dictionary<OptionFlags, Exception> errors = new Dictionary<OptionFlags, Exception>();
        private readonly ManualResetEvent stopSignal = new ManualResetEvent(false);
        private Thread expiryMonitor;

        /// <summary>
        /// Reads the stored licence and checks it; true when it is valid on this machine.
        /// </summary>
        public bool Check()
        {
            return Refresh() == OptionFlags.None;
        }

        /// <summary>
        /// The reasons the licence is not valid: Visible when the licence data is missing or fails
        /// the check, Enabled when the storage could not be read. None for a valid licence.
        /// </summary>
        public OptionFlags Status
        {
            get
            {
                EnsureLoaded();
                OptionFlags status = OptionFlags.None;
                foreach (OptionFlags flag in errors.Keys)
                    status |= flag;
                return status;
            }
        }

        public Exception GetError(OptionFlags flag)
        {
            Exception e;
            errors.TryGetValue(flag, out e);
            return e;
        }

        /// <summary>
        /// The licence code in use. Setting it checks that code in place of the stored licence
        /// without storing it; a code that is not base 64 throws FormatException.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                return LicenseText;
            }
            set
            {
                Apply(StringEscaper.IsNullOrEmpty(value) ? null : Convert.FromBase64String(value.Trim()));
            }
        }

        /// <summary>
        /// True when licence data is held and has passed the check.
        /// </summary>
        public bool IsSigned
        {
            get
            {
                return HasLicenseData && Status == OptionFlags.None;
            }
        }

        /// <summary>
        /// The code of the stored, signed licence, saved at design time in place of the key.
        /// </summary>
        public string ComputeSignature()
        {
            return Convert.ToBase64String(ComputeExpectedBytes());
        }

        /// <summary>
        /// This machine's code: the first 8 bytes of SHA-256 over the machine name and the processor
        /// count, in hexadecimal.
        /// </summary>
        public string machineCode()
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.ProcessorCount));
                return BitConverter.ToString(hash, 0, 8);
            }
        }

        /// <summary>
        /// Checks a licence code for this machine and, when it passes, stores it as the licence. A
        /// refused code throws with the reason, and the stored licence is read back in its place.
        /// </summary>
        public void Activate(string code)
        {
            LicenseKey = code;
            if (Status != OptionFlags.None)
            {
                string reason = BuildStatusReport();
                Reload();
                throw new InvalidDataException("The licence code was refused. " + reason);
            }
            WriteSlot(LicenceSlot, licenseData);
        }

        /// <summary>
        /// Removes the stored licence.
        /// </summary>
        public void Deactivate()
        {
            WriteSlot(LicenceSlot, null);
            Apply(null);
        }

        /// <summary>
        /// Stops the expiry monitor.
        /// </summary>
        public void Release()
        {
            SetActive(false);
        }

        public bool AllowSave
        {
            get
            {
                return Filter != FilterKind.None;
            }
        }

        /// <summary>
        /// Stores the usage counters of UsageTracker.
        /// </summary>
        public void Save(byte[] data)
        {
            WriteSlot(UsageSlot, data);
        }

        /// <summary>
        /// The stored usage counters, null when none are stored.
        /// </summary>
        public byte[] Load()
        {
            return ReadSlot(UsageSlot);
        }

        /// <summary>
        /// Stores the entries of SessionStateManager.
        /// </summary>
        public void SaveState(byte[] data)
        {
            WriteSlot(StateSlot, data);
        }

        public byte[] LoadState()
        {
            return ReadSlot(StateSlot);
        }

        private void EnsureLoaded()
        {
            if (!loaded)
                Reload();
        }

        private void Reload()
        {
            byte[] data = null;
            Exception readError = null;
            try
            {
                data = ReadSlot(LicenceSlot);
            }
            catch (Exception e)
            {
                readError = e;
            }
            Apply(data);
            if (readError != null)
                errors[OptionFlags.Enabled] = readError;
        }

        /// <summary>
        /// Takes licence data in and checks it; the expiry monitor runs while it is valid.
        /// </summary>
        private void Apply(byte[] data)
        {
            SetActive(false);
            loaded = true;
            errors.Clear();
            isInitialized = true;
            try
            {
                LicenseBytes = data;
                ExpiryDate = DateTime.MaxValue;
                IsLocked = false;
                if (TryValidate())
                    SetActive(true);
            }
            finally
            {
                isInitialized = false;
            }
        }

        /// <summary>
        /// Checks the signature of the licence data against the validation key, then its machine
        /// and its expiry date; throws with the reason when one fails.
        /// </summary>
        private void Validate()
        {
            if (!HasLicenseData)
                throw new InvalidDataException("No licence is stored.");
            string machine;
            using (RSA rsa = RSA.Create())
            {
                rsa.FromXmlString(Identity);
                int payloadLength = licenseData.Length - rsa.KeySize / 8;
                if (payloadLength < 8)
                    throw new InvalidDataException("The licence data is too short.");
                byte[] payload = new byte[payloadLength];
                byte[] signature = new byte[licenseData.Length - payloadLength];
                Array.Copy(licenseData, payload, payloadLength);
                Array.Copy(licenseData, payloadLength, signature, 0, signature.Length);
                if (!rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    throw new CryptographicException("The licence signature does not match the validation key.");
                ExpiryDate = DateTime.FromBinary(BitConverter.ToInt64(payload, 0));
                machine = Encoding.UTF8.GetString(payload, 8, payloadLength - 8);
            }
            IsLocked = machine.Length > 0;
            if (IsLocked && machine != machineCode())
                throw new InvalidDataException("The licence is for another machine.");
            if (IsExpired())
                throw new InvalidDataException("The licence expired on " + expiryDate.ToShortDateString() + ".");
        }

        /// <summary>
        /// Starts the expiry monitor for a valid licence that expires, or stops it.
        /// </summary>
        private void SetActive(bool active)
        {
            if (!active && expiryMonitor != null)
            {
                stopSignal.Set();
                if (expiryMonitor != Thread.CurrentThread)
                    expiryMonitor.Join();
                expiryMonitor = null;
                stopSignal.Reset();
            }
            if (active && expiryMonitor == null && HasExpiry)
            {
                expiryMonitor = new Thread(MonitorExpiry);
                expiryMonitor.IsBackground = true;
                expiryMonitor.Start();
            }
        }

        /// <summary>
        /// The licence data held in storage; Verify tells whether the licence in use is that one.
        /// </summary>
        private byte[] ComputeExpectedBytes()
        {
            return ReadSlot(LicenceSlot);
        }

        private byte[] ReadSlot(string slot)
        {
            if (Filter == FilterKind.Primary)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + StorageName))
                    return key == null ? null : key.GetValue(slot) as byte[];
            }
            string path = SlotPath(slot);
            return path != null && File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// Stores data under a slot name; null removes it.
        /// </summary>
        private void WriteSlot(string slot, byte[] data)
        {
            if (Filter == FilterKind.Primary)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\" + StorageName))
                {
                    if (data == null)
                        key.DeleteValue(slot, false);
                    else
                        key.SetValue(slot, data, RegistryValueKind.Binary);
                }
                return;
            }
            string path = SlotPath(slot);
            if (path == null)
                return;
            if (data == null)
            {
                File.Delete(path);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data);
            }
        }

        private string SlotPath(string slot)
        {
            switch (Filter)
            {
                case FilterKind.Secondary:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StorageName + "." + slot);
                case FilterKind.Tertiary:
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StorageName + "." + slot);
                default:
                    return null;
            }
        }
    }
}
