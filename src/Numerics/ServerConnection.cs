using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Fenvitro.Briverel.StreamService;
using NAudio.Wave.Asio;
using AsioSampleType = Fenvitro.Briverel.StreamService.AsioSampleType;

namespace Numerics {
    /// <summary>
    /// Lists the ASIO drivers installed on this machine.
    /// </summary>
    internal static class StreamServerDirectory {
        public static string[] GetServerNames() {
            return NAudio.Wave.AsioOut.GetDriverNames();
        }
    }

    /// <summary>
    /// One open ASIO driver. Each period the driver's buffers are converted, every attached
    /// processor fills the outputs, and the result goes back to the card.
    /// </summary>
    internal sealed class ServerConnection : IAsioDriver {
        /// <summary>
        /// Native ASIOBufferInfo: isInput, channelNum, then the two halves of the double buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct BufferInfo {
            public int isInput;
            public int channelNum;
            public IntPtr buffer0;
            public IntPtr buffer1;
        }

        private readonly string name;
        private AsioDriverExt driverExt;
        private AsioDriver driver;
        // Set by the driver's reset request: the next Initialize opens the driver again.
        private volatile bool resetRequested;
        private readonly DriverCapabilities capabilities = new DriverCapabilities();
        private readonly List<IStreamProcessor> processors = new List<IStreamProcessor>();
        private readonly object processorsLock = new object();
        // Kept in a field so the delegates stay alive as long as the driver may call them.
        private NAudio.Wave.Asio.AsioCallbacks callbacks;
        private BufferInfo[] bufferInfos;
        private IntPtr[] inputPointers;
        private IntPtr[] outputPointers;
        private StreamInputBuffers inputBuffers;
        private StreamOutputBuffers outputBuffers;
        private int bufferSize;
        private bool buffersCreated;
        private bool outputReadySupported;
        private bool running;

        public ServerConnection(string name) {
            this.name = name;
            Open();
            callbacks = new NAudio.Wave.Asio.AsioCallbacks {
                pbufferSwitch = BufferSwitch,
                psampleRateDidChange = rate => { },
                pasioMessage = AsioMessage,
                pbufferSwitchTimeInfo = (timeInfo, index, direct) => { BufferSwitch(index, direct); return IntPtr.Zero; }
            };
        }

        /// <summary>
        /// Opens the driver by its name and reads its channels.
        /// </summary>
        private void Open() {
            driver = AsioDriver.GetAsioDriverByName(name);
            driverExt = new AsioDriverExt(driver);
            capabilities.InputChannelInfos.Clear();
            capabilities.OutputChannelInfos.Clear();
            foreach (AsioChannelInfo info in driverExt.Capabilities.InputChannelInfos) {
                capabilities.InputChannelInfos.Add(ToChannelInfo(info));
            }
            foreach (AsioChannelInfo info in driverExt.Capabilities.OutputChannelInfos) {
                capabilities.OutputChannelInfos.Add(ToChannelInfo(info));
            }
        }

        private static ChannelInfo ToChannelInfo(AsioChannelInfo info) {
            return new ChannelInfo {
                channel = info.channel,
                isInput = info.isInput,
                isActive = info.isActive,
                channelGroup = info.channelGroup,
                type = (AsioSampleType)info.type,
                name = info.name
            };
        }

        public DriverCapabilities Capabilities {
            get { return capabilities; }
        }

        /// <summary>
        /// Sets the sample rate and creates the driver buffers over every channel, of the requested
        /// size brought onto the driver's grid within its limits or, for 0, of its preferred size.
        /// Returns the size used. While other processors are streaming, the running buffers are
        /// kept. After a reset request the driver is released and opened again first.
        /// </summary>
        public int Initialize(IStreamProcessor processor, int sampleRate, int requestedBufferSize) {
            lock (processorsLock) {
                if (running && processors.Count > 0 && !processors.Contains(processor)) {
                    return bufferSize;
                }
            }
            StopDriver();
            if (buffersCreated) {
                driver.DisposeBuffers();
                buffersCreated = false;
            }
            if (resetRequested) {
                resetRequested = false;
                driver.ReleaseComAsioDriver();
                Open();
            }
            driverExt.SetSampleRate(sampleRate);

            int minSize, maxSize, preferredSize, granularity;
            driver.GetBufferSize(out minSize, out maxSize, out preferredSize, out granularity);
            bufferSize = requestedBufferSize > 0 ? Math.Min(Math.Max(requestedBufferSize, minSize), maxSize) : preferredSize;
            // Granularity -1: powers of two only; a positive one: steps from minSize.
            if (granularity == -1) {
                int power = 1;
                while (power * 2 <= bufferSize) {
                    power *= 2;
                }
                bufferSize = Math.Max(power, minSize);
            }
            else if (granularity > 0) {
                bufferSize = minSize + (bufferSize - minSize) / granularity * granularity;
            }

            int inputs = capabilities.InputChannelInfos.Count;
            int outputs = capabilities.OutputChannelInfos.Count;
            bufferInfos = new BufferInfo[inputs + outputs];
            for (int i = 0; i < bufferInfos.Length; i++) {
                bufferInfos[i].isInput = i < inputs ? 1 : 0;
                bufferInfos[i].channelNum = i < inputs ? i : i - inputs;
            }
            GCHandle handle = GCHandle.Alloc(bufferInfos, GCHandleType.Pinned);
            try {
                driver.CreateBuffers(handle.AddrOfPinnedObject(), bufferInfos.Length, bufferSize, ref callbacks);
            }
            finally {
                handle.Free();
            }
            buffersCreated = true;
            outputReadySupported = driver.OutputReady() == AsioError.ASE_OK;

            inputPointers = new IntPtr[inputs];
            outputPointers = new IntPtr[outputs];
            inputBuffers = new StreamInputBuffers(inputs, bufferSize, inputs > 0 ? capabilities.InputChannelInfos[0].type : AsioSampleType.Int32LSB);
            outputBuffers = new StreamOutputBuffers(outputs, bufferSize, outputs > 0 ? capabilities.OutputChannelInfos[0].type : AsioSampleType.Int32LSB);
            return bufferSize;
        }

