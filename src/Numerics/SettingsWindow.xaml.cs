using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Microsoft.Win32;
using Forms = System.Windows.Forms;
using Fenvitro.Briverel;
using Fenvitro.Briverel.Properties;

namespace Numerics
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    internal sealed partial class SettingsWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The checkbox state comes from the per-user Run key: autostart counts as on when a value
        /// named after the product exists there (a missing key counts as off).
        /// </summary>
        public SettingsWindow()
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);

            if (rk != null && rk.GetValue(Assembly.getProductName()) != null)
                StartWhenWindowsStarts = true;
            else
                StartWhenWindowsStarts = false;
            if (rk != null)
                rk.Close();


            // Saved settings are copied into the properties before InitializeComponent, so the
            // bindings read the stored values when they are first evaluated.
            LoadConfigOnStartup = Settings.Default.LoadConfigOnStartup;
            ConfigFileLoadedOnStartup = Settings.Default.ConfigFileLoadedOnStartup;
            PlayLoadedConfigOnStartup = Settings.Default.PlayLoadedConfigOnStartup;
            MinimizeWindowOnStartup = Settings.Default.MinimizeWindowOnStartup;
            CloseToSystemTray = Settings.Default.CloseToSystemTray;
            EnableAutomaticUpdateCheck = Settings.Default.PeriodicCheckForUpdate_Activated;
            UpdatePeriodInDays = Settings.Default.PeriodicCheckForUpdate_PeriodInDays;

            InitializeComponent();
        }

        /// <summary>
        /// Plain auto-properties that raise no change notification, except ConfigFileLoadedOnStartup,
        /// which the file picker sets while the window is open.
        /// </summary>
        public bool StartWhenWindowsStarts { get; set; }
        public bool LoadConfigOnStartup { get; set; }
        private string _configFileLoadedOnStartup;
        public string ConfigFileLoadedOnStartup
        {
            get { return _configFileLoadedOnStartup; }
            set { SetProperty(ref _configFileLoadedOnStartup, value, "ConfigFileLoadedOnStartup"); }
        }
        public bool PlayLoadedConfigOnStartup { get; set; }
        public bool MinimizeWindowOnStartup { get; set; }
        public bool CloseToSystemTray { get; set; }
        public bool EnableAutomaticUpdateCheck { get; set; }
        public int UpdatePeriodInDays { get; set; }

        /// <summary>
        /// OK copies every option back into Settings.Default and saves them. Autostart is written
        /// through the register rather than stored in Settings.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.LoadConfigOnStartup = LoadConfigOnStartup;
            Settings.Default.ConfigFileLoadedOnStartup = ConfigFileLoadedOnStartup;
            Settings.Default.PlayLoadedConfigOnStartup = PlayLoadedConfigOnStartup;
            Settings.Default.MinimizeWindowOnStartup = MinimizeWindowOnStartup;
            Settings.Default.CloseToSystemTray = CloseToSystemTray;
            Settings.Default.PeriodicCheckForUpdate_Activated = EnableAutomaticUpdateCheck;
            Settings.Default.PeriodicCheckForUpdate_PeriodInDays = UpdatePeriodInDays;
            Settings.Default.Save();

            // The window closes only after the autostart entry has been written.
            MainWindow.singleton.register.WriteAutoStartup(StartWhenWindowsStarts);

            Close();
        }

        private void ButtonSelectFile_Click(object sender, RoutedEventArgs e)
        {
            Forms.OpenFileDialog d = new Forms.OpenFileDialog();
            // The dialog opens on the current file only when that path exists. Otherwise it opens
            // with no file preselected.
            if (System.IO.File.Exists(ConfigFileLoadedOnStartup))
            {
                d.CheckFileExists = true;
                d.FileName = ConfigFileLoadedOnStartup;
            }

            // Only .Briverel files are offered, and just one can be picked.
            d.Filter = "Briverel files (*.Briverel)|*.Briverel";
            d.Multiselect = false;

            if (d.ShowDialog() == Forms.DialogResult.OK)
            {
                ConfigFileLoadedOnStartup = d.FileName;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(String info)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); }
        }

        /// <summary>
        /// Returns false and raises no notification when the new value equals the old one by the
        /// default comparer.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            this.RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
