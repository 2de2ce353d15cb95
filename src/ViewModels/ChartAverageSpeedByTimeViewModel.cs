/*
 * Drives a chart of average speed over time, with a second series of vehicle counts, from the
 * active project's data and settings. The constructor builds a hidden right-hand count axis and
 * then calls UpdateChart; Handle also calls UpdateChart when a project activates or chart data
 * updates. UpdateChart reads ChartData and turns each series' lowest and highest values into
 * padded axis bounds through private setters. It then sets the axis labels, reloads the saved pan
 * and zoom positions, and raises notifications so bindings re-read the computed properties. Pan
 * and zoom moves are written back to the chart settings by a 500 ms timer that each PanZoomChanged
 * call restarts.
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
using System.Windows.Media;
using IxleDex.Utilities;
using System.Windows.Media.Animation;
using IxleDex.Model;
using static IxleDex.Utilities.Events;
using System.Threading;
using System.Windows.Threading;
using Telerik.Windows.Controls.ChartView;

namespace IxleDex.ViewModels
{
    //--------------------------------
    // ChartAverageSpeedByTimeScreen
    //--------------------------------
    [Export (typeof (ChartAverageSpeedByTimeViewModel))]
    public class ChartAverageSpeedByTimeViewModel : ChartScreen, IHandle<Messages>
    {
        //--------------------------------
        // Constructor
        //--------------------------------

        public ChartAverageSpeedByTimeViewModel()
        {
            chartType = ChartType.AverageSpeedByTime;

            // Set the secondary axis
            VerticalAxisSecondary = new LinearAxis
            {
                Name = "YAxisSecondary",
                IsTabStop = false,
                Visibility = System.Windows.Visibility.Collapsed,
                ElementBrush = LanteniaColors.SecondaryChart.Regular,
                HorizontalLocation = Telerik.Charting.AxisHorizontalLocation.Right,
            };
            // The backing field already starts false, so this assignment takes no branch in the
            // setter, leaves the axis Collapsed as built above, and only raises a notification.
            // The axis is assigned first because the setter writes its Visibility whenever the
            // value changes.
            ShowSecondaryChart = false;

            // Update chart
            UpdateChart();

            // The timer is created after UpdateChart. This works because UpdateChart only assigns
            // the pan and zoom properties, which notify but never start the timer. With AutoReset
            // false it fires at most once per Start.
            PanZoomTimer = new System.Timers.Timer();
            PanZoomTimer.Interval = 500;
            PanZoomTimer.AutoReset = false;
            PanZoomTimer.Elapsed += new System.Timers.ElapsedEventHandler((obj, args) =>
            {
                // Elapsed runs on a thread-pool thread, because no SynchronizingObject is set. It
                // copies the four positions current at that moment into the project's settings. If
                // no project is active, the positions are not saved.
                if (Project.ActiveProject != null)
                    Project.ActiveProject.ChartSettings.SetPanZoomForAverageSpeedByTime(PanZoomHStartPosition, PanZoomHEndPosition, PanZoomVStartPosition, PanZoomVEndPosition);
            });
        }

        /// <summary>
        /// Event handler for the chart's loaded state.
        /// Scan back in previous PanZoom settings when ready.
        /// </summary>
        public void ChartReady()
        {
            // Without an active project the positions keep their current values. Assigning them
            // raises notifications, so the bound chart takes up the saved pan and zoom.
            if (Project.ActiveProject != null)
            {
                PanZoomHStartPosition = Project.ActiveProject.ChartSettings.PanZoomHStartAverageSpeedByTime;
                PanZoomHEndPosition = Project.ActiveProject.ChartSettings.PanZoomHEndAverageSpeedByTime;
                PanZoomVStartPosition = Project.ActiveProject.ChartSettings.PanZoomVStartAverageSpeedByTime;
                PanZoomVEndPosition = Project.ActiveProject.ChartSettings.PanZoomVEndAverageSpeedByTime;
            }
        }

        /// <summary>
        /// Event handler for PanZoom changes.
        /// Wait for a 1/2 second to allow for settling time.
        /// </summary>
        public void PanZoomChanged(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            // This overload takes the routed event arguments so it can be wired directly to a
            // chart event. The arguments are not used.
            PanZoomChanged();
        }

        public void PanZoomChanged()
        {
            // Stop then Start restarts the 500 ms countdown, so a burst of changes saves only
            // once. For example, moves at 0, 200 and 400 ms lead to a single save at about 900 ms.
            PanZoomTimer.Stop();
            PanZoomTimer.Start();
        }

        /// <summary>
        /// Properties of this class
        /// </summary>
        private System.Timers.Timer PanZoomTimer;
        /// <summary>
        /// The four positions are stored values with notifications. They are filled from the chart
        /// settings, and the timer reads them when it saves.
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

        private int _minimumSpeed;
        public int MinimumSpeed
        {
            get { return _minimumSpeed; }
            // The setter stores a padded bound, not the value passed: 5 below the lowest speed and
            // never under 0. For example, 42 gives 37 and 3 gives 0. Reading the property back
            // returns the padded value.
            private set { _minimumSpeed = Math.Max(0, value - 5); NotifyOfPropertyChange(() => MinimumSpeed); }
        }

        private int _maximumSpeed;
        public int MaximumSpeed
        {
            get { return _maximumSpeed; }
            // Stores 5 above the highest speed, so 60 gives 65.
            private set { _maximumSpeed = value + 5; NotifyOfPropertyChange(() => MaximumSpeed); }
        }

        private int _minimumCount;
        public int MinimumCount
        {
            get { return _minimumCount; }
            // Stores 90% of the lowest count, truncated toward zero. For example, 100 gives 90 and
            // 7 gives 6.
            private set { _minimumCount = (int)(value * 0.9); NotifyOfPropertyChange(() => MinimumCount); }
        }

        private int _maximumCount;
        public int MaximumCount
        {
            get { return _maximumCount; }
            // Stores 110% of the highest count, truncated, so 100 gives 110. For small counts the
            // truncation can remove the margin: 5 gives 5.5 and then 5.
            private set { _maximumCount = (int)(value * 1.1); NotifyOfPropertyChange(() => MaximumCount); }
        }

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

        private bool _showSecondaryChart;
        public bool ShowSecondaryChart
        {
            get { return _showSecondaryChart; }
            // The line colour and axis visibility change only when the value differs from the
            // current one; assigning the same value again just raises the notification. Both
            // branches dereference the axis field, so the axis must be set before this flag
            // changes.
            set
            {
                // A change has occurred
                if (_showSecondaryChart != value)
                {
                    if (value)
                    {
                        // Change the color of the line
                        SecondaryChartColor = LanteniaColors.SecondaryChart.Regular;
                        _verticalAxisSecondary.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        // Change the color of the line
                        SecondaryChartColor = LanteniaColors.Transparent;
                        _verticalAxisSecondary.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }

                _showSecondaryChart = value;
                NotifyOfPropertyChange(() => ShowSecondaryChart);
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

        private LinearAxis _verticalAxisSecondary;
        public LinearAxis VerticalAxisSecondary
        {
            get
            {
                // Each read copies the current count bounds onto the axis, so the range refreshes
                // only when a binding re-reads this property. UpdateChart raises that notification
                // after it recomputes the bounds. The field must be assigned before the first
                // read.
                _verticalAxisSecondary.Minimum = MinimumCount;
                _verticalAxisSecondary.Maximum = MaximumCount;
                return _verticalAxisSecondary;
            }
            set
            {
                _verticalAxisSecondary = value;
                NotifyOfPropertyChange(() => VerticalAxisSecondary);
            }
        }

        /// <summary>
        /// Update the chart.
        /// </summary>
        private void UpdateChart()
        {
            // ChartData builds a new outer list on each read, so this notification and each read
            // below get the project's series as they are at that moment.
            NotifyOfPropertyChange(() => ChartData);

            // With no active project only the notifications at the end run. Otherwise the bounds
            // and labels need both series present and non-empty, because Min and Max throw on an
            // empty sequence. When that check fails, they keep the values from the previous
            // update, which start at zero and empty text.
            if (Project.ActiveProject != null)
            {
                // Find the minimum and maximum values for the chart axis
                if (ChartData.Count >= 2 && ChartData[0].Count > 0 && ChartData[1].Count > 0)
                {
                    // Series 0 (average speed) sets the speed bounds and series 1 (vehicle count)
                    // sets the count bounds; the setters add the padding.
                    MinimumSpeed = ChartData[0].Min(x => x.Value);
                    MaximumSpeed = ChartData[0].Max(x => x.Value);

                    MinimumCount = ChartData[1].Min(x => x.Value);
                    MaximumCount = ChartData[1].Max(x => x.Value);

                    ProjectMeasurement = Defines.MeasurementName(Project.ActiveProject.Measurement);
                    LabelYAxis = ProjectMeasurement;

                    // Any time group value other than the three listed keeps the default of 5. For
                    // example, Minutes30 yields the label TIME (30 Minute Time Group).
                    int TimeGroupMinutes = 5;
                    switch (Project.ActiveProject.ChartSettings.ActiveTimeGroup)
                    {
                        case ChartSettingsClass.TimeGroup.Minutes15:
                            TimeGroupMinutes = 15;
                            break;
                        case ChartSettingsClass.TimeGroup.Minutes30:
                            TimeGroupMinutes = 30;
                            break;
                        case ChartSettingsClass.TimeGroup.Minutes60:
                            TimeGroupMinutes = 60;
                            break;
                    }
                    LabelXAxis = string.Format("TIME ({0} Minute Time Group)", TimeGroupMinutes);
                }

                // The saved pan and zoom positions are reloaded even when the data check failed,
                // so a chart without data still restores its last view.
                PanZoomHStartPosition = Project.ActiveProject.ChartSettings.PanZoomHStartAverageSpeedByTime;
                PanZoomHEndPosition = Project.ActiveProject.ChartSettings.PanZoomHEndAverageSpeedByTime;

                PanZoomVStartPosition = Project.ActiveProject.ChartSettings.PanZoomVStartAverageSpeedByTime;
                PanZoomVEndPosition = Project.ActiveProject.ChartSettings.PanZoomVEndAverageSpeedByTime;
            }

            // This is raised after MinimumCount and MaximumCount are set, so the getter pushes the
            // new range onto the axis.
            NotifyOfPropertyChange(() => VerticalAxisSecondary);

            // The annotation and legend properties are computed when read, so these notifications
            // are what refresh them. They run whether or not a project is active.
            NotifyOfPropertyChange(() => AnnotationSpeedLimit);
            NotifyOfPropertyChange(() => AnnotationSpeedLimitVisibility);
            NotifyOfPropertyChange(() => AnnotationSpeedLimitLabelText);

            NotifyOfPropertyChange(() => LegendStartDate);
            NotifyOfPropertyChange(() => LegendEndDate);
            NotifyOfPropertyChange(() => LegendNumberOfRecords);
            NotifyOfPropertyChange(() => LegendSpeeds);
            NotifyOfPropertyChange(() => LegendVehicles);
            NotifyOfPropertyChange(() => LegendDirections);
        }

        /// <summary>
        /// Bindable Properties
        /// </summary>
        public List<List<ChartDataPointIntDate>> ChartData
        {
            get
            {
                // Index 0 is the average speed series and index 1 the vehicle count series;
                // UpdateChart depends on that order. Without a project the list is empty, which
                // fails the Count >= 2 check.
                if (Project.ActiveProject == null)
                    return new List<List<ChartDataPointIntDate>>();
                else
                    return new List<List<ChartDataPointIntDate>>() { Project.ActiveProject.ChartData_AverageSpeedByTime, Project.ActiveProject.ChartData_VehicleCountByTime };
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
                // For a limit of 35 this gives 35, then the measurement value's ToString, then
                // Speed Limit. It is empty without a project.
                if (Project.ActiveProject == null)
                    return "";
                else
                    return string.Format("{0} {1} Speed Limit", Project.ActiveProject.ChartSettings.SpeedLimit, Project.ActiveProject.Measurement.ToString());
            }
        }

        //----------------------------------------
        // Handle all messages for this class
        //----------------------------------------
        public void Handle(Messages message)
        {
            // Both messages lead to a full UpdateChart; any other message is ignored.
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
