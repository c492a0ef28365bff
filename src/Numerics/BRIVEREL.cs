/*
 * Declares the shared types of a buffer-streaming driver layer: flag and state enums,
 * event-handler delegates, the driver and processor interfaces, and two sequentially laid-out
 * structs for native interop. The interop struct and its Cdecl callback delegates fix field order
 * and calling convention so that memory and calls match what unmanaged code expects. Several
 * sealed holder classes each expose one static field, giving process-wide storage for an IPC
 * server channel, a mutex, a WPF callback, update-check info and an input element.
 */
namespace Numerics {
    internal delegate void DataReceivedHandler(object sender, BufferEventArgs e);
    [global::System.Flags]
    internal enum ChannelFlags {
        Input = 1,
        Output = 2,
        Duplex = 4,
        Monitor = 8,
        Synchronized = 16,
        Buffered = 32,
    }
    [global::System.Flags]
    internal enum ProcessFlags : uint {
        None = 0u,
        Enabled = 1u,
        Readable = 2u,
        Writable = 4u,
        /// <summary>
        /// Equals Readable | Writable: 2 + 4 = 6.
        /// </summary>
        ReadWrite = 6u,
        Hidden = 8u,
        SystemOnly = 16u,
        Archive = 32u,
        Temporary = 64u,
        Compressed = 128u,
        Encrypted = 256u,
        Sparse = 512u,
        ReparsePoint = 1024u,
        Offline = 2048u,
        NotIndexed = 4096u,
        Reserved13 = 8192u,
        Reserved14 = 16384u,
        Reserved15 = 32768u,
        Reserved16 = 65536u,
        Reserved17 = 131072u,
        Reserved18 = 262144u,
        Reserved19 = 524288u,
        Reserved20 = 1048576u,
        Reserved21 = 2097152u,
        Reserved22 = 4194304u,
        Reserved23 = 8388608u,
        Reserved24 = 16777216u,
        Reserved25 = 33554432u,
        Reserved26 = 67108864u,
        Reserved27 = 134217728u,
        Reserved28 = 268435456u,
        Reserved29 = 536870912u,
        Reserved30 = 1073741824u,
        Reserved31 = 2147483648u,
        MaskLow = 36352u,
        MaskMid = 298496u,
        MaskHigh = 302182720u,
        MaskTop = 641728512u,
        MaskBand = 33685760u,
    }
    internal interface IAsioDriver {
        DriverCapabilities Capabilities {
            get;
        }
        int Initialize(IStreamProcessor processor, int sampleRate, int requestedBufferSize);
        void Attach(IStreamProcessor processor);
        void Detach(IStreamProcessor processor);
    }
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    internal struct AsioCallbacks {
        /// <summary>
        /// Any delegate stored here must stay referenced from managed code while native code can
        /// still call it, or the garbage collector may reclaim its thunk.
        /// </summary>
        public BufferSwitchCallback BufferSwitch;
        public SampleRateCallback SampleRateChanged;
        public MessageCallback AsioMessage;
        public BufferSwitchTimeInfoCallback BufferSwitchTimeInfo;
        /// <summary>
        /// Cdecl matches the caller-cleans-stack convention that the native caller uses. Without
        /// it, the default convention is used instead.
        /// </summary>
        [global::System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate global::System.IntPtr BufferSwitchTimeInfoCallback(global::System.IntPtr asioTimeParam, int doubleBufferIndex, bool directProcess);
        [global::System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void SampleRateCallback(double sRate);
        [global::System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate int MessageCallback(global::Fenvitro.Briverel.StreamService.ASIOMessageSelector selector, int value, global::System.IntPtr message, global::System.IntPtr opt);
        [global::System.Runtime.InteropServices.UnmanagedFunctionPointerAttribute(global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
        internal delegate void BufferSwitchCallback(int doubleBufferIndex, bool directProcess);
    }
    /// <summary>
    /// A single static field shared by the whole process. It stays null until some code assigns it,
    /// and every reader sees the same instance.
    /// </summary>
    internal sealed class IpcChannelHolder {
        internal static global::System.Runtime.Remoting.Channels.Ipc.IpcServerChannel Channel;
    }
    internal sealed class MutexHolder {
        internal static global::System.Threading.Mutex Mutex;
    }
    internal interface IStreamProcessor {
        void ProcessBuffers(global::Fenvitro.Briverel.StreamService.StreamInputBuffers inputChannels, global::Fenvitro.Briverel.StreamService.StreamOutputBuffers outputChannels);
        void StreamingWasStopped();
    }
    internal enum StreamState {
        Stopped = 0,
        Running = 1,
    }
    [global::System.Flags]
    internal enum StreamOptions {
        Interleaved = 1,
        Direct = 2,
        Mirrored = 4,
        Looped = 8,
        Muted = 16,
        /// <summary>
        /// Exclusive skips the bits from 32 to 128. It is 256, so it never overlaps the lower
        /// options when they are combined.
        /// </summary>
        Exclusive = 256,
    }
    internal enum ChannelDirection {
        /// <summary>
        /// Disabled is 0, so it is also the value of an uninitialized field of this type.
        /// </summary>
        Disabled = 0,
        Input = 1,
        Output = 2,
    }
    internal sealed class PropertyChangedCallbackHolder {
        internal static global::System.Windows.PropertyChangedCallback Callback;
    }
    internal sealed class UpdateCheckHolder {
        internal static global::System.Deployment.Application.UpdateCheckInfo UpdateInfo;
    }
    internal sealed class InputElementHolder {
        internal static global::System.Windows.IInputElement Element;
    }
    internal delegate void StatusChangedHandler(object sender, DriverEventArgs e);
    [global::System.Flags]
    internal enum FileAccessFlags {
        None = 0,
        Read = 1,
        Write = 2,
        Execute = 4,
        Append = 8,
        Create = 16,
        Truncate = 32,
        Exclusive = 64,
        /// <summary>
        /// All is the OR of every other flag: 1+2+4+8+16+32+64 = 127.
        /// </summary>
        All = 127,
    }
    internal enum DriverState {
        Idle = 0,
        Attached = 1,
        Detached = 2,
    }
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
    internal struct DriverInfo {
        public double SampleRate;
        public VersionInfo InputFormat;
        public VersionInfo OutputFormat;
        public double Latency;
        public ChannelFlags Flags;
        /// <summary>
        /// ByValTStr embeds a fixed 12-character buffer inline. When marshaled, a longer string is
        /// truncated to 11 characters plus a terminator.
        /// </summary>
        [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 12)]
        public string Label;
    }
}
