/*
 * Passes the chart's Loaded and pan/zoom events on to the ChartVehicleCountByTimeViewModel in
 * DataContext; the casts throw if DataContext holds another type.
 */
using System.Windows;
using System.Windows.Controls;
using IxleDex.ViewModels;
using Telerik.Windows;

namespace IxleDex.Views
{
    public partial class ChartVehicleCountByTimeView : UserControl
    {
        public ChartVehicleCountByTimeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WPF can raise Loaded several times for one control, so ChartReady may run more than
        /// once.
        /// </summary>
        private void ChartLoaded(object sender, RoutedEventArgs e)
        {
            ((ChartVehicleCountByTimeViewModel)DataContext).ChartReady();
        }

        private void PanZoomChanged(object sender, RadRoutedEventArgs e)
        {
            ((ChartVehicleCountByTimeViewModel)DataContext).PanZoomChanged();
        }
    }
}
