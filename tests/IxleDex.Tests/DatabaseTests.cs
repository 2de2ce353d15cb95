using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using Xunit;
using Record = IxleDex.Model.Record;

namespace IxleDex.Tests
{
    // Database through Project, as the program joins it; each test keeps its store in a folder of its own
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The numbers used as direction and vehicle in the bytes Import writes; Day2 and Day3 are
        /// 24 and 48 hours, in minutes, after Day1.
        /// </summary>
        private const int A = 0, D = 1, Car = 0, Truck = 1, Moto = 2;
        private const int Day2 = 1440, Day3 = 2880;
        /// <summary>
        /// UTC, because Import writes the times as UTC seconds.
        /// </summary>
        private static readonly DateTime Day1 = new DateTime(2015, 4, 21, 0, 0, 0, DateTimeKind.Utc);
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        // Minutes after Day1, speed (MPH), direction, vehicle
        private static readonly int[][] Survey =
        {
            new[] { 600, 30, A, Car },
            new[] { 602, 30, D, Car },
            new[] { 608, 40, A, Truck },
            new[] { 607, 20, A, Car },
            new[] { 609, 35, A, Moto },
            new[] { 612, 48, A, Car },
            new[] { 614, 50, D, Moto },
            new[] { 616, 30, A, Car },
            new[] { Day2 + 540, 40, D, Car },
            new[] { Day2 + 560, 30, A, Truck }
        };

        /// <summary>
        /// xUnit builds the class anew for each test, so each test gets its own folder.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "IxleDexDatabaseTests-" + Guid.NewGuid());
        /// <summary>
        /// Read before the constructor replaces it, so Dispose can restore it.
        /// </summary>
        private readonly string savedDirectory = Database.DatabaseDirectory;
        private readonly MessageRecorder recorder = new MessageRecorder();

        /// <summary>
        /// Database.DatabaseDirectory, the imported records and the active project are static and
        /// carry over from earlier tests, so they are reset before the projects are loaded.
        /// </summary>
        public DatabaseTests()
        {
            Database.DatabaseDirectory = Path.Combine(directory, "Database");
            Record.ImportedRecords = new HashSet<Record>();
            Project.ActiveProject = null;
            Events.Manager.Subscribe(recorder);
            Project.RetrieveAllProjects(() => { });
        }

        public void Dispose()
        {
            Events.Manager.Unsubscribe(recorder);
            Database.DatabaseDirectory = savedDirectory;
            // Removes the folder together with the store in it.
            Directory.Delete(directory, true);
        }

        [Fact]
        public void CreateAndAddToDatabase_StoresRecordsActivatesAndFillsTheChartData()
        {
            Project project = CreateProject(Survey);

            Assert.Same(project, Project.AllProjects.Single());
            Assert.True(project.IsActive);
            Assert.Equal(10, Database.RetrieveAllRecords(project).Count);
            Assert.Equal(10, project.NumberOfRecordsAll);
            Assert.Equal(10, project.NumberOfRecordsLimited);
            // The distinct speeds, lowest first; 30 occurs at minutes 600, 602, 616 and Day2+560.
            Assert.Equal(new[] { 20, 30, 35, 40, 48, 50 }, project.ChartData_VehicleCountBySpeed.Select(x => x.Category));
            Assert.Equal(4, project.ChartData_VehicleCountBySpeed.Single(x => x.Category == 30).Value);
            // Five-minute groups: 10:00 (2), 10:05 (3), 10:10 (2), 10:15 (1), day 2 09:00 (1) and 09:20 (1)
            Assert.Equal(new[] { 2, 3, 2, 1, 1, 1 }, project.ChartData_VehicleCountByTime.Select(x => x.Value));
            Assert.Equal(Day1.AddHours(10), project.ChartData_VehicleCountByTime[0].Category);
            Assert.Equal(Day1.AddDays(1).AddMinutes(560), project.ChartData_VehicleCountByTime[5].Category);
            // 10:05 holds 20, 40 and 35, an average of 31.67 that shows as 32; 10:10 holds 48 and
            // 50, giving 49.
            Assert.Equal(new[] { 30, 32, 49, 30, 40, 30 }, project.ChartData_AverageSpeedByTime.Select(x => x.Value));
            Assert.Equal(Enumerable.Range(1, 100), project.ChartData_PercentileBySpeed.Select(x => x.Value));
            // Sorted speeds are 20,30,30,30,30,35,40,40,48,50. Percentile p takes the
            // ceil(p*10/100)th of them: 51 gives the 6th (35), 85 the 9th (48).
            Assert.Equal(20, Percentile(project, 10));
            Assert.Equal(30, Percentile(project, 50));
            Assert.Equal(35, Percentile(project, 51));
            Assert.Equal(48, Percentile(project, 85));
            Assert.Equal(50, Percentile(project, 100));
        }

