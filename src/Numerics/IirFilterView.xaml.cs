/*
 * Handles mouse input for an IIR filter's editor and writes each change straight to the IIRFilter
 * that is the view's DataContext. Every handler assumes that DataContext is an IIRFilter.
 */
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace Numerics
{
    internal sealed partial class IirFilterView : UserControl
    {
        public IirFilterView()
        {
            InitializeComponent();
        }

        private void ColorButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EditColor();
        }

        private void ColorContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            EditColor();
        }

        /// <summary>
        /// Copies the colour into a local so it can be passed by ref to the picker, then writes it
        /// back through the filter's color member.
        /// </summary>
        private void EditColor()
        {
            var filter
                = (DataContext as Fenvitro.Briverel.Models.IIRFilter);
            System.Windows.Media.Color c
                = filter.color;
            ColorPicker.PickColor(ref c);
            filter.color = c;

        }

        private void FrequencyTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Fenvitro.Briverel.Models.IIRFilter c = DataContext as Fenvitro.Briverel.Models.IIRFilter;
            // Each wheel event is one step, whatever the size of Delta, and a Delta of zero
            // changes nothing. Frequency moves multiplicatively by 2% per notch: 1000 becomes
            // 1020, and one notch back returns it to 1000.
            if (e.Delta > 0)
            {
                c.frequency *= 1.02;
            }
            if (e.Delta < 0)
            {
                c.frequency /= 1.02;
            }
        }

        private void QTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Fenvitro.Briverel.Models.IIRFilter c = DataContext as Fenvitro.Briverel.Models.IIRFilter;
            // Q also moves geometrically, by 10% per notch: 2.0 becomes 2.2.
            if (e.Delta > 0)
            {
                c.q *= 1.1;
            }
            if (e.Delta < 0)
            {
                c.q /= 1.1;
            }
        }

        private void PeakTextBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Fenvitro.Briverel.Models.IIRFilter c = DataContext as Fenvitro.Briverel.Models.IIRFilter;
            // Peak moves additively by 0.1 per notch, and no bound is applied here.
            if (e.Delta > 0)
            {
                c.peak += 0.1;
            }
            if (e.Delta < 0)
            {
                c.peak -= 0.1;
            }
        }
    }
}
