/*
 * Shows the program's licence state and lets the user change it. The constructor builds an
 * AccessRights object. It joins five string pieces into its identity, using array slots read from
 * ResourceBlob, then sets its storage name, filter and service address. It then runs Check and
 * fills the status text before the window is shown. Online activation posts the licence and
 * machine codes to the service address and hands the reply to Activate, while offline activation
 * hands over the typed code. Each success ends in UpdateStatus, each exception's message becomes
 * the status text, and closing the window calls Release.
 */
namespace Numerics
{
    internal sealed partial class LicenseWindow :
        System.Windows.Window,
        System.ComponentModel.INotifyPropertyChanged
    {
        private string _licenseCode;
        private AccessRights _license;
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        private string _machineCode;
        private string _activatedLicenseCode;
        private string _licenseStatus;
        /// <summary>
        /// Pieces of the identity, read from the string table; the constructor joins them in the
        /// slot order ResourceBlob gives, not in field order.
        /// </summary>
        private string keyPart1 = StringTable.ReadString(4394);
        private string keyPart3 = StringTable.ReadString(4419);
        private string keyPart4 = StringTable.ReadString(4450);
        private string keyPart5 = StringTable.ReadString(4551);
        private string keyPart2 = StringTable.ReadString(4556);

        public LicenseWindow()
        {
            // Set through the properties, so each one goes through SetProperty and raises
            // PropertyChanged if a handler is attached.
            licenseCode = string.Empty;
            machineCode = string.Empty;
            activatedLicenseCode = string.Empty;
            _license = new AccessRights();

            // The array's length and each piece's slot come from ResourceBlob, so those values
            // decide the order the pieces are joined in.
            string[] cipher = new string[ResourceBlob.ReadInt32(975)];
            cipher[ResourceBlob.ReadInt32(979)] = keyPart1;
            cipher[ResourceBlob.ReadInt32(983)] = keyPart2;
            cipher[ResourceBlob.ReadInt32(987)] = keyPart3;
            cipher[ResourceBlob.ReadInt32(991)] = keyPart4;
            cipher[ResourceBlob.ReadInt32(995)] = keyPart5;
            _license.Identity = StringArrayConcat.Concat(cipher);
            _license.StorageName = StringTable.ReadString(166);
            // The filter is an integer from ResourceBlob cast to FilterKind.
            _license.Filter = (FilterKind)ResourceBlob.ReadInt32(999);
            // Online activation posts to this address and the buy link opens it.
            _license.ServiceAddress = Fenvitro.Briverel.Properties.Settings.Default.WebSiteAddress;

            // Check runs before UpdateStatus, because UpdateStatus reads Status, HasExpiry,
            // ExpiryDate and LicenseText from the licence object.
            _license.Check();
            UpdateStatus();

            // Shown to the user and sent as the machineCode field of online activation.
            machineCode = _license.machineCode();

            Closing += LicenseWindow_Closing;
            InitializeComponent();
            // buyLink exists only after InitializeComponent, so this must come after it.
            buyLink.NavigateUri = new System.Uri(_license.ServiceAddress);
        }

        public string licenseCode
        {
            get { return _licenseCode; }
            set { SetProperty(ref _licenseCode, value, "licenseCode"); }
        }

        public string machineCode
        {
            get { return _machineCode; }
            set { SetProperty(ref _machineCode, value, "machineCode"); }
        }

        public string activatedLicenseCode
        {
            get { return _activatedLicenseCode; }
            set { SetProperty(ref _activatedLicenseCode, value, "activatedLicenseCode"); }
        }

        public string licenseStatus
        {
            get { return _licenseStatus; }
            set { SetProperty(ref _licenseStatus, value, "licenseStatus"); }
        }

        public void LicenseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Release runs on every close, whatever the licence state.
            _license.Release();
        }