        [Fact]
        public void CreateAndAddToDatabase_OneRecordIsBothTheLowestAndTheHighest()
        {
            // params wraps the single int[] into one record.
            Project project = CreateProject(Survey[5]);

            Assert.Equal(
                new object[] { 48.0, 48.0, Day1.AddMinutes(612), Day1.AddMinutes(612) },
                new object[] { project.RecordsMinSpeed, project.RecordsMaxSpeed, project.RecordsStartDate, project.RecordsEndDate });
        }

        [Fact]
        public void ChartSettings_LimitTheChartDataAndTheCount()
        {
            Project project = CreateProject(Survey);
            ChartSettingsClass settings = project.ChartSettings;
            settings.SetActiveMinSpeed(25);
            settings.SetActiveMaxSpeed(45);
            settings.SetActiveEndDate(Day1);
            settings.IncludeDirectionDepart = false;
            settings.IncludeVehicleMotorcycle = false;
            settings.ActiveTimeGroup = ChartSettingsClass.TimeGroup.Minutes15;
            // Every chart is marked, so UpdateChartData rebuilds all four.
            project.ChartVCBSNeedsUpdate = project.ChartVCBTNeedsUpdate = project.ChartASBTNeedsUpdate = project.ChartPBSNeedsUpdate = true;
            settings.Update();
            project.UpdateChartData();
            // The chart data is ready only once this message arrives.
            Assert.True(recorder.WaitFor(Events.Messages.ChartDataHasUpdated));

            // Left: 10:00 (30), 10:08 (40) and 10:16 (30) of day 1; day 2's 09:20 (30) is out of the date range
            Assert.Equal(10, project.NumberOfRecordsAll);
            Assert.Equal(3, project.NumberOfRecordsLimited);
            Assert.Equal(new[] { "30:2", "40:1" }, project.ChartData_VehicleCountBySpeed.Select(x => x.Category + ":" + x.Value));
            Assert.Equal(new[] { Day1.AddHours(10), Day1.AddMinutes(615) }, project.ChartData_VehicleCountByTime.Select(x => x.Category));
            Assert.Equal(new[] { 2, 1 }, project.ChartData_VehicleCountByTime.Select(x => x.Value));
            // 15-minute groups: 10:00 holds 30 and 40 (average 35), and 10:15 holds 30.
            Assert.Equal(new[] { 35, 30 }, project.ChartData_AverageSpeedByTime.Select(x => x.Value));
            // Of 30,30,40, percentile 66 takes the ceil(1.98) = 2nd and percentile 85 the
            // ceil(2.55) = 3rd.
            Assert.Equal(30, Percentile(project, 66));
            Assert.Equal(40, Percentile(project, 85));
        }

        [Fact]
        public void Save_MergesImportedRecordsWithoutDuplicates()
        {
            Project project = CreateProject(Survey);
            // Three of these are already stored and two are new: 10 + 2 = 12.
            Import(Survey[0], Survey[1], Survey[9], new[] { Day2 + 600, 45, A, Car }, new[] { Day3 + 60, 25, D, Truck });

            // Saving with the project's own fields unchanged still merges the imported records.
            project.Save(project.Title, project.Location, project.Position, project.Notation);
            Assert.True(recorder.WaitFor(Events.Messages.SaveProjectFinished));

            List<Record> records = Database.RetrieveAllRecords(project);
            Assert.Equal(12, records.Count);
            // The set counts 12 too, so no record is stored twice.
            Assert.Equal(12, new HashSet<Record>(records).Count);
            Assert.Equal(12, project.NumberOfRecordsAll);
        }

