/*
 * Holds a working copy of the active project's chart settings while the settings modal is open,
 * and writes back only what changed. The constructor subscribes to Events.Manager and copies each
 * value from Project.ActiveProject into properties. It then snapshots them into the public
 * Original fields. Tab screens it creates receive this instance; the date screen writes straight
 * into these properties. Every setter raises CanSaveSettings, which compares each property with
 * its snapshot. SaveSettings pushes changes into ChartSettings, marks affected charts for update,
 * closes the modal and refreshes the project. Handle swaps tabs and remembers the chosen one in
 * user settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;
using static IxleDex.Utilities.UserSettings;

namespace IxleDex.ViewModels
{
    [ Export(typeof(ChartSettingsViewModel)) ]
    public class ChartSettingsViewModel : Screen, IHandle<Messages>
    {
        #region menu
        /// <summary>
        /// These numbers are what Settings.LastChartSettingsTab stores. They must stay in step with
        /// ChartSettingsTabValues and the casts in the constructor and Handle.
        /// </summary>
        private enum ChartSettingsTab
        {
            General = 0,
            DateTime = 1,
            Annotations = 2
        }

        /// <summary>
        /// Lists the valid stored tab numbers, so a stored number outside it falls back to General
        /// instead of being cast blindly.
        /// </summary>
        private static List<int> ChartSettingsTabValues = new List<int>() { (int)ChartSettingsTab.General, (int)ChartSettingsTab.DateTime, (int)ChartSettingsTab.Annotations };

        /// <summary>
        /// Each tab switch creates a new child screen, so a tab's own fields start again from this
        /// parent's current values.
        /// </summary>
        private Screen _tabContent;

        public Screen TabContent
        {
            get { return _tabContent; }
            private set
            {
                _tabContent = value;
                NotifyOfPropertyChange(() => TabContent);
            }
        }
        #endregion

        #region General settings
        //percentile
        public int OriginalPercentile;
        /// <summary>
        /// Each setting pairs a working value with an Original snapshot taken once in the
        /// constructor. CanSaveSettings and SaveSettings compare the two.
        /// </summary>
        private int _percentile;
        public bool OriginalPercentileActive;
        private bool _percentileActive;

        //speed limit
        public int OriginalSpeedLimit;
        private int _speedLimit;
        public bool OriginalSpeedLimitActive;
        private bool _speedLimitActive;
        #endregion General settings

        #region Date/Time settings
        public ChartSettingsClass.TimeGroup OriginalActiveTimeGroup;
        private ChartSettingsClass.TimeGroup _activeTimeGroup;
        /// <summary>
        /// Speed bounds come from the project's recorded minimum and maximum speed. They have no
        /// snapshot and SaveSettings never writes them back.
        /// </summary>
        public double SpeedSliderMinimum;
        public double SpeedSliderMaximum;
        public double OriginalSpeedSliderSelectionStart;
        private double _speedSliderSelectionStart;
        public double OriginalSpeedSliderSelectionEnd;
        private double _speedSliderSelectionEnd;
        /// <summary>
        /// Date bounds and selections are in seconds (ticks / TicksPerSecond). The selection end
        /// sits one second above the saved end date.
        /// </summary>
        public double DateSliderMinimum;
        public double DateSliderMaximum;
        public double OriginalDateSliderSelectionStart;
        private double _dateSliderSelectionStart;
        public double OriginalDateSliderSelectionEnd;
        private double _dateSliderSelectionEnd;
        #endregion Date/Time settings

        #region DirectionVehicle
        public bool OriginalDirectionApproachChecked;
        private bool _directionApproachChecked;
        public bool OriginalDirectionDepartChecked;
        private bool _directionDepartChecked;
        public bool OriginalVehicleCarChecked;
        private bool _vehicleCarChecked;
        public bool OriginalVehicleTruckChecked;
        private bool _vehicleTruckChecked;
        public bool OriginalVehicleMotorcycleChecked;
        private bool _vehicleMotorcycleChecked;
        #endregion DirectionVehicle

        public ChartSettingsViewModel()
        {
            // Subscribed first so Handle receives the tab-switch messages the child screens
            // publish.
            Events.Manager.Subscribe(this);
            #region DirectionVehicle settings

            // Values go through the properties, so each raises CanSaveSettings while the Original
            // fields still hold defaults. The snapshots are taken afterwards, so every comparison
            // starts out equal.
            SpeedSliderMinimum = Project.ActiveProject.RecordsMinSpeed; //min speed
            SpeedSliderMaximum = Project.ActiveProject.RecordsMaxSpeed; //max speed
            SpeedSliderSelectionStart = Project.ActiveProject.ChartSettings.ActiveMinSpeed;
            SpeedSliderSelectionEnd = Project.ActiveProject.ChartSettings.ActiveMaxSpeed;

            //direction/vehicler types
            DirectionApproachChecked = Project.ActiveProject.ChartSettings.IncludeDirectionApproach;
            DirectionDepartChecked = Project.ActiveProject.ChartSettings.IncludeDirectionDepart;
            VehicleCarChecked = Project.ActiveProject.ChartSettings.IncludeVehicleCar;
            VehicleTruckChecked = Project.ActiveProject.ChartSettings.IncludeVehicleTruck;
            VehicleMotorcycleChecked = Project.ActiveProject.ChartSettings.IncludeVehicleMotorcycle;

            // capture the original values so we can check whether there are new settings on the settings view model
            OriginalSpeedSliderSelectionStart = SpeedSliderSelectionStart;
            OriginalSpeedSliderSelectionEnd = SpeedSliderSelectionEnd;
            OriginalDirectionApproachChecked = DirectionApproachChecked;
            OriginalDirectionDepartChecked = DirectionDepartChecked;
            OriginalVehicleCarChecked = VehicleCarChecked;
            OriginalVehicleTruckChecked = VehicleTruckChecked;
            OriginalVehicleMotorcycleChecked = VehicleMotorcycleChecked;
            #endregion DirectionVehicle

            #region Date/Time settings
            //Done that way so that the current time window is included in the data returned by the query 
            DateSliderMinimum = Utilities.Date.DateWithMinTimeForDay(Project.ActiveProject.RecordsStartDate).Ticks / (double)TimeSpan.TicksPerSecond;
            DateSliderMaximum = Utilities.Date.DateWithMaxTimeForDay(Project.ActiveProject.RecordsEndDate).Ticks / (double)TimeSpan.TicksPerSecond;  // the slider takes values in seconds, not ticks

            DateSliderSelectionStart = Project.ActiveProject.ChartSettings.ActiveStartDate.Ticks / (double)TimeSpan.TicksPerSecond; //this part is the times
            // One second is added here and removed again in SaveSettings. Example: an end date of
            // T ticks gives T / 10,000,000 + 1 seconds. A saved selection E becomes (E - 1) *
            // 10,000,000 ticks.
            DateSliderSelectionEnd = (Project.ActiveProject.ChartSettings.ActiveEndDate.Ticks / (double)TimeSpan.TicksPerSecond) + 1;     //this part is the times

            ActiveTimeGroup = Project.ActiveProject.ChartSettings.ActiveTimeGroup;

            //define the original values (initialized each time chartsettings is opened to track any changes
            OriginalDateSliderSelectionStart = DateSliderSelectionStart;
            OriginalDateSliderSelectionEnd = DateSliderSelectionEnd;
            OriginalActiveTimeGroup = ActiveTimeGroup;
            #endregion Date/Time settings

            #region General settings
            Percentile = Project.ActiveProject.ChartSettings.Percentile;
            PercentileActive = Project.ActiveProject.ChartSettings.PercentileActive;
            SpeedLimit = Project.ActiveProject.ChartSettings.SpeedLimit;
            SpeedLimitActive = Project.ActiveProject.ChartSettings.SpeedLimitActive;

            OriginalPercentile = Percentile;
            OriginalPercentileActive = PercentileActive;
            OriginalSpeedLimit = SpeedLimit;
            OriginalSpeedLimitActive = SpeedLimitActive;
            #endregion General settings

            #region Initialize the chart setting view to the last active one - default to general
            // This snippet here is just a safety check if the chartsettings.lastsettingstab enumeration were ever changed
            ChartSettingsTab TabToDisplay = ChartSettingsTab.General;
            if (ChartSettingsTabValues.Contains(Settings.LastChartSettingsTab))
            {
                TabToDisplay = (ChartSettingsTab)Settings.LastChartSettingsTab;
            }

            // Exactly one case runs, since TabToDisplay is either General or a cast of a number
            // already checked against ChartSettingsTabValues.
            switch(TabToDisplay)
            {
                case ChartSettingsTab.General:
                    TabContent = new ChartSettingsGeneralViewModel(this);
                    break;
                case ChartSettingsTab.DateTime:
                    TabContent = new ChartSettingsDateViewModel(this);
                    break;
                case ChartSettingsTab.Annotations:
                    TabContent = new ChartSettingsAnnotationsViewModel(this);
                    break;
            }
            #endregion Initialize the chart setting view to the last active one - default to general

        }
        #region General Settings
        public int Percentile
        {
            get { return _percentile; }
            set
            {
                _percentile = value;
                // Like every setter in this class, it stores the value and raises CanSaveSettings,
                // so Caliburn.Micro re-evaluates whether SaveSettings may run.
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public bool PercentileActive
        {
            get { return _percentileActive; }
            set
            {
                _percentileActive = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public int SpeedLimit
        {
            get { return _speedLimit; }
            set
            {
                _speedLimit = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public bool SpeedLimitActive
        {
            get { return _speedLimitActive; }
            set
            {
                _speedLimitActive = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }
        #endregion
        
        #region DateTime Settings
        /// <summary>
        /// The date screen writes this whenever one of its time-group flags becomes true.
        /// </summary>
        public ChartSettingsClass.TimeGroup ActiveTimeGroup
        {
            get { return _activeTimeGroup; }
            set
            {
                _activeTimeGroup = value; 
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public double SpeedSliderSelectionStart
        {
            get { return _speedSliderSelectionStart; }
            set
            {
                _speedSliderSelectionStart = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public double SpeedSliderSelectionEnd
        {
            get { return _speedSliderSelectionEnd; }
            set
            {
                _speedSliderSelectionEnd = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public double DateSliderSelectionStart
        {
            get { return _dateSliderSelectionStart; }
            set
            {
                _dateSliderSelectionStart = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        /// <summary>
        /// The date screen writes the raw end thumb value here, one second above the end it shows.
        /// </summary>
        public double DateSliderSelectionEnd
        {
            get { return _dateSliderSelectionEnd; }
            set
            {
                _dateSliderSelectionEnd = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }
        #endregion

        #region DirectionVehicle
        public bool DirectionApproachChecked
        {
            get { return _directionApproachChecked; }
            set
            {
                _directionApproachChecked = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public bool DirectionDepartChecked
        {
            get { return _directionDepartChecked; }
            set
            {
                _directionDepartChecked = value; 
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public bool VehicleCarChecked
        {
            get { return _vehicleCarChecked; }
            set
            {
                _vehicleCarChecked = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public bool VehicleTruckChecked
        {
            get { return _vehicleTruckChecked; }
            set
            {
                _vehicleTruckChecked = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }

        public bool VehicleMotorcycleChecked
        {
            get { return _vehicleMotorcycleChecked; }
            set
            {
                _vehicleMotorcycleChecked = value;
                NotifyOfPropertyChange(() => CanSaveSettings);
            }
        }
        #endregion
        
        #region Save and cancel buttons
        public bool CanSaveSettings
        {
            get
            {
                // True as soon as any working value differs from its snapshot. Setting a value
                // back to its original makes it false again. Speed and date bounds are not
                // compared.
                if (OriginalDateSliderSelectionStart != DateSliderSelectionStart || OriginalDateSliderSelectionEnd != DateSliderSelectionEnd || OriginalPercentile != Percentile || OriginalPercentileActive != PercentileActive || OriginalSpeedLimit != SpeedLimit || OriginalSpeedLimitActive != SpeedLimitActive || OriginalSpeedSliderSelectionStart != SpeedSliderSelectionStart || OriginalSpeedSliderSelectionEnd != SpeedSliderSelectionEnd || OriginalDirectionApproachChecked != DirectionApproachChecked || OriginalDirectionDepartChecked != DirectionDepartChecked || OriginalVehicleCarChecked != VehicleCarChecked || OriginalVehicleTruckChecked != VehicleTruckChecked || OriginalVehicleMotorcycleChecked != VehicleMotorcycleChecked || OriginalActiveTimeGroup != ActiveTimeGroup)
                {
                    return true;
                }
                else { return false; }
            }
        }

        public void SaveSettings()
        {
            #region Start Date
            // Each block writes only a value that differs from its snapshot. Date and filter
            // changes set the NeedsUpdate flags of the charts they affect, and flags are only ever
            // set to true here.
            if (OriginalDateSliderSelectionStart != DateSliderSelectionStart)
            {
                Project.ActiveProject.ChartVCBSNeedsUpdate = true;
                Project.ActiveProject.ChartPBSNeedsUpdate = true;
                // Convert back into a date time
                DateTime newSelectionStart = new DateTime((long)(DateSliderSelectionStart * TimeSpan.TicksPerSecond), Project.ActiveProject.RecordsStartDate.Kind);
                Project.ActiveProject.ChartSettings.SetActiveStartDate(newSelectionStart);
            }
            #endregion
            #region End Date
            if (OriginalDateSliderSelectionEnd != DateSliderSelectionEnd)
            {
                Project.ActiveProject.ChartVCBSNeedsUpdate = true;
                Project.ActiveProject.ChartPBSNeedsUpdate = true;
                // Convert back into a date time
                DateTime newSelectionEnd = new DateTime((long)((DateSliderSelectionEnd - 1) * TimeSpan.TicksPerSecond), Project.ActiveProject.RecordsEndDate.Kind);
                Project.ActiveProject.ChartSettings.SetActiveEndDate(newSelectionEnd);
            }
            #endregion
            #region Percentile
            if (OriginalPercentile != Percentile)
            {
                Project.ActiveProject.ChartSettings.SetPercentile(Percentile);
            }
            #endregion
            #region Speed Limit
            if (OriginalSpeedLimit != SpeedLimit)
            {
                Project.ActiveProject.ChartSettings.SetSpeedLimit(SpeedLimit);
            }
            #endregion
            #region Min Speed
            if (OriginalSpeedSliderSelectionStart != SpeedSliderSelectionStart)
            {
                Project.ActiveProject.ChartSettings.SetActiveMinSpeed(SpeedSliderSelectionStart);
            }
            #endregion
            #region Max Speed
            if (OriginalSpeedSliderSelectionEnd != SpeedSliderSelectionEnd)
            {
                Project.ActiveProject.ChartSettings.SetActiveMaxSpeed(SpeedSliderSelectionEnd);
            }
            #endregion
            #region Direction and Vehicle Type
            // Speed range changes are checked here as well as in their own blocks, so they also
            // set these four flags.
            if (OriginalDirectionApproachChecked != DirectionApproachChecked || OriginalDirectionDepartChecked != DirectionDepartChecked || OriginalVehicleCarChecked != VehicleCarChecked || OriginalVehicleTruckChecked != VehicleTruckChecked || OriginalVehicleMotorcycleChecked != VehicleMotorcycleChecked || OriginalSpeedSliderSelectionStart != SpeedSliderSelectionStart || OriginalSpeedSliderSelectionEnd != SpeedSliderSelectionEnd)
            {
                Project.ActiveProject.ChartVCBSNeedsUpdate = true;
                Project.ActiveProject.ChartVCBTNeedsUpdate = true;
                Project.ActiveProject.ChartASBTNeedsUpdate = true;
                Project.ActiveProject.ChartPBSNeedsUpdate = true;
            }
            #endregion
            #region Date Group
            // Assigned directly rather than through a Set method like the values above.
            if (OriginalActiveTimeGroup != ActiveTimeGroup)
            {
                Project.ActiveProject.ChartVCBTNeedsUpdate = true;
                Project.ActiveProject.ChartASBTNeedsUpdate = true;
                Project.ActiveProject.ChartSettings.ActiveTimeGroup = ActiveTimeGroup;
            }
            #endregion
            
            // The setters do not handle notifications for these
            Project.ActiveProject.ChartSettings.IncludeDirectionApproach = DirectionApproachChecked;
            Project.ActiveProject.ChartSettings.IncludeDirectionDepart = DirectionDepartChecked;
            Project.ActiveProject.ChartSettings.IncludeVehicleCar = VehicleCarChecked;
            Project.ActiveProject.ChartSettings.IncludeVehicleTruck = VehicleTruckChecked;
            Project.ActiveProject.ChartSettings.IncludeVehicleMotorcycle = VehicleMotorcycleChecked;
            // The include flags and these two active flags are copied on every save, whether or
            // not they changed.
            Project.ActiveProject.ChartSettings.PercentileActive = PercentileActive;
            Project.ActiveProject.ChartSettings.SpeedLimitActive = SpeedLimitActive;

            // The close message goes out first. Then ChartSettings.Update and
            // UpdateChartData(null) run with all changed values and flags already written.
            Events.Manager.PublishOnUIThread(Messages.ClosePrimaryModal);
            Project.ActiveProject.ChartSettings.Update();
            Project.ActiveProject.UpdateChartData(null);
        }

        public void Cancel()
        {
            // Only publishes the close request; nothing is written back to the project's chart
            // settings.
            Events.Manager.PublishOnUIThread(Messages.ClosePrimaryModal);
        }
        #endregion

        #region Caliburn handle messages
        // Caliburns's implementation of the IHandle interface

        // This particular method handles the messages that switch the settings tab:
        public void Handle(Messages message)
        {
            // Each tab message stores the tab number and saves user settings. It then builds a
            // fresh child screen from this instance's current values. Any other message is
            // ignored.
            switch (message)
            {
                case Messages.ChartSettingsShowGeneralSettings:
                    Settings.LastChartSettingsTab = (int)ChartSettingsTab.General;
                    UserSettings.Save();
                    TabContent = new ChartSettingsGeneralViewModel(this);
                    break;
                case Messages.ChartSettingsShowDateSettings:
                    Settings.LastChartSettingsTab = (int)ChartSettingsTab.DateTime;
                    UserSettings.Save();
                    TabContent = new ChartSettingsDateViewModel(this);
                    break;
                case Messages.ChartSettingsShowAnnotationSettings:
                    Settings.LastChartSettingsTab = (int)ChartSettingsTab.Annotations;
                    UserSettings.Save();
                    TabContent = new ChartSettingsAnnotationsViewModel(this);
                    break;
            }
        }
        #endregion
    }
}
