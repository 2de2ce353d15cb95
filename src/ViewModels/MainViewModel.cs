/*
 * Acts as the application shell. It subscribes to the event aggregator, loads the projects and
 * only then builds the title, project list and project area. After that, all work arrives as
 * Messages values through Handle, which mostly sets one of four modal properties; setting one to
 * null closes that modal, and each private setter raises a change notification so that the bound
 * view swaps its content. Busy spinners and notices use the mini modal, while errors and cautions
 * use the caution modal. The cautions ask before imported records are discarded, before a project
 * is deleted and before data is deleted from the collector.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using static IxleDex.Utilities.Events;
using HelpType = IxleDex.Utilities.Modals.HelpType;
using ModalType = IxleDex.Utilities.Modals.Type;

namespace IxleDex.ViewModels
{
    /// <summary>
    /// The shell: holds the title, the project list, the project area and every modal the messages open
    /// </summary>
    [Export(typeof(MainViewModel))]
    public class MainViewModel : Screen, IHandle<Messages>
    {
        #region Constructor
        public MainViewModel()
        {
            // Subscribing first lets Handle receive any message published while the projects load,
            // including the activation messages that the callback below leads to.
            Manager.Subscribe(this);

            // The three areas are created only inside this callback, so they stay null until the
            // projects have been retrieved.
            Project.RetrieveAllProjects(() =>
            {
                TitleContent = new TitleViewModel();
                // The project list is told whether there are no projects, which is the same test
                // that chooses the branch below.
                ProjectList = new ProjectListViewModel(Project.AllProjects.Count == 0);
                ProjectArea = new ProjectAreaViewModel();

                if (Project.AllProjects.Count > 0)
                {
                    // The start ends with the activation (ProjectHasActivated runs the queued actions)
                    Project.AllProjects[0].Activate();
                }
                else
                {
                    // Without a project to activate, no ProjectHasActivated message will arrive,
                    // so the finishing actions run here instead.
                    RunEventsForProcessFinish();
                }
            });
        }
        #endregion

        #region Areas
        private TitleViewModel _titleContent;
        /// <summary>
        /// The area setters are private and each raises a change notification; in the code shown
        /// they are set only once, in the constructor callback.
        /// </summary>
        public TitleViewModel TitleContent
        {
            get { return _titleContent; }
            private set
            {
                _titleContent = value;
                NotifyOfPropertyChange(() => TitleContent);
            }
        }

        private ProjectListViewModel _projectList;
        public ProjectListViewModel ProjectList
        {
            get { return _projectList; }
            private set
            {
                _projectList = value;
                NotifyOfPropertyChange(() => ProjectList);
            }
        }

        private ProjectAreaViewModel _projectArea;
        public ProjectAreaViewModel ProjectArea
        {
            get { return _projectArea; }
            private set
            {
                _projectArea = value;
                NotifyOfPropertyChange(() => ProjectArea);
            }
        }
        #endregion

        #region Modals (null when not shown)
        private Screen _primaryModal;
        /// <summary>
        /// Typed as Screen so that any view model can be shown, although the Handle cases only put
        /// TemplateViewModels here.
        /// </summary>
        public Screen PrimaryModal
        {
            get { return _primaryModal; }
            private set
            {
                _primaryModal = value;
                NotifyOfPropertyChange(() => PrimaryModal);
            }
        }

        private Screen _miniModal;
        /// <summary>
        /// A new mini modal replaces the one shown, so a later busy title such as "Retrieving
        /// Traffic Data" takes the place of "Connecting To Collector".
        /// </summary>
        public Screen MiniModal
        {
            get { return _miniModal; }
            private set
            {
                _miniModal = value;
                NotifyOfPropertyChange(() => MiniModal);
            }
        }

        private CautionErrorViewModel _cautionModal;
        /// <summary>
        /// Kept apart from MiniModal so that a caution or an error can be shown while a busy modal
        /// is still up.
        /// </summary>
        public CautionErrorViewModel CautionModal
        {
            get { return _cautionModal; }
            private set
            {
                _cautionModal = value;
                NotifyOfPropertyChange(() => CautionModal);
            }
        }

        private HelpTemplateViewModel _helpModal;
        /// <summary>
        /// The help modal is separate from the others, so help can open over a primary modal
        /// without closing it.
        /// </summary>
        public HelpTemplateViewModel HelpModal
        {
            get { return _helpModal; }
            private set
            {
                _helpModal = value;
                NotifyOfPropertyChange(() => HelpModal);
            }
        }

        private void ShowBusy(string title)
        {
            // With zero buttons the user cannot close it; it stays until a finishing message, a
            // CloseMiniModal message or an error clears MiniModal.
            MiniModal = new MiniModalViewModel(title, "Please wait...", MiniModalViewModel.NumberOfButtons.Zero, withSpinner: true);
        }

        private void ShowNotice(string title, string message)
        {
            // The OK button clears MiniModal, which closes the notice.
            MiniModal = new MiniModalViewModel(title, message, MiniModalViewModel.NumberOfButtons.One, "OK", null, () => MiniModal = null);
        }

        private void ShowError(string title, string message, bool endsProcess = true)
        {
            // By default an error ends the running process, so its busy spinner is removed;
            // callers pass false for warnings, which leave the current spinner in place.
            if (endsProcess)
            {
                MiniModal = null;
            }
            CautionModal = new CautionErrorViewModel(title, message, CautionErrorViewModel.NumberOfButtons.One, "OK", null, () => CautionModal = null);
        }

        private void ShowCaution(string title, string message, string button1Title, string button2Title, Action button1Action)
        {
            // The first button clears the caution before running its action, so an action that
            // opens a new caution is not closed again right after. The second button only closes
            // the caution.
            CautionModal = new CautionErrorViewModel(title, message, CautionErrorViewModel.NumberOfButtons.Two, button1Title, button2Title,
                () =>
                {
                    CautionModal = null;
                    button1Action();
                },
                () => CautionModal = null);
        }
        #endregion

        #region Cautions
        private void CautionImportedRecords(Action closeModal)
        {
            // With no imported records there is nothing to lose, so the modal closes at once
            // without asking.
            if (Record.ImportedRecords.Count == 0)
            {
                closeModal();
                return;
            }
            ShowCaution("Discard Traffic Data?",
                String.Format("The {0:n0} imported traffic records have not been saved. Discard them?", Record.ImportedRecords.Count),
                "Discard", "Go Back",
                () =>
                {
                    // A new empty set replaces the old one, and the message tells subscribers that
                    // the imported records changed before the modal closes.
                    Record.ImportedRecords = new HashSet<Record>();
                    Manager.PublishOnUIThread(Messages.ImportedRecordsUpdated);
                    closeModal();
                });
        }

        private void CautionDeleteProject()
        {
            ShowCaution("Delete Project?",
                String.Format("The project \"{0}\" and all of its traffic data will be deleted. This cannot be undone.", Project.ActiveProject.Title),
                "Delete", "Keep",
                () =>
                {
                    // The primary modal closes first, and the imported records are dropped along
                    // with the project. ProjectWasDeleted then opens the AddNewProject modal if no
                    // project is left.
                    PrimaryModal = null;
                    Record.ImportedRecords = new HashSet<Record>();
                    Project.ActiveProject.Delete();
                    Manager.PublishOnUIThread(Messages.ProjectWasDeleted);
                });
        }

        private void OfferDeleteCollectorData()
        {
            ShowCaution("Delete Data On Collector?",
                "The traffic data was retrieved from the collector. Delete it from the collector now?",
                "Delete", "Keep",
                () =>
                {
                    // The collector is contacted on a worker thread so the UI is not blocked. The
                    // callback ignores its result arguments and closes the mini modal by
                    // publishing on the UI thread, so the change is not made from the worker
                    // thread.
                    Task.Factory.StartNew(() =>
                    {
                        Classifier.Connect(Classifier.ClassifierAction.DeleteRecords, Classifier.LastIP, (ok, file) =>
                        {
                            Manager.PublishOnUIThread(Messages.CloseMiniModal);
                        });
                    });
                });
        }
        #endregion

        #region IHandle Method
        /// <summary>
        /// Maps each message to a modal change. The default case handles help messages by name; any
        /// other message without a case here is ignored.
        /// </summary>
        public void Handle(Messages message)
        {
            switch (message)
            {
                // Projects
                case Messages.SaveProjectBegin:
                    // Saving and activating both show a busy modal, and both are closed by the
                    // shared finishing case below.
                    ShowBusy("Saving Project");
                    break;
                case Messages.ProjectIsActivating:
                    ShowBusy("Loading Project");
                    break;
                case Messages.SaveProjectFinished:
                // The two finishing messages share one path: the busy modal closes, then the
                // finishing actions run.
                case Messages.ProjectHasActivated:
                    MiniModal = null;
                    RunEventsForProcessFinish();
                    break;
                case Messages.ProjectWasDeleted:
                    // When the last project has been deleted, the AddNewProject modal opens, so
                    // the user goes on to add or create one.
                    if (Project.AllProjects.Count == 0)
                    {
                        PrimaryModal = new TemplateViewModel(ModalType.AddNewProject);
                    }
                    break;
                case Messages.ChartDataIsUpdatingSlow:
                    // ChartDataHasUpdated clears the mini modal whether or not a slow update had
                    // shown one.
                    ShowBusy("Updating Charts");
                    break;
                case Messages.ChartDataHasUpdated:
                    MiniModal = null;
                    break;

                // Primary modal
                case Messages.OpenModalAddNewProject:
                    // Each open message replaces any primary modal already shown with a new
                    // TemplateViewModel of the matching type.
                    PrimaryModal = new TemplateViewModel(ModalType.AddNewProject);
                    break;
                case Messages.OpenModalCreateNewProject:
                    PrimaryModal = new TemplateViewModel(ModalType.CreateNewProject);
                    break;
                case Messages.OpenModalEditProject:
                    PrimaryModal = new TemplateViewModel(ModalType.EditProject);
                    break;
                case Messages.OpenModalExport:
                    PrimaryModal = new TemplateViewModel(ModalType.Export);
                    break;
                case Messages.OpenModalExportRawTraffic:
                    PrimaryModal = new TemplateViewModel(ModalType.ExportRawTraffic);
                    break;
                case Messages.OpenModalChartSettings:
                    PrimaryModal = new TemplateViewModel(ModalType.ChartSettings);
                    break;
                case Messages.ClosePrimaryModal:
                    PrimaryModal = null;
                    break;

                // Mini modal
                case Messages.CloseMiniModal:
                    MiniModal = null;
                    break;
                // ImportBegin and ImportFinished pair up; an import error is handled instead by
                // ShowError, which also clears the busy modal.
                case Messages.ImportBegin:
                    ShowBusy("Importing Traffic Data");
                    break;
                case Messages.ImportFinished:
                    MiniModal = null;
                    break;
                case Messages.ImportRequestTimeZone:
                    // The time zone request takes the mini modal's place, which replaces any busy
                    // modal shown for the import.
                    MiniModal = new AddTrafficRequestTimeZoneViewModel();
                    break;
                case Messages.AddTrafficRemoteStart:
                    ShowBusy("Connecting To Collector");
                    break;
                case Messages.AddTrafficRetrievingData:
                    ShowBusy("Retrieving Traffic Data");
                    break;
                case Messages.AddTrafficDeletingData:
                    ShowBusy("Deleting Traffic Data On Collector");
                    break;
                case Messages.ExportProjectArchiveWithRecordsStart:
                    ShowBusy("Exporting Project");
                    break;
                case Messages.ExportProjectArchiveComplete:
                    // An archive export closes its primary modal, and the notice replaces the busy
                    // modal.
                    PrimaryModal = null;
                    ShowNotice("Export Complete", "The project archive was exported.");
                    break;
                case Messages.ExportRawTrafficDataStart:
                    ShowBusy("Exporting Traffic Data");
                    break;
                case Messages.ExportRawTrafficDataFinished:
                    PrimaryModal = null;
                    ShowNotice("Export Complete", "The traffic data was exported.");
                    break;
                case Messages.ExportChartImageFinished:
                    // A chart image export leaves any primary modal open and only shows the
                    // notice.
                    ShowNotice("Export Complete", "The chart image was exported.");
                    break;

                // Cautions
                case Messages.CautionImportedRecordsPrimary:
                    // The primary path closes the primary modal itself; the secondary path
                    // publishes CloseSecondaryModal instead of setting a property here.
                    CautionImportedRecords(() => PrimaryModal = null);
                    break;
                case Messages.CautionImportedRecordsSecondary:
                    CautionImportedRecords(() => Manager.PublishOnUIThread(Messages.CloseSecondaryModal));
                    break;
                case Messages.CautionDeleteProject:
                    CautionDeleteProject();
                    break;
                case Messages.ClassifierImportFinished:
                    // The busy modal is cleared first, so the offer to delete collector data shows
                    // alone; it appears only when data was retrieved.
                    MiniModal = null;
                    if (Classifier.RetrievedData)
                    {
                        OfferDeleteCollectorData();
                    }
                    break;

                // Errors
                case Messages.ClassifierError_ConnectionTimedOut:
                    // Every collector error uses the default endsProcess, so the busy modal of the
                    // collector operation is removed.
                    ShowError("Connection Timed Out", "The collector did not answer. Check its IP address and that it is on the same network as this computer.");
                    break;
                case Messages.ClassifierError_UnknownConnectionError:
                    ShowError("Connection Error", "Could not connect to the collector. Check its IP address and that it is on the same network as this computer.");
                    break;
                case Messages.ClassifierError_UnknownResponseError:
                    ShowError("Collector Error", "The answer of the collector could not be read. Please try again.");
                    break;
                case Messages.ClassifierError_InvalidResponse:
                    ShowError("Collector Error", "The collector sent an answer that was not recognized.");
                    break;
                case Messages.ClassifierError_UnrecognizedProtocolVersion:
                    ShowError("Collector Error", "The collector uses a newer protocol than this version of IxleDex. Please update IxleDex.");
                    break;
                case Messages.ClassifierError_UnknownSendingError:
                    ShowError("Collector Error", "The request could not be sent to the collector. Please try again.");
                    break;
                case Messages.ClassifierError_SizeNotReported:
                    ShowError("Collector Error", "The collector did not report the size of its traffic data.");
                    break;
                case Messages.ClassifierError_NoDataReceived:
                    ShowError("No Traffic Data", "The collector sent no traffic data.");
                    break;
                case Messages.ClassifierError_UnknownDataReceived:
                    ShowError("Collector Error", "The collector sent data that is not traffic data.");
                    break;
                case Messages.ClassifierError_SizeMismatch:
                    ShowError("Collector Error", "The traffic data from the collector was incomplete. Please try again.");
                    break;
                case Messages.ClassifierError_ClassifierDeleteError:
                    ShowError("Collector Error", "The collector could not delete its traffic data.");
                    break;
                case Messages.ImportError:
                    ShowError("Import Error", "The traffic data could not be read from the file.");
                    break;
                case Messages.ImportProjectArchiveError_NotExist:
                    ShowError("Import Error", "The project archive could not be found or opened.");
                    break;
                case Messages.ImportProjectArchiveError_InvalidArchive:
                    ShowError("Import Error", "The file is not a valid project archive.");
                    break;
                case Messages.ExportError:
                    ShowError("Export Error", "The export could not be written. Check that the folder can be written to and try again.");
                    break;
                case Messages.ExportProjectArchiveError:
                    ShowError("Export Error", "The project archive could not be written. Check that the folder can be written to and try again.");
                    break;
                case Messages.WTAUpdateAvailable:
                    // Passing false leaves any busy modal in place, because these messages do not
                    // end the running process.
                    ShowError("Update Available", "This data was written by a newer version of IxleDex. Please update IxleDex so that all of it is read.", false);
                    break;
                case Messages.DatabaseError:
                    ShowError("Database Error", "The project database reported an error. The last change may not have been saved.", false);
                    break;

                // Help
                case Messages.CloseHelpModal:
                    HelpModal = null;
                    break;
                default:
                    // OpenHelpModalX opens the help of HelpType X, when there is one
                    HelpType helpType;
                    string name = message.ToString();
                    // For example, OpenHelpModalExportRawDirection gives "ExportRawDirection",
                    // which parses to HelpType.ExportRawDirection. The parse is case-sensitive,
                    // and a name with no matching HelpType opens nothing.
                    if (name.StartsWith("OpenHelpModal") && Enum.TryParse(name.Substring("OpenHelpModal".Length), out helpType))
                    {
                        HelpModal = new HelpTemplateViewModel(helpType);
                    }
                    break;
            }
        }
        #endregion
    }
}
