/*
 * Supplies the data, count bounds, axis labels and speed-limit annotation for a chart of vehicle
 * counts by speed, all read from Project.ActiveProject, with empty or zero values when no project
 * is active. UpdateChart runs at construction and again on the ProjectHasActivated and
 * ChartDataHasUpdated messages. It raises change notifications so the view re-reads the computed
 * annotation and legend properties. Pan/zoom positions flow both ways: UpdateChart and ChartReady
 * load them from the project's chart settings. PanZoomChanged restarts a 500 ms one-shot timer, so
 * only the final position of a burst of changes is written back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Timers;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
    [Export(typeof(ChartVehicleCountBySpeedViewModel))]
    public class ChartVehicleCountBySpeedViewModel : ChartScreen,
                                                     IHandle<Messages>
    {
        /// <summary>
        /// One-shot debounce timer; its Elapsed handler copies the four current pan/zoom positions
        /// into the project's chart settings.
        /// </summary>
        private Timer PanZoomTimer;

        public ChartVehicleCountBySpeedViewModel()
        {
            chartType = ChartType.VehicleCountBySpeed;
            // Runs before the timer is built, which works because UpdateChart only assigns the
            // pan/zoom properties, and their setters never touch the timer.
            UpdateChart();

            PanZoomTimer          =  new Timer();
            PanZoomTimer.Interval =  500;
            PanZoomTimer.AutoReset=  false;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so this write happens
            // off the UI thread; with AutoReset off it fires once per Start.
            PanZoomTimer.Elapsed  += (obj, args) =>
                                     {
                                         // The project may have been closed during the 500 ms
                                         // wait, so the positions are only saved while one is
                                         // still active.
                                         if (Project.ActiveProject != null)
                                             Project.ActiveProject.ChartSettings.SetPanZoomForVehicleCountBySpeed(PanZoomHStartPosition
                                                                                                                , PanZoomHEndPosition
                                                                                                                , PanZoomVStartPosition
                                                                                                                , PanZoomVEndPosition);
                                     };
        }

        /// <summary>
        /// Reloads the saved positions into the bound properties. Assigning them does not start the
        /// timer, so no save round-trip results.
        /// </summary>
        public void ChartReady()
        {
            if (Project.ActiveProject != null)
            {
                PanZoomHStartPosition = Project.ActiveProject.ChartSettings.PanZoomHStartVehicleCountBySpeed;
                PanZoomHEndPosition   = Project.ActiveProject.ChartSettings.PanZoomHEndVehicleCountBySpeed;
                PanZoomVStartPosition = Project.ActiveProject.ChartSettings.PanZoomVStartVehicleCountBySpeed;
                PanZoomVEndPosition   = Project.ActiveProject.ChartSettings.PanZoomVEndVehicleCountBySpeed;
            }
        }

        /// <summary>
        /// Stop followed by Start resets the countdown. With changes at 0, 200 and 400 ms, a single
        /// save happens at about 900 ms, holding the values from the last change.
        /// </summary>
        public void PanZoomChanged()
        {
            PanZoomTimer.Stop();
            PanZoomTimer.Start();
        }

        #region Properties

        /// <summary>
        /// Each pan/zoom position is a plain notifying copy; persistence happens only through the
        /// timer, never in these setters.
        /// </summary>
        private double _panZoomHStartPosition;
        public double PanZoomHStartPosition
        {
            get => _panZoomHStartPosition;
            set
            {
                _panZoomHStartPosition = value;
                NotifyOfPropertyChange(() => PanZoomHStartPosition);
            }
        }
        private double _panZoomHEndPosition;
        public double PanZoomHEndPosition
        {
            get => _panZoomHEndPosition;
            set
            {
                _panZoomHEndPosition = value;
                NotifyOfPropertyChange(() => PanZoomHEndPosition);
            }
        }
        private double _panZoomVStartPosition;
        public double PanZoomVStartPosition
        {
            get => _panZoomVStartPosition;
            set
            {
                _panZoomVStartPosition = value;
                NotifyOfPropertyChange(() => PanZoomVStartPosition);
            }
        }
        private double _panZoomVEndPosition;
        public double PanZoomVEndPosition
        {
            get => _panZoomVEndPosition;
            set
            {
                _panZoomVEndPosition = value;
                NotifyOfPropertyChange(() => PanZoomVEndPosition);
            }
        }

        /// <summary>
        /// The setter stores 90% of the assigned value, truncated toward zero, to leave room below
        /// the lowest bar. For example, a minimum count of 47 gives 42.3, stored as 42.
        /// </summary>
        private int _minimumCount;
        public int MinimumCount
        {
            get => _minimumCount;
            private set
            {
                _minimumCount = (int)(value * 0.9);
                NotifyOfPropertyChange(() => MinimumCount);
            }
        }
        /// <summary>
        /// The setter stores 110% of the assigned value, truncated toward zero. For example, a
        /// maximum of 200 becomes 220, while a maximum of 7 gives 7.7 and stays 7.
        /// </summary>
        private int _maximumCount;
        public int MaximumCount
        {
            get => _maximumCount;
            private set
            {
                _maximumCount = (int)(value * 1.1);
                NotifyOfPropertyChange(() => MaximumCount);
            }
        }


        /// <summary>
        /// Returns the Category of the first data point; it is 0 when no project is active or the
        /// data list is empty.
        /// </summary>
        public int AnnotationSpeedLimitAreaStart
        {
            get
            {
                if (Project.ActiveProject == null
                 || ChartData.Count       < 1)
                {
                    return 0;
                }

                return ChartData[0].Category;
            }
        }
        public int AnnotationSpeedLimit
        {
            get
            {
                if (Project.ActiveProject == null)
                {
                    return 0;
                }

                return Project.ActiveProject.ChartSettings.SpeedLimit;
            }
        }
        public bool AnnotationSpeedLimitVisibility
        {
            get
            {
                if (Project.ActiveProject == null)
                {
                    return false;
                }

                return Project.ActiveProject.ChartSettings.SpeedLimitActive;
            }
        }
        /// <summary>
        /// Formats the project's Measurement value directly, whereas the X-axis label goes through
        /// Defines.MeasurementName.
        /// </summary>
        public string AnnotationSpeedLimitLabelText
        {
            get
            {
                if (Project.ActiveProject == null)
                {
                    return "";
                }

                return $"{Project.ActiveProject.ChartSettings.SpeedLimit} {Project.ActiveProject.Measurement} Speed Limit";
            }
        }

        /// <summary>
        /// Without an active project this returns a new empty list on every read, so callers see
        /// Count 0 rather than null.
        /// </summary>
        public List<ChartDataPointIntInt> ChartData
        {
            get
            {
                if (Project.ActiveProject == null)
                {
                    return new List<ChartDataPointIntInt>();
                }

                return Project.ActiveProject.ChartData_VehicleCountBySpeed;
            }
        }

        private string _labelYAxis = "";
        public string LabelYAxis
        {
            get => _labelYAxis;
            set
            {
                _labelYAxis = value;
                NotifyOfPropertyChange(() => LabelYAxis);
            }
        }
        private string _labelXAxis = "";
        public string LabelXAxis
        {
            get => _labelXAxis;
            set
            {
                _labelXAxis = value;
                NotifyOfPropertyChange(() => LabelXAxis);
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Notifies ChartData first so the view rebinds the series before the dependent bounds,
        /// labels and annotations are refreshed.
        /// </summary>
        private void UpdateChart()
        {
            NotifyOfPropertyChange(() => ChartData);

            if (Project.ActiveProject != null)
            {
                // With empty data the previous bounds and axis labels are left as they were; only
                // non-empty data recomputes them from the Value column.
                if (ChartData.Count > 0)
                {
                    MinimumCount = ChartData.Min(x => x.Value);
                    MaximumCount = ChartData.Max(x => x.Value);

                    ProjectMeasurement = Defines.MeasurementName(Project.ActiveProject.Measurement);

                    LabelYAxis = "COUNT";
                    LabelXAxis = "SPEED (" + ProjectMeasurement + ")";
                }

                // Pan/zoom positions are reloaded even when there is no data, so a newly activated
                // project always shows its own saved view.
                PanZoomHStartPosition = Project.ActiveProject.ChartSettings.PanZoomHStartVehicleCountBySpeed;
                PanZoomHEndPosition   = Project.ActiveProject.ChartSettings.PanZoomHEndVehicleCountBySpeed;
                PanZoomVStartPosition = Project.ActiveProject.ChartSettings.PanZoomVStartVehicleCountBySpeed;
                PanZoomVEndPosition   = Project.ActiveProject.ChartSettings.PanZoomVEndVehicleCountBySpeed;
            }

            NotifyOfPropertyChange(() => AnnotationSpeedLimit);
            NotifyOfPropertyChange(() => AnnotationSpeedLimitVisibility);
            NotifyOfPropertyChange(() => AnnotationSpeedLimitLabelText);
            NotifyOfPropertyChange(() => AnnotationSpeedLimitAreaStart);

            // The legend properties come from ChartScreen; they are notified here because they
            // depend on the same project data.
            NotifyOfPropertyChange(() => LegendStartDate);
            NotifyOfPropertyChange(() => LegendEndDate);
            NotifyOfPropertyChange(() => LegendNumberOfRecords);
            NotifyOfPropertyChange(() => LegendSpeeds);
            NotifyOfPropertyChange(() => LegendVehicles);
            NotifyOfPropertyChange(() => LegendDirections);
        }

        #endregion


        #region Handlers

        /// <summary>
        /// Both messages lead to the same full refresh; any other message is ignored.
        /// </summary>
        public void Handle(Messages message)
        {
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
    }
}
