using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Fenvitro.Briverel.Models;


namespace Fenvitro.Briverel.Graphics
{
    /// <summary>
    /// Interaction logic for GraphicsPanelView.xaml
    /// </summary>
    public partial class GraphicsPanelView : UserControl
    {
        public GraphicsPanelView()
        {
            InitializeComponent();
        }

        
        /// <summary>
        /// Handles the routed CloseGraphic event from a GraphicContainer. Removing the element from
        /// the shared collection lets GraphicVMBase detach it from the panel state.
        /// </summary>
        private void Graphic_CloseGraphic(object sender, RoutedEventArgs e)
        {
            var graphicConatiner = e.OriginalSource as GraphicContainer;
            Config _config = this.DataContext as Config;

            var graphicVMElement = graphicConatiner.DataContext as GraphicVMElement;
            _config.graphicVMBase.graphics.Remove(graphicVMElement);
            
        }

        private void Graphic_Up(object sender, RoutedEventArgs e)
        {
            var graphicConatiner = e.OriginalSource as GraphicContainer;
            Config _config = this.DataContext as Config;

            var graphicVMElement = graphicConatiner.DataContext as GraphicVMElement;
            int oldIndex = _config.graphicVMBase.graphics.IndexOf(graphicVMElement);
            // At the top, 0 - 1 = -1 is clamped back to 0, so oldIndex equals newIndex and Move is
            // skipped.
            int newIndex = oldIndex - 1;
            // Validate move indexes
            if (newIndex < 0) newIndex = 0;
            if (newIndex >= _config.graphicVMBase.graphics.Count) newIndex = _config.graphicVMBase.graphics.Count - 1;
            if (oldIndex != newIndex) _config.graphicVMBase.graphics.Move(oldIndex, newIndex);
        }

        private void Graphic_Down(object sender, RoutedEventArgs e)
        {
            var graphicConatiner = e.OriginalSource as GraphicContainer;
            Config _config = this.DataContext as Config;

            var graphicVMElement = graphicConatiner.DataContext as GraphicVMElement;
            int oldIndex = _config.graphicVMBase.graphics.IndexOf(graphicVMElement);
            // At the bottom, oldIndex + 1 equals Count and is clamped to Count - 1, so Move is
            // skipped.
            int newIndex = oldIndex + 1;
            // Validate move indexes
            if (newIndex < 0) newIndex = 0;
            if (newIndex >= _config.graphicVMBase.graphics.Count) newIndex = _config.graphicVMBase.graphics.Count - 1;
            if (oldIndex != newIndex) _config.graphicVMBase.graphics.Move(oldIndex, newIndex);
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            Config _config = this.DataContext as Config;
            if (_config != null)
            {
                // The panel holds at most five graphics, and extra clicks do nothing. A click with
                // no Config as DataContext also does nothing.
                if (_config.graphicVMBase.graphics.Count < 5)
                {
                    _config.graphicVMBase.graphics.Add(new GraphicVMElement());
                }
            }
        }
    }
}
