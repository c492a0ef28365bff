namespace Numerics
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Fenvitro.Briverel.Models;

    internal sealed class OutputSelectionView : 
        System.Windows.Controls.UserControl, 
        System.Windows.Markup.IComponentConnector, 
        System.Windows.Markup.IStyleConnector
    {
        private bool _contentLoaded;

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
            ColorPicker.PickColor(ref color);
            ln.matrixElementFilter.outputStrip.color = color;
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Sealed class, fields always come from the same assembly")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BRIVEREL;component/views/outputselectionview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Views\OutputSelectionView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Sealed class, fields always come from the same assembly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification = "Generated code.")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Sealed class, fields always come from the same assembly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated code.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily", Justification = "Generated code.")]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
        switch (connectionId)
        {
        case 1:
        
        #line 42 "..\..\..\Views\OutputSelectionView.xaml"
        ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ColorButton_Click);
        
        #line default
        #line hidden
        return;
        case 2:
        
        #line 47 "..\..\..\Views\OutputSelectionView.xaml"
        ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.MeasurementButton_Click);
        
        #line default
        #line hidden
        return;
        }
        
        }
    }
}
