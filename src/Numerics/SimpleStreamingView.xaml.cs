/*
 * Follows the current item of the default view over the application's "Configs" resource and lets
 * one button play or stop it. Changing the current item stops the previously followed config if it
 * was playing. A system suspend stops a playing config and marks it so the next resume starts
 * playback again. Because the default view of a collection is shared, a selection made by any
 * other control bound to the same collection drives this view too.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Fenvitro.Briverel.Models;
using Microsoft.Win32;

namespace Numerics
{
    /// <summary>
    /// Interaction logic for SimpleStreamingView.xaml
    /// </summary>
    internal sealed partial class SimpleStreamingView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Mirrors whether a config is followed; the setter of playingConfig keeps it in step.
        /// </summary>
        private Boolean _buttonEnabled = false;
        public Boolean buttonEnabled
        {
            get { return _buttonEnabled; }
            set
            {
                this.SetProperty(ref _buttonEnabled, value, "buttonEnabled");
            }
        }

        private Config _playingConfig = null;
        public Config playingConfig
        {
            get { return _playingConfig; }
            set
            {
                // Setting the same config again is a no-op, so it neither stops playback nor
                // raises events.
                if(value != _playingConfig)
                {
                    if(_playingConfig != null)
                    {
                        if(_playingConfig.isPlaying == true)
                        {
                            _playingConfig.Stop();
                        }
                    }
                    _playingConfig = value;
                    this.RaisePropertyChanged("playingConfig");

                    if (playingConfig == null)
                        buttonEnabled = false;
                    else
                        buttonEnabled = true;
                }
            }
        }

        Configs configs;
        System.ComponentModel.ICollectionView coll;

        public SimpleStreamingView()
        {
            InitializeComponent();
            configs = ConfigsCast.ToConfigs(System.Windows.Application.Current.FindResource("Configs"));

            coll = CollectionViewSource.GetDefaultView(configs);
            coll.CurrentChanged += new EventHandler(ConfigViewChanged);

            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(OnPowerChange);
        }

        void ConfigViewChanged(Object sender, EventArgs e)
        {
            // CurrentItem is null when the view has no current item, which clears playingConfig
            // and disables the button.
            playingConfig = (Config)coll.CurrentItem;

        }

        void ToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (playingConfig != null)
            {
                // A config that is reconnecting counts as active, so a click stops it instead of
                // starting it again.
                if (playingConfig.isReconnecting == true)
                {
                    playingConfig.Stop();
                }
                else if (playingConfig.isPlaying == true)
                {
                    playingConfig.Stop();
                }
                else
                {
                    playingConfig.Play();
                }
            }
        }

        bool suspend = false;
        void OnPowerChange(object s, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // Resume restarts playback only when the suspend branch stopped something, and
                    // the flag is cleared even when no config is followed by then.
                    if (suspend == true)
                    {
                        if (playingConfig != null)
                        {
                            playingConfig.Play();
                        }
                        suspend = false;
                    }
                    break;
                case PowerModes.Suspend:
                    if (playingConfig != null && playingConfig.isPlaying == true)
                    {
                        playingConfig.Stop();
                        suspend = true;
                    }
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(String info)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(info)); }
        }

        protected bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            // Equal values return false without an event, so setting buttonEnabled to true twice
            // notifies only once.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            this.RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
