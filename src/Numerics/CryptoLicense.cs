namespace Numerics
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Runtime.InteropServices;

    #region IMPLEMENTATION hidden

    /// <summary>
    /// Event payload holding either an error or a ToggleMode value, plus first and last seen times.
    /// Fields are internal, so only this assembly fills them; consumers read them through Info and
    /// Error.
    /// </summary>
    sealed class DriverEventArgs : EventArgs
    {
        internal Exception ErrorData; internal ToggleMode InfoData;
        internal DateTime FirstSeen; internal DateTime LastSeen;
        internal DriverEventArgs() { }
        public ToggleMode Info { get { return InfoData; } }
        public Exception Error { get { return ErrorData; } }
    }

    /// <summary>
    /// Hidden from the designer and editor member lists. State is also kept out of the property
    /// grid.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    sealed class LicenseControl : Control
    {
        AccessRights state = new AccessRights();
        [Browsable(false)]
        public AccessRights State { get { return state; } }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Drawn after the base paint so the text lands over the background; the newline splits
            // the caption over two lines at the top-left corner.
            e.Graphics.DrawString("CryptoLicense\nControl", this.Font, System.Drawing.SystemBrushes.WindowText, new PointF(0, 0));
        }
    }

    #endregion

    sealed class DebuggerDetector
    {
        #region FIELD(S), hidden

        internal const UInt32 ProcessQueryAccess = 1024, AccessMask = 64;
        internal const int InheritHandle = 0;
        /// <summary>
        /// Static because the EnumWindows callback has no instance to write to; it is reset to
        /// false before each enumeration.
        /// </summary>
        static bool debuggerWindowFound;

        #endregion

        #region METHODS(static), hidden

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, EntryPoint = "LoadLibrary")]
        internal static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", ExactSpelling = true, EntryPoint = "SetLastError")]
        internal extern static void SetLastError(uint errorCode);

        [DllImport("kernel32.dll", ExactSpelling = true, EntryPoint = "CloseHandle")]
        internal extern static int CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", ExactSpelling = true, EntryPoint = "OpenProcess")]
        internal static extern IntPtr OpenProcess(uint desiredAccess, int inheritHandle, uint processId);

        [DllImport("kernel32.dll", ExactSpelling = true, EntryPoint = "GetCurrentProcessId")]
        internal extern static uint GetCurrentProcessId();

        /// <summary>
        /// Each GetProcAddress import is typed to return a specific delegate, so the marshaller
        /// turns the export into something callable. A missing export gives null, which the callers
        /// test before invoking.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress", ExactSpelling = true)]
        internal extern static QueryInformationFunc GetProcAddressQueryInfo(IntPtr module, string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress", ExactSpelling = true)]
        internal extern static QueryDebugPortFunc GetProcAddressDebugPort(IntPtr module, string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress", ExactSpelling = true)]
        internal extern static IsDebuggerPresentFunc GetProcAddressIsDebuggerPresent(IntPtr module, string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress", ExactSpelling = true)]
        internal extern static OutputDebugStringFunc GetProcAddressOutputDebugString(IntPtr module, string procName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress", ExactSpelling = true)]
        internal extern static EnumWindowsFunc GetProcAddressEnumWindows(IntPtr module, string procName);

        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "GetClassName")]
        internal extern static int GetClassName(IntPtr hWnd, System.Text.StringBuilder className, int maxCount);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "GetProcAddress", ExactSpelling = true)]
        internal extern static CheckRemoteDebuggerPresentFunc GetProcAddressCheckRemote(IntPtr module, string procName);

        /// <summary>
        /// Returning 0 stops the enumeration at the first matching class name, and returning 1
        /// moves on to the next window. The match ignores case.
        /// </summary>
        static int FindDebuggerWindow(IntPtr hWnd, IntPtr lParam)
        {
            string[] OLLYDBG = new[] { "OLLYDBG" };
            var className = GetWindowClassName(hWnd);
            foreach (var debuggerClass in OLLYDBG) if (string.Compare(className, debuggerClass, true) == 0) { debuggerWindowFound = true; return 0; }
            return 1;
        }

        internal static string GetWindowClassName(IntPtr hWnd)
        {
            // The class name is cut off at the 260-character buffer.
            StringBuilder c = new StringBuilder(260); GetClassName(hWnd, c, c.Capacity); return c.ToString();
        }

        /// <summary>
        /// Checks run cheapest first: the managed attach flag, then native IsDebuggerPresent, then
        /// the remote check on a handle to this process, then the window scan. Only LayoutException
        /// leaves this method; any other failure, such as a missing export, counts as no debugger.
        /// </summary>
        internal static bool CheckForDebugger()
        {
            // The remote result counts only when the call itself succeeds and sets the flag. A
            // zero handle skips the check, and the finally closes the handle even if the check
            // throws.
            try { if (Debugger.IsAttached) throw new LayoutException("Debugger is attached"); var kernel32 = LoadLibrary("kernel32.dll"); var isDebuggerPresent = GetProcAddressIsDebuggerPresent(kernel32, "IsDebuggerPresent"); if (isDebuggerPresent != null && isDebuggerPresent() != 0) throw new LayoutException("Debugger is present"); var processId = GetCurrentProcessId(); var process = OpenProcess(ProcessQueryAccess, 0, processId); if (process != IntPtr.Zero) try { var checkRemote = GetProcAddressCheckRemote(kernel32, "CheckRemoteDebuggerPresent"); if (checkRemote != null) { int isPresent = 0; if (checkRemote(process, ref isPresent) != 0 && isPresent != 0) throw new LayoutException("Remote debugger is present"); } } finally { CloseHandle(process); } try { var user32 = LoadLibrary("user32.dll"); var enumWindows = GetProcAddressEnumWindows(user32, "EnumWindows"); if (enumWindows != null) { debuggerWindowFound = false; enumWindows(FindDebuggerWindow, IntPtr.Zero); if (debuggerWindowFound) throw new LayoutException("Debugger window is present"); } } catch { } }
            catch (LayoutException) { throw; }
            catch { }
            return false;
        }

        #endregion

        /// <summary>
        /// Sequential layout keeps the six pointer-sized fields in declared order, matching the
        /// native structure the call fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal sealed class ProcessBasicInformation
        {
            internal IntPtr Reserved1; internal IntPtr PebBaseAddress;
            internal IntPtr Reserved2; internal IntPtr Reserved3;
            internal IntPtr UniqueProcessId; internal IntPtr InheritedFromUniqueProcessId;
        }

        #region DELEGATES, hidden

        /// <summary>
        /// These signatures follow the native exports: an int return stands for BOOL, where nonzero
        /// means true.
        /// </summary>
        internal delegate int CheckRemoteDebuggerPresentFunc(IntPtr hProcess, ref int pbDebuggerPresent);

        internal delegate int QueryDebugPortFunc(IntPtr ProcessHandle, int ProcessInformationClass, out uint debugPort, uint ProcessInformationLength, out uint ReturnLength);

        internal delegate int QueryInformationFunc(IntPtr ProcessHandle, int ProcessInformationClass, ProcessBasicInformation ProcessInformation, uint ProcessInformationLength, out UInt32 ReturnLength);

        internal delegate void OutputDebugStringFunc([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);

        internal delegate int EnumWindowsCallback(IntPtr wnd, IntPtr lParam);

        internal delegate int EnumWindowsFunc(EnumWindowsCallback lpEnumFunc, IntPtr lParam);

        internal delegate int IsDebuggerPresentFunc();

        #endregion
    }
}
