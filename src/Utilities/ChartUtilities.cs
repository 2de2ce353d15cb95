/*
 * Attached properties that let XAML swap a RadCartesianChart's horizontal axis and set that axis's
 * major tick interval at runtime. Setting CartesianAxisType replaces the chart's HorizontalAxis.
 * Setting MajorTickInterval passes the value to whichever axis is current, but only when that axis
 * is a CategoricalAxis. The interval is applied once, at the moment it changes. Replacing the axis
 * afterwards does not reapply it.
 */
using System.Windows;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.ChartView;

namespace IxleDex.Utilities
{
    // https://www.telerik.com/forums/altering-the-chart-interval-at-runtime
    public static partial class ChartUtilities
    {
        /// <summary>
        /// The default is 1. WPF runs the callback only when the value actually changes, so
        /// assigning 1 to a chart that still has the default does not touch its axis.
        /// </summary>
        public static readonly DependencyProperty MajorTickIntervalProperty =
            DependencyProperty.RegisterAttached(
                "MajorTickInterval",
                typeof(int),
                typeof(ChartUtilities),
                new PropertyMetadata(
                    1,
                    new PropertyChangedCallback(ChartUtilities.OnMajorTickIntervalChanged)));

        public static int GetMajorTickInterval(DependencyObject obj)
        {
            return (int)obj.GetValue(ChartUtilities.MajorTickIntervalProperty);
        }

        public static void SetMajorTickInterval(DependencyObject obj, int value)
        {
            obj.SetValue(ChartUtilities.MajorTickIntervalProperty, value);
        }

        /// <summary>
        /// The default is a single DateTimeContinuousAxis created with the metadata. The callback
        /// does not run for a default value, so a chart keeps its own axis until this property is
        /// explicitly set.
        /// </summary>
        public static readonly DependencyProperty CartesianAxisTypeProperty =
            DependencyProperty.RegisterAttached(
                "CartesianAxisType",
                typeof(CartesianAxis),
                typeof(ChartUtilities),
                new PropertyMetadata(new DateTimeContinuousAxis(),
                new PropertyChangedCallback(ChartUtilities.OnCartesianAxisTypeChanged)));

        public static CartesianAxis GetCartesianAxisType(DependencyObject obj)
        {
            return (CartesianAxis)obj.GetValue(ChartUtilities.CartesianAxisTypeProperty);
        }

        public static void SetCartesianAxisType(DependencyObject obj, CartesianAxis value)
        {
            obj.SetValue(ChartUtilities.CartesianAxisTypeProperty, value);
        }

        /// <summary>
        /// Expects the property to be attached to a RadCartesianChart. The new axis object becomes
        /// the chart's horizontal axis as is.
        /// </summary>
        private static void OnCartesianAxisTypeChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            RadCartesianChart chart = target as RadCartesianChart;
            chart.HorizontalAxis = (CartesianAxis)args.NewValue;
        }

        /// <summary>
        /// If the current horizontal axis is not categorical, for example the
        /// DateTimeContinuousAxis default, the new interval is dropped without any message.
        /// </summary>
        private static void OnMajorTickIntervalChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            RadCartesianChart chart = target as RadCartesianChart;
            CategoricalAxis axis = chart.HorizontalAxis as CategoricalAxis;
            if (axis != null)
            {
                axis.MajorTickInterval = (int)args.NewValue;
            }
        }
    }
}
