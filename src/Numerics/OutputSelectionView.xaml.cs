/*
 * Handles the buttons in each output selection row. The row's OutputSelectionElement is taken from
 * the DataContext of the element that raised the click. The measurement button opens
 * MeasurementSelectionWindow modally on that element, owned by the main window. The colour button
 * lets the user pick a new colour for the element's output strip.
 */
namespace Numerics
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Fenvitro.Briverel.Models;

    internal sealed partial class OutputSelectionView : System.Windows.Controls.UserControl
    {
        public OutputSelectionView()
        {
            InitializeComponent();
        }

        private void MeasurementButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.FrameworkElement element = e.OriginalSource as System.Windows.FrameworkElement;
            OutputSelectionElement ose = element.DataContext as OutputSelectionElement;
            var osw = new MeasurementSelectionWindow();
            osw.Owner = System.Windows.Application.Current.MainWindow;
            osw.DataContext = ose;
            osw.ShowDialog();
        }

        private void ColorButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.FrameworkElement element = e.OriginalSource as System.Windows.FrameworkElement;
            OutputSelectionElement ln = element.DataContext as OutputSelectionElement;
            System.Windows.Media.Color color = ln.matrixElementFilter.outputStrip.color;
            // The colour is passed by ref, so the strip is assigned afterwards with whatever
            // PickColor left, whether changed or not.
            ColorPicker.PickColor(ref color);
            ln.matrixElementFilter.outputStrip.color = color;
        }
    }
}
