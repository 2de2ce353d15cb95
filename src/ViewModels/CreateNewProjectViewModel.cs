namespace IxleDex.ViewModels
{
    /* cref: http://www.codeproject.com/Articles/498674/Understanding-Basic-MVVM-and-Caliburn-Micro
     * 
     */

    using System;
    using System.ComponentModel.Composition;
    using Caliburn.Micro;
    using IxleDex.Model;
    using IxleDex.Utilities;
    using Messages = IxleDex.Utilities.Events.Messages;

    /// <summary>
    /// Exported to MEF under its concrete type so it can be resolved by that type.
    /// </summary>
    [Export(typeof(CreateNewProjectViewModel))]
    public class CreateNewProjectViewModel : Screen, IHandle<Messages>
    {
        #region Declarations
        private bool _showCancelButton;
        private Screen _secondaryModal;
        private bool _ownsTabbing = true;

        private string _projectTitle = "";
        private string _projectLocation = "";
        private string _projectPosition = Defines.CompassPositionName(Defines.CompassPosition.Undefined);  // Defaults to "None" or not defined position
        private string _projectNotation = "";
        #endregion  // Declarations

        /// <summary>
        /// CreateNewProjectViewModel constructor
        /// </summary>
        public CreateNewProjectViewModel()
        {
            // Subscribing is required for Handle to receive the close, open and import messages.
            Utilities.Events.Manager.Subscribe(this);

            // Cancel is offered only when at least one project already exists.
            if (Project.AllProjects.Count > 0)
            {
                ShowCancelButton = true;
            }
            else
            {
                ShowCancelButton = false;
            }
            // The title starts empty, so the bound view is told to evaluate the notice once at
            // construction.
            NotifyOfPropertyChange(() => ShowRequiredNotice); // Forces re-evaluation of ShowRequiredNotice so the required notice shows
        }

        /// <summary>
        /// OwnsTabbing determines whether this instance has control of 'tab' key press
        /// Default value = true
        /// </summary>
        public bool OwnsTabbing
        {
            get
            {
                return _ownsTabbing;
            }
            set
            {
                 _ownsTabbing = value;
                 NotifyOfPropertyChange(() => OwnsTabbing);
            }
        }

        /// <summary>
        /// ShowCancelButton controls whether the Cancel button is shown
        /// </summary>
        public bool ShowCancelButton
        {
            get
            {
                return _showCancelButton;
            }
            private set
            {
                _showCancelButton = value;
                NotifyOfPropertyChange(() => ShowCancelButton);
            }
        }

        /// <summary>
        /// Property informing user that Project Title is required
        /// </summary>
        public bool ShowRequiredNotice
        {
            get
            {
                // Uses the same whitespace test as CanSaveNewProject, so the notice shows exactly
                // when Save is disabled.
                if (System.Text.RegularExpressions.Regex.Replace(DisplayProjectTitle, @"\s+", "").Length > 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// SecondaryModal is an instance of Screen that is the View Model for an open modal
        /// </summary>
        public Screen SecondaryModal
        {
            get
            {
                return _secondaryModal;
            }
            private set
            {
                _secondaryModal = value;
                NotifyOfPropertyChange(() => SecondaryModal);
            }
        }

        /// <summary>
        /// Refers to a new Project's title, bound to the textbox
        /// </summary>
        public string DisplayProjectTitle
        {
            get
            {
                return _projectTitle;
            }
            set
            {
                _projectTitle = value;
                NotifyOfPropertyChange(() => DisplayProjectTitle);
                // CanSaveNewProject and ShowRequiredNotice are computed from the title and have no
                // setter of their own. They only refresh when this setter announces them, so both
                // notifications must stay here.
                NotifyOfPropertyChange(() => CanSaveNewProject);
                NotifyOfPropertyChange(() => ShowRequiredNotice);
            }
        }

        /// <summary>
        /// A new Project's location, bound to the textbox
        /// </summary>
        public string DisplayProjectLocation
        {
            get
            {
                return _projectLocation;
            }
            set
            {
                _projectLocation = value;
                NotifyOfPropertyChange(() => DisplayProjectLocation);
            }
        }

        /// <summary>
        /// A new Project's position, bound to the combobox
        /// </summary>
        public string SelectedDisplayPositionsCatalog
        {
            get
            {
                return _projectPosition;
            }
            set
            {
                _projectPosition = value;
                NotifyOfPropertyChange(() => SelectedDisplayPositionsCatalog);
            }
        }

        /// <summary>
        /// A new Project's notation, bound to the textbox
        /// </summary>
        public string DisplayProjectNotation
        {
            get
            {
                return _projectNotation;
            }
            set
            {
                _projectNotation = value;
                NotifyOfPropertyChange(() => DisplayProjectNotation);
            }
        }

        /// <summary>
        /// The count of the newly imported Rocords prior to saving the new Project, bound to label
        /// </summary>
        public string ImportedRecordsCount
        {
            get
            {
                // The "n0" format adds group separators and no decimals, for example 1234 becomes
                // "1,234" under a culture that groups with commas.
                return Record.ImportedRecords.Count.ToString("n0");
            }
        }

        /// <summary>
        /// The catalog of position names enum cast as a BindableCollection of string for combobox
        /// </summary>
        public BindableCollection<string> DisplayPositionsCatalog
        {
            get
            {
                // A new collection is built on every read.
                return new BindableCollection<string>(Defines.CompassPositionNames);
            }
        }

        /// <summary>
        /// State of the ImportedRecords collection, used to show or hide the Add Traffic Data button
        /// </summary>
        public bool CanAddTrafficData
        {
            get
            {
                // The Add Traffic Data button is available only while nothing has been imported.
                if (Record.ImportedRecords.Count == 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Launches the secondary modal asking for user Add Traffic Data action.
        /// </summary>
        public void AddTrafficData()
        {
            // Tab control goes to the secondary modal while it is open. It is handed back when
            // CloseSecondaryModal arrives.
            OwnsTabbing = false;
            SecondaryModal = new AddTrafficDataControllerViewModel(false);
        }

        /// <summary>
        /// Launches the secondary modal asking for user Add Traffic Data action.
        /// </summary>
        public void AddTrafficDataIP()
        {
            OwnsTabbing = false;
            SecondaryModal = new AddTrafficDataControllerIPViewModel(false);
        }

        /// <summary>
        /// State of the DisplayProjectTitle, used to enable or disable Save New Project button
        /// </summary>
        public bool CanSaveNewProject
        {
            get
            {
                // Titles made only of whitespace count as empty, so "   " cannot be saved. This
                // must match ShowRequiredNotice, which returns the exact opposite. A null title
                // would make Regex.Replace throw.
                if (System.Text.RegularExpressions.Regex.Replace(DisplayProjectTitle, @"\s+", "").Length > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// User added and imported Traffic Data and is ready to save a new Project
        /// </summary>
        public void SaveNewProject()
        {
            // First close the modal
            Utilities.Events.Manager.PublishOnUIThread(Messages.ClosePrimaryModal);

            // Open up the BusyIndicator
            Utilities.Events.Manager.PublishOnUIThread(Messages.SaveProjectBegin);

            Defines.CompassPosition menuPosition = Defines.CompassPosition.Undefined;

            // An empty selection skips parsing and keeps Undefined. The default selection is the
            // display name of Undefined, so it goes through the parse.
            if (SelectedDisplayPositionsCatalog.Length > 0)
            {
                // The display name has each whitespace run turned into an underscore before
                // parsing, so "A B" parses as the member "A_B". Enum.Parse throws
                // ArgumentException when the result names no CompassPosition member.
                menuPosition = (Defines.CompassPosition)Enum.Parse(typeof(Defines.CompassPosition), System.Text.RegularExpressions.Regex.Replace(SelectedDisplayPositionsCatalog, @"\s+", "_"));
            }

            Project.CreateAndAddToDatabase(DisplayProjectTitle, DisplayProjectLocation, menuPosition, DisplayProjectNotation);
        }

        /// <summary>
        /// User cancels Save New Project. Open a caution dialog to warn cancelling will result in no Project saved.
        /// </summary>
        public void Cancel()
        {
            // Open mini-dialog to confirm NO TMC Data to Import
            Utilities.Events.Manager.PublishOnUIThread(Messages.CautionImportedRecordsPrimary);
        }

        /// <summary>
        /// Handler for ActionEvents
        /// </summary>
        /// <param name="message"></param>
        public void Handle(Messages message)
        {
            switch (message)
            {
                case Messages.CloseSecondaryModal:
                    // Restores tab ownership taken in AddTrafficData and AddTrafficDataIP, then
                    // clears the modal so the view removes it.
                    OwnsTabbing = true;
                    SecondaryModal = null;
                    break;

                case Messages.OpenModalAddTrafficData:
                    AddTrafficData();
                    break;

                case Messages.OpenModalAddTrafficDataIP:
                    AddTrafficDataIP();
                    break;

                case Messages.ImportedRecordsUpdated:
                    // Both values are read live from Record.ImportedRecords and have no setter.
                    // The view only sees a new count after this message.
                    NotifyOfPropertyChange(() => ImportedRecordsCount);
                    NotifyOfPropertyChange(() => CanAddTrafficData);
                    break;
            }
        } // End of Handle

    }
}
