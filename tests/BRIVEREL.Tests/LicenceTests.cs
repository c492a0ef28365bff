/*
 * Tests licence storage and checks with a key pair generated per run. Each code is an 8-byte
 * expiry, then the machine code in UTF-8, then a SHA-256 PKCS#1 signature over both, all Base64
 * encoded. Codes are activated, verified, stored and cleared through AccessRights. Every test
 * instance writes under its own temporary directory, deleted in Dispose. Rights() builds a fresh
 * instance over that same storage each time, which is how read-back is checked.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Numerics;
using Xunit;

namespace BRIVEREL.Tests
{
    public class LicenceTests : IDisposable
    {
        // A key pair made for these tests alone: what it signs passes only with its own public key,
        // never with the program's validation key.
        static readonly RSACryptoServiceProvider testKey = new RSACryptoServiceProvider(1024);

        readonly string dir = Path.Combine(Path.GetTempPath(), "LicenceTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir)) { Directory.Delete(dir, true); }
        }

        AccessRights Rights()
        {
            // Identity carries only the public half of the test key, ToXmlString(false).
            // StorageName places stored data inside the per-test directory.
            return new AccessRights { Identity = testKey.ToXmlString(false), StorageName = Path.Combine(dir, "app"), Filter = FilterKind.Secondary };
        }

        static string Code(string machine, DateTime expiry)
        {
            // Bytes 0–7 hold the expiry as DateTime.ToBinary, followed by the machine code's UTF-8
            // bytes; the signature is appended after them.
            byte[] payload = new byte[8 + Encoding.UTF8.GetByteCount(machine)];
            BitConverter.GetBytes(expiry.ToBinary()).CopyTo(payload, 0);
            Encoding.UTF8.GetBytes(machine).CopyTo(payload, 8);
            byte[] signature = testKey.SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            byte[] data = new byte[payload.Length + signature.Length];
            payload.CopyTo(data, 0);
            signature.CopyTo(data, payload.Length);
            return Convert.ToBase64String(data);
        }

        [Fact]
        public void NoLicenceIsNotValidAndTheModeIsDemo()
        {
            AccessRights rights = Rights();
            // With nothing stored, Check fails and Status is Visible.
            Assert.False(rights.Check());
            Assert.Equal(OptionFlags.Visible, rights.Status);
            // Without the hidden string table the start's check cannot pass, so the mode stays demo.
            Assert.Throws<InvalidOperationException>(() => new LicenseScope());
            Assert.Equal(0, LicenseScope.Mode);
        }

        [Fact]
        public void AlteredExpiredOrForeignLicencesAreRefusedAndLeaveTheStoredOne()
        {
            string machine = Rights().machineCode();
            string code = Code(machine, DateTime.MaxValue);
            // A valid code is stored first, so the refusals below can be shown to leave it in
            // place.
            Rights().Activate(code);
            byte[] data = Convert.FromBase64String(code);
            // Flipping one bit in the expiry's first byte, the machine code's first byte or the
            // signature's last byte must each be refused.
            foreach (int i in new[] { 0, 8, data.Length - 1 })
            {
                byte[] altered = (byte[])data.Clone();
                altered[i] ^= 1;
                Assert.Throws<InvalidDataException>(() => Rights().Activate(Convert.ToBase64String(altered)));
            }
            // A properly signed code for another machine, and one for this machine that expired
            // yesterday, are both refused.
            Assert.Throws<InvalidDataException>(() => Rights().Activate(Code("00-11-22-33", DateTime.MaxValue)));
            Assert.Throws<InvalidDataException>(() => Rights().Activate(Code(machine, DateTime.Now.AddDays(-1))));
            // A fresh instance still finds the first, valid licence.
            Assert.True(Rights().Check());
        }

        [Fact]
        public void RefusedCodeLeavesTheSameInstanceWithItsLicence()
        {
            AccessRights rights = Rights();
            string code = Code(rights.machineCode(), DateTime.MaxValue);
            rights.Activate(code);
            Exception refused = Assert.Throws<InvalidDataException>(() => rights.Activate(Code("00-11-22-33", DateTime.MaxValue)));
            // The refusal names the machine mismatch, and the same instance keeps IsSigned and its
            // earlier LicenseKey.
            Assert.Contains("another machine", refused.Message);
            Assert.True(rights.IsSigned);
            Assert.Equal(code, rights.LicenseKey);
        }

        [Fact]
        public void StoredLicenceIsReadBackUntilDeactivated()
        {
            string code = Code(Rights().machineCode(), DateTime.MaxValue);
            Rights().Activate(code);
            AccessRights rights = Rights();
            Assert.True(rights.Check());
            Assert.Equal(code, rights.LicenseKey);
            Assert.True(rights.Verify());
            rights.Deactivate();
            // After Deactivate, a fresh instance finds no licence.
            Assert.False(Rights().Check());
        }

        [Fact]
        public void SessionStateRoundTripsEscapeCharacters()
        {
            SessionStateManager state = new SessionStateManager(Rights());
            // Keys and values hold the characters the format uses for escaping and ending entries,
            // plus an empty key, an empty value and a null value; a new reader must get every one
            // back.
            state.entries["a~"] = "`x`";
            state.entries["!"] = "";
            state.entries["~!"] = "b~`c~";
            state.entries[""] = "!";
            state.entries["k"] = null;
            state.Save();
            SessionStateManager read = new SessionStateManager(Rights());
            read.Initialize();
            Assert.Equal(state.entries.Count, read.entries.Count);
            foreach (DictionaryEntry e in state.entries) { Assert.Equal(e.Value, read.entries[e.Key]); }

            // A last entry with no terminator is read whole, and its markers are mapped back.
            Assert.Equal(new object[] { "a", "b`c" }, SessionStateManager.SplitEntries("a`b~`c").ToArray());
            Assert.Equal(new object[] { "a", "" }, SessionStateManager.SplitEntries("a`!").ToArray());
        }

        [Fact]
        public void UsageCountersSurviveSaveAndLoad()
        {
            UsageTracker usage = new UsageTracker(Rights());
            // No save call follows, so RecordRun and setting ExtraCount persist by themselves; a
            // new tracker reads 1, 1 and 5, and the stored data passes its tamper check.
            usage.RecordRun();
            usage.ExtraCount = 5;
            UsageTracker read = new UsageTracker(Rights());
            Assert.Equal(1, read.RunCount);
            Assert.Equal(1, read.DayCount);
            Assert.Equal(5, read.ExtraCount);
            Assert.False(read.IsTampered);
        }
    }
}
