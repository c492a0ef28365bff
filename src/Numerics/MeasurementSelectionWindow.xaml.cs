/*
 * Edits the OutputSelectionElement set as the window's DataContext: its on-axis measurement file
 * and its horizontal and vertical lists of off-axis lines. The file buttons show an open dialog
 * and assign the chosen name. The add handlers build a new line from the set's gain, delay and
 * smoothing. Each list sits in an expander in a row of mainGrid, and rowHeights keeps a row's
 * height while its expander is collapsed so that expanding restores it. Every handler does nothing
 * when the DataContext isn't an OutputSelectionElement.
 */
namespace Numerics
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Fenvitro.Briverel.Misc;
    using Fenvitro.Briverel.Models;
    using Microsoft.Win32;

    internal sealed partial class MeasurementSelectionWindow : Window
    {
        /// <summary>
        /// Indexed by grid row and sized to the row count, so any row index fits; the expanders'
        /// slots hold the height to restore on expand.
        /// </summary>
        private System.Windows.GridLength[] rowHeights;

        private bool _isEnabled;

        public MeasurementSelectionWindow()
        {
            this.isEnabled = ResourceBlob.ReadInt32(1183) != 0;

            InitializeComponent();

            // Built after InitializeComponent, since mainGrid's rows exist only then;
            // ExpandedOrCollapsed restores rowHeights at the expanders' rows, so the slots filled
            // here from the XAML heights give those rows their starting size.
            rowHeights = GridLengthArrayFactory.CreateGridLengthArray(mainGrid.RowDefinitions.Count);
            rowHeights[ResourceBlob.ReadInt32(1187)] = mainGrid.RowDefinitions[ResourceBlob.ReadInt32(1191)].Height;
            rowHeights[ResourceBlob.ReadInt32(1195)] = mainGrid.RowDefinitions[ResourceBlob.ReadInt32(1199)].Height;
            // Sizes each row for the state its expander opens in, before the handlers are
            // attached.
            SetupExpander(horizontalAxisExpander);
            SetupExpander(verticalAxisExpander);
            
            horizontalAxisExpander.Expanded += ExpandedOrCollapsed;
            horizontalAxisExpander.Collapsed += ExpandedOrCollapsed;
            verticalAxisExpander.Expanded += ExpandedOrCollapsed;
            verticalAxisExpander.Collapsed += ExpandedOrCollapsed;
        }

        private static int staticAppVersion = ResourceBlob.ReadInt32(1203);
        private static int staticAppVersion2 = ResourceBlob.ReadInt32(1207);

        public bool isEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }

        private void OnAxisFilenameButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var element = DataContext as OutputSelectionElement;
            if (element != null)
            {
                var dlg = new OpenFileDialog()
                {
                    FileName = "",
                    DefaultExt = ".txt",
                    Filter = "Frequency response |*.txt;*.frd|All files |*.*",
                    Title = "Open On-Axis Measurement",
                };

                var dlgResult = dlg.ShowDialog(this);
                // ShowDialog returns false or null when the dialog is cancelled, so only an
                // explicit true assigns a file.
                if (dlgResult.HasValue && dlgResult.Value)
                {
                    // Setting the name loads the file.
                    element.onAxisFrequencyResponse.filename = dlg.FileName;
                }
            }
        }

        private void OnAxisFilenameClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var element = DataContext as OutputSelectionElement;
            if (element != null)
            {
                // Clearing goes through the same setter that loads a file when given a name.
                element.onAxisFrequencyResponse.filename = "";
            }
        }

        private void HorizOffAxisAddButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddOffAxisMeasurement(sender, e, true);
        }

        private void VerticalOffAxisAddButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddOffAxisMeasurement(sender, e, false);
        }

        /// <summary>
        /// Shared by both add buttons; horizontal picks the set whose settings, collection and list
        /// view receive the line.
        /// </summary>
        void AddOffAxisMeasurement(object sender, RoutedEventArgs e, bool horizontal)
        {
            var element = DataContext as OutputSelectionElement;
            if (element == null)
                return;

            var dlg = new OpenFileDialog()
            {
                FileName = "",
                DefaultExt = ".txt",
                Filter = "Frequency response |*.txt;*.frd|All files |*.*",
                Title = horizontal ? "Add Horizontal Off-Axis Measurement" : "Add Vertical Off-Axis Measurement",
            };

            var dlgResult = dlg.ShowDialog(this);
            if (dlgResult.HasValue && dlgResult.Value)
            {
                // The new line takes its set's gain, delay and smoothing, since the set's setters
                // only reach lines already present. Its angle is typed in the list.
                var file = new FrequencyResponseFile();
                file.gainOffsetDb = horizontal ? element.horizOffAxisGainDbOffset : element.verticalOffAxisGainDbOffset;
                file.delayMs = horizontal ? element.horizOffAxisDelayMs : element.verticalOffAxisDelayMs;
                file.smoothing = horizontal ? element.horizOffAxisSmoothing : element.verticalOffAxisSmoothing;
                file.filename = dlg.FileName;

                var line = new OutputSelectionElement.AngleFrequencyLine();
                line.select = true;
                line.angle = 0;
                line.frequencyResponseFile = file;

                if (horizontal)
                {
                    element.horizOffAxisFrequencyResponses.Add(line);
                    // Selecting the new line and scrolling to it puts it in view, where its angle
                    // can be typed.
                    horizontalAxisList.SelectedItem = line;
                    horizontalAxisList.ScrollIntoView(line);
                }
                else
                {
                    element.verticalOffAxisFrequencyResponses.Add(line);
                    verticalAxisList.SelectedItem = line;
                    verticalAxisList.ScrollIntoView(line);
                }
            }
        }

        private void HorizOffAxisDeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DeleteOffAxisMeasurement(sender, e, true);
        }

        private void VerticalOffAxisDeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DeleteOffAxisMeasurement(sender, e, false);
        }

        /// <summary>
        /// Removes each selected line of the chosen list from the element's matching collection;
        /// with nothing selected the copied array is empty and nothing changes.
        /// </summary>
        void DeleteOffAxisMeasurement(object sender, RoutedEventArgs e, bool horizontal)
        {
            var element = DataContext as OutputSelectionElement;
            if (element == null)
                return;

            ListView list = horizontal ? horizontalAxisList : verticalAxisList;
            TrulyObservableCollection<OutputSelectionElement.AngleFrequencyLine> lines = horizontal ? element.horizOffAxisFrequencyResponses : element.verticalOffAxisFrequencyResponses;

            // The selection is copied first, because removing a line also removes it from
            // SelectedItems.
            OutputSelectionElement.AngleFrequencyLine[] selected = AngleFrequencyLineArrayFactory.CreateAngleFrequencyLineArray(list.SelectedItems.Count);
            list.SelectedItems.CopyTo(selected, 0);
            foreach (var line in selected)
            {
                lines.Remove(line);
            }
        }

        private void HorizOffAxisClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClearOffAxisMeasurements(sender, e, true);
        }

        private void VerticalOffAxisClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClearOffAxisMeasurements(sender, e, false);
        }

        void ClearOffAxisMeasurements(object sender, RoutedEventArgs e, bool horizontal)
        {
            var element = DataContext as OutputSelectionElement;
            if (element != null)
            {
                // Clears only the chosen direction's lines; the on-axis file and the other list
                // are left alone.
                if (horizontal)
                    element.horizOffAxisFrequencyResponses.Clear();
                else
                    element.verticalOffAxisFrequencyResponses.Clear();
            }
        }

        private void MeasurementSelectionWindowName_ContentRendered(object sender, EventArgs e)
        {
            // The window opens at its content's height; after that it is sized by hand, so the
            // expanders and the splitter share its height instead of resizing it.
            SizeToContent = SizeToContent.Manual;
        }

        /// <summary>
        /// Reads the Grid.Row attached property, so moving an expander to another row needs no
        /// change here.
        /// </summary>
        private int GetHorizontalRow()
        {
            return Grid.GetRow(horizontalAxisExpander);
        }

        private int GetVerticalRow()
        {
            return Grid.GetRow(verticalAxisExpander);
        }

        /// <summary>
        /// Handles Expanded and Collapsed for both expanders, and any sender other than the
        /// horizontal expander counts as the vertical one. For example, a row the splitter has left
        /// at 150 pixels is saved as 150 on collapse and becomes Auto, then gets 150 back on
        /// expand.
        /// </summary>
        void ExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
            Expander expander = sender as Expander;
            int row = expander == horizontalAxisExpander ? GetHorizontalRow() : GetVerticalRow();
            if (expander.IsExpanded)
            {
                // While expanded, the row gets back the height it had, so its list can scroll;
                // collapsed, it shrinks to the header and keeps that height for later.
                mainGrid.RowDefinitions[row].Height = rowHeights[row];
            }
            else
            {
                rowHeights[row] = mainGrid.RowDefinitions[row].Height;
                mainGrid.RowDefinitions[row].Height = GridLength.Auto;
            }
        }

        /// <summary>
        /// Passes null event args, which ExpandedOrCollapsed never reads.
        /// </summary>
        void SetupExpander(Expander sender)
        {
            // Sizes the row for the state the expander opens in.
            ExpandedOrCollapsed(sender, null);
        }
    }
}
