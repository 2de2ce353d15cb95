/*
 * Backs a dialog for editing the active project's title, location, compass position and notation,
 * and for adding traffic data through child modals. The constructor copies the current values from
 * Project.ActiveProject into editable properties and subscribes to the event aggregator.
 * CanSaveProject compares those copies with the project and with the count of imported records.
 * Opening a child modal sets SecondaryModal and clears OwnsTabbing; the CloseSecondaryModal
 * message reverses both. Saving, deleting and cancelling publish messages for other handlers, and
 * only SaveProject writes the project itself.
 */
using System;
using System.ComponentModel.Composition;
using System.Data.SqlServerCe;
using System.Text.RegularExpressions;
using System.Windows;
using Caliburn.Micro;
using NodaTime;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;

namespace IxleDex.ViewModels
{
    [Export(typeof(EditProjectViewModel))]
    public class EditProjectViewModel : Screen
                                      , IHandle<Messages>
    {
        #region Initialization

        /// <summary>
        /// Requires Project.ActiveProject to be non-null, since every field is read from it here.
        /// </summary>
        public EditProjectViewModel()
        {
            Events.Manager.Subscribe(this);

            DisplayProjectTitle                = Project.ActiveProject.Title;
            DisplayProjectLocation             = Project.ActiveProject.Location;
            // The compass position enum's integer value is used as an index into
            // CompassPositionNames, so the names must be listed in enum order; SaveProject relies
            // on the same pairing in reverse.
            SelectedDisplayPositionsCatalog    = Defines.CompassPositionNames[(int) Project.ActiveProject.Position];
            DisplayProjectNotation             = Project.ActiveProject.Notation;

            NotifyOfPropertyChange(() => ShowRequiredNotice);
        }

        #endregion



        #region Properties

        
        /// <summary>
        /// The child modal currently shown over this dialog, or null when none is open.
        /// </summary>
        private Screen _secondaryModal;
        public Screen SecondaryModal
        {
            get => _secondaryModal;
            private set
            {
                _secondaryModal = value;
                NotifyOfPropertyChange(() => SecondaryModal);
            }
        }
        
        /// <summary>
        /// False while a secondary modal is open, and set back to true when CloseSecondaryModal
        /// arrives.
        /// </summary>
        private bool _ownsTabbing = true;
        public bool OwnsTabbing
        {
            get => _ownsTabbing;
            set
            {
                _ownsTabbing = value;
                NotifyOfPropertyChange(() => OwnsTabbing);
            }
        }

        /// <summary>
        /// True when the title is empty or made only of whitespace. For example, "  " reduces to an
        /// empty string and shows the notice.
        /// </summary>
        public bool ShowRequiredNotice
        {
            get
            {
                if (Regex.Replace(DisplayProjectTitle, @"\s+", "").Length > 0)
                {
                    return false;
                }

                return true;
            }
        }

        private string _projectTitle;
        public string DisplayProjectTitle
        {
            get => _projectTitle;
            set
            {
                // The title also drives ShowRequiredNotice, so both dependents are notified along
                // with the title itself.
                _projectTitle = value;
                NotifyOfPropertyChange(() => DisplayProjectTitle);
                NotifyOfPropertyChange(() => CanSaveProject);
                NotifyOfPropertyChange(() => ShowRequiredNotice);
            }
        }

        private string _projectLocation;
        public string DisplayProjectLocation
        {
            get => _projectLocation;
            set
            {
                _projectLocation = value;
                NotifyOfPropertyChange(() => DisplayProjectLocation);
                NotifyOfPropertyChange(() => CanSaveProject);
            }
        }

        private string _projectPosition;
        public string SelectedDisplayPositionsCatalog
        {
            get => _projectPosition;
            set
            {
                _projectPosition = value;
                NotifyOfPropertyChange(() => SelectedDisplayPositionsCatalog);
                NotifyOfPropertyChange(() => CanSaveProject);
            }
        }

        private string _projectNotation;
        public string DisplayProjectNotation
        {
            get => _projectNotation;
            set
            {
                _projectNotation = value;
                NotifyOfPropertyChange(() => DisplayProjectNotation);
                NotifyOfPropertyChange(() => CanSaveProject);
            }
        }


        /// <summary>
        /// Formatted with thousands separators and no decimals, so 12345 shows as "12,345" under an
        /// English culture.
        /// </summary>
        public string ImportedRecordsCount
        {
            get
            {
                return Record.ImportedRecords.Count.ToString("n0");
            }
        }
        
        /// <summary>
        /// Builds a new collection on each read from the same names used for the selected position.
        /// </summary>
        public BindableCollection<string> DisplayPositionsCatalog
        {
            get
            {
                return new BindableCollection<string>(Defines.CompassPositionNames);
            }
        }
        
        /// <summary>
        /// Adding is allowed only while no records are waiting to be imported; the
        /// ImportedRecordsUpdated message refreshes this.
        /// </summary>
        public bool CanAddTrafficData
        {
            get
            {
                return Record.ImportedRecords.Count == 0;
            }
        }

        public bool CanSaveProject
        {
            get
            {
                // A non-blank title is required before anything else is considered, so clearing
                // the title disables saving even when other fields changed.
                if (Regex.Replace(DisplayProjectTitle, @"\s+", "").Length > 0)
                {
                    // Enables saving when any field differs from the stored project, or when
                    // imported records are waiting even though nothing was edited.
                    if (DisplayProjectTitle    != Project.ActiveProject.Title       ||
                        DisplayProjectLocation != Project.ActiveProject.Location    ||
                        SelectedDisplayPositionsCatalog    != Defines.CompassPositionNames[(int)Project.ActiveProject.Position] ||
                        DisplayProjectNotation != Project.ActiveProject.Notation ||
                        Record.ImportedRecords.Count > 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion



        #region Methods


        public void AddTrafficData()
        {
            OwnsTabbing   = false;
            // Passes true for forExistingProject, because the data is being added to a project
            // that already exists.
            SecondaryModal = new AddTrafficDataControllerViewModel(true);
        }

        public void AddTrafficDataIP()
        {
            OwnsTabbing = false;

            SecondaryModal = new AddTrafficDataControllerIPViewModel(true);
        }

        public void SaveProject()
        {
            Events.Manager.PublishOnUIThread(Messages.ClosePrimaryModal);
            Events.Manager.PublishOnUIThread(Messages.SaveProjectBegin);

            // An empty selection saves as Undefined. Otherwise each run of whitespace in the
            // display name becomes an underscore, so a name "A B" parses as member A_B. Enum.Parse
            // throws if no member matches.
            var positionTag = Defines.CompassPosition.Undefined;
            if (SelectedDisplayPositionsCatalog.Length > 0)
            {
                positionTag = (Defines.CompassPosition)Enum.Parse(typeof(Defines.CompassPosition), Regex.Replace(SelectedDisplayPositionsCatalog, @"\s+", "_"));
            }
            
            // We pass the project title here because the Handler for Messages.SaveProjectBegin
            // in ShellViewModel closes the old database connection and opens a new one. Therefore, we do
            // not want to update the database's project settings until the new connection has been established.
            Project.ActiveProject.Save(DisplayProjectTitle
                                     , DisplayProjectLocation
                                     , positionTag
                                     , DisplayProjectNotation);
        }

        /// <summary>
        /// Only asks for confirmation through a caution message; the deletion itself is done by
        /// whichever handler answers it.
        /// </summary>
        public void DeleteProject()
        {
            Events.Manager.PublishOnUIThread(Messages.CautionDeleteProject);
        }

        public void Cancel()
        {
            Events.Manager.PublishOnUIThread(Messages.CautionImportedRecordsPrimary);
        }
        #endregion

        #region Handlers

        public void Handle(Messages message)
        {
            switch (message)
            {
                case Messages.CloseSecondaryModal:
                    SecondaryModal = null;
                    OwnsTabbing    = true;
                    break;
                // Refreshes the count and both guards that depend on Record.ImportedRecords.
                case Messages.ImportedRecordsUpdated:
                    NotifyOfPropertyChange(() => ImportedRecordsCount);
                    NotifyOfPropertyChange(() => CanSaveProject);
                    NotifyOfPropertyChange(() => CanAddTrafficData);
                    break;
                // Published by AddTrafficDataControllerViewModel.RemoteBegin; this replaces the
                // current secondary modal with the IP controller.
                case Messages.OpenModalAddTrafficDataIP:
                    OwnsTabbing = false;
                    AddTrafficDataIP();
                    break;
            }
        }
        #endregion
    }

}
