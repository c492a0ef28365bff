/*
 * Lets the user import biquad coefficients from a text file into the IIRFilter bound as
 * DataContext, view the imported ones, pick the filter's colour and rename it inline. Import runs
 * in two stages: a file dialog picks the path, then an ImportBiquadsDialog owned by the containing
 * window does the work. Any exception raised while building or showing that dialog is shown in a
 * message box rather than propagated. The name box stays read-only until a click, a double-click
 * or F2 makes it editable. While editing, its Tag holds the text from when editing began, so
 * Escape can restore it.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using Fenvitro.Briverel.Models;

namespace Numerics
{
    internal sealed partial class ImportedBiquadsView : UserControl
    {
        public ImportedBiquadsView()
        {
            InitializeComponent();
        }

        private void ColorButton_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            EditColor();
        }

        private void ColorContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EditColor();
        }

        private void EditColor()
        {
            var filter
                = (DataContext as IIRFilter);
            System.Windows.Media.Color c
                = filter.color;
            ColorPicker.PickColor(ref c);
            filter.color = c;
        }

        private void ImportBiquadsButton_Click(object sender, RoutedEventArgs e)
        {
            IIRFilter filter = DataContext as IIRFilter;
            // Without a filter there is nothing to import into, so the click is ignored.
            if (filter == null)
            {
                return;
            }

            var ofd = new Microsoft.Win32.OpenFileDialog {
                FileName = "",
                DefaultExt = ".txt",
                Filter = "Biquad coefficients |*.txt|All files |*.*",
                Title = "Import Biquad Coefficients"
            };
            bool? result = ofd.ShowDialog();
            // ShowDialog returns a nullable bool, and both false and null count as a cancel.
            if (!(result == true))
            {
                return;
            }

            try
            {
                // Setting Owner ties the dialog to the window that holds this view.
                var dlg = new ImportBiquadsDialog(filter, ofd.FileName) {
                    Owner = Window.GetWindow(this)
                };
                bool? res = dlg.ShowDialog();
                if (!(res == true)) return;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during import:\n" + ex.Message, "BRIVEREL", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ViewImportedButton_Click(object sender, RoutedEventArgs e)
        {
            IIRFilter filter = DataContext as IIRFilter;
            if (filter == null)
            {
                return;
            }

            try
            {
                // No file name is passed here. The dialog is filled from the filter's current data
                // by LoadFromFilter, which runs before ShowDialog because ShowDialog blocks until
                // the dialog closes.
                var dlg = new ImportBiquadsDialog(filter, null);
                dlg.LoadFromFilter(filter);
                dlg.Owner = Window.GetWindow(this);
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while opening import view:\n" + ex.Message, "BRIVEREL", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BeginEdit(TextBox textBox)
        {
            if (textBox == null) return;
            // Returning when the box is already editable keeps the Tag backup from being
            // overwritten by partly edited text.
            if (!textBox.IsReadOnly) return;
            textBox.Tag = textBox.Text;
            textBox.IsReadOnly = false;
            // The caret is visible only while editing; EndEdit makes it transparent again.
            textBox.CaretBrush = System.Windows.Media.Brushes.Black;
            textBox.Focus();
            textBox.SelectAll();
        }

        private void EndEdit(TextBox textBox)
        {
            if (textBox == null) return;
            // Ending keeps whatever text is in the box. Only CancelEdit restores the backup first.
            textBox.IsReadOnly = true;
            textBox.CaretBrush = System.Windows.Media.Brushes.Transparent;
            textBox.Select(0, 0);
        }

        private void CancelEdit(TextBox textBox)
        {
            if (textBox == null) return;
            string backup = textBox.Tag as string;
            // If no backup was stored, the text is left as it is.
            if (backup != null)
            {
                textBox.Text = backup;
            }
            EndEdit(textBox);
        }

        private void NameTextBox_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BeginEdit(sender as TextBox);
            e.Handled = true;
        }

        private void NameTextBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) return;
            if (tb.IsReadOnly) //avoid selecting text by clicking
            {
                // A single press on a read-only box starts editing and is marked handled, so the
                // press does not also place the caret or start a selection. Once the box is
                // editable, clicks pass through normally.
                BeginEdit(tb);
                e.Handled = true;
            }
        }

        private void NameTextBox_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) return;
            // Selecting all only in edit mode means that tabbing into a read-only box does not
            // highlight its text.
            if (!tb.IsReadOnly)
            {
                tb.SelectAll();
            }
        }

        private void NameTextBox_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Losing focus commits rather than cancels, so clicking elsewhere keeps the edited
            // name.
            EndEdit(sender as TextBox);
        }

        private void NameTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) return;
            // F2 starts editing, Return commits and Escape reverts to the Tag backup. Each of
            // these keys is marked handled.
            if (e.Key == System.Windows.Input.Key.F2)
            {
                BeginEdit(tb);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                EndEdit(tb);
                e.Handled = true;
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                CancelEdit(tb);
                e.Handled = true;
            }
        }
    }
}
