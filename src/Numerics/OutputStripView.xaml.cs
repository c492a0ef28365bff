/*
 * Turns clicks, double-clicks and wheel turns on one output strip's controls into changes on the
 * OutputStrip that is the control's DataContext. Every handler reads that context afresh, so the
 * view holds no state of its own.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Fenvitro.Briverel.Models;

namespace Numerics
{
    /// <summary>
    /// Interaction logic for OutputStripView.xaml
    /// </summary>
    internal sealed partial class OutputStripView : UserControl
    {
        public OutputStripView()
        {
            InitializeComponent();
        }

        private void ButtonEq_Click(object sender, RoutedEventArgs e)
        {
            // Hands the bound strip to the event source on Message.singleton rather than acting on
            // it here.
            OutputStrip a = DataContext as OutputStrip;
            Message.singleton.viewEqEventSource.Raise(a);
        }

        /// <summary>
        /// The colour goes through a copy passed by ref and is written back so the strip's setter
        /// runs.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            OutputStrip a = DataContext as OutputStrip;
            System.Windows.Media.Color color = a.color;
            ColorPicker.PickColor(ref color);
            a.color = color;
        }

        private void GainSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OutputStrip a = DataContext as OutputStrip;
            // A double-click puts the gain back to 0 dB.
            a.gainDb = 0;
        }

        private void Gain_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            OutputStrip a = DataContext as OutputStrip;
            // Only the sign of Delta counts, so one notch of 120 and a fast turn of 240 both move
            // the gain by 0.1 dB, and a Delta of 0 changes nothing.
            if (e.Delta > 0)
                a.gainDb += 0.1;
            if (e.Delta < 0)
                a.gainDb -= 0.1;
        }

        private void Delay_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            OutputStrip a = DataContext as OutputStrip;
            // Same sign-only rule as the gain, with steps of 0.01 ms.
            if (e.Delta > 0)
                a.delayMs += 0.01;
            if (e.Delta < 0)
                a.delayMs -= 0.01;
        }        
    }
}
