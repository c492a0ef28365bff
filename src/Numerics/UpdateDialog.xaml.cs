/*
 * Shows an update prompt whose Go, Later and Never buttons each store a choice in result and close
 * the window, so the caller reads result after the dialog closes. The two version strings go
 * through SetProperty, which raises PropertyChanged only when the value actually changes, so bound
 * text refreshes even when they are set after construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

using Fenvitro.Briverel.Properties;


namespace Numerics
{
    internal sealed partial class UpdateDialog : Window, INotifyPropertyChanged
    {
        public enum UpdateChoice { Go, Later, Never, Cancel };

        /// <summary>
        /// The caller sets the versions after the constructor; the change notification updates the
        /// bound text.
        /// </summary>
        public string currentVersion { get { return _currentVersion; } set { SetProperty(ref _currentVersion, value, "currentVersion"); } }
        private string _currentVersion;
        public string latestVersion { get { return _latestVersion; } set { SetProperty(ref _latestVersion, value, "latestVersion"); } }
        private string _latestVersion;
        public UpdateChoice result { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public UpdateDialog()
        {
            // Cancel is the default, so closing the window without pressing one of the three
            // buttons leaves result as Cancel.
            result = UpdateChoice.Cancel;
            InitializeComponent();
        }

        private void Button_Click_Go(object sender, RoutedEventArgs e)
        {
            result = UpdateChoice.Go;
            Close();
        }

        private void Button_Click_Later(object sender, RoutedEventArgs e)
        {
            result = UpdateChoice.Later;
            Close();
        }

        private void Button_Click_Never(object sender, RoutedEventArgs e)
        {
            result = UpdateChoice.Never;
            Close();
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            // An equal value returns false and raises no notification.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
