/*
 * Drives a chart of percentile against speed for the active project. The constructor calls
 * UpdateChart, and Handle calls it on project activation or a chart data update. UpdateChart
 * raises notifications for the computed properties, reloads the saved horizontal pan and zoom, and
 * sets the axis labels. Annotation, speed range and data properties are computed on each read from
 * the project's percentile-by-speed list and chart settings, with fixed defaults when there is no
 * project or no data. Horizontal pan and zoom changes are saved back to the settings by a 500 ms
 * timer that each PanZoomChanged call restarts, so only the last position of a burst is stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Caliburn.Micro;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Charting;
using System.Windows;
using System.Windows.Controls;
using IxleDex.Utilities;
using System.Windows.Media.Animation;
using IxleDex.Model;
using static IxleDex.Utilities.Events;
using System.Windows.Threading;
using System.Diagnostics.Tracing;

namespace IxleDex.ViewModels
{
    //--------------------------------
    // ChartPercentileBySpeed Screen
    //--------------------------------
    [Export (typeof (ChartPercentileBySpeedViewModel))]
    public class ChartPercentileBySpeedViewModel : ChartScreen, IHandle<Messages>
    {
        //--------------------------------
        // Constructor
        //--------------------------------

        public ChartPercentileBySpeedViewModel()
        {
            chartType = ChartType.PercentileBySpeed;
            // UpdateChart runs before the timer exists. This works because it only assigns the pan
            // and zoom properties, which notify but never start the timer.
            UpdateChart();

            PanZoomTimer = new System.Timers.Timer();
            PanZoomTimer.Interval = 500;
            PanZoomTimer.AutoReset = false;
            // With AutoReset false the timer fires once, 500 ms after the last restart, on a
            // thread-pool thread. Only the horizontal start and end are saved, since this chart
            // keeps no vertical pan or zoom.
            PanZoomTimer.Elapsed += new System.Timers.ElapsedEventHandler((obj, args) =>
            {
                if (Project.ActiveProject != null)
                    Project.ActiveProject.ChartSettings.SetPanZoomForPercentileBySpeed(PanZoomHStartPosition, PanZoomHEndPosition);
            });
        }

        /// <summary>
        /// Event handler for the chart's loaded state.
        /// Scan back in previous PanZoom settings when ready.
        /// </summary>
        public void ChartReady()
        {
            // Restores the saved horizontal view. Without an active project both positions keep
            // their current values.
            if (Project.ActiveProject != null)
            {
                PanZoomHStartPosition = Project.ActiveProject.ChartSettings.PanZoomHStartPercentileBySpeed;
                PanZoomHEndPosition = Project.ActiveProject.ChartSettings.PanZoomHEndPercentileBySpeed;
            }
        }

        /// <summary>
        /// Event handler for PanZoom changes.
        /// Wait for a 1/2 second to allow for settling time.
        /// </summary>
        public void PanZoomChanged()
        {
            // Stop then Start restarts the countdown, so changes at 0, 200 and 400 ms produce one
            // save at about 900 ms.
            PanZoomTimer.Stop();
            PanZoomTimer.Start();
        }

        /// <summary>
        /// Properties of this class
        /// </summary>
        private System.Timers.Timer PanZoomTimer;
        private double _panZoomHStartPosition;
        public double PanZoomHStartPosition
        {
            get { return _panZoomHStartPosition; }
            set
            {
                _panZoomHStartPosition = value;
                NotifyOfPropertyChange(() => PanZoomHStartPosition);
            }
        }

        private double _panZoomHEndPosition;
        public double PanZoomHEndPosition
        {
            get { return _panZoomHEndPosition; }
            set
            {
                _panZoomHEndPosition = value;
                NotifyOfPropertyChange(() => PanZoomHEndPosition);
            }
        }

        private string _labelYAxis = "";
        public string LabelYAxis
        {
            get { return _labelYAxis; }
            set
            {
                _labelYAxis = value;
                NotifyOfPropertyChange(() => LabelYAxis);
            }
        }

        private string _labelXAxis = "";
        public string LabelXAxis
        {
            get { return _labelXAxis; }
            set
            {
                _labelXAxis = value;
                NotifyOfPropertyChange(() => LabelXAxis);
            }
        }

        /// <summary>
        /// Update the chart.
        /// </summary>
        private void UpdateChart()
        {
            // These notifications go out before the pan and zoom positions and labels below are
            // set; those setters raise their own notifications.
            NotifyOfPropertyChange(() => ChartData);

            NotifyOfPropertyChange(() => AnnotationPercentile);
            NotifyOfPropertyChange(() => AnnotationPercentileVisibility);
            NotifyOfPropertyChange(() => AnnotationPercentileLabelText);

            NotifyOfPropertyChange(() => AnnotationSpeedLimit);
            NotifyOfPropertyChange(() => AnnotationSpeedLimitVisibility);
            NotifyOfPropertyChange(() => AnnotationSpeedLimitLabelText);

            NotifyOfPropertyChange(() => AnnotationSpeed);

            NotifyOfPropertyChange(() => MinimumSpeed);
            NotifyOfPropertyChange(() => MaximumSpeed);

            NotifyOfPropertyChange(() => LegendStartDate);
            NotifyOfPropertyChange(() => LegendEndDate);
            NotifyOfPropertyChange(() => LegendNumberOfRecords);
            NotifyOfPropertyChange(() => LegendSpeeds);
            NotifyOfPropertyChange(() => LegendVehicles);
            NotifyOfPropertyChange(() => LegendDirections);

            // The view is restored from the settings on every update, whether or not the list has
            // points.
            if (Project.ActiveProject != null)
            {
                PanZoomHStartPosition = Project.ActiveProject.ChartSettings.PanZoomHStartPercentileBySpeed;
                PanZoomHEndPosition = Project.ActiveProject.ChartSettings.PanZoomHEndPercentileBySpeed;

                // Set the Axis Labels
                if (ChartData.Count > 0)
                {
                    // Labels are set only when the percentile list has points. With an empty list
                    // they keep their previous text, which is empty before any data arrives.
                    ProjectMeasurement = Defines.MeasurementName(Project.ActiveProject.Measurement);
                    LabelYAxis = "PERCENTILE";
                    LabelXAxis = "SPEED (" + ProjectMeasurement + ")";
                }
            }
        }

        /// <summary>
        /// Bindable Properties
        /// </summary>
        public int AnnotationPercentile
        {
            get
            {
                if (Project.ActiveProject == null)
                    return 0;
                else
                    return Project.ActiveProject.ChartSettings.Percentile;
            }
        }

        public bool AnnotationPercentileVisibility
        {
            get
            {
                if (Project.ActiveProject == null)
                    return false;
                else
                    return Project.ActiveProject.ChartSettings.PercentileActive;
            }
        }

        public string AnnotationPercentileLabelText
        {
            get
            {
                // This reads AnnotationSpeed, so the text shows the speed at the chosen
                // percentile. For example, percentile 85 with speed 42 gives 85% = 42 followed by
                // the measurement value.
                if (Project.ActiveProject == null)
                    return "";
                else
                    return string.Format("{0}% = {1} {2}", Project.ActiveProject.ChartSettings.Percentile, AnnotationSpeed, Project.ActiveProject.Measurement);
            }
        }

        public int AnnotationSpeedLimit
        {
            get
            {
                if (Project.ActiveProject == null)
                    return 0;
                else
                    return Project.ActiveProject.ChartSettings.SpeedLimit;
            }
        }

        public bool AnnotationSpeedLimitVisibility
        {
            get
            {
                if (Project.ActiveProject == null)
                    return false;
                else
                    return Project.ActiveProject.ChartSettings.SpeedLimitActive;
            }
        }

        public string AnnotationSpeedLimitLabelText
        {
            get
            {
                if (Project.ActiveProject == null)
                    return "";
                else
                    return string.Format("{0} {1} Speed Limit", Project.ActiveProject.ChartSettings.SpeedLimit, Project.ActiveProject.Measurement.ToString());
            }
        }

        public double AnnotationSpeed
        {
            get
            {
                // Looks for the point whose Value equals the percentile exactly and returns its
                // Category, the speed. For percentile 85 it returns the Category of the point with
                // Value 85. It returns 0 without a project or with an empty list.
                if (Project.ActiveProject != null && Project.ActiveProject.ChartData_PercentileBySpeed.Count > 0)
                    return Project.ActiveProject.ChartData_PercentileBySpeed.Find(x => x.Value == Project.ActiveProject.ChartSettings.Percentile).Category;
                else
                    return 0;
            }
        }

        public double MinimumSpeed
        {
            get
            {
                if (Project.ActiveProject != null && Project.ActiveProject.ChartData_PercentileBySpeed.Count > 0)
                {
                    // The first point's Category is taken as the lowest speed, so the list's order
                    // decides this bound.
                    double TheMinimumSpeed = Project.ActiveProject.ChartData_PercentileBySpeed.First().Category;
                    // Rounds down to a multiple of 5 and never below 0: 23.4 gives 23.4 - 3.4 =
                    // 20, and 17 gives 15. For a negative speed C# % keeps the sign, so -7 gives
                    // -7 - (-2) = -5, which Math.Max lifts to 0.
                    return Math.Max(0, TheMinimumSpeed - (TheMinimumSpeed % 5));
                }
                else
                    return 0;
            }
        }

        public double MaximumSpeed
        {
            get
            {
                // Adds 3 to the last point's Category, so 68 gives 71. With no project or no
                // points the speed range falls back to 0 to 100.
                if (Project.ActiveProject != null && Project.ActiveProject.ChartData_PercentileBySpeed.Count > 0)
                    return Project.ActiveProject.ChartData_PercentileBySpeed.Last().Category + 3;
                else
                    return 100;
            }
        }

        public List<ChartDataPointIntDouble> ChartData
        {
            get
            {
                // Without a project an empty list is returned, which skips the label step in
                // UpdateChart.
                if (Project.ActiveProject == null)
                    return new List<ChartDataPointIntDouble>();
                else
                    return Project.ActiveProject.ChartData_PercentileBySpeed;
            }
        }

        //----------------------------------------
        // Handle all messages for this class
        //----------------------------------------
        public void Handle(Messages message)
        {
            // Both messages run UpdateChart; any other message is ignored.
            switch (message)
            {
                case Messages.ProjectHasActivated:
                    UpdateChart();
                    break;

                // Something has changed that requires the report to update.
                case Messages.ChartDataHasUpdated:
                    UpdateChart();
                    break;
            }
        }
    }
}
