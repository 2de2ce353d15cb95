/*
 * Backs the export dialog for the active project. It shows the project title and enables
 * chart-image and raw-data export only when the project holds at least one record. Archive export
 * is handed straight to the project, while raw-data export and cancel are only published as
 * messages. Every property reads Project.ActiveProject, so the dialog must only be shown while a
 * project is active.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Interop;
using Caliburn.Micro;
using NodaTime;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;
using Telerik.Windows.Controls;
using Screen = Caliburn.Micro.Screen;

namespace IxleDex.ViewModels
{
    [Export(typeof(ExportViewModel))]
    public class ExportViewModel : Screen
    {
        #region Constructor

        public ExportViewModel()
        {
        }

        #endregion


        #region Properties

        public string ProjectTitle
        {
            get
            {
                return Project.ActiveProject.Title;
            }
        }
        
        /// <summary>
        /// True only when NumberOfRecordsAll is above zero; a project with no records gets this
        /// export disabled.
        /// </summary>
        public bool CanExportChartImages
        {
            get
            {
                if (Project.ActiveProject.NumberOfRecordsAll > 0)
                {
                    return true;
                }

                return false;
            }
        }
        
        /// <summary>
        /// By Caliburn.Micro's Can-prefix convention this guards ExportRawTrafficData, using the
        /// same at-least-one-record rule.
        /// </summary>
        public bool CanExportRawTrafficData
        {
            get
            {
                if (Project.ActiveProject.NumberOfRecordsAll > 0)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion


        #region Methods

        public void ExportProjectArchive()
        {
            Project.ActiveProject.ExportProjectArchive();
        }

        public void ExportRawTrafficData()
        {
            // Opens no dialog itself; a subscriber to OpenModalExportRawTraffic shows the
            // raw-traffic export modal.
            Events.Manager.PublishOnUIThread(Messages.OpenModalExportRawTraffic);
        }
        
        #endregion
        
        
        public void Cancel()
        {
            Events.Manager.PublishOnUIThread(Messages.ClosePrimaryModal);
        }
    }
}
