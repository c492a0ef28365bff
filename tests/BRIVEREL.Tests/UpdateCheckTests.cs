/*
 * Tests the timing rule for periodic update checks and the per-user Run registry value that starts
 * the program with Windows. The registry test changes the current user's real settings, so it
 * saves the prior value first.
 */
using System;
using Microsoft.Win32;
using Numerics;
using Xunit;

namespace BRIVEREL.Tests
{
    public class UpdateCheckTests
    {
        const string RunKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

        [Fact]
        public void PeriodicCheckIsDueOncePeriodHasPassed()
        {
            DateTime last = new DateTime(2024, 3, 1, 12, 0, 0);
            // A check is due exactly when the period has fully passed. Seven days after the last
            // check it is due, one minute short of that it is not, and a period of zero makes it
            // due at once.
            Assert.True(UpdateCheck.IsDue(last, 7, last.AddDays(7)));
            Assert.False(UpdateCheck.IsDue(last, 7, last.AddDays(7).AddMinutes(-1)));
            Assert.True(UpdateCheck.IsDue(last, 0, last));
        }

        // Writes the program's own Run value, so the value found before the test is put back.
        [Fact]
        public void AutoStartupWritesExePathWithArgumentAndDeletesIt()
        {
            string name = Fenvitro.Briverel.Assembly.getProductName();
            object before;
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RunKey)) { before = rk.GetValue(name); }
            try
            {
                Register register = new Register();
                register.WriteAutoStartup(true);
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RunKey))
                {
                    // The command is the assembly path in quotes, so a path with spaces stays one
                    // argument, followed by a space and the start-up argument.
                    Assert.Equal("\"" + typeof(Register).Assembly.Location + "\" " + Register.StartedWithWindowsArgument, rk.GetValue(name));
                }

                register.WriteAutoStartup(false);
                // Disabling twice must not throw when the value is already gone.
                register.WriteAutoStartup(false);
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(RunKey))
                {
                    Assert.Null(rk.GetValue(name));
                }
            }
            finally
            {
                // CreateSubKey opens the key with write access, creating it if absent, whereas
                // OpenSubKey with only a name opens it read-only.
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    if (before != null) rk.SetValue(name, before);
                }
            }
        }
    }
}