        /// <summary>
        /// The first attached processor starts the stream.
        /// </summary>
        public void Attach(IStreamProcessor processor) {
            lock (processorsLock) {
                if (!processors.Contains(processor)) {
                    processors.Add(processor);
                }
            }
            if (!running) {
                driver.Start();
                running = true;
            }
        }

        /// <summary>
        /// Once this returns, the processor gets no further ProcessBuffers call: a period holds
        /// the same lock while it runs the processors. The last detach stops the stream.
        /// </summary>
        public void Detach(IStreamProcessor processor) {
            bool last;
            lock (processorsLock) {
                processors.Remove(processor);
                last = processors.Count == 0;
            }
            if (last) {
                StopDriver();
            }
        }

        /// <summary>
        /// Stops the stream, tells the attached processors, and releases the driver.
        /// </summary>
        public void Close() {
            StreamingStopped();
            if (buffersCreated) {
                driver.DisposeBuffers();
                buffersCreated = false;
            }
            driver.ReleaseComAsioDriver();
        }

        private void StopDriver() {
            if (running) {
                driver.Stop();
                running = false;
            }
        }

        /// <summary>
        /// Detaches every processor, stops the stream and calls StreamingWasStopped on each
        /// processor on the UI dispatcher.
        /// </summary>
        private void StreamingStopped() {
            IStreamProcessor[] stopped;
            lock (processorsLock) {
                stopped = processors.ToArray();
                processors.Clear();
            }
            StopDriver();
            foreach (IStreamProcessor processor in stopped) {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(processor.StreamingWasStopped));
            }
        }

        private void BufferSwitch(int doubleBufferIndex, bool directProcess) {
            lock (processorsLock) {
                for (int i = 0; i < bufferInfos.Length; i++) {
                    IntPtr pointer = doubleBufferIndex == 0 ? bufferInfos[i].buffer0 : bufferInfos[i].buffer1;
                    if (i < inputPointers.Length) {
                        inputPointers[i] = pointer;
                    }
                    else {
                        outputPointers[i - inputPointers.Length] = pointer;
                    }
                }
                inputBuffers.SetRawBuffers(inputPointers);
                outputBuffers.ResetOutputBuffers();
                foreach (IStreamProcessor processor in processors) {
                    processor.ProcessBuffers(inputBuffers, outputBuffers);
                }
                outputBuffers.ConvertAudioBufferToRaw(outputPointers);
            }
            if (outputReadySupported) {
                driver.OutputReady();
            }
        }

        private int AsioMessage(AsioMessageSelector selector, int value, IntPtr message, IntPtr opt) {
            switch (selector) {
                case AsioMessageSelector.kAsioSelectorSupported:
                    AsioMessageSelector asked = (AsioMessageSelector)value;
                    return asked == AsioMessageSelector.kAsioEngineVersion || asked == AsioMessageSelector.kAsioResetRequest
                        || asked == AsioMessageSelector.kAsioResyncRequest || asked == AsioMessageSelector.kAsioLatenciesChanged ? 1 : 0;
                case AsioMessageSelector.kAsioEngineVersion:
                    return 2;
                case AsioMessageSelector.kAsioResetRequest:
                    // The driver must not be stopped from its own callback: the UI thread does it.
                    resetRequested = true;
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(StreamingStopped));
                    return 1;
                case AsioMessageSelector.kAsioResyncRequest:
                case AsioMessageSelector.kAsioLatenciesChanged:
                    return 1;
                default:
                    return 0;
            }
        }
    }
}
