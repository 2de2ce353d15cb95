/*
 * Models a traffic-count project and keeps a process-wide list of all projects, with at most one
 * marked active by this class. It loads projects from the database, activates one at a time, and
 * creates, saves, deletes, imports and exports them. Static AllProjects holds every loaded
 * project, ordered newest-modified first through CompareTo, and ActiveProject points at the
 * project whose chart data is loaded. Activation and chart refreshes run on background tasks that
 * call RetrieveRecordsData, and progress is announced through Events messages published on the UI
 * thread. New data arrives through the shared Record.ImportedRecords set; creation, Save and
 * archive import fold it into speed and date bounds, then call SaveRecords to merge it into the
 * database and re-activate the project.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using IxleDex.Utilities;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.IO.Compression;
using static IxleDex.Utilities.JSONUtils;
using System.Timers;
using System.Diagnostics;

namespace IxleDex.Model {

    /// <summary>
    /// Sorting uses CompareTo, which puts the most recently modified project first; ChartSettings
    /// is dereferenced without a null check, so it must be loaded (by Activate or archive import)
    /// before Save, RetrieveRecordsData or the date-limited chart getters run.
    /// </summary>
    public class Project : PropertyChangedBase, IComparable {

        #region Static Variables
        /// <summary>
        /// Compared with the version stored for each project in CreateFromDatabase; an older value
        /// only logs, and a newer one schedules an update notice.
        /// </summary>
        public static int CurrentVersion = 1;
        /// <summary>
        /// Compared with the version field of an imported archive's JSON; a newer archive schedules
        /// the same update notice as a newer database project.
        /// </summary>
        public static int CurrentArchiveVersion = 2;
        /// <summary>
        /// Reordering builds a new collection and assigns it here rather than sorting in place, so
        /// code holding an earlier instance keeps the old order.
        /// </summary>
        public static BindableCollection<Project> AllProjects = new BindableCollection<Project>();
        /// <summary>
        /// Set only inside Activate's background task, which first clears IsActive on the
        /// previously active project so at most one is active through this path.
        /// </summary>
        public static Project ActiveProject;
        #endregion

        // Properties that trigger these charts to update when data changes, but we don't want them to be updating constantly
        public bool ChartVCBSNeedsUpdate = true;
        /// <summary>
        /// Each flag is cleared by RetrieveRecordsData when its chart list is reloaded;
        /// UpdateChartData reloads only the charts whose flag is still set.
        /// </summary>
        public bool ChartVCBTNeedsUpdate = true;
        public bool ChartASBTNeedsUpdate = true;
        public bool ChartPBSNeedsUpdate = true;

        #region Private Variables
        private Guid _guid;
        private DateTime _createdDate;
        private DateTime _modifiedDate;
        private string _title;
        private string _location;
        private Defines.CompassPosition _position;
        private string _notation;
        private Defines.Measurement _measurement;
        private DateTime _recordsStartDate;
        private DateTime _recordsEndDate;
        private IPAddress _lastIP;
        /// <summary>
        /// Stays null until Activate or archive import loads it from the database;
        /// RetrieveRecordsData reads IsLimited and the chart getters read the active date range
        /// from it.
        /// </summary>
        public ChartSettingsClass ChartSettings;
        private double _recordsMinSpeed;
        private double _recordsMaxSpeed;
        private int _numberOfRecordsAll;
        private int _numberOfRecordsLimited;
        /// <summary>
        /// Backing lists for the four charts, replaced wholesale by RetrieveRecordsData; the two
        /// time-based lists are filtered by the getters rather than stored filtered.
        /// </summary>
        private List<ChartDataPointIntInt> _chartData_VehicleCountBySpeed;
        private List<ChartDataPointIntDate> _chartData_VehicleCountByTime;
        private List<ChartDataPointIntDate> _chartData_AverageSpeedByTime;
        private List<ChartDataPointIntDouble> _chartData_PercentileBySpeed;
        private bool _isActive;
        private bool _isActivating;
        #endregion

        #region Constructors
        /// <summary>
        /// Private, so every instance comes from CreateFromDatabase, CreateAndAddToDatabase or
        /// archive import; assignments go through the property setters, most of which raise change
        /// notifications.
        /// </summary>
        private Project(Guid guid, DateTime createdDate, DateTime modifiedDate, string title, string location, Defines.CompassPosition position, string notation, Defines.Measurement measurement, double recordsMinSpeed, double recordsMaxSpeed, DateTime recordsStartDate, DateTime recordsEndDate, IPAddress lastIP) {
            GUID = guid;
            CreatedDate = createdDate;
            ModifiedDate = modifiedDate;
            Title = title;
            Location = location;
            Position = position;
            Notation = notation;
            Measurement = measurement;
            RecordsMinSpeed = recordsMinSpeed;
            RecordsMaxSpeed = recordsMaxSpeed;
            RecordsStartDate = recordsStartDate;
            RecordsEndDate = recordsEndDate;
            LastIP = lastIP;
        }
        #endregion

        #region IComparable
        public int CompareTo(object o) {
            // Compares the other project's date to this one's, reversing the usual order. Example:
            // A modified on day 2, B on day 1 gives day1.CompareTo(day2) = -1, so A sorts before
            // B.
            return ((Project)o).ModifiedDate.CompareTo(ModifiedDate);
        }
        #endregion

        #region PropertyChangedBase
        /// <summary>
        /// These three setters raise no change notification, unlike the properties below them.
        /// </summary>
        public Guid GUID { get { return _guid; } private set { _guid = value; } }
        public DateTime CreatedDate { get { return _createdDate; } set { _createdDate = value; } }
        public DateTime ModifiedDate { get { return _modifiedDate; } set { _modifiedDate = value; } }
        public string Title { get { return _title; } private set { _title = value; NotifyOfPropertyChange(() => Title); } }
        public string Location { get { return _location; } private set { _location = value; NotifyOfPropertyChange(() => Location); } }
        public Defines.CompassPosition Position { get { return _position; } private set { _position = value; NotifyOfPropertyChange(() => Position); } }
        public string Notation { get { return _notation; } private set { _notation = value; NotifyOfPropertyChange(() => Notation); } }
        public Defines.Measurement Measurement { get { return _measurement; } private set { _measurement = value; NotifyOfPropertyChange(() => Measurement); } }
        public double RecordsMinSpeed { get { return _recordsMinSpeed; } private set { _recordsMinSpeed = value; NotifyOfPropertyChange(() => RecordsMinSpeed); } }
        public double RecordsMaxSpeed { get { return _recordsMaxSpeed; } private set { _recordsMaxSpeed = value; NotifyOfPropertyChange(() => RecordsMaxSpeed); } }
        public DateTime RecordsStartDate { get { return _recordsStartDate; } private set { _recordsStartDate = value; NotifyOfPropertyChange(() => RecordsStartDate); } }
        public DateTime RecordsEndDate { get { return _recordsEndDate; } private set { _recordsEndDate = value; NotifyOfPropertyChange(() => RecordsEndDate); } }
        public IPAddress LastIP { get { return _lastIP; } private set { _lastIP = value; NotifyOfPropertyChange(() => LastIP); } }
        public int NumberOfRecordsAll { get { return _numberOfRecordsAll; } private set { _numberOfRecordsAll = value; NotifyOfPropertyChange(() => NumberOfRecordsAll); } }
        public int NumberOfRecordsLimited { get { return _numberOfRecordsLimited; } private set { _numberOfRecordsLimited = value; NotifyOfPropertyChange(() => NumberOfRecordsLimited); } }
        public List<ChartDataPointIntInt> ChartData_VehicleCountBySpeed { get { return _chartData_VehicleCountBySpeed; } private set { _chartData_VehicleCountBySpeed = value; NotifyOfPropertyChange(() => ChartData_VehicleCountBySpeed); } }
        /// <summary>
        /// When the settings are date limited, each read builds a new list of points whose Category
        /// lies inclusively between ActiveStartDate and ActiveEndDate; otherwise the stored list
        /// itself is returned.
        /// </summary>
        public List<ChartDataPointIntDate> ChartData_VehicleCountByTime { get { if (ChartSettings.IsDateLimited) { return _chartData_VehicleCountByTime.FindAll(x => (x.Category >= ChartSettings.ActiveStartDate && x.Category <= ChartSettings.ActiveEndDate)); } else { return _chartData_VehicleCountByTime; } } private set { _chartData_VehicleCountByTime = value; NotifyOfPropertyChange(() => ChartData_VehicleCountByTime); } }
        public List<ChartDataPointIntDate> ChartData_AverageSpeedByTime { get { if (ChartSettings.IsDateLimited) { return _chartData_AverageSpeedByTime.FindAll(x => (x.Category >= ChartSettings.ActiveStartDate && x.Category <= ChartSettings.ActiveEndDate)); } else { return _chartData_AverageSpeedByTime; } } private set { _chartData_AverageSpeedByTime = value; NotifyOfPropertyChange(() => ChartData_AverageSpeedByTime); } }
        public List<ChartDataPointIntDouble> ChartData_PercentileBySpeed { get { return _chartData_PercentileBySpeed; } private set { _chartData_PercentileBySpeed = value; NotifyOfPropertyChange(() => ChartData_PercentileBySpeed); } }
        public bool IsActive { get { return _isActive; } private set { _isActive = value; NotifyOfPropertyChange(() => IsActive); } }
        public bool IsActivating { get { return _isActivating; } private set { _isActivating = value; NotifyOfPropertyChange(() => IsActivating); } }
        #endregion

        #region Get
        /// <summary>
        /// Prepares the database, then loads every project asynchronously; lambda runs inside the
        /// retrieval callback only after AllProjects has been replaced.
        /// </summary>
        public static void RetrieveAllProjects(Action lambda) {
            Database.Prepare(() => {
                Database.RetrieveProjects((List<Project> projects) => {
                    AllProjects = new BindableCollection<Project>(projects);
                    // OrderBy(x => x) uses CompareTo, giving newest ModifiedDate first.
                    AllProjects = new BindableCollection<Project>(AllProjects.OrderBy(x => x));
                    lambda();
                });
            });
        }

        /// <summary>
        /// Serialized anew on each read, so it reflects the current property values; archive export
        /// writes this string into project.json.
        /// </summary>
        public string JSON { get { return JSONUtils.Project.SerializeFromProject(this); } }
        #endregion

        #region Activate
        /// <summary>
        /// Loads chart settings and record data for this project on a background task and makes it
        /// the active project; lambda runs at the end of that task, or synchronously when no
        /// activation is needed.
        /// </summary>
        public void Activate(bool forceActivation = false, Action lambda = null) {
            // An already active project is reloaded only when forced, as SaveRecords does after
            // new records are written; otherwise only lambda runs.
            if (!IsActive || forceActivation) {
                Stopwatch sw = Stopwatch.StartNew();
                Log.Info("Activating Project: {0}", GUID.ToString().ToUpper());
                IsActivating = true;
                Events.Manager.PublishOnUIThread(Events.Messages.ProjectIsActivating);
                // ChartSettings must be loaded before RetrieveRecordsData, because that method
                // reads ChartSettings.IsLimited to decide the limited count.
                Task.Factory.StartNew(() => {
                    ChartSettings = Database.RetrieveChartSettings(this);
                    RetrieveRecordsData();
                    // The previous active project is cleared before this one is flagged, so two
                    // projects are never both marked active by this path.
                    if (ActiveProject != null) {
                        ActiveProject.IsActive = false;
                    }
                    ActiveProject = this;
                    ActiveProject.IsActive = true;
                    Log.Info("Activation Milliseconds: {0}", sw.ElapsedMilliseconds);
                    Events.Manager.PublishOnUIThread(Events.Messages.ProjectHasActivated);
                    // IsActivating drops only after ProjectHasActivated is published and before
                    // lambda runs.
                    IsActivating = false;
                    if (lambda != null) {
                        lambda();
                    }
                });
            }
            else {
                if (lambda != null) {
                    lambda();
                }
            }
            // Runs on the calling thread right after the task is started, so it does not wait for
            // the background activation.
            DatabaseError.CheckForErrors();
        }
        /// <summary>
        /// Fetches all requested chart series and counts in one database call and assigns only the
        /// parts whose flag is true; the tuple items 1 to 6 map to the four charts, the total count
        /// and the limited count.
        /// </summary>
        private void RetrieveRecordsData(bool includeVCBS = true, bool includeVCBT = true, bool includeASBT = true, bool includePBS = true, bool includeCountAll = true) {
            var records = Database.RetrieveRecordsData(this, includeVCBS, includeVCBT, includeASBT, includePBS, includeCountAll);
            if (includeVCBS) {
                ChartData_VehicleCountBySpeed = records.Item1;
                ChartVCBSNeedsUpdate = false;
            }
            if (includeVCBT) {
                ChartData_VehicleCountByTime = records.Item2;
                ChartVCBTNeedsUpdate = false;
            }
            if (includeASBT) {
                ChartData_AverageSpeedByTime = records.Item3;
                ChartASBTNeedsUpdate = false;
            }
            if (includePBS) {
                ChartData_PercentileBySpeed = records.Item4;
                ChartPBSNeedsUpdate = false;
            }
            if (includeCountAll) {
                // When includeCountAll is false, as from UpdateChartData, NumberOfRecordsAll keeps
                // its value from the last full load.
                NumberOfRecordsAll = records.Item5;
                Log.Info("Count - All: {0}", NumberOfRecordsAll);
            }
            // The limited count is always reassigned: from the database when the settings limit
            // records, otherwise copied from NumberOfRecordsAll.
            if (ChartSettings.IsLimited) {
                NumberOfRecordsLimited = records.Item6;
                Log.Info("Count - Limited: {0}", NumberOfRecordsLimited);
            }
            else {
                NumberOfRecordsLimited = NumberOfRecordsAll;
            }
            DatabaseError.CheckForErrors();
        }

        /// <summary>
        /// Reloads only charts whose NeedsUpdate flag is set and publishes ChartDataHasUpdated
        /// through a one-shot timer; does nothing at all when the project is not active, in which
        /// case lambda is not called.
        /// </summary>
        public void UpdateChartData(Action lambda = null) {
            if (IsActive) { // Double Check
                // One-shot timer defaulting to 1 ms; it is started in every branch below so
                // ChartDataHasUpdated is always published off the current thread.
                var completionTimer = new Timer();
                completionTimer.Interval = 1;
                completionTimer.AutoReset = false;
                completionTimer.Elapsed += (obj, args) => {
                    Events.Manager.PublishOnUIThread(Events.Messages.ChartDataHasUpdated);
                };
                if (ChartVCBSNeedsUpdate || ChartVCBTNeedsUpdate || ChartASBTNeedsUpdate || ChartPBSNeedsUpdate) {
                    // Projects with more than 50000 records get the slow message, and their
                    // completion is delayed so the progress popup stays up for a minimum time.
                    Int32 recordCountSlow = 50000;
                    if (NumberOfRecordsAll > recordCountSlow) {
                        Events.Manager.PublishOnUIThread(Events.Messages.ChartDataIsUpdatingSlow);
                    }
                    else {
                        Events.Manager.PublishOnUIThread(Events.Messages.ChartDataIsUpdatingFast);
                    }
                    var sw = Stopwatch.StartNew();
                    Log.Info("Updating Chart Data");
                    Task.Factory.StartNew(() => {
                        // The current flags pick which charts to reload, and the total count is
                        // not refetched.
                        RetrieveRecordsData(ChartVCBSNeedsUpdate, ChartVCBTNeedsUpdate, ChartASBTNeedsUpdate, ChartPBSNeedsUpdate, false);
                        Log.Info("Updating Chart Data Milliseconds: {0}", sw.ElapsedMilliseconds);
                        if (NumberOfRecordsAll > recordCountSlow) {
                            // Delays completion until ArtificialDelayForPopup has passed since the
                            // start. Example: with a 2000 ms delay and 500 ms of work the timer
                            // waits 1500 ms; if the work took longer, Math.Max keeps it at 1 ms.
                            completionTimer.Interval = Math.Max(1L, Defines.ArtificialDelayForPopup - sw.ElapsedMilliseconds);
                        }
                        completionTimer.Start();
                        // lambda runs right after the timer starts, so in the slow case it can run
                        // before ChartDataHasUpdated is published.
                        if (lambda != null) {
                            lambda();
                        }
                    });
                }
                else {
                    // Nothing needs reloading, so completion is published almost at once and
                    // lambda runs on the calling thread.
                    completionTimer.Start();
                    if (lambda != null) {
                        lambda();
                    }
                }
            }
        }
        #endregion

        #region Update, Save, Delete
        /// <summary>
        /// Stamps the current UTC time on the active project and persists it; other projects are
        /// left untouched.
        /// </summary>
        public void UpdateModificationDate() {
            if (IsActive) {
                ModifiedDate = DateTime.Now.ToUniversalTime();
                Database.UpdateProject(this);
                // After the new stamp this project sorts first, so the list is only rebuilt when
                // it is not already at index 0.
                if (this != AllProjects[0]) {
                    AllProjects = new BindableCollection<Project>(AllProjects.OrderBy(x => x));
                    Events.Manager.PublishOnUIThread(Events.Messages.SaveProjectFinished);
                }
                DatabaseError.CheckForErrors();
            }
        }
        /// <summary>
        /// Applies edited details to the active project, widens its bounds with the imported
        /// records, resets chart settings to the full range, then hands off to SaveRecords; ignored
        /// when the project is not active.
        /// </summary>
        public void Save(string title, string location, Defines.CompassPosition position, string notation) {
            if (IsActive) {
                ModifiedDate = DateTime.Now.ToUniversalTime();
                Title = title;
                Location = location;
                Position = position;
                Notation = notation;
                if (Classifier.LastIP.ToString() != "0.0.0.0") {
                    LastIP = Classifier.LastIP;
                    Classifier.LastIP = IPAddress.Parse("0.0.0.0");
                }
                // Widens the stored bounds with each imported record; speeds are rounded to whole
                // numbers. Example: min 30 and a record at 28.6 gives a new min of 29.
                foreach (Record record in Record.ImportedRecords) {
                    if (record.ProjectSpeed < RecordsMinSpeed) {
                        RecordsMinSpeed = (int)Math.Round(record.ProjectSpeed);
                    }
                    if (record.ProjectSpeed > RecordsMaxSpeed) {
                        RecordsMaxSpeed = (int)Math.Round(record.ProjectSpeed);
                    }
                    if (record.Date < RecordsStartDate) {
                        RecordsStartDate = record.Date;
                    }
                    if (record.Date > RecordsEndDate) {
                        RecordsEndDate = record.Date;
                    }
                }
                // The chart's active ranges are reset to the full, possibly widened bounds before
                // the settings and project are written.
                ChartSettings.SetActiveMinSpeed(RecordsMinSpeed);
                ChartSettings.SetActiveMaxSpeed(RecordsMaxSpeed);
                ChartSettings.SetActiveStartDate(RecordsStartDate);
                ChartSettings.SetActiveEndDate(RecordsEndDate);
                ChartSettings.Update();
                Database.UpdateProject(this);
                // Called last because it may re-activate the project, which reloads chart settings
                // from the database.
                SaveRecords();
                DatabaseError.CheckForErrors();
            }
        }
        /// <summary>
        /// Merges Record.ImportedRecords into the stored records on a background task, then
        /// re-activates the project and publishes SaveProjectFinished; with nothing imported it
        /// just activates.
        /// </summary>
        private void SaveRecords() {
            // Accesses AllProjects[0], so the list must hold at least one project when this runs.
            if (this != AllProjects[0]) {
                AllProjects = new BindableCollection<Project>(AllProjects.OrderBy(x => x));
            }
            if (Record.ImportedRecords.Count > 0) {
                Task.Factory.StartNew(() => {
                    List<Record> currentProjectRecords = Database.RetrieveAllRecords(this);
                    // A project with no stored records adopts the measurement of the first
                    // imported record, taken in the set's enumeration order.
                    if (currentProjectRecords.Count == 0) {
                        Measurement = Record.ImportedRecords.First().Measurement;
                        Database.UpdateProject(this);
                    }
                    foreach (Record importedRecord in Record.ImportedRecords) {
                        // Converts each imported record's ProjectSpeed to the project's
                        // measurement before the bounds are widened with it.
                        importedRecord.UpdateProjectSpeed(Measurement);
                        if (importedRecord.ProjectSpeed < RecordsMinSpeed) {
                            RecordsMinSpeed = (int)Math.Round(importedRecord.ProjectSpeed);
                        }
                        if (importedRecord.ProjectSpeed > RecordsMaxSpeed) {
                            RecordsMaxSpeed = (int)Math.Round(importedRecord.ProjectSpeed);
                        }
                    }
                    // Limit Records if Needed
                    List<Record> recordsToSave = new List<Record>(new HashSet<Record>(currentProjectRecords).Union(Record.ImportedRecords));
                    // The set union drops records equal to stored ones, so an unchanged count
                    // means every imported record was a duplicate. Example: 10 stored and 5
                    // imported, 2 of them duplicates, gives 13 and a write.
                    if (currentProjectRecords.Count != recordsToSave.Count) { // There was some new data
                        // Over the limit, records are sorted by Date and the latest are dropped,
                        // keeping the earliest MaxTrafficRecordsPerProject.
                        if (recordsToSave.Count > Defines.MaxTrafficRecordsPerProject) {
                            recordsToSave.Sort((x, y) => x.Date.CompareTo(y.Date));
                            recordsToSave.RemoveRange(Defines.MaxTrafficRecordsPerProject, (recordsToSave.Count - Defines.MaxTrafficRecordsPerProject));
                        }
                        // The whole merged list is handed to the database, and forced activation
                        // then reloads every chart from it.
                        Database.CreateRecords(this, recordsToSave);
                        Activate(true, () => {
                            Events.Manager.PublishOnUIThread(Events.Messages.SaveProjectFinished);
                        });
                    }
                    else {
                        // Without new data activation is not forced, so an already active project
                        // just runs the callback immediately.
                        Activate(false, () => {
                            Events.Manager.PublishOnUIThread(Events.Messages.SaveProjectFinished);
                        });
                    }
                    // The shared import set is emptied for the next import; Activate's own task
                    // may still be running at this point.
                    Record.ImportedRecords = new HashSet<Record>();
                    DatabaseError.CheckForErrors();
                });
            }
            else {
                Activate(false, () => {
                    Events.Manager.PublishOnUIThread(Events.Messages.SaveProjectFinished);
                });
            }
        }
        /// <summary>
        /// Removes the active project from the list and the database; a project that is not active
        /// is left alone, and ActiveProject is not changed here.
        /// </summary>
        public void Delete() {
            if (IsActive) {
                AllProjects.Remove(this);
                Database.DeleteProject(this);
                DatabaseError.CheckForErrors();
            }
        }
        #endregion

        #region Export
        /// <summary>
        /// Writes a zip archive holding project.json and, when the project has records,
        /// records.wtrb made of each record's bytes written back to back; the work runs on a
        /// background task after the user picks a file.
        /// </summary>
        public void ExportProjectArchive() {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.InitialDirectory = FileUtils.LastDirectory;
            saveDialog.AddExtension = true;
            saveDialog.DefaultExt = "wtap";
            saveDialog.Filter = "Project Archive File (*.wtap)|*.wtap";
            saveDialog.CheckPathExists = true;
            saveDialog.OverwritePrompt = true;
            saveDialog.Title = "Export Project Archive";
            if (saveDialog.ShowDialog() == true) {
                FileUtils.LastDirectory = Path.GetDirectoryName(saveDialog.FileName);
                Task.Factory.StartNew(() => {
                    Stopwatch sw = Stopwatch.StartNew();
                    // One-shot timer that publishes ExportProjectArchiveComplete; on error paths
                    // it is never started and an error message is published instead.
                    var completionTimer = new Timer();
                    completionTimer.Interval = 1;
                    completionTimer.AutoReset = false;
                    completionTimer.Elapsed += (obj, args) => {
                        Events.Manager.PublishOnUIThread(Events.Messages.ExportProjectArchiveComplete);
                    };
                    // Path.GetTempFileName creates an empty file, so the record bytes are written
                    // into a fresh file and it is deleted at the end whatever the outcome.
                    String tempWTRBFile = Path.GetTempFileName();
                    Boolean success = true;
                    Boolean hasRecordsToPackage = false;
                    // Uses the count cached at the last activation to decide whether to query
                    // records at all; records.wtrb is added only if the query actually returned
                    // some.
                    if (NumberOfRecordsAll > 0) {
                        Events.Manager.PublishOnUIThread(Events.Messages.ExportProjectArchiveWithRecordsStart);
                        sw.Restart();
                        List<Record> records = Database.RetrieveAllRecords(this);
                        DatabaseError.CheckForErrors();
                        if (records.Count > 0) {
                            hasRecordsToPackage = true;
                            try {
                                using (FileStream wtrbStream = File.OpenWrite(tempWTRBFile)) {
                                    foreach (Record record in records) {
                                        Byte[] recordBytes = record.Bytes;
                                        wtrbStream.Write(recordBytes, 0, recordBytes.Length);
                                    }
                                    wtrbStream.Close();
                                }
                            }
                            catch (Exception ex) {
                                Log.Error("System Exception During WTRB Preparation for Project Archive: {0}", ex);
                                Events.Manager.PublishOnUIThread(Events.Messages.ExportProjectArchiveError); // Triggers Close of Modal
                                success = false;
                            }
                        }
                    }
                    if (success) {
                        // The existing file is deleted first because ZipFile.Open in Create mode
                        // refuses to open a path that already exists; the save dialog has already
                        // asked to overwrite.
                        if (!FileUtils.Delete(saveDialog.FileName)) {
                            Log.Error("Unable to overwrite existing Project Archive file at: {0}", saveDialog.FileName);
                            Events.Manager.PublishOnUIThread(Events.Messages.ExportProjectArchiveError); // Triggers Close of Modal
                        }
                        else {
                            try {
                                using (ZipArchive archive = ZipFile.Open(saveDialog.FileName, ZipArchiveMode.Create)) {
                                    var entryProject = archive.CreateEntry("project.json", CompressionLevel.Optimal);
                                    using (Stream entryStream = entryProject.Open()) {
                                        // Encoding.ASCII replaces any character outside ASCII with
                                        // '?', so the JSON is written in that form.
                                        Byte[] buffer = Encoding.ASCII.GetBytes(JSON);
                                        entryStream.Write(buffer, 0, buffer.Length);
                                    }
                                    if (hasRecordsToPackage) {
                                        archive.CreateEntryFromFile(tempWTRBFile, "records.wtrb", CompressionLevel.Optimal);
                                    }
                                }
                                // The minimum popup delay only applies when records were exported;
                                // otherwise completion fires after 1 ms.
                                if (NumberOfRecordsAll > 0) {
                                    completionTimer.Interval = Math.Max(1L, Defines.ArtificialDelayForPopup - sw.ElapsedMilliseconds);
                                }
                                completionTimer.Start();
                            }
                            catch (Exception ex) {
                                Log.Error("System Exception During Project Archive: {0}", ex);
                                Events.Manager.PublishOnUIThread(Events.Messages.ExportProjectArchiveError); // Triggers Close of Modal
                            }
                        }
                    }
                    // Runs on success and on every error path, since the temp file was created
                    // before any work began.
                    FileUtils.Delete(tempWTRBFile);
                });
            }
        }
        /// <summary>
        /// Exports every record either as concatenated record bytes or as CSV with a header line;
        /// options filter only the CSV query, and the binary export always contains all records.
        /// </summary>
        public void ExportRawTrafficData(Tuple<Tuple<bool, DateTime, DateTime>, Tuple<bool, bool, bool>, Tuple<bool, bool>> options = null, Boolean AsBinary = false) {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.InitialDirectory = FileUtils.LastDirectory;
            saveDialog.AddExtension = true;
            saveDialog.CheckPathExists = true;
            saveDialog.OverwritePrompt = true;
            saveDialog.Title = "Export WTA Traffic Data";
            if (AsBinary) {
                saveDialog.DefaultExt = "wtrb";
                saveDialog.Filter = "WTA Traffic Data (*.wtrb)|*.wtrb";
            }
            else {
                saveDialog.DefaultExt = "csv";
                saveDialog.Filter = "WTA Traffic Data (*.csv)|*.csv";
            }
            if (saveDialog.ShowDialog() == true) {
                FileUtils.LastDirectory = Path.GetDirectoryName(saveDialog.FileName);
                Task.Factory.StartNew(() => {
                    Stopwatch sw = Stopwatch.StartNew();
                    var completionTimer = new Timer();
                    completionTimer.Interval = 1;
                    completionTimer.AutoReset = false;
                    completionTimer.Elapsed += (obj, args) => {
                        // The mini modal is closed before the finished message, on success only;
                        // the catch block closes it itself on failure.
                        Events.Manager.PublishOnUIThread(Events.Messages.CloseMiniModal);
                        Events.Manager.PublishOnUIThread(Events.Messages.ExportRawTrafficDataFinished);
                    };
                    var success = true;
                    try {
                        Events.Manager.PublishOnUIThread(Events.Messages.ExportRawTrafficDataStart);
                        if (AsBinary) {
                            // File.Create truncates any existing file before the record bytes are
                            // written.
                            using (FileStream file = File.Create(saveDialog.FileName)) {
                                foreach (Record record in Database.RetrieveAllRecords(this)) {
                                    Byte[] recordBytes = record.Bytes;
                                    file.Write(recordBytes, 0, recordBytes.Length);
                                }
                                file.Close();
                            }
                        }
                        else {
                            using (StreamWriter file = new StreamWriter(saveDialog.FileName)) {
                                file.WriteLine(Record.CSVColumns);
                                // Rows follow the single header line from Record.CSVColumns, one
                                // line per record returned for the options.
                                foreach (Record record in Database.RetrieveAllRecords(this, options)) {
                                    file.WriteLine(record.CSV);
                                }
                                file.Close();
                            }
                        }
                        DatabaseError.CheckForErrors();
                    }
                    catch (Exception ex) {
                        success = false;
                        Log.Error("Error Exporting Raw Traffic Data: \n{0}", ex);
                        Events.Manager.PublishOnUIThread(Events.Messages.CloseMiniModal);
                        Events.Manager.PublishOnUIThread(Events.Messages.ExportError);
                    }
                    if (success) {
                        // Keeps the progress popup visible for at least ArtificialDelayForPopup
                        // milliseconds from the start of the export.
                        completionTimer.Interval = Math.Max(1L, Defines.ArtificialDelayForPopup - sw.ElapsedMilliseconds);
                        completionTimer.Start();
                    }
                });
            }
        }
        #endregion

    #region Create_From_Database
    /// <summary>
    /// Builds a project from stored column values; the version is only checked and logged, never
    /// stored, and a project is returned whatever its value.
    /// </summary>
    public static Project CreateFromDatabase(Guid _guid,
                                            Int32 _version,
                                            DateTime _createdDate,
                                            DateTime _modifiedDate,
                                            String _title,
                                            String _location,
                                            Defines.CompassPosition _position,
                                            String _notation,
                                            Defines.Measurement _measurement,
                                            Double _recordsMinSpeed,
                                            Double _recordsMaxSpeed,
                                            DateTime _recordsStartDate,
                                            DateTime _recordsEndDate,
                                            IPAddress _lastIP) {
            if (_version < CurrentVersion) { // Need Database Update
                Log.Info("Project Version Is Older Than Current Version - Need Schema Update");
            }
            else if (_version > CurrentVersion) { // Database Parsing Error Was Probably Caught
                Log.Error("Project Version Is Newer Than Current Version - Will Attempt");
                // The update notice is queued to be published when the process finishes rather
                // than at once.
                Events.AddEventForProcessFinish(() => {
                    Events.Manager.PublishOnUIThread(Events.Messages.WTAUpdateAvailable);
                });
            }
            return new Project(_guid, _createdDate, _modifiedDate, _title, _location, _position, _notation, _measurement, _recordsMinSpeed, _recordsMaxSpeed, _recordsStartDate, _recordsEndDate, _lastIP);
        }
        #endregion

        #region Create
        /// <summary>
        /// Creates a project from form values and any imported records, adds it to the list and
        /// database, then saves the records through SaveRecords, which also activates it.
        /// </summary>
        public static void CreateAndAddToDatabase(String _title, String _location, Defines.CompassPosition _position, String _notation) {
            Guid _guid = Guid.NewGuid();
            DateTime _createdDate = DateTime.Now.ToUniversalTime();
            DateTime _modifiedDate = _createdDate;
            // Bounds start inverted (start at the maximum date, min speed very high, max speed 0)
            // so the first record replaces each one; with no imported records they stay at these
            // starting values.
            DateTime _recordsStartDate = Date.MaxSafeValue;
            DateTime _recordsEndDate = Date.MinSafeValue;
            Int32 _recordsMinSpeed = 99999999;
            Int32 _recordsMaxSpeed = 0;
            IPAddress _lastIP = Classifier.LastIP;
            Defines.Measurement _measurement = Defines.Measurement.MPH;
            if (Record.ImportedRecords.Count > 0) {
                _measurement = Record.ImportedRecords.First().Measurement;
                foreach (Record record in Record.ImportedRecords) {
                    if (record.ProjectSpeed < _recordsMinSpeed) {
                        _recordsMinSpeed = (int)Math.Round(record.ProjectSpeed);
                    }
                    if (record.ProjectSpeed > _recordsMaxSpeed) {
                        _recordsMaxSpeed = (int)Math.Round(record.ProjectSpeed);
                    }
                    if (record.Date < _recordsStartDate) {
                        _recordsStartDate = record.Date;
                    }
                    if (record.Date > _recordsEndDate) {
                        _recordsEndDate = record.Date;
                    }
                }
            }
            Project project = new Project(_guid, _createdDate, _modifiedDate, _title, _location, _position, _notation, _measurement, _recordsMinSpeed, _recordsMaxSpeed, _recordsStartDate, _recordsEndDate, _lastIP);
            // Added to the list before SaveRecords runs, since SaveRecords reads AllProjects[0]
            // and resorts the list.
            AllProjects.Add(project);
            Database.CreateProject(project);
            project.SaveRecords();
        }
        #endregion

        #region Create_From_Archive_And_Add_To_Database
        /// <summary>
        /// Imports a .wtap archive chosen by the user as a new project: extracts the JSON and
        /// record files to temp files, parses the JSON, then builds the project once records are
        /// processed; each failure publishes an error, deletes both temp files and returns.
        /// </summary>
        public static void CreateFromArchiveAndAddToDatabase() {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.InitialDirectory = FileUtils.LastDirectory;
            openDialog.Filter = "Project Archive Files (*.wtap)|*.wtap";
            openDialog.Title = "Import Project Archive";
            openDialog.Multiselect = false;
            if (openDialog.ShowDialog() == true) {
                FileUtils.LastDirectory = Path.GetDirectoryName(openDialog.FileName);
                if (!File.Exists(openDialog.FileName)) {
                    Log.Error("Project Archive Does Not Exist");
                    Events.Manager.PublishOnUIThread(Events.Messages.ImportProjectArchiveError_NotExist);
                    return;
                }
                // Both temp files exist from this point, which is why every exit path below
                // deletes them.
                String tempJSONFile = Path.GetTempFileName();
                String tempWTRBFile = Path.GetTempFileName();
                Boolean extractedJSON = false;
                Boolean extractedWTRB = false;
                Boolean didFail = false;
                Boolean possiblePOSIXEpochBug = false;
                try {
                    try {
                        // Sets possiblePOSIXEpochBug when the archive file was created after a
                        // fixed cutoff; if the creation time cannot be read it is only logged and
                        // the flag stays false.
                        if (Date.Seconds.FromDate(File.GetCreationTime(openDialog.FileName)) > Date.Seconds.FromDate(new DateTime(2016, 3, 13, 1, 59, 59))) {
                            possiblePOSIXEpochBug = true;
                        }
                    }
                    catch {
                        Log.Error("Couldn't get creation date of Project Archive File");
                    }
                    using (ZipArchive archive = ZipFile.OpenRead(openDialog.FileName)) {
                        foreach (ZipArchiveEntry entry in archive.Entries) {
                            // Entries are matched by extension anywhere in the archive; if several
                            // match, each later one overwrites the same temp file.
                            if (entry.FullName.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) {
                                entry.ExtractToFile(tempJSONFile, true);
                                extractedJSON = true;
                                Log.Info("Extracted JSON File: {0}", tempJSONFile);
                            }
                            else if (entry.FullName.EndsWith(".wtrb", StringComparison.OrdinalIgnoreCase)) {
                                entry.ExtractToFile(tempWTRBFile, true);
                                extractedWTRB = true;
                                Log.Info("Extracted WTRB File: {0}", tempWTRBFile);
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    didFail = true;
                    Log.Error("System Exception During Project Archive Decompression: {0}", ex);
                    Events.Manager.PublishOnUIThread(Events.Messages.ImportProjectArchiveError_NotExist);
                }
                // The temp file exists even when nothing was extracted, so the extractedJSON flag
                // is what detects a missing project.json.
                if (didFail || !extractedJSON || !File.Exists(tempJSONFile)) {
                    Log.Error("Unable To Extract JSON From Project Archive");
                    Events.Manager.PublishOnUIThread(Events.Messages.ImportProjectArchiveError_InvalidArchive);
                    FileUtils.Delete(tempJSONFile);
                    FileUtils.Delete(tempWTRBFile);
                    return;
                }
                JSONUtils.Project JSONProject = new JSONUtils.Project();
                try {
                    // A parse failure sets didFail and publishes the invalid-archive message; the
                    // cleanup just below then returns.
                    JSONProject = JSONUtils.Project.Deserialize(File.ReadAllText(tempJSONFile));
                }
                catch (Exception ex) {
                    didFail = true;
                    Log.Error("JSON Exception During Deserialization of Project Archive: {0}", ex);
                    Events.Manager.PublishOnUIThread(Events.Messages.ImportProjectArchiveError_InvalidArchive);
                }
                if (didFail) {
                    FileUtils.Delete(tempJSONFile);
                    FileUtils.Delete(tempWTRBFile);
                    return;
                }
                // Runs either as the callback of Record.ProcessRecordsFromFile when a record file
                // was extracted, or directly otherwise; it reads Record.ImportedRecords for the
                // measurement and bounds.
                Action finishProjectCreation = () => {
                    if (JSONProject.version > CurrentArchiveVersion) {
                        Events.AddEventForProcessFinish(() => {
                            Events.Manager.PublishOnUIThread(Events.Messages.WTAUpdateAvailable);
                        });
                    }
                    Guid _guid = Guid.NewGuid();
                    // Out-of-range position values from the JSON fall back to North; valid indices
                    // cast straight to the enum.
                    Defines.CompassPosition _position = (JSONProject.position >= 0 && JSONProject.position < Defines.CompassPositionNames.Count) ? (Defines.CompassPosition)JSONProject.position : Defines.CompassPosition.North;
                    Defines.Measurement _measurement = Defines.Measurement.MPH;
                    DateTime _recordsStartDate = Date.MaxSafeValue;
                    DateTime _recordsEndDate = Date.MinSafeValue;
                    Int32 _recordsMinSpeed = 99999999;
                    Int32 _recordsMaxSpeed = 0;
                    IPAddress _lastIP;
                    // An address that does not parse falls back to 0.0.0.0.
                    if (!IPAddress.TryParse(JSONProject.lastIP, out _lastIP)) {
                        _lastIP = IPAddress.Parse("0.0.0.0");
                    }
                    // Only for version 1 archives with the flag set, the stored creation time and
                    // active date range move forward by 3600 seconds.
                    if (possiblePOSIXEpochBug && JSONProject.version == 1) {
                        JSONProject.createdDate += 3600;
                        JSONProject.chartSettings.activeStartDate += 3600;
                        JSONProject.chartSettings.activeEndDate += 3600;
                        Log.Info("Fixing POSIX Epoch -3600 Seconds Bug");
                    }
                    if (Record.ImportedRecords.Count > 0) {
                        _measurement = Record.ImportedRecords.First().Measurement;
                        foreach (Record record in Record.ImportedRecords) {
                            if (possiblePOSIXEpochBug && JSONProject.version == 1) {
                                // The same one-hour shift is applied to each record date before
                                // the date bounds are taken, so bounds and chart range agree.
                                record.Date = record.Date.AddSeconds(3600);
                            }
                            if (record.ProjectSpeed < _recordsMinSpeed) {
                                _recordsMinSpeed = (int)Math.Round(record.ProjectSpeed);
                            }
                            if (record.ProjectSpeed > _recordsMaxSpeed) {
                                _recordsMaxSpeed = (int)Math.Round(record.ProjectSpeed);
                            }
                            if (record.Date < _recordsStartDate) {
                                _recordsStartDate = record.Date;
                            }
                            if (record.Date > _recordsEndDate) {
                                _recordsEndDate = record.Date;
                            }
                        }
                    }
                    // The import always gets a new GUID and a modified time of now, while the
                    // creation time comes from the JSON seconds value.
                    Project project = new Project(
                        _guid,
                        Date.UTCFromSeconds(JSONProject.createdDate),
                        DateTime.Now.ToUniversalTime(),
                        JSONProject.title,
                        JSONProject.location,
                        _position,
                        JSONProject.notation,
                        _measurement,
                        _recordsMinSpeed,
                        _recordsMaxSpeed,
                        _recordsStartDate,
                        _recordsEndDate,
                        _lastIP
                    );

                    AllProjects.Add(project);
                    Database.CreateProject(project);
                    // The project row must exist before its chart settings can be retrieved; they
                    // are then overwritten with the archive's settings before SaveRecords
                    // activates the project.
                    project.ChartSettings = Database.RetrieveChartSettings(project);
                    project.ChartSettings.UpdateFromJSON(JSONProject.chartSettings);
                    project.SaveRecords();
                    // Temp files are removed only after SaveRecords has started, since record
                    // processing has already read the record file.
                    FileUtils.Delete(tempJSONFile);
                    FileUtils.Delete(tempWTRBFile);
                    // The primary modal is closed here, while SaveRecords may still be saving and
                    // activating in the background.
                    Events.Manager.PublishOnUIThread(Events.Messages.ClosePrimaryModal);
                    DatabaseError.CheckForErrors();
                };
                if (extractedWTRB && File.Exists(tempWTRBFile)) {
                    // finishProjectCreation is passed as the completion callback, so project
                    // creation waits for the record file to be processed.
                    Record.ProcessRecordsFromFile(tempWTRBFile, false, true, finishProjectCreation);
                }
                else {
                    finishProjectCreation();
                }
            }
        }
        #endregion
    }
}
