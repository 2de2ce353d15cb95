/*
 * Declares a collection type for Telerik ChartView Axis objects, nested inside a struct with no
 * fields.
 */
using System.Collections.ObjectModel;

using Telerik.Windows.Controls.ChartView;

namespace IxleDex.Utilities
{
    #region  Custom controls to make Telerik behave, attaches to ChartView.RadCartesianChart.Axes
    public struct Telerik
    {
        /// <summary>
        /// Adds no members, so all list behavior comes from Collection&lt;Axis&gt;.
        /// </summary>
        public class CustomAxes : Collection<Axis> { } 
    }
    #endregion
}
