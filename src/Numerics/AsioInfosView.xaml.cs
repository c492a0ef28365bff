/*
 * Binds this view to the shared StreamingSettings singleton, so its XAML bindings read those
 * settings.
 */
using System.Windows;
using System.Windows.Controls;

namespace Numerics
{
    sealed partial class AsioInfosView : UserControl
    {
        public AsioInfosView()
        {
            InitializeComponent();
            this.DataContext = StreamingSettings.singleton;
        }
    }
}
