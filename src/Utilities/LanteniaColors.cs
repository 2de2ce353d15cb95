/*
 * Named brushes for the views; the nested class keeps the brush for the secondary chart apart.
 */
using System.Windows.Media;

namespace IxleDex.Utilities
{
    public static class LanteniaColors
    {
        public static readonly SolidColorBrush Transparent = Brushes.Transparent;

        public static class SecondaryChart
        {
            public static readonly SolidColorBrush Regular = Brushes.OrangeRed;
        }
    }
}
