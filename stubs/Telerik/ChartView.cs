// Stand-in for Telerik UI for WPF (commercial, not served by a package registry): a plain stand-in that
// draws nothing, holding only the types and members that IxleDex's code and views use.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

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
        public Brush ElementBrush { get; set; }
    }

    public class CartesianAxis : Axis
    {
        public Telerik.Charting.AxisHorizontalLocation HorizontalLocation { get; set; }
    }

    public class LinearAxis : CartesianAxis
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
    }

    public class CategoricalAxis : CartesianAxis
    {
        public int MajorTickInterval { get; set; }
    }

    public class DateTimeContinuousAxis : CartesianAxis { }

    public class RadCartesianChart : Control
    {
        public CartesianAxis HorizontalAxis { get; set; }
    }
}
