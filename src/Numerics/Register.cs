using Microsoft.Win32;

namespace Numerics
{
    /// <summary>
    /// The program's value in the per-user Run key, which starts it when Windows starts.
    /// </summary>
    public sealed class Register
    {
        /// <summary>
        /// The argument the Run value passes to the program; App sets ApplicationStartedWithWindows
        /// when it finds it on the command line.
        /// </summary>
        public const string StartedWithWindowsArgument = "/StartedWithWindows";

        private const string RunKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// True writes the value (named after the product: the quoted exe path and the argument),
        /// false deletes it. CreateSubKey opens the Run key, or creates it when it is missing.
        /// </summary>
        public void WriteAutoStartup(bool enable)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                string name = Fenvitro.Briverel.Assembly.getProductName();
                if (enable)
                    rk.SetValue(name, "\"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\" " + StartedWithWindowsArgument);
                else
                    rk.DeleteValue(name, false);
            }
        }
    }
}
