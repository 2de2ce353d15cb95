/*
 * A Caliburn.Micro view model for the project list. It subscribes to the event aggregator when
 * built, copies Model.Project.AllProjects into a bindable collection, and rebuilds that copy when
 * save or delete messages arrive. SelectedProject reads through to Model.Project.ActiveProject;
 * assigning it asks the project to activate, and the view is notified from the activation
 * callback. Activation messages disable selection and adding until activation finishes.
 */
using Caliburn.Micro;
using System;
using Model = IxleDex.Model;
using System.ComponentModel.Composition;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
    [Export(typeof(ProjectListViewModel))]
    public class ProjectListViewModel : PropertyChangedBase, IHandle<Messages>
    {
        BindableCollection<Model.Project> _projects;
        bool _disableProjectSelection;
        bool _canAddNewProject = true;


        /// <summary>
        /// When openAddNewProject is true, the modal-open message is published while the view model
        /// is still being constructed.
        /// </summary>
        public ProjectListViewModel(bool openAddNewProject = false)
        {
            Manager.Subscribe(this);

            // The collection is a copy taken now. Later changes to AllProjects appear only when a
            // save or delete message rebuilds it.
            Projects = new BindableCollection<Model.Project>(Model.Project.AllProjects);

            // Raised so a bound list reads the already active project as soon as it binds.
            NotifyOfPropertyChange(() => SelectedProject);

            if (openAddNewProject)
            {
                AddNewProject();
            }
        }

        public BindableCollection<Model.Project> Projects
        {
            get { return _projects; }
            private set
            {
                _projects = value;
                NotifyOfPropertyChange(() => Projects);
            }
        }

        public bool DisableProjectSelection
        {
            get { return _disableProjectSelection; }
            private set
            {
                _disableProjectSelection = value;
                NotifyOfPropertyChange(() => DisableProjectSelection);
            }
        }

        /// <summary>
        /// Has no backing field, so the view only shows a new selection after Activate's callback
        /// raises the change. Assigning null is ignored.
        /// </summary>
        public Model.Project SelectedProject
        {
            get { return Model.Project.ActiveProject; }
            set
            {
                if (value != null)
                {
                    // Send the project the load request
                    // Report On Fail
                    value.Activate(
                        forceActivation: false,
                        lambda: () =>
                        {
                            NotifyOfPropertyChange(() => SelectedProject);
                        });
                }
            }
        }

        public bool CanAddNewProject
        {
            get { return _canAddNewProject; }
            private set
            {
                _canAddNewProject = value;
                NotifyOfPropertyChange(() => CanAddNewProject);
            }
        }

        public void AddNewProject()
        {
            Manager.PublishOnUIThread(Messages.OpenModalAddNewProject);
        }

        public void Handle(Messages message)
        {
            switch (message)
            {
                case Messages.SaveProjectBegin:
                    break;
                case Messages.SaveProjectFinished:
                    // After a save, the list is rebuilt and the active project is assigned back to
                    // SelectedProject. That calls Activate on it again, with forceActivation
                    // false.
                    Projects = new BindableCollection<Model.Project>(Model.Project.AllProjects);
                    SelectedProject = Model.Project.ActiveProject;
                    break;
                case Messages.ProjectWasDeleted:
                    Projects = new BindableCollection<Model.Project>(Model.Project.AllProjects);
                    // After a delete, the first remaining project is activated. If none remain,
                    // the selection is left as it is.
                    if (Model.Project.AllProjects.Count > 0)
                    {
                        SelectedProject = Model.Project.AllProjects[0];
                    }

                    break;
                // Disables selection and adding a project while activation runs.
                // ProjectHasActivated turns both back on.
                case Messages.ProjectIsActivating:
                    DisableProjectSelection = true;
                    CanAddNewProject = false;
                    break;
                case Messages.ProjectHasActivated:
                    SelectedProject = Model.Project.ActiveProject;
                    DisableProjectSelection = false;
                    CanAddNewProject = true;
                    break;
                default:
                    break;
            }
        }
    }
}