        [Fact]
        public void RetrieveAllRecords_WithExportOptions_ReturnsOnlyTheRecordsInside()
        {
            Project project = CreateProject(Survey);

            // Tuples: (date-range flag, start, end), (car, truck, motorcycle), (approach, depart).
            // Minutes 605 to 615 keep 607, 609 and 612; 608 is a truck and 614 departs.
            var dated = Tuple.Create(Tuple.Create(true, Day1.AddMinutes(605), Day1.AddMinutes(615)), Tuple.Create(true, false, true), Tuple.Create(true, false));
            Assert.Equal(new[] { 20, 35, 48 }, Database.RetrieveAllRecords(project, dated).Select(x => x.Speed).OrderBy(x => x));

            // The date range counts only when its flag is set
            var undated = Tuple.Create(Tuple.Create(false, Day1.AddMinutes(605), Day1.AddMinutes(615)), Tuple.Create(true, true, true), Tuple.Create(false, true));
            // Depart only, across all dates: 602 (30), Day2+540 (40) and 614 (50).
            Assert.Equal(new[] { 30, 40, 50 }, Database.RetrieveAllRecords(project, undated).Select(x => x.Speed).OrderBy(x => x));
        }

        [Fact]
        public void ArchiveJson_CarriesEveryChartSetting()
        {
            Project source = CreateProject();
            ChartSettingsClass settings = source.ChartSettings;
            settings.SetActiveMinSpeed(21);
            settings.SetActiveMaxSpeed(44);
            settings.SetActiveStartDate(Day1);
            settings.SetActiveEndDate(Day1.AddDays(2));
            settings.SetPercentile(90);
            settings.SetSpeedLimit(35);
            settings.PercentileActive = false;
            settings.SpeedLimitActive = true;
            settings.ActiveTimeGroup = ChartSettingsClass.TimeGroup.Minutes30;
            settings.IncludeDirectionApproach = false;
            settings.IncludeVehicleCar = false;
            settings.IncludeVehicleTruck = false;
            settings.SetPanZoomForVehicleCountBySpeed(0.1, 0.9, 0.2, 0.8);
            settings.SetPanZoomForVehicleCountByTime(0.11, 0.91, 0.21, 0.81);
            settings.SetPanZoomForAverageSpeedByTime(0.12, 0.92, 0.22, 0.82);
            settings.SetPanZoomForPercentileBySpeed(0.13, 0.93);
            settings.Update();

            Project target = CreateProject();
            // The target's settings are read back from the store, so the check covers storing them
            // as well as the JSON.
            target.ChartSettings.UpdateFromJSON(JSONUtils.Project.Deserialize(source.JSON).chartSettings);

            AssertSameSettings(settings, Database.RetrieveChartSettings(target));
        }

        [Fact]
        public void Delete_RemovesTheProjectWithItsRecords()
        {
            Project kept = CreateProject();
            Project deleted = CreateProject(Survey);

            deleted.Delete();

            // Reloading reads the store again, so the check is not made against the projects still
            // in memory.
            Project.RetrieveAllProjects(() => { });
            Assert.Equal(new[] { kept.GUID }, Project.AllProjects.Select(x => x.GUID));
            Assert.Empty(Database.RetrieveAllRecords(deleted));
        }

        [Fact]
        public void ProjectsAndChartSettings_SurviveANewRetrieveAllProjects()
        {
            Project project = CreateProject(Survey);
            project.Save("Second Survey", "Elm Street", Defines.CompassPosition.South_West, "Wet road");
            Assert.True(recorder.WaitFor(Events.Messages.SaveProjectFinished));
            project.ChartSettings.SetActiveMinSpeed(25);
            project.ChartSettings.IncludeDirectionDepart = false;
            project.ChartSettings.ActiveTimeGroup = ChartSettingsClass.TimeGroup.Minutes60;
            project.ChartSettings.Update();

            Project.RetrieveAllProjects(() => { });
            Project stored = Project.AllProjects.Single();
            // A different instance, so every value below came from the store.
            Assert.NotSame(project, stored);
            Assert.Equal(
                new object[] { project.GUID, project.CreatedDate, project.ModifiedDate, "Second Survey", "Elm Street", Defines.CompassPosition.South_West, "Wet road", Defines.Measurement.MPH, 20.0, 50.0, Day1.AddMinutes(600), Day1.AddMinutes(Day2 + 560), project.LastIP },
                new object[] { stored.GUID, stored.CreatedDate, stored.ModifiedDate, stored.Title, stored.Location, stored.Position, stored.Notation, stored.Measurement, stored.RecordsMinSpeed, stored.RecordsMaxSpeed, stored.RecordsStartDate, stored.RecordsEndDate, stored.LastIP });
            ManualResetEventSlim activated = new ManualResetEventSlim();
            // The chart settings are compared only after activation has called back.
            stored.Activate(false, activated.Set);
            Assert.True(activated.Wait(Timeout));
            AssertSameSettings(project.ChartSettings, stored.ChartSettings);
        }

