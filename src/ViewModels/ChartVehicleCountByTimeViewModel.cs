/*
 * Drives a chart of the active project's vehicle count over time, with average speed over time as
 * a second series on its own right-hand axis. UpdateChart runs at construction and when a project
 * activates or chart data updates. It derives padded axis ranges from both series, builds the
 * X-axis label from the active time group, reloads saved pan and zoom, and re-announces every
 * bound property. ChartReady copies saved pan and zoom from the project's chart settings into the
 * properties. PanZoomChanged restarts a one-shot timer that writes the current values back once
 * the user stops moving. ShowSecondaryChart hides or shows the speed series by swapping its brush
 * and the secondary axis visibility.
 */
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using Telerik.Charting;
using Telerik.Windows.Controls.ChartView;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
    [Export(typeof(ChartVehicleCountByTimeViewModel))]
    public class ChartVehicleCountByTimeViewModel : ChartScreen, IHandle<Messages>
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ChartVehicleCountByTimeViewModel()
        {
            chartType = ChartScreen.ChartType.VehicleCountByTime;

            // Must be assigned before anything reads VerticalAxisSecondary, because that getter
            // writes Minimum and Maximum onto this instance and would throw on null.
            VerticalAxisSecondary = new LinearAxis()
            {
                Name = "YAxisSecondary",
                IsTabStop = false,
                Visibility = Visibility.Collapsed,
                ElementBrush = LanteniaColors.SecondaryChart.Regular,
                HorizontalLocation = AxisHorizontalLocation.Right
            };
            // The field is already false, so the setter skips its brush and axis branch; the axis
            // stays Collapsed from its initializer and only the notifications fire.
            ShowSecondaryChart = false;

            // Runs before PanZoomTimer exists, which is fine because UpdateChart sets the pan and
            // zoom properties directly and never touches the timer.
            UpdateChart();

            //Saves Pan And Zoom Once The User Stops Moving The Chart
            PanZoomTimer = new Timer();
            // Together with AutoReset false, this makes the timer fire once, 500 ms after the last
            // restart. For example, PanZoomChanged at 0, 200 and 400 ms gives a single save at
            // about 900 ms.
            PanZoomTimer.Interval = 500;
            PanZoomTimer.AutoReset = false;
            // A System.Timers.Timer without a SynchronizingObject raises Elapsed on a thread-pool
            // thread, so this save runs off the UI thread.
            PanZoomTimer.Elapsed += (sender, args) =>
            {
                // Rechecked at fire time because the project may have been closed during the
                // delay.
                if (Project.ActiveProject != null)
                    Project.ActiveProject.ChartSettings.SetPanZoomForVehicleCountByTime(PanZoomHStartPosition, PanZoomHEndPosition, PanZoomVStartPosition, PanZoomVEndPosition);
            };
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// A new outer list is built on each read. Index 0 holds the count series and index 1 the
        /// speed series, and UpdateChart relies on that order.
        /// </summary>
        public List<List<ChartDataPointIntDate>> ChartData
        {
            get
            {
                // With no active project the list is empty, which UpdateChart's Count >= 2 check
                // treats as no data.
                if (Project.ActiveProject == null)
                    return new List<List<ChartDataPointIntDate>>();
                else
                    return new List<List<ChartDataPointIntDate>>()
                    {
                        Project.ActiveProject.ChartData_VehicleCountByTime,
                        Project.ActiveProject.ChartData_AverageSpeedByTime
                    };
            }
        }

        /// <summary>
        /// View Is Ready, Restore Saved Pan And Zoom
        /// </summary>
        public void ChartReady()
        {
            // Does nothing without an active project, leaving whatever pan and zoom values the
            // properties already hold.
            if (Project.ActiveProject != null)
            {
                PanZoomHStartPosition = Project.ActiveProject.ChartSettings.PanZoomHStartVehicleCountByTime;
                PanZoomHEndPosition = Project.ActiveProject.ChartSettings.PanZoomHEndVehicleCountByTime;
                PanZoomVStartPosition = Project.ActiveProject.ChartSettings.PanZoomVStartVehicleCountByTime;
                PanZoomVEndPosition = Project.ActiveProject.ChartSettings.PanZoomVEndVehicleCountByTime;
            }
        }

        /// <summary>
        /// Restarts The Timer That Saves Pan And Zoom
        /// </summary>
        public void PanZoomChanged()
        {
            // Stop followed by Start resets the countdown, so each movement pushes the save back
            // another 500 ms.
            PanZoomTimer.Stop();
            PanZoomTimer.Start();
        }

        public void Handle(Messages message)
        {
            // Both handled messages trigger a full refresh; any other message is ignored.
            switch (message)
            {
                case Messages.ProjectHasActivated:
                    UpdateChart();
                    break;

                case Messages.ChartDataHasUpdated:
                    UpdateChart();
                    break;
            }

        }
        #endregion

        #region Pan And Zoom
        /// <summary>
        /// Timer Used To Delay Saving Of Pan And Zoom
        /// </summary>
        private Timer PanZoomTimer;

        /// <summary>
        /// Setting these properties only notifies the view; it does not start the save timer, so
        /// restoring values never writes them straight back.
        /// </summary>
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

        private double _panZoomVStartPosition;
        public double PanZoomVStartPosition
        {
            get { return _panZoomVStartPosition; }
            set
            {
                _panZoomVStartPosition = value;
                NotifyOfPropertyChange(() => PanZoomVStartPosition);
            }
        }

        private double _panZoomVEndPosition;
        public double PanZoomVEndPosition
        {
            get { return _panZoomVEndPosition; }
            set
            {
                _panZoomVEndPosition = value;
                NotifyOfPropertyChange(() => PanZoomVEndPosition);
            }
        }
        #endregion //Pan And Zoom

        #region Axis Ranges
        /// <summary>
        /// Lowest Speed Shown On The Secondary Axis
        /// </summary>
        private int _minimumSpeed;
        public int MinimumSpeed
        {
            get { return _minimumSpeed; }
            private set
            {
                // Stores the lowest speed minus 5, floored at 0: 22 gives 17 and 3 gives 0.
                // Because the getter returns the padded value, assigning MinimumSpeed from itself
                // would shift it again.
                _minimumSpeed = Math.Max(0, value - 5);
                NotifyOfPropertyChange(() => MinimumSpeed);
            }
        }

        /// <summary>
        /// Highest Speed Shown On The Secondary Axis
        /// </summary>
        private int _maximumSpeed;
        public int MaximumSpeed
        {
            get { return _maximumSpeed; }
            private set
            {
                // Stores the highest speed plus 5 with no upper clamp, so 58 gives 63.
                _maximumSpeed = value + 5;
                NotifyOfPropertyChange(() => MaximumSpeed);
            }
        }

        private int _minimumCount;
        public int MinimumCount
        {
            get { return _minimumCount; }
            private set
            {
                // Stores 90% of the lowest count, truncated toward zero by the cast, so 47 gives
                // 42.
                _minimumCount = (int)(value * 0.9);
                NotifyOfPropertyChange(() => MinimumCount);
            }
        }

        private int _maximumCount;
        public int MaximumCount
        {
            get { return _maximumCount; }
            private set
            {
                // Stores 110% of the highest count, truncated, so 47 gives 51. If every count is
                // 0, both minimum and maximum end up 0.
                _maximumCount = (int)(value * 1.1);
                NotifyOfPropertyChange(() => MaximumCount);
            }
        }
        #endregion //Axis Ranges

        #region Secondary Chart
        private int _secondaryChartValue;
        public int SecondaryChartValue
        {
            get { return _secondaryChartValue; }
            set
            {
                _secondaryChartValue = value;
                NotifyOfPropertyChange(() => SecondaryChartValue);
            }
        }

        /// <summary>
        /// Starts transparent to match the hidden state the constructor sets.
        /// </summary>
        private SolidColorBrush _secondaryChartColor = LanteniaColors.Transparent;
        public SolidColorBrush SecondaryChartColor
        {
            get { return _secondaryChartColor; }
            set
            {
                _secondaryChartColor = value;
                NotifyOfPropertyChange(() => SecondaryChartColor);
            }
        }

        /// <summary>
        /// Shows Or Hides The Average Speed Series And Its Axis
        /// </summary>
        private bool _showSecondaryChart;
        public bool ShowSecondaryChart
        {
            get { return _showSecondaryChart; }
            set
            {
                // Brush and axis change only on a real transition, but both notifications below
                // fire on every assignment.
                if (_showSecondaryChart != value)
                {
                    if (value)
                    {
                        SecondaryChartColor = LanteniaColors.SecondaryChart.Regular;
                        _verticalAxisSecondary.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        SecondaryChartColor = LanteniaColors.Transparent;
                        _verticalAxisSecondary.Visibility = Visibility.Collapsed;
                    }
                }
                _showSecondaryChart = value;
                NotifyOfPropertyChange(() => ShowSecondaryChart);
                // Raised here because the speed limit annotation is shown only while the secondary
                // chart is.
                NotifyOfPropertyChange(() => AnnotationSpeedLimitVisibility);
            }
        }

        /// <summary>
        /// Secondary Vertical Axis For Speeds
        /// </summary>
        private LinearAxis _verticalAxisSecondary;
        public LinearAxis VerticalAxisSecondary
        {
            get
            {
                // Pushes the current speed range onto the axis on every read, so re-announcing
                // this property is what applies a new range.
                _verticalAxisSecondary.Minimum = MinimumSpeed;
                _verticalAxisSecondary.Maximum = MaximumSpeed;
                return _verticalAxisSecondary;
            }
            set
            {
                _verticalAxisSecondary = value;
                NotifyOfPropertyChange(() => VerticalAxisSecondary);
            }
        }
        #endregion //Secondary Chart

        #region Labels And Annotations
        /// <summary>
        /// Human Readable Data Explaination For Chart Y-Axis
        /// </summary>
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

        /// <summary>
        /// Human Readable Data Explaination For Chart X-Axis
        /// </summary>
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

        public int AnnotationSpeedLimit
        {
            get
            {
                // 0 without a project, and the visibility below is then false as well.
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
                // Requires both the project's speed limit switch and the secondary chart to be on.
                if (Project.ActiveProject == null)
                    return false;
                else
                    return Project.ActiveProject.ChartSettings.SpeedLimitActive && ShowSecondaryChart;
            }
        }

        public string AnnotationSpeedLimitLabelText
        {
            get
            {
                // Gives the limit, then the Measurement value's ToString text, then "Speed Limit".
                if (Project.ActiveProject == null)
                    return "";
                else
                    return String.Format("{0} {1} Speed Limit", Project.ActiveProject.ChartSettings.SpeedLimit, Project.ActiveProject.Measurement.ToString());
            }
        }
        #endregion //Labels And Annotations

        #region Private Methods
        /// <summary>
        /// Update Chart Function
        /// </summary>
        private void UpdateChart()
        {
            // Announced first so the series rebind before the ranges derived from them change.
            NotifyOfPropertyChange(() => ChartData);
            if (Project.ActiveProject != null)
            {
                // Guards the Min and Max calls below, which throw on an empty sequence. If either
                // series is empty, the previous ranges and labels stay as they were.
                if (ChartData.Count >= 2 && ChartData[0].Count > 0 && ChartData[1].Count > 0)
                {
                    MinimumCount = ChartData[0].Min(x => x.Value);
                    MaximumCount = ChartData[0].Max(x => x.Value);
                    MinimumSpeed = ChartData[1].Min(x => x.Value);
                    MaximumSpeed = ChartData[1].Max(x => x.Value);

                    ProjectMeasurement = Defines.MeasurementName(Project.ActiveProject.Measurement);
                    LabelYAxis = "COUNT";

                    // 5 is the fallback for any time group other than the three listed; for
                    // example, Minutes30 gives "TIME (30 Minute Time Group)".
                    int MinutesInTimeGroup = 5;
                    switch (Project.ActiveProject.ChartSettings.ActiveTimeGroup)
                    {
                        case ChartSettingsClass.TimeGroup.Minutes15:
                            MinutesInTimeGroup = 15;
                            break;
                        case ChartSettingsClass.TimeGroup.Minutes30:
                            MinutesInTimeGroup = 30;
                            break;
                        case ChartSettingsClass.TimeGroup.Minutes60:
                            MinutesInTimeGroup = 60;
                            break;
                    }
                    LabelXAxis = String.Format("TIME ({0} Minute Time Group)", MinutesInTimeGroup);
                }

                // Loaded outside the data check, so saved pan and zoom are restored even when a
                // series is empty.
                PanZoomHStartPosition = Project.ActiveProject.ChartSettings.PanZoomHStartVehicleCountByTime;
                PanZoomHEndPosition = Project.ActiveProject.ChartSettings.PanZoomHEndVehicleCountByTime;
                PanZoomVStartPosition = Project.ActiveProject.ChartSettings.PanZoomVStartVehicleCountByTime;
                PanZoomVEndPosition = Project.ActiveProject.ChartSettings.PanZoomVEndVehicleCountByTime;
            }
            // Raised after the ranges are set so the getter writes the new speed minimum and
            // maximum onto the axis.
            NotifyOfPropertyChange(() => VerticalAxisSecondary);

            NotifyOfPropertyChange(() => AnnotationSpeedLimit);
            NotifyOfPropertyChange(() => AnnotationSpeedLimitVisibility);
            NotifyOfPropertyChange(() => AnnotationSpeedLimitLabelText);

            // Legend values are announced even without an active project, so the view clears or
            // refreshes them on every update.
            NotifyOfPropertyChange(() => LegendStartDate);
            NotifyOfPropertyChange(() => LegendEndDate);
            NotifyOfPropertyChange(() => LegendNumberOfRecords);
            NotifyOfPropertyChange(() => LegendSpeeds);
            NotifyOfPropertyChange(() => LegendVehicles);
            NotifyOfPropertyChange(() => LegendDirections);
        }
        #endregion //Private Methods
    }
}
