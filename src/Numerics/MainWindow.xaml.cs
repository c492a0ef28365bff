/*
 * Runs the main window's commands over the open configs, which live in the application's Configs
 * resource; the current item of that list's default collection view is the config being worked on.
 * Creating, opening and duplicating all end in AddConfig, which appends the config and makes it
 * current. Saving writes the config with XmlSerializer and clears its dirty flag. Closing goes
 * through CloseConfig, which may ask to save and can be cancelled, and CloseAllConfigs repeats it
 * from the end of the list. Closing the window either hides it or runs Exit, and the exiting flag
 * lets the close through only after Exit has closed every config.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Fenvitro.Briverel;
using Fenvitro.Briverel.Models;
using Fenvitro.Briverel.Properties;

namespace Numerics
{
    /// <summary>
    /// The main window: the commands' menu and one tab per open config, showing that config's
    /// view. The tab selection is the current item of the Configs resource.
    /// </summary>
    internal sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by the open and save dialogs.
        /// </summary>
        private const string FileFilter = "Briverel files (*.Briverel)|*.Briverel";

        /// <summary>
        /// Set in the constructor, so it refers to the most recently built MainWindow.
        /// </summary>
        public static MainWindow singleton;
        public Register register = new Register();
        private readonly Configs configs;
        /// <summary>
        /// Set only by Exit once every config has closed; Window_Closing lets a close through only
        /// when it is set.
        /// </summary>
        private bool exiting;

        public MainWindow()
        {
            singleton = this;
            // FindResource throws if no Configs resource exists, so the window can't be built
            // without one.
            configs = (Configs)Application.Current.FindResource("Configs");
            InitializeComponent();
        }

        private Config currentConfig
        {
            // Null when the list is empty, which HasCurrentConfig_CanExecute uses to disable the
            // per-config commands.
            get { return CollectionViewSource.GetDefaultView(configs).CurrentItem as Config; }
        }

        private void AddConfig(Config config)
        {
            configs.Add(config);
            // Making the added config current means a new, opened or duplicated config is the one
            // shown.
            CollectionViewSource.GetDefaultView(configs).MoveCurrentTo(config);
        }

        /// <summary>
        /// Loads a config file and makes it current; a file that fails to load is reported and
        /// nothing is added.
        /// </summary>
        public Config OpenConfig(string filename)
        {
            Config config;
            try
            {
                // The stream is closed before the config is used, whether the read succeeds or
                // throws.
                using (FileStream stream = File.OpenRead(filename))
                {
                    config = ReadConfig(stream);
                }
            }
            catch (Exception e)
            {
                // XmlSerializer wraps read errors in an InvalidOperationException, so the inner
                // message, which names the actual problem, is shown when there is one.
                MessageBox.Show(this, "The file " + filename + " could not be opened:\n" + (e.InnerException ?? e).Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            // Set after reading, so a later Save writes back to the same file without asking.
            config.filename = filename;
            // The setters mark the config dirty while it loads.
            config.IsDirty = false;
            AddConfig(config);
            return config;
        }

        /// <summary>
        /// MatrixFilter.ReadXml expects whitespace not to be reported as nodes.
        /// </summary>
        private static Config ReadConfig(Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true }))
            {
                return (Config)new XmlSerializer(typeof(Config)).Deserialize(reader);
            }
        }

        private bool SaveConfig(Config config, bool askName)
        {
            string filename = config.filename;
            // An empty filename makes Save ask for a name like Save As; a cancelled dialog returns
            // false with nothing written.
            if (askName || filename == "")
            {
                var dialog = new Microsoft.Win32.SaveFileDialog { Filter = FileFilter, FileName = config.name };
                if (dialog.ShowDialog(this) != true)
                {
                    return false;
                }
                filename = dialog.FileName;
            }
            // File.Create overwrites an existing file; if Serialize throws, filename and IsDirty
            // keep their old values and the exception reaches the caller.
            using (FileStream stream = File.Create(filename))
            {
                new XmlSerializer(typeof(Config)).Serialize(stream, config);
            }
            config.filename = filename;
            config.IsDirty = false;
            return true;
        }

        /// <summary>
        /// Asks to save a dirty config, then disposes it and takes it out of the list. Returns false
        /// when the user cancels.
        /// </summary>
        private bool CloseConfig(Config config)
        {
            if (config.IsDirty)
            {
                MessageBoxResult answer = MessageBox.Show(this, "Save the changes to " + config.name + "?", Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                // Yes followed by a cancelled save dialog counts as Cancel, so nothing is lost; No
                // closes without saving.
                if (answer == MessageBoxResult.Cancel || (answer == MessageBoxResult.Yes && !SaveConfig(config, false)))
                {
                    return false;
                }
            }
            config.Dispose();
            configs.Remove(config);
            return true;
        }

        private bool CloseAllConfigs()
        {
            // Closes from the last config backwards and stops at the first cancel; configs already
            // closed stay closed and the rest stay open.
            while (configs.Count > 0)
            {
                if (!CloseConfig(configs[configs.Count - 1]))
                {
                    return false;
                }
            }
            return true;
        }

        private void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AddConfig(new Config());
        }

        private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = FileFilter };
            if (dialog.ShowDialog(this) == true)
            {
                OpenConfig(dialog.FileName);
            }
        }

        private void HasCurrentConfig_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = currentConfig != null;
        }

        private void Duplicate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Copies the current config by serialising it to memory and reading it back through
            // ReadConfig, so the copy goes through the same whitespace-ignoring read as an opened
            // file.
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(Config)).Serialize(stream, currentConfig);
                // Rewound so the read starts at the first byte just written.
                stream.Position = 0;
                Config copy = ReadConfig(stream);
                // The setters mark the copy dirty while it is read back, as in OpenConfig.
                copy.IsDirty = false;
                AddConfig(copy);
            }
        }

        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveConfig(currentConfig, false);
        }

        private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveConfig(currentConfig, true);
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CloseConfig(currentConfig);
        }

        private void CloseAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CloseAllConfigs();
        }

        private void Exit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Shutdown runs only when every config closed; a cancel leaves the application and the
            // window as they were.
            if (CloseAllConfigs())
            {
                exiting = true;
                Application.Current.Shutdown();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (exiting)
            {
                return;
            }
            // Every close not started by Exit is cancelled; it becomes a hide when
            // CloseToSystemTray is set, or else a call to Exit, whose save prompts can still stop
            // it.
            e.Cancel = true;
            if (Settings.Default.CloseToSystemTray)
            {
                Hide();
            }
            else
            {
                // Exit_Executed doesn't read its event args, so null is enough here.
                Exit_Executed(sender, null);
            }
        }

        private void Preferences_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new SettingsWindow { Owner = this }.ShowDialog();
        }

        private void ABX_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new AbxWindow { Owner = this }.Show();
        }

        /// <summary>
        /// Opens the product's web site, at the WebSiteAddress setting, in the browser.
        /// </summary>
        private void Visit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Settings.Default.WebSiteAddress);
        }

        private void License_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            new LicenseWindow { Owner = this }.ShowDialog();
        }

        private void Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UpdateCheck.CheckNow();
        }

        private void About_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            MessageBox.Show(this, Assembly.getProductName() + " " + assembly.GetName().Version, Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The graphs' cursor readouts listen to the Shift key.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview events let the window see Shift even when a child control handles the key;
            // repeats are ignored so holding Shift raises a single down event.
            if ((e.Key == Key.LeftShift || e.Key == Key.RightShift) && !e.IsRepeat)
            {
                Message.singleton.shiftKeyDownEventSource.Raise();
            }
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                Message.singleton.shiftKeyUpEventSource.Raise();
            }
        }
    }
}
