namespace Numerics
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    internal sealed class MeasurementSelectionWindow : 
        System.Windows.Window,
        System.Windows.Markup.IComponentConnector
    {
        private System.Windows.GridLength[] rowHeights;
        internal MeasurementSelectionWindow measurementWindow;
        internal System.Windows.Controls.Grid mainGrid;
        internal Expander horizontalAxisExpander;
        internal System.Windows.Controls.ListView horizontalAxisList;
        internal System.Windows.Controls.GridSplitter rowSplitter;
        internal System.Windows.Controls.Expander verticalAxisExpander;
        internal System.Windows.Controls.ListView verticalAxisList;

        private bool _contentLoaded;
        private bool _isEnabled;

        public MeasurementSelectionWindow()
        {
            this.isEnabled = ResourceBlob.ReadInt32(1183) != 0;

            InitializeComponent();

            rowHeights = GridLengthArrayFactory.CreateGridLengthArray(mainGrid.RowDefinitions.Count);
            rowHeights[ResourceBlob.ReadInt32(1187)] = mainGrid.RowDefinitions[ResourceBlob.ReadInt32(1191)].Height;
            rowHeights[ResourceBlob.ReadInt32(1195)] = mainGrid.RowDefinitions[ResourceBlob.ReadInt32(1199)].Height;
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
            get { return Nexus.Instance.Invoke(this); }
            set { WindowState2.Instance.Invoke(this, value); }
        }

        private void OnAxisFilenameButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                Flange.Instance.Invoke(this, sender, e);
        }

        private void OnAxisFilenameClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                Socket.Instance.Invoke(this, sender, e);
        }

        private void HorizOffAxisAddButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                InstanceHolder94.Instance.Invoke(this, sender, e);
        }

        private void VerticalOffAxisAddButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                LayoutCache.Instance.Invoke(this, sender, e);
        }

        void AddOffAxisMeasurement(object sender, RoutedEventArgs e, bool horizontal)
        {
                Rail.Instance.Invoke(this, sender, e, horizontal);
        }

        private void HorizOffAxisDeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                LayoutEngine.Instance.Invoke(this, sender, e);
        }

        private void VerticalOffAxisDeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                Throttle.Instance.Invoke(this, sender, e);
        }

        void DeleteOffAxisMeasurement(object sender, RoutedEventArgs e, bool horizontal)
        {
                InstanceHolder34.Instance.Invoke(this, sender, e, horizontal);
        }

        private void HorizOffAxisClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                InstanceHolder78.Instance.Invoke(this, sender, e);
        }

        private void VerticalOffAxisClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
                HistoryStack.Instance.Invoke(this, sender, e);
        }

        void ClearOffAxisMeasurements(object sender, RoutedEventArgs e, bool horizontal)
        {
                TooltipProvider.Instance.Invoke(this, sender, e, horizontal);
        }

        private void MeasurementSelectionWindowName_ContentRendered(object sender, EventArgs e)
        {
                InstanceHolder59.Instance.Invoke(this, sender, e);
        }

        private int GetHorizontalRow()
        {
            return InstanceHolder49.Instance.Invoke(this);
        }

        private int GetVerticalRow()
        {
            return InstanceHolder01.Instance.Invoke(this);
        }

        void ExpandedOrCollapsed(object sender, RoutedEventArgs e)
        {
                FormState.Instance.Invoke(this, sender, e);
        }

        void SetupExpander(Expander sender)
        {
                InstanceHolder82.Instance.Invoke(this, sender);
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Sealed class, fields always come from the same assembly")]
        public void InitializeComponent()
        {
            Gate.Instance.Invoke(this);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateDelegate(System.Type delegateType, string handler)
        {
            return MeasureTool.Instance.Invoke(this, delegateType, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            Lens.Instance.Invoke(this, connectionId, target);
        }
    }
}
