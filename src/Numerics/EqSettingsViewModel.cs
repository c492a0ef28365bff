namespace Numerics {
    using Fenvitro.Briverel.Models;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    
    internal sealed class BiquadExportWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        
        private static int staticAppVersion = ResourceBlob.ReadInt32(847);
        
        private static int staticAppIsNotDemo = ResourceBlob.ReadInt32(851);
        
        internal BiquadExportWindow ExportBiquadWindowName;
        
        internal System.Windows.Controls.Border borderUserPreferences;
        
        private string windowTitle;
        
        private int _numberOfBiquads;
        
        private int _samplingRate;
        
        private bool _addComments;
        
        private bool _invertA1A2;
        
        private int _exportFormatIndex;
        
        private EqFilter eqFilter;
        
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        
        private bool _contentLoaded;
        
        private bool _flag;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        public BiquadExportWindow(EqFilter eqFilter) {
            if (this.GetMode() == 0) {
                this.isEnabled = ResourceBlob.ReadInt32(831) != 0;
            }
            else {
                this.isEnabled = ResourceBlob.ReadInt32(835) != 0;
            }
            this.eqFilter = eqFilter;
            this._addComments = ResourceBlob.ReadInt32(839) != 0;
            this._invertA1A2 = ResourceBlob.ReadInt32(843) != 0;
            this.InitializeSettings();
            this.InitializeComponent();
        }
        
        public string text {
            get {
                return Resonance.Instance.Invoke(this);
            }
            set {
                InstanceHolder100.Instance.Invoke(this, value);
            }
        }
        
        public int numberOfBiquads {
            get {
                return InstanceHolder02.Instance.Invoke(this);
            }
            set {
                InstanceHolder33.Instance.Invoke(this, value);
            }
        }
        
        public int samplingRate {
            get {
                return BitmapLoader.Instance.Invoke(this);
            }
            set {
                InstanceHolder66.Instance.Invoke(this, value);
            }
        }
        
        public bool addComments {
            get {
                return KeyboardShortcuts.Instance.Invoke(this);
            }
            set {
                InstanceHolder46.Instance.Invoke(this, value);
            }
        }
        
        public bool invertA1A2 {
            get {
                return InstanceHolder32.Instance.Invoke(this);
            }
            set {
                InstanceHolder52.Instance.Invoke(this, value);
            }
        }
        
        public int exportFormatIndex {
            get {
                return InstanceHolder76.Instance.Invoke(this);
            }
            set {
                InstanceHolder14.Instance.Invoke(this, value);
            }
        }
        
        public bool isEnabled {
            get {
                return InstanceHolder13.Instance.Invoke(this);
            }
            set {
                Hinge.Instance.Invoke(this, value);
            }
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            UpdateChecker.Instance.Invoke(this);
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void ButtonCopyToClipboard_Click(object sender, System.Windows.RoutedEventArgs e) {
            TrayIcon.Instance.Invoke(this, sender, e);
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void ButtonSaveAs_Click(object sender, System.Windows.RoutedEventArgs e) {
            InstanceHolder98.Instance.Invoke(this, sender, e);
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private int GetMode() {
            return FontRegistry.Instance.Invoke(this);
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private int GetIndex() {
            return InstanceHolder43.Instance.Invoke(this);
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return InstanceHolder62.Instance.Invoke(this, delegateType, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            Amplitude.Instance.Invoke(this, connectionId, target);
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            add {
                TreeBuilder.Instance.Invoke(this, value);
            }
            [System.Diagnostics.DebuggerStepThroughAttribute()]
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            remove {
                InstanceHolder95.Instance.Invoke(this, value);
            }
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void ExportBiquadWindowName_ContentRendered(object sender, System.EventArgs e) {
            InstanceHolder47.Instance.Invoke(this, sender, e);
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitializeSettings() {
            Washer.Instance.Invoke(this);
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected void OnPropertyChanged(string propertyName) {
            InstanceHolder54.Instance.Invoke(this, propertyName);
        }
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected bool SetProperty<T>(ref T field, T value, string propertyName) {
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return ResourceBlob.ReadInt32(807) != 0;
            }
            field = value;
            this.OnPropertyChanged(propertyName);
            return ResourceBlob.ReadInt32(811) != 0;
        }
    }
    
    internal sealed class ExportSettingsWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        
        private int _customWidth;
        
        private int _customHeight;
        
        private bool _contentLoaded;
        
        private System.Windows.Size _size;
        
        internal ExportSettingsWindow rootWindow;
        
        internal System.Windows.Controls.RadioButton radioButtonCurrentSize;
        
        internal System.Windows.Controls.RadioButton radioButtonSmall;
        
        internal System.Windows.Controls.RadioButton radioButtonMedium;
        
        internal System.Windows.Controls.RadioButton radioButtonLarge;
        
        internal System.Windows.Controls.RadioButton radioButtonCustom;
        
        internal System.Windows.Controls.TextBox textBoxWidth;
        
        internal System.Windows.Controls.TextBox textBoxHeight;
        
        private ExportSettingsWindow.ExportCommand _command;
        
        public ExportSettingsWindow() {
            this.InitializeComponent();
            this.customWidth = 600;
            this.customHeight = 300;
            this.command = ExportSettingsWindow.ExportCommand.None;
            this.size = new System.Windows.Size(0, 0);
        }
        
        public System.Windows.Size size {
            get {
                return this._size;
            }
            set {
                this._size = value;
            }
        }
        
        public ExportSettingsWindow.ExportCommand command {
            get {
                return this._command;
            }
            set {
                this._command = value;
            }
        }
        
        public int customWidth {
            get {
                return this._customWidth;
            }
            set {
                this._customWidth = value;
                if ((this._customWidth < 400)) {
                    this._customWidth = 400;
                }
                if ((4000 < this._customWidth)) {
                    this._customWidth = 4000;
                }
                this.OnPropertyChanged("customWidth");
            }
        }
        
        public int customHeight {
            get {
                return this._customHeight;
            }
            set {
                this._customHeight = value;
                if ((this._customHeight < 200)) {
                    this._customHeight = 200;
                }
                if ((4000 < this._customHeight)) {
                    this._customHeight = 4000;
                }
                this.OnPropertyChanged("customHeight");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this._contentLoaded) {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BRIVEREL;component/views/exportgraphicimagedialog.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            int command = connectionId;
            if ((command == 1)) {
                this.rootWindow = ((ExportSettingsWindow)(target));
                return;
            }
            if ((command == 2)) {
                this.radioButtonCurrentSize = ((System.Windows.Controls.RadioButton)(target));
                return;
            }
            if ((command == 3)) {
                this.radioButtonSmall = ((System.Windows.Controls.RadioButton)(target));
                return;
            }
            if ((command == 4)) {
                this.radioButtonMedium = ((System.Windows.Controls.RadioButton)(target));
                return;
            }
            if ((command == 5)) {
                this.radioButtonLarge = ((System.Windows.Controls.RadioButton)(target));
                return;
            }
            if ((command == 6)) {
                this.radioButtonCustom = ((System.Windows.Controls.RadioButton)(target));
                return;
            }
            if ((command == 7)) {
                this.textBoxWidth = ((System.Windows.Controls.TextBox)(target));
                this.textBoxWidth.GotFocus += new System.Windows.RoutedEventHandler(this.WidthOrHeight_GotFocus);
                return;
            }
            if ((command == 8)) {
                this.textBoxHeight = ((System.Windows.Controls.TextBox)(target));
                this.textBoxHeight.GotFocus += new System.Windows.RoutedEventHandler(this.WidthOrHeight_GotFocus);
                return;
            }
            if ((command == 9)) {
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonSaveAs_Click);
                return;
            }
            if ((command == 10)) {
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonCopyToClipboard_Click);
                return;
            }
            this._contentLoaded = true;
        }
        
        protected void OnPropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        
        protected bool SetProperty<T>(ref T field, T value, string propertyName) {
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
        
        private void ButtonSaveAs_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (this.ValidateSize()) {
                this._command = ExportSettingsWindow.ExportCommand.SaveAs;
                this.Close();
            }
        }
        
        private void ButtonCopyToClipboard_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (this.ValidateSize()) {
                this._command = ExportSettingsWindow.ExportCommand.CopyToClipboard;
                this.Close();
            }
        }
        
        private void WidthOrHeight_GotFocus(object sender, System.Windows.RoutedEventArgs e) {
            this.radioButtonCustom.IsChecked = ((bool?)(true));
        }
        
        private bool ValidateSize() {
            if ((this.radioButtonCurrentSize.IsChecked.GetValueOrDefault() && this.radioButtonCurrentSize.IsChecked.HasValue)) {
                this._size = new System.Windows.Size(0, 0);
            }
            else {
                if ((this.radioButtonSmall.IsChecked.GetValueOrDefault() && this.radioButtonSmall.IsChecked.HasValue)) {
                    this._size = new System.Windows.Size(500, 250);
                }
                else {
                    if ((this.radioButtonMedium.IsChecked.GetValueOrDefault() && this.radioButtonMedium.IsChecked.HasValue)) {
                        this._size = new System.Windows.Size(750, 375);
                    }
                    else {
                        if ((this.radioButtonLarge.IsChecked.GetValueOrDefault() && this.radioButtonLarge.IsChecked.HasValue)) {
                            this._size = new System.Windows.Size(1000, 500);
                        }
                        else {
                            if ((this.radioButtonCustom.IsChecked.GetValueOrDefault() && this.radioButtonCustom.IsChecked.HasValue)) {
                                if ((System.Windows.Controls.Validation.GetHasError(this.textBoxWidth) || System.Windows.Controls.Validation.GetHasError(this.textBoxHeight))) {
                                    System.Windows.MessageBox.Show("The size is not valid", "BRIVEREL", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                                    return false;
                                }
                                this._size = new System.Windows.Size(this._customWidth, this._customHeight);
                            }
                        }
                    }
                }
            }
            return true;
        }
        
        public enum ExportCommand : int {
            
            None = 0,
            
            SaveAs = 1,
            
            CopyToClipboard = 2,
        }
    }
}
