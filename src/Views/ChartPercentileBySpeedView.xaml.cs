/*
 * Forwards the chart's Loaded and pan/zoom events to its ChartPercentileBySpeedViewModel. Any
 * other DataContext makes the casts throw.
 */
using System.Windows;
using System.Windows.Controls;
using IxleDex.ViewModels;
using Telerik.Windows;

namespace IxleDex.Views
{
    public partial class ChartPercentileBySpeedView : UserControl
    {
        public ChartPercentileBySpeedView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ChartReady runs on every Loaded event, which WPF can raise more than once for the same
        /// control.
        /// </summary>
        private void ChartLoaded(object sender, RoutedEventArgs e)
        {
            ((ChartPercentileBySpeedViewModel)DataContext).ChartReady();
        }

        private void PanZoomChanged(object sender, RadRoutedEventArgs e)
        {
            ((ChartPercentileBySpeedViewModel)DataContext).PanZoomChanged();
        }
    }
}
