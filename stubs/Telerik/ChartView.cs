// Stand-in for Telerik UI for WPF (commercial, not served by a package registry): a plain stand-in that
// draws nothing, holding only the types and members that IxleDex's code and views use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs { }
}

namespace Telerik.Windows.Controls
{
    internal static class Namespace { }
}

namespace Telerik.Windows.Controls.Charting
{
    internal static class Namespace { }
}

namespace Telerik.Charting
{
    public enum AxisHorizontalLocation { Left, Right }
}

namespace Telerik.Windows.Controls.ChartView
{
    public class Axis : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(Axis));

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Brush ElementBrush { get; set; }
    }

    public class CartesianAxis : Axis
    {
        public Telerik.Charting.AxisHorizontalLocation HorizontalLocation { get; set; }
    }

    public class LinearAxis : CartesianAxis
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(LinearAxis));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(LinearAxis));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }
    }

    public class CategoricalAxis : CartesianAxis
    {
        public int MajorTickInterval { get; set; }
    }

    public class DateTimeContinuousAxis : CartesianAxis { }

    // Series: the data they are given and the axis they are drawn against
    public class CartesianSeries : FrameworkElement
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(CartesianSeries));
        public static readonly DependencyProperty VerticalAxisProperty = DependencyProperty.Register("VerticalAxis", typeof(CartesianAxis), typeof(CartesianSeries));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public CartesianAxis VerticalAxis
        {
            get { return (CartesianAxis)GetValue(VerticalAxisProperty); }
            set { SetValue(VerticalAxisProperty, value); }
        }
    }

    public class CategoricalSeries : CartesianSeries
    {
        /// <summary>
        /// Both bindings are held as plain property-name strings that nothing reads. In Telerik,
        /// ValueBinding and CategoryBinding are DataPointBinding objects that pull each item's
        /// value and category.
        /// </summary>
        public string ValueBinding { get; set; }
        public string CategoryBinding { get; set; }
    }

    public class BarSeries : CategoricalSeries { }

    public class LineSeries : CategoricalSeries
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(LineSeries));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
    }

    public class ScatterLineSeries : CartesianSeries
    {
        public string XValueBinding { get; set; }
        public string YValueBinding { get; set; }
    }

    // Annotations: a line at a value of an axis, and a zone between two horizontal values
    public class CartesianChartAnnotation : FrameworkElement { }

    public class CartesianGridLineAnnotation : CartesianChartAnnotation
    {
        public static readonly DependencyProperty AxisProperty = DependencyProperty.Register("Axis", typeof(CartesianAxis), typeof(CartesianGridLineAnnotation));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CartesianGridLineAnnotation));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(object), typeof(CartesianGridLineAnnotation));

        public CartesianAxis Axis
        {
            get { return (CartesianAxis)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public object Label
        {
            get { return GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }

    public class CartesianMarkedZoneAnnotation : CartesianChartAnnotation
    {
        public static readonly DependencyProperty HorizontalFromProperty = DependencyProperty.Register("HorizontalFrom", typeof(object), typeof(CartesianMarkedZoneAnnotation));
        public static readonly DependencyProperty HorizontalToProperty = DependencyProperty.Register("HorizontalTo", typeof(object), typeof(CartesianMarkedZoneAnnotation));

        public object HorizontalFrom
        {
            get { return GetValue(HorizontalFromProperty); }
            set { SetValue(HorizontalFromProperty, value); }
        }

        public object HorizontalTo
        {
            get { return GetValue(HorizontalToProperty); }
            set { SetValue(HorizontalToProperty, value); }
        }
    }

    // Behaviours: pan and zoom, in the directions that the modes allow
    public enum ChartPanZoomMode { Horizontal, Both }

    public class ChartPanAndZoomBehavior
    {
        public ChartPanZoomMode ZoomMode { get; set; }
        public ChartPanZoomMode PanMode { get; set; }
    }

    // The chart holds its axes, series and annotations as logical children, so their bindings see its DataContext.
    // Zoom ranges run 0..1 as in Telerik; ZoomChanged and PanOffsetChanged come from the user's panning, which a chart that draws nothing never has.
    [ContentProperty("Series")]
    public class RadCartesianChart : Control
    {
        public static readonly DependencyProperty HorizontalZoomRangeStartProperty = DependencyProperty.Register("HorizontalZoomRangeStart", typeof(double), typeof(RadCartesianChart));
        /// <summary>
        /// No default value is registered, so HorizontalZoomRangeEnd starts at 0, while Telerik
        /// starts it at 1 so that the whole axis is shown.
        /// </summary>
        public static readonly DependencyProperty HorizontalZoomRangeEndProperty = DependencyProperty.Register("HorizontalZoomRangeEnd", typeof(double), typeof(RadCartesianChart));
        public static readonly DependencyProperty VerticalZoomRangeStartProperty = DependencyProperty.Register("VerticalZoomRangeStart", typeof(double), typeof(RadCartesianChart));
        /// <summary>
        /// As with the horizontal range, VerticalZoomRangeEnd starts at 0 here rather than
        /// Telerik's 1.
        /// </summary>
        public static readonly DependencyProperty VerticalZoomRangeEndProperty = DependencyProperty.Register("VerticalZoomRangeEnd", typeof(double), typeof(RadCartesianChart));

        private readonly List<object> children = new List<object>();
        private CartesianAxis horizontalAxis;
        private CartesianAxis verticalAxis;

#pragma warning disable 67
        public event EventHandler<RadRoutedEventArgs> ZoomChanged;
        public event EventHandler<RadRoutedEventArgs> PanOffsetChanged;
#pragma warning restore 67

        public RadCartesianChart()
        {
            Series = new Children<CartesianSeries>(this);
            Annotations = new Children<CartesianChartAnnotation>(this);
            Behaviors = new Collection<ChartPanAndZoomBehavior>();
        }

        public CartesianAxis HorizontalAxis
        {
            get { return horizontalAxis; }
            set { horizontalAxis = value; Adopt(value); }
        }

        public CartesianAxis VerticalAxis
        {
            get { return verticalAxis; }
            set { verticalAxis = value; Adopt(value); }
        }

        public Collection<CartesianSeries> Series { get; }

        public Collection<CartesianChartAnnotation> Annotations { get; }

        public Collection<ChartPanAndZoomBehavior> Behaviors { get; }

        public double HorizontalZoomRangeStart
        {
            get { return (double)GetValue(HorizontalZoomRangeStartProperty); }
            set { SetValue(HorizontalZoomRangeStartProperty, value); }
        }

        public double HorizontalZoomRangeEnd
        {
            get { return (double)GetValue(HorizontalZoomRangeEndProperty); }
            set { SetValue(HorizontalZoomRangeEndProperty, value); }
        }

        public double VerticalZoomRangeStart
        {
            get { return (double)GetValue(VerticalZoomRangeStartProperty); }
            set { SetValue(VerticalZoomRangeStartProperty, value); }
        }

        public double VerticalZoomRangeEnd
        {
            get { return (double)GetValue(VerticalZoomRangeEndProperty); }
            set { SetValue(VerticalZoomRangeEndProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get { return children.GetEnumerator(); }
        }

        private void Adopt(FrameworkElement child)
        {
            if (child != null && child.Parent == null)
            {
                children.Add(child);
                AddLogicalChild(child);
            }
        }

        private class Children<T> : Collection<T> where T : FrameworkElement
        {
            private readonly RadCartesianChart chart;

            public Children(RadCartesianChart chart)
            {
                this.chart = chart;
            }

            protected override void InsertItem(int index, T item)
            {
                base.InsertItem(index, item);
                chart.Adopt(item);
            }
        }
    }
}
