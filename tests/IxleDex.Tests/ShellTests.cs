/*
 * Drives MainViewModel without a window, the way a user would, and checks what its modals and
 * lists show after each step. Each test gets its own temporary database directory and its own
 * temporary CSV files. The static state the tests touch (Record.ImportedRecords,
 * Database.DatabaseDirectory and the Events.Manager subscriptions) is reset in the constructor or
 * Dispose. Start builds the shell, waits until its start has finished and only then subscribes the
 * recorder, so messages from the start are not recorded. Actions that publish a message clear the
 * recorder first and then wait for that message, so a message left over from an earlier step
 * cannot satisfy the wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using IxleDex.ViewModels;
using Xunit;
using Messages = IxleDex.Utilities.Events.Messages;
using Record = IxleDex.Model.Record;

namespace IxleDex.Tests
{
    // The shell driven headless as a user drives it: through its view models and the messages they publish
    public class ShellTests : IDisposable
    {
        private readonly MessageRecorder recorder = new MessageRecorder();
        /// <summary>
        /// This is read once, before any test redirects the database, so Dispose can put back the
        /// real directory.
        /// </summary>
        private static readonly string defaultDatabaseDirectory = Database.DatabaseDirectory;
        /// <summary>
        /// A fresh GUID for each test instance keeps one test's projects out of the next one's
        /// database.
        /// </summary>
        private readonly string databaseDirectory = Path.Combine(Path.GetTempPath(), "shell-db-" + Guid.NewGuid());
        /// <summary>
        /// These are the CSV files RecordsFile created, deleted in Dispose.
        /// </summary>
        private readonly List<string> files = new List<string>();
        private MainViewModel shell;

        public ShellTests()
        {
            // ImportedRecords is static, so records left over from another test would otherwise
            // show up in this test's counts.
            Record.ImportedRecords = new HashSet<Record>();
        }

        public void Dispose()
        {
            // Stop runs even when the test already called it, so a test that fails midway still
            // leaves no subscribed shell behind.
            Stop();
            Record.ImportedRecords = new HashSet<Record>();
            foreach (string file in files)
                File.Delete(file);
            Database.DatabaseDirectory = defaultDatabaseDirectory;
            if (Directory.Exists(databaseDirectory))
                Directory.Delete(databaseDirectory, true);
        }

        #region Helpers
        /// <summary>
        /// This polls every 20 ms for up to 30 seconds. The final Assert re-checks the condition,
        /// so one that turned true right at the deadline still passes.
        /// </summary>
        private static void WaitUntil(Func<bool> condition, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(20);
            Assert.True(condition(), what);
        }

        // Starts the program's shell and waits for the end of its start
        private void Start()
        {
            shell = new MainViewModel();
            // A non-null ProjectArea is the sign that the shell's start has completed.
            WaitUntil(() => shell.ProjectArea != null, "start did not finish");
            // With saved projects, the shell is not ready until AllProjects[0] is active and no
            // longer activating. StartWithProjectsActivatesTheNewest expects that entry to be the
            // last created. With no projects there is no activation to wait for.
            if (Project.AllProjects.Count > 0)
                WaitUntil(() => Project.ActiveProject == Project.AllProjects[0] && Project.ActiveProject.IsActive && !Project.ActiveProject.IsActivating, "newest project not activated");
            Events.Manager.Subscribe(recorder);
        }

        // Weak subscribers live until collected: keep a closed shell from answering later messages
        private void Stop()
        {
            Events.Manager.Unsubscribe(recorder);
            if (shell != null)
            {
                Events.Manager.Unsubscribe(shell);
                Events.Manager.Unsubscribe(shell.ProjectList);
                Events.Manager.Unsubscribe(shell.ProjectArea);
            }
        }

        private void StartWithEmptyDatabase()
        {
            // This must be set before Start, or the shell loads the real database instead of the
            // empty temporary one.
            Database.DatabaseDirectory = databaseDirectory;
            Start();
        }

        /// <summary>
        /// Version 0 files have no header and no offset column, so importing one asks for a time
        /// zone. Rows are one minute apart, the tenth second cycles 0–9 and the speed cycles 30–54.
        /// For example, i = 27 gives tenth second 7 and speed 32. With version0 and count 0 the
        /// file is empty.
        /// </summary>
        private string RecordsFile(bool version0, int count)
        {
            string path = Path.Combine(Path.GetTempPath(), "shell-" + Guid.NewGuid() + ".csv");
            var lines = new List<string>();
            if (!version0)
                lines.Add(Record.CSVColumns);
            for (int i = 0; i < count; i++)
            {
                // Offset byte 128 is a zero offset, as RecordTests asserts.
                var record = new Record(1, new DateTime(2020, 1, 2, 10, 0, 0).AddMinutes(i), 128, i % 10, Defines.Direction.Approach, 30 + i % 25, 30 + i % 25, Defines.Measurement.MPH, Defines.Vehicle.Car);
                lines.Add(version0 ? String.Format("{0:yyyy/MM/dd HH:mm:ss},{1},A,{2},M,C", record.Date, record.TenthSecond, record.Speed) : record.CSV);
            }
            File.WriteAllLines(path, lines);
            files.Add(path);
            return path;
        }

        // What AddTrafficDataControllerViewModel.LocalOpenFile does once the user picked the file
        private void ImportFile(string path, bool viaClassifier = false)
        {
            recorder.Clear();
            // A classifier import ends with ClassifierImportFinished rather than ImportFinished,
            // and the wait below follows that.
            Record.ProcessRecordsFromFile(path, viaClassifier, false, null);
            Assert.True(recorder.WaitFor(viaClassifier ? Messages.ClassifierImportFinished : Messages.ImportFinished));
        }

        private T Primary<T>() where T : Screen
        {
            // The primary modal wraps its content in a TemplateViewModel. Both type checks fail
            // the test if a different screen is showing.
            var template = Assert.IsType<TemplateViewModel>(shell.PrimaryModal);
            return Assert.IsType<T>(template.ModalContent);
        }

        // Add New Project > Create New Project > import a file > title > Save
        private Project CreateProject(string title)
        {
            // With an empty database, Add New Project is already open after start, so it is reused
            // instead of opened a second time.
            if (!(shell.PrimaryModal is TemplateViewModel))
                shell.ProjectList.AddNewProject();
            Primary<AddNewProjectViewModel>().CreateNewProject();
            var create = Primary<CreateNewProjectViewModel>();
            ImportFile(RecordsFile(false, 40));
            create.DisplayProjectTitle = title;
            recorder.Clear();
            create.SaveNewProject();
            Assert.True(recorder.WaitFor(Messages.SaveProjectFinished));
            // Saving makes the new project the active one, as
            // CreateNewProjectWithImportedRecordsSavesItActiveAndListed asserts.
            return Project.ActiveProject;
        }
        #endregion

        [Fact]
        public void StartWithEmptyDatabaseOpensAddNewProjectAndRunsQueuedActionsOnce()
        {
            int ran = 0;
            // The action is queued before the shell exists, and start must run it exactly once.
            Events.AddEventForProcessFinish(() => ran++);

            StartWithEmptyDatabase();

            Assert.NotNull(shell.TitleContent);
            Assert.Empty(shell.ProjectList.Projects);
            // Add New Project hides Cancel while no project exists. The delete test checks this
            // again after the last project is removed.
            Assert.False(Primary<AddNewProjectViewModel>().ShowCancelButton);
            Assert.Equal(1, ran);
            Assert.Null(shell.MiniModal);
        }

        [Fact]
        public void CreateNewProjectWithImportedRecordsSavesItActiveAndListed()
        {
            StartWithEmptyDatabase();
            int ran = 0;
            shell.ProjectList.AddNewProject();
            Primary<AddNewProjectViewModel>().CreateNewProject();
            var create = Primary<CreateNewProjectViewModel>();
            Assert.False(create.CanSaveNewProject);
            // A title of only whitespace still counts as missing.
            create.DisplayProjectTitle = "  \t ";
            Assert.False(create.CanSaveNewProject);

            ImportFile(RecordsFile(false, 40));
            Assert.Equal("40", create.ImportedRecordsCount);
            Assert.Null(shell.MiniModal);
            create.DisplayProjectTitle = "Main Street";
            Assert.True(create.CanSaveNewProject);
            // This action is queued just before saving and is expected to run once when the save
            // finishes.
            Events.AddEventForProcessFinish(() => ran++);
            recorder.Clear();
            create.SaveNewProject();
            Assert.True(recorder.WaitFor(Messages.SaveProjectFinished));

            Project saved = shell.ProjectList.Projects.Single(x => x.Title == "Main Street");
            Assert.Same(saved, Project.ActiveProject);
            Assert.True(saved.IsActive);
            Assert.Equal(40, saved.NumberOfRecordsAll);
            Assert.Equal("Main Street", shell.ProjectArea.DisplayProjectTitle);
            Assert.Null(shell.PrimaryModal);
            Assert.Null(shell.MiniModal);
            Assert.Null(shell.CautionModal);
            // A successful save empties the shared import set.
            Assert.Empty(Record.ImportedRecords);
            Assert.Equal(1, ran);
        }

        [Fact]
        public void StartWithProjectsActivatesTheNewest()
        {
            StartWithEmptyDatabase();
            CreateProject("Older");
            Project newest = CreateProject("Newer");
            // Unsubscribing the first shell keeps it from answering messages meant for the second
            // shell, which reads the same directory.
            Stop();

            Start();

            Assert.Equal("Newer", Project.ActiveProject.Title);
            Assert.Equal(newest.GUID, shell.ProjectList.SelectedProject.GUID);
            Assert.Null(shell.PrimaryModal);
            Assert.Null(shell.MiniModal);
        }

        [Fact]
        public void CancelWithImportedRecordsAsksBeforeDiscardingThem()
        {
            StartWithEmptyDatabase();
            CreateProject("Existing");

            // Nothing imported: Cancel closes at once
            shell.ProjectArea.EditProject();
            Primary<EditProjectViewModel>().Cancel();
            Assert.Null(shell.PrimaryModal);
            Assert.Null(shell.CautionModal);

            shell.ProjectList.AddNewProject();
            Primary<AddNewProjectViewModel>().CreateNewProject();
            var create = Primary<CreateNewProjectViewModel>();

            // Nothing imported: Cancel in Add Traffic Data closes that modal only
            create.AddTrafficData();
            ((AddTrafficDataControllerViewModel)create.SecondaryModal).Cancel();
            Assert.Null(shell.CautionModal);
            Assert.Null(create.SecondaryModal);
            Assert.Same(create, Primary<CreateNewProjectViewModel>());

            ImportFile(RecordsFile(false, 12));

            create.Cancel();
            // Discarding imported records asks first and offers two buttons: A discards and B goes
            // back.
            Assert.True(shell.CautionModal.ButtonAVisibility && shell.CautionModal.ButtonBVisibility);
            shell.CautionModal.ButtonB(); // Go Back
            Assert.Null(shell.CautionModal);
            Assert.Same(create, Primary<CreateNewProjectViewModel>());
            // Going back keeps all 12 imported records.
            Assert.Equal(12, Record.ImportedRecords.Count);

            create.Cancel();
            shell.CautionModal.ButtonA(); // Discard
            Assert.Null(shell.CautionModal);
            Assert.Null(shell.PrimaryModal);
            Assert.Empty(Record.ImportedRecords);
            // The count shown in the still-referenced create screen is reset to "0" as well.
            Assert.Equal("0", create.ImportedRecordsCount);
        }

        [Fact]
        public void DeleteAsksThenRemovesTheProjectAndReopensAddNewProjectWhenNoneIsLeft()
        {
            StartWithEmptyDatabase();
            Project first = CreateProject("First");
            Project second = CreateProject("Second");

            shell.ProjectArea.EditProject();
            Primary<EditProjectViewModel>().DeleteProject();
            // The caution message names the project about to be deleted.
            Assert.Contains("Second", shell.CautionModal.Message);
            shell.CautionModal.ButtonB(); // Keep
            Assert.Contains(second, Project.AllProjects);

            recorder.Clear();
            Primary<EditProjectViewModel>().DeleteProject();
            shell.CautionModal.ButtonA(); // Delete
            // Deleting the active project activates another one, so the test waits for
            // ProjectHasActivated before it checks the lists.
            Assert.True(recorder.WaitFor(Messages.ProjectHasActivated));
            Assert.DoesNotContain(second, Project.AllProjects);
            Assert.DoesNotContain(second, shell.ProjectList.Projects);
            Assert.Same(first, Project.ActiveProject);
            Assert.Null(shell.PrimaryModal);

            shell.ProjectArea.EditProject();
            Primary<EditProjectViewModel>().DeleteProject();
            shell.CautionModal.ButtonA();
            Assert.Empty(shell.ProjectList.Projects);
            // Removing the last project brings back Add New Project without a Cancel button.
            Assert.False(Primary<AddNewProjectViewModel>().ShowCancelButton);

            Stop();
            // Restarting on the same directory shows that the deletions were stored, not just
            // hidden.
            Start();
            Assert.Empty(Project.AllProjects);
        }

        [Fact]
        public void ShowHelpForTheSpeedRangeOpensTheHelpWithItsTitle()
        {
            StartWithEmptyDatabase();
            CreateProject("Help");
            // Tab 0 makes Adjust Chart Settings open on the General tab, which the next line
            // expects.
            UserSettings.Settings.LastChartSettingsTab = 0;
            shell.ProjectArea.AdjustChartSettings();
            var general = Assert.IsType<ChartSettingsGeneralViewModel>(Primary<ChartSettingsViewModel>().TabContent);

            general.ShowHelp("HelpSpeedRange");
            Assert.Equal("Speed Range", shell.HelpModal.TitleArea);
            general.HideHelp();
            Assert.Null(shell.HelpModal);

            // A help message with no help type opens nothing
            Events.Manager.PublishOnUIThread(Messages.OpenHelpModalChartSettingsDateTimeZeroRecords);
            Assert.Null(shell.HelpModal);
        }

        [Fact]
        public void Version0CsvAsksForTheTimeZoneInTheMiniModalAndImportsAfterSetTimeZone()
        {
            StartWithEmptyDatabase();
            string file = RecordsFile(true, 5);

            recorder.Clear();
            Record.ProcessRecordsFromFile(file);
            Assert.True(recorder.WaitFor(Messages.ImportRequestTimeZone));
            // Cancelling in the time-zone mini modal closes it and imports nothing.
            Assert.IsType<AddTrafficRequestTimeZoneViewModel>(shell.MiniModal).CancelImport();
            Assert.Null(shell.MiniModal);
            Assert.Empty(Record.ImportedRecords);

            recorder.Clear();
            Record.ProcessRecordsFromFile(file);
            Assert.True(recorder.WaitFor(Messages.ImportRequestTimeZone));
            var timeZone = Assert.IsType<AddTrafficRequestTimeZoneViewModel>(shell.MiniModal);
            timeZone.SelectedTimeZoneIdentifier = "America/New_York";
            timeZone.SetTimeZone();
            Assert.True(recorder.WaitFor(Messages.ImportFinished));

            Assert.Null(shell.MiniModal);
            Assert.Equal(5, Record.ImportedRecords.Count);
            // The records are dated 2 January, so New York gives −5:00 for every row.
            Assert.All(Record.ImportedRecords, x => Assert.Equal(TimeSpan.FromHours(-5), x.Offset));
        }

        [Fact]
        public void AnImportErrorShowsItsMessage()
        {
            StartWithEmptyDatabase();
            string file = RecordsFile(false, 3);

            // Opening the file with FileShare.None keeps the import from reading it, so it
            // publishes ImportError. The lock is held only until that message arrives.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                recorder.Clear();
                Record.ProcessRecordsFromFile(file);
                Assert.True(recorder.WaitFor(Messages.ImportError));
            }

            Assert.Equal("The traffic data could not be read from the file.", shell.CautionModal.Message);
            Assert.True(shell.CautionModal.ButtonCVisibility);
            Assert.Null(shell.MiniModal);
            shell.CautionModal.ButtonC();
            Assert.Null(shell.CautionModal);
        }

        [Fact]
        public void CollectorImportWithDataOffersToDeleteTheDataOnTheCollector()
        {
            StartWithEmptyDatabase();

            // An empty file imported through the classifier ends without asking to delete
            // collector data.
            ImportFile(RecordsFile(true, 0), true);
            Assert.Null(shell.CautionModal);

            // With records, the classifier import asks whether to delete the data on the
            // collector, in the caution modal.
            ImportFile(RecordsFile(false, 3), true);
            Assert.Equal("Delete Data On Collector?", shell.CautionModal.Title);
            Assert.Null(shell.MiniModal);
            shell.CautionModal.ButtonB(); // Keep: nothing is sent to a collector
            Assert.Null(shell.CautionModal);
            Assert.Equal(3, Record.ImportedRecords.Count);
        }
    }
}
