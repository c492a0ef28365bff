/*
 * Routes an input strip's UI events to the InputStrip bound as DataContext. It raises the shared
 * viewEq event for the strip, picks the strip's colour, and adjusts its gain and delay.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using Fenvitro.Briverel.Models;

namespace Numerics
{
    internal sealed partial class InputStripView : UserControl
    {
        public InputStripView()
        {
            InitializeComponent();
        }

        private void ButtonEq_Click(object sender, RoutedEventArgs e)
        {
            // This is a direct cast, so a DataContext of another type throws InvalidCastException
            // instead of passing null on.
            var strip = (InputStrip)DataContext;
            Message.singleton.viewEqEventSource.Raise(strip);
        }

        /// <summary>
        /// The colour goes through a copy passed by ref and is written back so the strip's setter
        /// runs.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            var c = DataContext as InputStrip;
            System.Windows.Media.Color color = c.color;
            ColorPicker.PickColor(ref color);
            c.color = color;
        }

        private void GainSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var c = DataContext as InputStrip;
            // A double-click resets gain to 0 dB, which is unity gain.
            c.gainDb = 0;
        }

        private void GainSlider_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var c = DataContext as InputStrip;
            // Each wheel event is one 0.1 dB step, whatever the size of Delta. No bound is applied
            // here.
            if (e.Delta > 0)
            {
                c.gainDb += 0.1;
            }
            if (e.Delta < 0)
            {
                c.gainDb -= 0.1;
            }
        }

        private void Delay_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var c = DataContext as InputStrip;
            // Delay moves 0.01 ms per wheel event, and nothing here stops it going below zero.
            if (e.Delta > 0)
            {
                c.delayMs += 0.01;
            }
            if (e.Delta < 0)
            {
                c.delayMs -= 0.01;
            }
        }
    }
}
