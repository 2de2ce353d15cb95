/*
 * Code-behind that sends the chart's Loaded and pan/zoom events on to the
 * ChartVehicleCountBySpeedViewModel held in DataContext; a DataContext of another type makes the
 * casts throw.
 */
using System.Windows;
using System.Windows.Controls;
using IxleDex.ViewModels;
using Telerik.Windows;

namespace IxleDex.Views
{
    public partial class ChartVehicleCountBySpeedView : UserControl
    {
        public ChartVehicleCountBySpeedView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded can fire again after the control is re-added to the tree, so ChartReady may be
        /// called more than once.
        /// </summary>
        private void ChartLoaded(object sender, RoutedEventArgs e)
        {
            ((ChartVehicleCountBySpeedViewModel)DataContext).ChartReady();
        }

        private void PanZoomChanged(object sender, RadRoutedEventArgs e)
        {
            ((ChartVehicleCountBySpeedViewModel)DataContext).PanZoomChanged();
        }
    }
}
