/*
 * Code-behind that passes the chart's Loaded and pan/zoom events to the view model in DataContext.
 * The cast throws unless that view model is a ChartAverageSpeedByTimeViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using IxleDex.ViewModels;
using Telerik.Windows;

namespace IxleDex.Views
{
    public partial class ChartAverageSpeedByTimeView : UserControl
    {
        public ChartAverageSpeedByTimeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF raises Loaded again when the control is added back to the visual tree, so ChartReady
        /// may run more than once.
        /// </summary>
        private void ChartLoaded(object sender, RoutedEventArgs e)
        {
            ((ChartAverageSpeedByTimeViewModel)DataContext).ChartReady();
        }

        private void PanZoomChanged(object sender, RadRoutedEventArgs e)
        {
            ((ChartAverageSpeedByTimeViewModel)DataContext).PanZoomChanged();
        }
    }
}
