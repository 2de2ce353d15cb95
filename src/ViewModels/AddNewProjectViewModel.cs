/*
 * Drives the first screen for getting a project: it can create a new project, import one from an
 * archive, or close itself. It hides its cancel option while no project exists.
 */
using System.ComponentModel.Composition;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
    [Export(typeof(AddNewProjectViewModel))]
    public class AddNewProjectViewModel : Screen
    {
        private bool _showCancelButton;

        public AddNewProjectViewModel()
        {
            // Don't allow the cancel if there aren't any projects
            if (Project.AllProjects.Count > 0)
            {
                ShowCancelButton = true;
            } else
            {
                ShowCancelButton = false;
            }
        }

        /// <summary>
        /// Set only in the constructor, from whether Project.AllProjects is empty. The private
        /// setter raises a change so a bound view picks it up.
        /// </summary>
        public bool ShowCancelButton
        {
            get { return _showCancelButton; }
            private set
            {
                _showCancelButton = value;
                NotifyOfPropertyChange(() => ShowCancelButton);
            }
        }

        public void CreateNewProject()
        {
            Events.Manager.PublishOnUIThread(Messages.OpenModalCreateNewProject);
        }

        public void ImportProjectArchive()
        {
            Project.CreateFromArchiveAndAddToDatabase();
        }

        public void Cancel()
        {
            Events.Manager.PublishOnUIThread(Messages.ClosePrimaryModal);
        }
    }
}