        private void UpdateStatus()
        {
            // Status equal to OptionFlags.None is the only state taken as activated; any other
            // value gives the demo text with the licence's own report appended.
            bool valid = _license.Status == OptionFlags.None;
            if (valid)
            {
                // With an expiry this reads "Activated: full version until " plus the short date
                // in the current culture and a full stop; without one, the full stop follows
                // "version".
                licenseStatus = "Activated: full version" + (_license.HasExpiry ? " until " + _license.ExpiryDate.ToShortDateString() : string.Empty) + ".";
            }
            else
            {
                licenseStatus = "Not activated: demo version. " + _license.BuildStatusReport();
            }
            // Cleared when not valid, so an old code doesn't stay on screen after Deactivate.
            activatedLicenseCode = valid ? _license.LicenseText : string.Empty;
            // Set on every status update, so it follows each activation and deactivation.
            LicenseScope.Mode = valid ? 2 : 0;
        }

        private void ActivateOnlineButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no address there is nothing to post to, so the user is pointed to offline
            // activation instead.
            if (StringEscaper.IsNullOrEmpty(_license.ServiceAddress))
            {
                licenseStatus = "No licence service is set: activate offline.";
                return;
            }
            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    // The two fields are posted as a form; their names are the ones the service
                    // reads.
                    System.Collections.Specialized.NameValueCollection form = new System.Collections.Specialized.NameValueCollection();
                    form["licenseCode"] = licenseCode;
                    form["machineCode"] = machineCode;
                    // UploadValues returns the reply as bytes, which are read as UTF-8 and passed
                    // to Activate as the licence text; a network error or a rejected reply lands
                    // in the catch.
                    _license.Activate(System.Text.Encoding.UTF8.GetString(client.UploadValues(_license.ServiceAddress, form)));
                }
                UpdateStatus();
            }
            catch (System.Exception ex)
            {
                // The status line doubles as the error display; UpdateStatus isn't called, so the
                // previous activated code stays shown.
                licenseStatus = ex.Message;
            }
        }

        private void ActivateOfflineButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The typed code goes straight to Activate with no round trip to the service.
                _license.Activate(licenseCode);
                UpdateStatus();
            }
            catch (System.Exception ex)
            {
                licenseStatus = ex.Message;
            }
        }

        private void DeactivateButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                _license.Deactivate();
                UpdateStatus();
            }
            catch (System.Exception ex)
            {
                licenseStatus = ex.Message;
            }
        }

        /// <summary>
        /// The four expanders work as an accordion: each Expanded handler closes the other three.
        /// </summary>
        private void ActivateOnlineExpander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            activateOfflineExpander.IsExpanded = false;
            deactivateExpander.IsExpanded = false;
            buyExpander.IsExpanded = false;
        }

        private void ActivateOfflineExpander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            activateOnlineExpander.IsExpanded = false;
            deactivateExpander.IsExpanded = false;
            buyExpander.IsExpanded = false;
        }

        private void DeactivateExpander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            activateOnlineExpander.IsExpanded = false;
            activateOfflineExpander.IsExpanded = false;
            buyExpander.IsExpanded = false;
        }

        private void BuyExpander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            activateOnlineExpander.IsExpanded = false;
            activateOfflineExpander.IsExpanded = false;
            deactivateExpander.IsExpanded = false;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            // Marking the event handled stops WPF from also trying to navigate the hyperlink
            // itself.
            e.Handled = true;
        }

        /// <summary>
        /// Explicit accessors keep subscribers in the propertyChanged field, which
        /// OnPropertyChanged invokes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscriber the field is null and nothing is raised.
            if (propertyChanged != null)
            {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Assigns and notifies only when the value differs under the type's default equality, so
        /// setting the same string again raises nothing; the bool returned on each path comes from
        /// a ResourceBlob value.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(storage, value))
            {
                return ResourceBlob.ReadInt32(951) != 0;
            }

            storage = value;
            this.OnPropertyChanged(propertyName);
            return ResourceBlob.ReadInt32(955) != 0;
        }
    }
}
