namespace Numerics
{
    internal sealed class LicenseWindow :
        System.Windows.Window,
        System.ComponentModel.INotifyPropertyChanged,
        System.Windows.Markup.IComponentConnector
    {
        private string _licenseCode;
        private AccessRights _license;
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        internal LicenseWindow licenseWindow;
        internal System.Windows.Controls.Expander activateOnlineExpander;
        internal System.Windows.Controls.Expander activateOfflineExpander;
        internal System.Windows.Controls.Expander deactivateExpander;
        internal System.Windows.Controls.Expander buyExpander;
        private bool _contentLoaded;
        private string _machineCode;
        private string _activatedLicenseCode;
        private string _licenseStatus;
        private string keyPart1 = StringTable.ReadString(4394);
        private string keyPart3 = StringTable.ReadString(4419);
        private string keyPart4 = StringTable.ReadString(4450);
        private string keyPart5 = StringTable.ReadString(4551);
        private string keyPart2 = StringTable.ReadString(4556);

        public LicenseWindow()
        {
            licenseCode = string.Empty;
            machineCode = string.Empty;
            activatedLicenseCode = string.Empty;
            _license = new AccessRights();

            string[] cipher = new string[ResourceBlob.ReadInt32(975)];
            cipher[ResourceBlob.ReadInt32(979)] = keyPart1;
            cipher[ResourceBlob.ReadInt32(983)] = keyPart2;
            cipher[ResourceBlob.ReadInt32(987)] = keyPart3;
            cipher[ResourceBlob.ReadInt32(991)] = keyPart4;
            cipher[ResourceBlob.ReadInt32(995)] = keyPart5;
            _license.pu = StringArrayConcat.Concat(cipher);
            _license.data = StringTable.ReadString(166);
            _license.kind = (FilterKind)ResourceBlob.ReadInt32(999);

            _license.verify();
            UpdateStatus();

            machineCode = _license.machineCode();

            Closing += LicenseWindow_Closing;
            InitializeComponent();
        }

        public string licenseCode
        {
            get { return MenuBuilder.Instance.Invoke(this); }
            set { ProgressReporter.Instance.Invoke(this, value); }
        }

        public string machineCode
        {
            get { return Windowing.Instance.Invoke(this); }
            set { InstanceHolder70.Instance.Invoke(this, value); }
        }

        public string activatedLicenseCode
        {
            get { return FilterPanel.Instance.Invoke(this); }
            set { LogFormatter.Instance.Invoke(this, value); }
        }

        public string licenseStatus
        {
            get { return Ferrite.Instance.Invoke(this); }
            set { InstanceHolder23.Instance.Invoke(this, value); }
        }

        public void LicenseWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
                InstanceHolder93.Instance.Invoke(this, sender, e);
        }

        private void UpdateStatus()
        {
                FileWatcher.Instance.Invoke(this);
        }

        private void ActivateOnlineButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                InstanceHolder26.Instance.Invoke(this, sender, e);
        }

        private void ActivateOfflineButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                InstanceHolder17.Instance.Invoke(this, sender, e);
        }

        private void DeactivateButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                Mixer.Instance.Invoke(this, sender, e);
        }

        private void ActivateOnlineExpander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
                GridSettings.Instance.Invoke(this, sender, e);
        }

        private void ActivateOfflineExpander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
                InstanceHolder84.Instance.Invoke(this, sender, e);
        }

        private void DeactivateExpander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
                InstanceHolder12.Instance.Invoke(this, sender, e);
        }

        private void BuyExpander_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
                Marker.Instance.Invoke(this, sender, e);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
                Tracer.Instance.Invoke(this, sender, e);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { Coil.Instance.Invoke(this, value); }
            remove { InstanceHolder07.Instance.Invoke(this, value); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            InstanceHolder77.Instance.Invoke(this, propertyName);
        }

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

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
                InstanceHolder61.Instance.Invoke(this);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateDelegate(System.Type delegateType, string handler)
        {
            return Ballast.Instance.Invoke(this, delegateType, handler);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            ChartPanel.Instance.Invoke(this, connectionId, target);
        }
    }
}