        [Fact]
        public void BrokenDatabaseFile_CheckForErrorsPublishesDatabaseError()
        {
            foreach (string file in Directory.GetFiles(Database.DatabaseDirectory))
            {
                // Overwrites every database file with 4096 'x's.
                File.WriteAllText(file, new string('x', 4096));
            }

            Project.RetrieveAllProjects(() => { });
            DatabaseError.CheckForErrors();
            // It runs twice, but the second WaitFor expects no second DatabaseError.
            DatabaseError.CheckForErrors();

            Assert.Empty(Project.AllProjects);
            // A zero timeout checks only what has already been received.
            Assert.True(recorder.WaitFor(Events.Messages.DatabaseError, TimeSpan.Zero));
            Assert.False(recorder.WaitFor(Events.Messages.DatabaseError, TimeSpan.Zero));
        }

        #region Helpers
        /// <summary>
        /// With no records, nothing is imported and the project starts empty.
        /// </summary>
        private Project CreateProject(params int[][] records)
        {
            Import(records);
            Project.CreateAndAddToDatabase("Survey", "Main Street", Defines.CompassPosition.North, "Notes");
            Assert.True(recorder.WaitFor(Events.Messages.SaveProjectFinished));
            // Project.SaveRecords empties the imported records once it has handed them on
            Assert.True(SpinWait.SpinUntil(() => Record.ImportedRecords.Count == 0, Timeout));
            return Project.ActiveProject;
        }

        // Writes the records to a binary records file (.wtrb, UTC) and imports it as an archive's records are
        private void Import(params int[][] records)
        {
            // No file is written, and ImportedRecords is left as it is.
            if (records.Length == 0)
            {
                return;
            }
            string file = Path.Combine(directory, Guid.NewGuid() + ".wtrb");
            using (FileStream stream = File.Create(file))
            {
                foreach (int[] record in records)
                {
                    uint seconds = (uint)Date.Seconds.FromDate(Day1.AddMinutes(record[0]));
                    // Eight bytes per record. The seconds go high byte first, and the speed fits
                    // one byte, so it stays under 256. The last byte holds the direction in bit 5
                    // and the vehicle from bit 6 (D and Moto give 32 | 128 = 160).
                    stream.Write(new byte[] { 128, (byte)(seconds >> 24), (byte)(seconds >> 16), (byte)(seconds >> 8), (byte)seconds, 128, (byte)record[1], (byte)(record[2] << 5 | record[3] << 6) }, 0, 8);
                }
            }
            ManualResetEventSlim imported = new ManualResetEventSlim();
            Record.ProcessRecordsFromFile(file, false, true, imported.Set);
            Assert.True(imported.Wait(Timeout));
            // This holds only when the records given are all different.
            Assert.Equal(records.Length, Record.ImportedRecords.Count);
        }

        private static double Percentile(Project project, int percentile)
        {
            // Single: every percentile value occurs exactly once; Category is the speed.
            return project.ChartData_PercentileBySpeed.Single(x => x.Value == percentile).Category;
        }

        private static void AssertSameSettings(ChartSettingsClass expected, ChartSettingsClass actual)
        {
            // ProjectID differs from project to project, so it is left out.
            foreach (var property in typeof(ChartSettingsClass).GetProperties().Where(x => x.Name != "ProjectID"))
            {
                // object.Equals compares boxed doubles, booleans and enums by value.
                Assert.True(Equals(property.GetValue(expected), property.GetValue(actual)), property.Name);
            }
        }
        #endregion
    }
}
