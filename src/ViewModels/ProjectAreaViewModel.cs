using Caliburn.Micro;
using System.ComponentModel.Composition;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{

    /// <summary>
    /// ViewModel for Project Container For Chart Controls
    /// </summary>
    [Export(typeof(ProjectAreaViewModel))]
    public class ProjectAreaViewModel : Screen, IHandle<Messages>
    {
        #region Constructor
        /// <summary>
        /// Builds a chart here, so ChartVM is never null. The CanActivate getters and ExportImage
        /// call it without a null check.
        /// </summary>
        public ProjectAreaViewModel()
        {
            //Subsribe to EventAggregator
            Manager.Subscribe(this);
            ActivateChartVehicleCountBySpeed();
        }
        #endregion


        #region IHandle Method
        /// <summary>
        /// While a project is activating, all four tool buttons are off. While chart data is
        /// updating, only chart settings and image export are off; editing and exporting the
        /// project stay as they were.
        /// </summary>
        public void Handle(Messages message)
        {
            switch (message)
            {
                // Saving can change the title, location and other shown fields.
                case Messages.SaveProjectFinished:
                    UpdateProjectData();
                    break;
                case Messages.ProjectIsActivating:
                    CanExportProject = false;
                    CanEditProject = false;
                    CanAdjustChartSettings = false;
                    CanExportImage = false;
                    break;
                case Messages.ProjectHasActivated:
                    UpdateProjectData();
                    CanExportProject = true;
                    CanEditProject = true;
                    CanAdjustChartSettings = true;
                    CanExportImage = true;
                    break;
                // Slow and fast updates are handled the same way.
                case Messages.ChartDataIsUpdatingSlow:
                case Messages.ChartDataIsUpdatingFast:
                    CanAdjustChartSettings = false;
                    CanExportImage = false;
                    break;
                case Messages.ChartDataHasUpdated:
                    UpdateProjectData();
                    CanAdjustChartSettings = true;
                    CanExportImage = true;
                    break;
            }
        }
        #endregion //IHandle Method

        #region Project Data
        /// <summary>
        /// Returns Project Title To Display
        /// </summary>
        public string DisplayProjectTitle
        {
            get
            {
                if (Project.ActiveProject != null)
                    return Project.ActiveProject.Title;
                else
                    return "";
            }
        }

        /// <summary>
        /// Returns Project Location To Display
        /// </summary>
        public string DisplayProjectLocation
        {
            get
            {
                if (Project.ActiveProject != null)
                    return Project.ActiveProject.Location;
                else
                    return "";
            }
        }

        /// <summary>
        /// Returns Project Data To Display
        /// </summary>
        public string DisplayProjectPosition
        {
            get
            {
                if (Project.ActiveProject != null)
                    return Defines.CompassPositionNames[(int)Project.ActiveProject.Position];
                else
                    return "";
            }
        }

        /// <summary>
        /// Returns Project Data To Display
        /// </summary>
        public string DisplayProjectNotation
        {
            get
            {
                if (Project.ActiveProject != null)
                    return Project.ActiveProject.Notation;
                else
                    return "";
            }
        }

        /// <summary>
        /// Returns Project Data To Display
        /// </summary>
        public string DisplayProjectNumberOfRecords
        {
            get
            {
                if (Project.ActiveProject != null)
                    return Project.ActiveProject.NumberOfRecordsAll.ToString("n0"); //Adds Commas Aka 1,034,323
                else
                    return "";
            }
        }

        /// <summary>
        /// Returns Project Data To Display
        /// </summary>
        public string DisplayProjectStartDate
        {
            get
            {
                // A start date equal to Date.MaxSafeValue is shown as blank.
                if (Project.ActiveProject == null || Project.ActiveProject.RecordsStartDate == Date.MaxSafeValue)
                    return "";
                else
                    return Project.ActiveProject.RecordsStartDate.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Returns Project Data To Display
        /// </summary>
        public string DisplayProjectEndDate
        {
            get
            {
                // An end date equal to Date.MinSafeValue is shown as blank.
                if (Project.ActiveProject == null || Project.ActiveProject.RecordsEndDate == Date.MinSafeValue)
                    return "";
                else
                    return Project.ActiveProject.RecordsEndDate.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Updates Project Data To Display
        /// </summary>
        private void UpdateProjectData()
        {
            // CanExportImage and CanAdjustChartSettings also depend on NumberOfRecordsAll, but
            // they are raised only from their own setters, not here.
            NotifyOfPropertyChange(() => DisplayProjectTitle);
            NotifyOfPropertyChange(() => DisplayProjectLocation);
            NotifyOfPropertyChange(() => DisplayProjectPosition);
            NotifyOfPropertyChange(() => DisplayProjectNotation);

            NotifyOfPropertyChange(() => DisplayProjectStartDate);
            NotifyOfPropertyChange(() => DisplayProjectEndDate);

            NotifyOfPropertyChange(() => DisplayProjectNumberOfRecords);
        }
        #endregion //Project Data

        #region Tool buttons
        /// <summary>
        /// Returns true if ViewModel Should Show The User The EditProject Button
        /// </summary>
        private bool _canEditProject = true;
        public bool CanEditProject
        {
            get { return _canEditProject; }
            private set
            {
                _canEditProject = value;
                NotifyOfPropertyChange(() => CanEditProject);
            }
        }

        /// <summary>
        /// Sends Message to Show Modal For Editing Project
        /// </summary>
        public void EditProject()
        {
            Manager.PublishOnUIThread(Messages.OpenModalEditProject);
        }

        /// <summary>
        /// Returns true if ViewModel Should Show The User The ExportButton
        /// </summary>
        private bool _canExportImage = true;
        public bool CanExportImage
        {
            get
            {
                // With no project or zero records, this is false whatever the stored flag says.
                // The flag only counts otherwise.
                if (Project.ActiveProject == null || Project.ActiveProject.NumberOfRecordsAll == 0)
                    return false;
                else
                    return _canExportImage;
            }
            private set
            {
                _canExportImage = value;
                NotifyOfPropertyChange(() => CanExportImage);
            }
        }

        /// <summary>
        /// Sends Message to Export Image
        /// </summary>
        public void ExportImage()
        {
            ChartVM.ExportImage();
        }

        /// <summary>
        /// Returns true if ViewModel Should Show The User The ChartSettings Button
        /// </summary>
        private bool _canAdjustChartSettings = true;
        public bool CanAdjustChartSettings
        {
            get
            {
                if (Project.ActiveProject == null || Project.ActiveProject.NumberOfRecordsAll == 0)
                    return false;
                else
                    return _canAdjustChartSettings;
            }
            private set
            {
                _canAdjustChartSettings = value;
                NotifyOfPropertyChange(() => CanAdjustChartSettings);
            }
        }

        /// <summary>
        /// Sends Message to Adjust Chart Settings
        /// </summary>
        public void AdjustChartSettings()
        {
            Manager.PublishOnUIThread(Messages.OpenModalChartSettings);
        }

        /// <summary>
        /// Returns true if ViewModel Should Show The User The ExportProject Button
        /// </summary>
        private bool _canExportProject = true;
        public bool CanExportProject
        {
            get { return _canExportProject; }
            private set
            {
                _canExportProject = value;
                NotifyOfPropertyChange(() => CanExportProject);
            }
        }

        /// <summary>
        /// Sends Message to Export Project
        /// </summary>
        public void ExportProject()
        {
            Manager.PublishOnUIThread(Messages.OpenModalExport);
        }
        #endregion //Tool buttons

        #region Chart Navigation
        /// <summary>
        /// Chart ViewModel To Display
        /// </summary>
        private ChartScreen _chartVM;
        public ChartScreen ChartVM
        {
            get { return _chartVM; }
            private set
            {
                // All four CanActivate flags are raised so that every chart except the one shown
                // is enabled in the menu.
                _chartVM = value;
                NotifyOfPropertyChange(() => ChartVM);
                NotifyOfPropertyChange(() => CanActivateChartVehicleCountBySpeed);
                NotifyOfPropertyChange(() => CanActivateChartVehicleCountByTime);
                NotifyOfPropertyChange(() => CanActivateChartAverageSpeedByTime);
                NotifyOfPropertyChange(() => CanActivateChartPercentileBySpeed);
            }
        }

        /// <summary>
        /// Return Visibility of Menu Option
        /// </summary>
        public bool CanActivateChartVehicleCountBySpeed
        {
            get
            {
                // Exact type match, so a subclass of this chart counts as a different chart.
                if (ChartVM.GetType() == typeof(ChartVehicleCountBySpeedViewModel))
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Activates ChartVehicleCountBySpeed
        /// </summary>
        public void ActivateChartVehicleCountBySpeed()
        { //Chart Is Not A Dependency, Use New
            // Every activation builds a fresh instance and drops the old one, even if it was the
            // same chart type.
            ChartVM = new ChartVehicleCountBySpeedViewModel();
        }

        /// <summary>
        /// Return Visibility of Menu Option
        /// </summary>
        public bool CanActivateChartVehicleCountByTime
        {
            get
            {
                if (ChartVM.GetType() == typeof(ChartVehicleCountByTimeViewModel))
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Activates ChartVehicleCountByTime
        /// </summary>
        public void ActivateChartVehicleCountByTime()
        { //Chart Is Not A Dependency, Use New
            ChartVM = new ChartVehicleCountByTimeViewModel();
        }

        /// <summary>
        /// Return Visibility of Menu Option
        /// </summary>
        public bool CanActivateChartAverageSpeedByTime
        {
            get
            {
                if (ChartVM.GetType() == typeof(ChartAverageSpeedByTimeViewModel))
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Activates ChartAverageSpeedByTime
        /// </summary>
        public void ActivateChartAverageSpeedByTime()
        { //Chart Is Not A Dependency, Use New
            ChartVM = new ChartAverageSpeedByTimeViewModel();
        }

        /// <summary>
        /// Return Visibility of Menu Option
        /// </summary>
        public bool CanActivateChartPercentileBySpeed
        {
            get
            {
                if (ChartVM.GetType() == typeof(ChartPercentileBySpeedViewModel))
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Activates ChartPercentileBySpeed
        /// </summary>
        public void ActivateChartPercentileBySpeed()
        { //Chart Is Not A Dependency, Use New
            ChartVM = new ChartPercentileBySpeedViewModel();
        }
        #endregion //Chart Navigation
    }


}
