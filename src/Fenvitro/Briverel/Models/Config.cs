/*
 * Holds one audio routing configuration: descriptive text, a matrix filter, an output selection, a
 * graphics view model, the sample rate, the chosen stream server and an optional buffer size
 * request, all written to and read from XML in a fixed element order. Most setters raise
 * PropertyChanged and mark the config dirty, and setters that change the audio path stop playback,
 * apply the value and then play again. Play, Stop and Apply attach the config to an IAsioDriver
 * acquired from StreamingSettings.singleton. If starting fails, or streaming ends while play is
 * still requested, a DispatcherTimer retries with exponential backoff and jitter.
 * UpdateAudioInputsAndOutputs resizes two channel lists in place; the matrix filter shares them,
 * and ProcessBuffers runs the filter under a lock object it also shares.
 */
using Fenvitro.Briverel.Graphics;
using Fenvitro.Briverel.Misc;
using Fenvitro.Briverel.StreamService;
using Fenvitro.Briverel.Views;
using Numerics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Fenvitro.Briverel.Models
{
    /// <summary>
    /// The XmlElement Order values fix the element sequence, so on load streamServerName (9) is
    /// read before streamServerNumber (10), and that number's setter can use the name.
    /// </summary>
    [Serializable]
    public class Config : INotifyPropertyChanged, IStreamProcessor, IDisposable
    {
        private string _version;
        private string _name;
        private string _author;
        private string _description;
        private MatrixFilter _matrixFilter;
        private OutputSelection _outputSelection;
        private GraphicVMBase _graphicVMBase;
        private int _sampleRate;
        /// <summary>
        /// Index into StreamingSettings.singleton.streamServerList of the server this config holds,
        /// or -1 for none; it is not saved, and streamServerNumber rebuilds it on load.
        /// </summary>
        private int _streamServerNumberReal = -1;
        /// <summary>
        /// Driver returned by AcquireServer for that index. It may be null while the index is set,
        /// and the reconnect tick then retries the lookup.
        /// </summary>
        private IAsioDriver _streamServer;
        private int _requestBufferSizeValue;
        /// <summary>
        /// When true, TryStartStreaming passes _requestBufferSizeValue to Initialize; when false it
        /// passes 0.
        /// </summary>
        private bool _requestBufferSize;
        private string _filename;
        private ConfigView _configView;
        private bool disposed = false;

        /// <summary>
        /// The same object is handed to the matrix filter, so the filter and ProcessBuffers lock on
        /// one monitor.
        /// </summary>
        private LockObject lockObject;
        private DispatcherTimer reconnectTimer;
        /// <summary>
        /// Exponent for the backoff in GetNextReconnectDelay; StartReconnectTimer and
        /// StopReconnectTimer reset it to 0.
        /// </summary>
        private int reconnectAttempt = 0;
        // Jitter fraction for reconnect delay (±15%)
        private const double ReconnectJitterFraction = 0.15;
        /// <summary>
        /// Static, so every Config draws its jitter from one generator.
        /// </summary>
        private static readonly Random reconnectRng = new Random();
        private TimeSpan reconnectBaseDelay = TimeSpan.FromSeconds(1); // base delay between attempts
        private TimeSpan reconnectMaxDelay = TimeSpan.FromSeconds(10); // upper cap
        /// <summary>
        /// Saved identity of the server: the name and index recorded whenever
        /// streamServerNumberReal changes, and resolved back to a live index when the file is
        /// loaded.
        /// </summary>
        private string _streamServerName = "";
        private int _streamServerNumber = -1;

        public Config()
        {
            // _name starts as null, so assigning "" counts as a change and marks the config dirty;
            // the IsDirty reset below undoes this.
            this.name = "";
            this.author = "";
            this.description = "";
            this.filename = "";
            audioInputs = new ObservableCollection<AudioIODescriptor>();
            audioOutputs = new ObservableCollection<AudioIODescriptor>();
            // matrixFilter is still null here and no server is set, so this builds each list with
            // only the "None" entry.
            UpdateAudioInputsAndOutputs();

            // Must exist before the matrixFilter setter runs, because that setter gives the filter
            // this lock.
            lockObject = new LockObject() { name = "lock" };
            matrixFilter = new MatrixFilter();
            matrixFilter.audioInputs = audioInputs;
            matrixFilter.audioOutputs = audioOutputs;
            isPlaying = false;
            // Set after matrixFilter because the setter writes the rate into the filter;
            // graphicVMBase is still null at this point, so its setter copies the rate later.
            sampleRate = 192000;
            _streamServerNumberReal = -1;
            requestBufferSize = false;
            requestBufferSizeValue = 2048;

            // The setter links the selection to the matrix filter already created and subscribes
            // to it so changes mark the config dirty.
            outputSelection = new OutputSelection();

            // The setter copies sampleRate and outputSelection into the view model and subscribes
            // to its OnIsDirty event; an Eq and a FrequencyResponse graphic are then added.
            graphicVMBase = new GraphicVMBase();
            graphicVMBase.graphics.Add(new GraphicVMElement() { type = GraphicType.Eq });
            graphicVMBase.graphics.Add(new GraphicVMElement() { type = GraphicType.FrequencyResponse });
            // The setters above raised IsDirty, so a new config is reset to clean here.
            IsDirty = false;

            colorGeneratorForOutputStrips = new ColorGenerator();

            configView = new ConfigView() { DataContext = this };

            // Initialize reconnect timer (UI thread)
            reconnectTimer = new DispatcherTimer();
            // The timer is only wired here; it is started by StartReconnectTimer.
            reconnectTimer.Tick += OnReconnectTick;
            reconnectAttempt = 0;

            // Removed again in Dispose, so a disposed config is not kept referenced by the
            // application settings object.
            Properties.Settings.Default.PropertyChanged += Default_PropertyChanged;
        }
        /// <summary>
        /// Version, name, author and description all follow one pattern: an equal value is ignored,
        /// and a new one raises PropertyChanged and marks the config dirty.
        /// </summary>
        [XmlElement(Order = 1)]
        public string version
        {
            get { return _version; }
            set
            {
                if (value != _version)
                {
                    _version = value;
                    NotifyPropertyChanged("version");
                    IsDirty = true;
                }
            }
        }

        [XmlElement(Order = 2)]
        public string name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged("name");
                    IsDirty = true;
                }
            }
        }

        [XmlElement(Order = 3)]
        public string author
        {
            get { return _author; }
            set
            {
                if (value != _author)
                {
                    _author = value;
                    NotifyPropertyChanged("author");
                    IsDirty = true;
                }
            }
        }

        [XmlElement(Order = 4)]
        public string description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    NotifyPropertyChanged("description");
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Every assignment, including the one made during XML load, rewires the filter to this
        /// config: parent, shared lock, current rate and the shared channel lists. The value must
        /// not be null, since it is dereferenced at once.
        /// </summary>
        [XmlElement(Order = 5)]
        public MatrixFilter matrixFilter
        {
            get { return _matrixFilter; }
            set
            {
                _matrixFilter = value;
                _matrixFilter.parentConfig = this;
                _matrixFilter.lockObject = lockObject;
                // During load the filter (Order 5) arrives before sampleRate (Order 8), so it
                // first gets the constructor's 192000; if the file holds another rate, the
                // sampleRate setter then pushes that value into the filter.
                _matrixFilter.sampleRate = _sampleRate;
                _matrixFilter.audioInputs = audioInputs;
                _matrixFilter.audioOutputs = audioOutputs;
                // A loaded matrix may use channels the driver lacks; they still need entries.
                UpdateAudioInputsAndOutputs();
                NotifyPropertyChanged("matrixFilter");
            }
        }

        [XmlElement(Order = 6)]
        public OutputSelection outputSelection
        {
            get { return _outputSelection; }
            set
            {
                if (value != _outputSelection)
                {
                    // Unsubscribe old
                    if (_outputSelection != null)
                    {
                        _outputSelection.PropertyChanged -= OutputSelection_PropertyChanged;
                    }

                    _outputSelection = value;
                    // The selection is tied to whatever filter is current at the time of
                    // assignment.
                    _outputSelection.matrixFilter = matrixFilter;
                    if (_graphicVMBase != null)
                    {
                        // Keeps the graphics view model on the same selection object as the
                        // config.
                        _graphicVMBase.outputSelection = outputSelection;
                    }

                    // Subscribe new
                    if (_outputSelection != null)
                    {
                        _outputSelection.PropertyChanged += OutputSelection_PropertyChanged;
                    }

                    NotifyPropertyChanged("outputSelection");
                }
            }
        }

        /// <summary>
        /// Any property change inside the selection counts as an unsaved change of the config.
        /// </summary>
        private void OutputSelection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        [XmlElement(Order = 7)]
        public GraphicVMBase graphicVMBase
        {
            get { return _graphicVMBase; }
            set
            {
                // Unsubscribe old
                if (_graphicVMBase != null)
                {
                    _graphicVMBase.OnIsDirty -= GraphicVMBase_OnIsDirty;
                }

                _graphicVMBase = value;
                // The new view model gets the current rate and selection before it is subscribed;
                // the value is dereferenced here, so it must not be null.
                _graphicVMBase.samplerate = sampleRate;
                _graphicVMBase.outputSelection = outputSelection;

                // Subscribe new
                if (_graphicVMBase != null)
                {
                    _graphicVMBase.OnIsDirty += GraphicVMBase_OnIsDirty;
                }

                NotifyPropertyChanged("graphicVMBase");
            }
        }

        /// <summary>
        /// Dirty reports from the graphics are forwarded to the config.
        /// </summary>
        private void GraphicVMBase_OnIsDirty(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        [XmlElement(Order = 8)]
        public int sampleRate
        {
            get { return _sampleRate; }
            set
            {
                // Stop, change, then Play, so Initialize is called again with the new rate. A
                // config that is only reconnecting is not playing, so it is not stopped, and its
                // next timer tick starts it with the new rate.
                if (value != _sampleRate)
                {
                    bool wasPlaying = false;
                    if (isPlaying)
                    {
                        wasPlaying = true;
                        Stop();
                    }
                    _sampleRate = value;
                    matrixFilter.sampleRate = _sampleRate;
                    // Null while the constructor sets the initial rate, before any view model
                    // exists.
                    if (graphicVMBase != null)
                    {
                        graphicVMBase.samplerate = _sampleRate;
                    }
                    if (wasPlaying == true)
                    {
                        Play();
                    }
                    NotifyPropertyChanged("sampleRate");
                    IsDirty = true;
                }
            }
        }

        [XmlIgnore]
        public int streamServerNumberReal
        {
            get { return _streamServerNumberReal; }
            set
            {
                if (value != _streamServerNumberReal)
                {
                    bool wasPlaying = false;
                    // Playback is stopped before the server is released, so the driver is detached
                    // first.
                    if (isPlaying)
                    {
                        wasPlaying = true;
                        Stop();
                    }
                    // Only a server this config did acquire is released.
                    if (_streamServerNumberReal != -1 && _streamServer != null)
                    {
                        StreamingSettings.singleton.ReleaseServer(_streamServerNumberReal);
                    }
                    _streamServerNumberReal = value;
                    if (_streamServerNumberReal == -1)
                    {
                        // Through the streamServer setter, so the channel lists are rebuilt for
                        // the new driver or for no driver.
                        streamServer = null;
                    }
                    else
                    {
                        streamServer = StreamingSettings.singleton.AcquireServer(_streamServerNumberReal);
                    }
                    if (wasPlaying == true)
                    {
                        // Play runs only if the config was playing; if the new server cannot
                        // start, Play leaves it reconnecting.
                        Play();
                    }

                    NotifyPropertyChanged("streamServerNumberReal");
                    IsDirty = true;
                    // Records what will be saved. For example, with streamServerList ["A","B","C"]
                    // and value 2, the name becomes "C" and the number 2. Any value other than -1
                    // must be a valid index into that list.
                    if (value == -1)
                    {
                        _streamServerName = "";
                        _streamServerNumber = -1;
                    }
                    else
                    {
                        _streamServerName = StreamingSettings.singleton.streamServerList[value];
                        _streamServerNumber = value;
                    }
                }
            }
        }

        /// <summary>
        /// Plain setter with no notification; on load it only stores the name for the
        /// streamServerNumber setter that follows. A null name matches no list entry there and
        /// leads to no server.
        /// </summary>
        [XmlElement(IsNullable = true, Order = 9)]
        public string streamServerName
        {
            get
            {
                return _streamServerName;
            }
            set
            {
                _streamServerName = value;
            }
        }

        /// <summary>
        /// Resolves the saved index and name to a live server index. For example, with list
        /// ["A","B","A"]: saved "B"/0 finds one "B" and follows it to index 1; saved "A"/2 finds
        /// two entries and keeps 2 because list[2] is "A"; saved "A"/1 gets no server because
        /// list[1] is "B".
        /// </summary>
        [XmlElement(Order = 10)]
        public int streamServerNumber
        {
            get
            {
                return _streamServerNumber;
            }
            set
            {
                
                // no server
                if (value == -1)
                {
                    streamServerNumberReal = -1;
                    _streamServerName = "";
                    return;
                }
                // The name is still "" when the file had no name element, because nothing before
                // this setter changes it; only the index can be checked then.
                if (_streamServerName == "")
                {
                    // old briverel file without streamServerName element
                    if (value < StreamingSettings.singleton.streamServerList.Count)
                    {
                        // Selecting a server through streamServerNumberReal also overwrites the
                        // stored name and number from the live list.
                        streamServerNumberReal = value;
                    }else
                    {
                        streamServerNumberReal = -1;
                        _streamServerName = "";
                    }
                }else
                {
                    // new briverel file with streamServerName element
                    // try to find a server with the name
                    // find how many entries with that name
                    int count = 0;
                    // Counts how often the saved name appears, because the list may hold several
                    // servers with the same name.
                    for (int i = 0; i < StreamingSettings.singleton.streamServerList.Count; i++)
                    {
                        if (StreamingSettings.singleton.streamServerList[i] == _streamServerName)
                        {
                            count++;
                        }
                    }
                    if (count == 0 )
                    {
                        // no entry found for this name -> server config not fonud
                        streamServerNumberReal = -1;
                        _streamServerName = "";
                    }else
                    if (count == 1)
                    {
                        // only one entry found -> true server config found
                        streamServerNumberReal = StreamingSettings.singleton.streamServerList.IndexOf(_streamServerName);
                    }else
                    {
                        // multiple names found
                        // verify we have the exact server loaded by using value
                        if (value < StreamingSettings.singleton.streamServerList.Count)
                        {
                            // With duplicate names the saved index is trusted only if it still
                            // points at an entry with that name.
                            if (StreamingSettings.singleton.streamServerList[value] == _streamServerName)
                            {
                                streamServerNumberReal = value;
                            }
                            else
                            {
                                // saved server config not found
                                streamServerNumberReal = -1;
                                _streamServerName = "";
                            }
                        }else
                        {
                            // saved server config not found
                            streamServerNumberReal = -1;
                            _streamServerName = "";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every driver change rebuilds the channel lists, so their entries follow the new driver's
        /// channel count and names.
        /// </summary>
        [XmlIgnore]
        private IAsioDriver streamServer
        {
            get { return _streamServer; }
            set
            {
                _streamServer = value;
                NotifyPropertyChanged("streamServer");
                UpdateAudioInputsAndOutputs();
            }
        }

        [XmlElement(Order = 11)]
        public int requestBufferSizeValue
        {
            get { return _requestBufferSizeValue; }
            set
            {
                // Stops and replays so Initialize receives the new size; the value is used only
                // when requestBufferSize is true.
                if (value != _requestBufferSizeValue)
                {
                    bool wasPlaying = false;
                    if (isPlaying)
                    {
                        wasPlaying = true;
                        Stop();
                    }
                    _requestBufferSizeValue = value;
                    if (wasPlaying == true)
                    {
                        Play();
                    }
                    NotifyPropertyChanged("requestBufferSizeValue");
                    IsDirty = true;
                }
            }
        }
        [XmlElement(Order =12)]
        public bool requestBufferSize
        {
            get { return _requestBufferSize; }
            set
            {
                // Same stop, apply and replay as the size value, since this flag chooses between
                // the requested size and 0 in Initialize.
                if (value != _requestBufferSize)
                {
                    bool wasPlaying = false;
                    if (isPlaying)
                    {
                        wasPlaying = true;
                        Stop();
                    }
                    _requestBufferSize = value;
                    if (wasPlaying == true)
                    {
                        Play();
                    }
                    NotifyPropertyChanged("requestBufferSize");
                    IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged on change but does not mark the config dirty, and it is not
        /// written to the XML.
        /// </summary>
        [XmlIgnore]
        public string filename
        {
            get { return this._filename; }
            set
            {
                SetField(ref this._filename, value, "filename");
            }
        }

        [XmlIgnore]
        public ColorGenerator colorGeneratorForOutputStrips { get; private set; }

        [XmlElement(Order = 100)]
        [XmlIgnore]
        public ConfigView configView
        {
            get { return _configView; }
            set
            {
                if (value != _configView)
                {
                    _configView = value;
                    NotifyPropertyChanged("configView");
                }
            }
        }

        #region C- & D-tor

        private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stop runs first: it clears isPlayActive, so the streamServerNumberReal setter below does
        /// not replay and no reconnect timer starts; that setter then releases the acquired server.
        /// The finalizer path only marks the config disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // supprimer les abonnements
                    Properties.Settings.Default.PropertyChanged -= Default_PropertyChanged;
                    // stop playing and retrying, then unlock the stream server if opened
                    Stop();
                    this.streamServerNumberReal = -1;

                    configView.Dispose();
                }
            }
            this.disposed = true;
        }
        #endregion

        #region Play & Stop

        ~Config()
        {
            Dispose(false);
        }

        /// <summary>
        /// True only after TryStartStreaming has initialized and attached to a driver, until Stop
        /// or StreamingWasStopped.
        /// </summary>
        [XmlIgnore]
        public bool isPlaying
        {
            get { return _isPlaying; }
            private set
            {
                _isPlaying = value;
                NotifyPropertyChanged("isPlaying");
            }
        }
        /// <summary>
        /// The play request itself: Play and Stop set and clear it, and it stays true while
        /// reconnecting, which lets the timer and StreamingWasStopped know whether to retry.
        /// </summary>
        [XmlIgnore]
        public bool isPlayActive
        {
            get { return _isPlayActive; }
            private set
            {
                _isPlayActive = value;
                NotifyPropertyChanged("isPlayActive");
            }
        }
        /// <summary>
        /// True while the reconnect timer is retrying a requested play.
        /// </summary>
        [XmlIgnore]
        public bool isReconnecting
        {
            get { return _isReconnecting; }
            private set
            {
                _isReconnecting = value;
                NotifyPropertyChanged("isReconnecting");
            }
        }
        public void Play()
        {
            // Mark as requested: ensures reconnect when server comes back
            isPlayActive = true;

            // A repeated Play on a running config only cancels any pending retry.
            if (isPlaying)
            {
                // Already running; nothing to do
                isReconnecting = false;
                StopReconnectTimer();
                return;
            }

            // not playing & play requested
            // try to start playing
            // if it fails <isPlaying> stay false
            // and we start a timer that will try every configured period
            // if we manage to reconnect later than timer is stopped

            // ensure timer stopped
            StopReconnectTimer();

            // A failed start leaves isPlaying false and hands over to the timer.
            if (!TryStartStreaming())
            {
                isReconnecting = true;
                StartReconnectTimer();
                // isPlaying was not assigned on this path, so the notification is raised
                // explicitly to refresh bindings.
                NotifyPropertyChanged("isPlaying");
            }
        }

        public void Stop()
        {
            // Cleared first so a pending tick or a later StreamingWasStopped does not start
            // streaming again.
            isPlayActive = false;
            StopReconnectTimer();
            isReconnecting = false;

            if (isPlaying)
            {
                if (streamServer != null)
                {
                    // Removes this config from the driver's served filters, so ProcessBuffers
                    // stops being called.
                    streamServer.Detach(this);

                    // The state does not become stopped at the end of RT_Process...() so we set it here.
                    this.matrixFilter.state = FilterState.State.Stopped;

                    isPlaying = false;
                }
                else
                {
                    isPlaying = false;
                }
            }
            else
            {
                // In failed-start case, make sure UI updates
                NotifyPropertyChanged("isPlaying");
            }
        }

        /// <summary>
        /// Makes this config the one heard: every other open config that plays or waits to play
        /// (a reconnecting one counts) is stopped, then this one plays.
        /// </summary>
        public void Apply()
        {
            // FindResource throws if the application has no "Configs" resource, and every config
            // to be stopped must be in that collection.
            foreach (Config config in (Configs)System.Windows.Application.Current.FindResource("Configs"))
            {
                if (config != this && config.isPlayActive)
                    config.Stop();
            }
            Play();
        }

        /// <summary>
        /// One processing pass: under the shared lock it hands the input and output buffers to the
        /// matrix filter, resets its outputs and processes; the AudioBuffer result is discarded,
        /// and the call passes null as its first argument.
        /// </summary>
        public void ProcessBuffers(StreamInputBuffers inputBuffers, StreamOutputBuffers outputBuffers)
        {
            bool lockWasTaken = false;
            // The local copy makes sure Monitor.Exit releases the same object that was entered,
            // and lockWasTaken makes sure Exit runs only if Enter succeeded.
            var temp = lockObject;
            try
            {
                Monitor.Enter(temp, ref lockWasTaken);
                {
                    matrixFilter.RT_inputBuffers = inputBuffers;
                    matrixFilter.RT_outputBuffers = outputBuffers;

                    matrixFilter.RT_ResetOutputBuffers();

                    AudioBuffer throwAwayAudioBuffer;
                    matrixFilter.RT_ProcessBuffer(null, out throwAwayAudioBuffer);
                }
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(temp);
                }
            }

        }

        /// <summary>
        /// Called when streaming ends without Stop. No Detach is made, and the filter is marked
        /// stopped; a still-requested play goes to the reconnect timer.
        /// </summary>
        public void StreamingWasStopped()
        {
            // if we are asked to play we have to try to restart
            isPlaying = false;
            matrixFilter.state = FilterState.State.Stopped;

            if (isPlayActive)
            {
                isReconnecting = true;
                StartReconnectTimer();
            }
            else
            {
                isReconnecting = false;
                StopReconnectTimer();
            }
        }

        private bool TryStartStreaming()
        {
            // No driver yet counts as a failed start; the reconnect tick may acquire one later.
            if (streamServer == null)
            {
                return false;
            }

            try
            {
                int bufferSize;
                if (requestBufferSize == true)
                {
                    // Initialize returns the buffer size in use, which may differ from the
                    // requested one; 0 is passed when no size is requested.
                    bufferSize = streamServer.Initialize(this, sampleRate, requestBufferSizeValue);
                }
                else
                {
                    bufferSize = streamServer.Initialize(this, sampleRate, 0);
                }
                matrixFilter.bufferSize = bufferSize;
                // The filter gets its buffer size and is set Running before Attach puts it on the
                // driver's list.
                matrixFilter.state = FilterState.State.Running;

                // put us on the list of filter to be served
                streamServer.Attach(this);
                isPlaying = true;
                isReconnecting = false;
                return true;
            }
            catch
            {
                isPlaying = false;
                matrixFilter.state = FilterState.State.Stopped;
                return false;
            }
        }

        private void StartReconnectTimer()
        {
            // Recreated if missing; the constructor normally creates it.
            if (reconnectTimer == null)
            {
                reconnectTimer = new DispatcherTimer();
                reconnectTimer.Tick += OnReconnectTick;
            }

            // Reset attempts counter
            reconnectAttempt = 0;

            // Compute initial delay with backoff+jitter
            reconnectTimer.Interval = GetNextReconnectDelay();
            if (!reconnectTimer.IsEnabled)
                reconnectTimer.Start();
        }

        private void StopReconnectTimer()
        {
            if (reconnectTimer != null)
            {
                if (reconnectTimer.IsEnabled)
                    reconnectTimer.Stop();
                reconnectAttempt = 0;
            }
        }

        /// <summary>
        /// Delay = base × 2^attempt, capped at the max, then scaled by a factor in [0.85, 1.15).
        /// Attempts 0 to 3 give about 1, 2, 4 and 8 s; attempt 4 gives 16, capped to 10, so 8.5 to
        /// 11.5 s. The 0.05 s floor keeps the interval positive.
        /// </summary>
        private TimeSpan GetNextReconnectDelay()
        {
            // Exponential backoff capped at max
            double baseSeconds = reconnectBaseDelay.TotalSeconds * Math.Pow(2, Math.Max(0, reconnectAttempt));
            baseSeconds = Math.Min(baseSeconds, reconnectMaxDelay.TotalSeconds);

            // Add jitter +/-ReconnectJitterFraction
            double jitterFactor = 1.0 + (reconnectRng.NextDouble() * 2.0 - 1.0) * ReconnectJitterFraction;
            double withJitter = Math.Max(0.05, baseSeconds * jitterFactor);
            return TimeSpan.FromSeconds(withJitter);
        }

        /// <summary>
        /// Runs on the dispatcher thread that created the timer, so it can use the same properties
        /// the UI binds to.
        /// </summary>
        private void OnReconnectTick(object sender, EventArgs e)
        {
            // If user is no longer wanting to play, just stop retrying
            if (!isPlayActive)
            {
                StopReconnectTimer();
                return;
            }

            // If already playing (e.g., reconnect succeeded elsewhere), stop the timer
            if (isPlaying)
            {
                StopReconnectTimer();
                isReconnecting = false;
                return;
            }

            // Retry the server lookup if a server number is set but no server is attached
            if (streamServer == null && _streamServerNumberReal != -1)
            {
                // Through the streamServer setter, so a driver found here also rebuilds the
                // channel lists; a null result makes the start attempt below fail.
                streamServer = StreamingSettings.singleton.AcquireServer(_streamServerNumberReal);
            }

            // Try to start
            if (TryStartStreaming())
            {
                // Success -> stop the timer
                StopReconnectTimer();
                isReconnecting = false;
                return;
            }

            // Schedule next attempt with increased backoff
            reconnectAttempt++;
            reconnectTimer.Interval = GetNextReconnectDelay();
        }
        #endregion

        #region UpdateInputsAndOutputs
        /// <summary>
        /// Created once in the constructor and shared with the matrix filter; they are resized in
        /// place and never replaced, so the filter and any bindings keep valid references.
        /// </summary>
        private ObservableCollection<AudioIODescriptor> audioInputs;
        private ObservableCollection<AudioIODescriptor> audioOutputs;

        /// <summary>
        /// Entry 0 is "None" with number -1, and entry k+1 stands for channel k. The list length is
        /// max(driver channels, highest channel used by a strip + 1) + 1. For example, 2 driver
        /// inputs and a strip on channel 4 give 6 entries: None, "1 : &lt;name&gt;", "2 :
        /// &lt;name&gt;", then "3 : unavailable" to "5 : unavailable".
        /// </summary>
        public void UpdateAudioInputsAndOutputs()
        {
            int i;

            // ********** AUDIOINPUTS *********************
            int numberOfInputChannels;
            if (_streamServer != null)
            {
                // Counts only driver channels; with no driver it is 0, and the list is sized by
                // the strips alone.
                numberOfInputChannels = _streamServer.Capabilities.InputChannelInfos.Count;
            }
            else
            {
                numberOfInputChannels = 0;
            }

            //
            // we need to be nicer about channel current number
            // the namumber can be higher than the max of the combobox
            // fix the current maxInputAudioChannel to not be smaller
            int maxCurrentInputAudioChannel = -1;
            if (matrixFilter != null)
            {
                if (matrixFilter.inputStrips != null)
                {
                    foreach (InputStrip inputStrip in matrixFilter.inputStrips)
                    {
                        if (inputStrip.channelNumber > maxCurrentInputAudioChannel)
                        {
                            maxCurrentInputAudioChannel = inputStrip.channelNumber;
                        }
                    }
                }
            }

            //
            // some input API give 0 entry in inputs so
            // we estimate by using the highest current inputAudioChannel
            //
            // then we compare with the number of entries in audioInputs
            // and we decide if we must suppress or add entry in audioInputs
            //
            // we add one entry to the estimated number fo request

            int maxInputAudioChannel = Math.Max(numberOfInputChannels, maxCurrentInputAudioChannel + 1);

            // the +1 is for the entry #0 with None
            int nbInAudioInputs = audioInputs.Count;
            int numberOfNeededInputEntry = maxInputAudioChannel + 1;
            int delta = numberOfNeededInputEntry - nbInAudioInputs;
            // Surplus entries are removed from the end, so the entries kept retain their objects
            // and numbers.
            if (delta < 0)
            {
                delta = -delta;
                for (int j = 0; j < delta; j++)
                {
                    audioInputs.RemoveAt(audioInputs.Count - 1);
                }
            }
            else
            if (delta > 0)
            {
                for (int j = 0; j < delta; j++)
                {
                    AudioIODescriptor p = new AudioIODescriptor();
                    audioInputs.Add(p);
                    // After Add the new entry is the last one, so its number is its index minus
                    // one, following the entry-0-is-None layout.
                    p.number = audioInputs.IndexOf(p) - 1; // number begin at 0
                }
            }

            i = -1;
            // i is -1, so this addresses entry 0, the None choice.
            audioInputs[i + 1].name = "None";
            audioInputs[i + 1].validity = false;

            i = 0;
            if (_streamServer != null)
            {
                while (i < _streamServer.Capabilities.InputChannelInfos.Count)
                {
                    audioInputs[i + 1].name = (i + 1) + " : " + _streamServer.Capabilities.InputChannelInfos[i].name;
                    audioInputs[i + 1].validity = true;
                    i++;
                }
            }
            // Channels used by strips but not offered by the driver keep an entry, named as
            // unavailable and marked invalid.
            while (i < maxInputAudioChannel)
            {
                audioInputs[i + 1].name = (i + 1) + " : unavailable";
                audioInputs[i + 1].validity = false;
                i++;
            }

            // ********** AUDIOOUTPUTS *********************
            int numberOfOutputChannels;
            // Outputs go through the same steps as inputs, using OutputChannelInfos and
            // outputStrips.
            if (_streamServer != null)
            {
                numberOfOutputChannels = _streamServer.Capabilities.OutputChannelInfos.Count;
            }
            else
            {
                numberOfOutputChannels = 0;
            }

            //
            // we need to be nicer about channel current number
            // the number can be higher than the max of the combobox
            // fix the current maxOutputAudioChannel to not be smaller
            int maxCurrentOutputAudioChannel = -1;
            if (matrixFilter != null)
            {
                if (matrixFilter.outputStrips != null)
                {
                    foreach (OutputStrip outputStrip in matrixFilter.outputStrips)
                    {
                        if (outputStrip.channelNumber > maxCurrentOutputAudioChannel)
                        {
                            maxCurrentOutputAudioChannel = outputStrip.channelNumber;
                        }
                    }
                }
            }

            //
            // some Output API give 0 entry in Outputs so
            // we estimate by using the highest current OutputAudioChannel
            //
            // then we compare with the number of entries in audioOutputs
            // and we decide if we must suppress or add entry in audioOutputs
            //
            // we add one entry to the estimated number fo request

            int maxOutputAudioChannel = Math.Max(numberOfOutputChannels, maxCurrentOutputAudioChannel + 1);

            // the +1 is for the entry #0 with None
            int nbInAudioOutputs = audioOutputs.Count;
            int numberOfNeededOutputEntry = maxOutputAudioChannel + 1;
            // Reuses delta from the input pass; the same grow-or-shrink rule applies.
            delta = numberOfNeededOutputEntry - nbInAudioOutputs;
            if (delta < 0)
            {
                delta = -delta;
                for (int j = 0; j < delta; j++)
                {
                    audioOutputs.RemoveAt(audioOutputs.Count - 1);
                }
            }
            else
            if (delta > 0)
            {
                for (int j = 0; j < delta; j++)
                {
                    AudioIODescriptor p = new AudioIODescriptor();
                    audioOutputs.Add(p);
                    p.number = audioOutputs.IndexOf(p) - 1; // number begin at 0
                }
            }

            i = -1;
            audioOutputs[i + 1].name = "None";
            audioOutputs[i + 1].validity = false;

            i = 0;
            if (_streamServer != null)
            {
                while (i < _streamServer.Capabilities.OutputChannelInfos.Count)
                {
                    audioOutputs[i + 1].name = (i + 1) + " : " + _streamServer.Capabilities.OutputChannelInfos[i].name;
                    audioOutputs[i + 1].validity = true;
                    i++;
                }
            }
            // Output channels used by strips beyond the driver's count are listed as unavailable
            // and invalid.
            while (i < maxOutputAudioChannel)
            {
                audioOutputs[i + 1].name = (i + 1) + " : unavailable";
                audioOutputs[i + 1].validity = false;
                i++;
            }
        }
        #endregion


        /// <summary>
        /// Handlers are excluded from binary serialization, and the event is kept out of the XML.
        /// </summary>
        [field: NonSerialized]
        [field: XmlIgnore]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            // The handler is read once into a local, so the null check and the call use the same
            // delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            // Returns false, with no notification, when the default equality comparer finds the
            // value unchanged.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            this.NotifyPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Most setters and the selection and graphics events set it true; within this class only
        /// the constructor sets it back to false.
        /// </summary>
        [XmlIgnore]
        public bool IsDirty
        {
            get { return this._isdirty; }
            set
            {
                this.SetField(ref this._isdirty, value, "IsDirty");
            }
        }
        private bool _isPlaying;
        private bool _isPlayActive;
        private bool _isReconnecting;
        private bool _isdirty;
    }

    /// <summary>
    /// The collection type that Apply looks up as the "Configs" application resource to find the
    /// other configs.
    /// </summary>
    public class Configs : ObservableCollection<Config>
    {
        public Configs() : base() { }
    }
}
