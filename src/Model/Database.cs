/*
 * Each public call passes its SQL work as a lambda to Run, which opens a new connection under the
 * shared Lock and closes it when the job ends. Prepare must create the file and schema before the
 * other calls can succeed. The comma-separated column constants drive three things: the SQL that
 * Insert and Update build, the @-parameter names from AddParameters, and the order of the value
 * arrays and reader ordinals, so they must change together. Chart data is filtered by speed,
 * direction and vehicle in SQL, then cut by date and grouped in memory.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Net;
using IxleDex.Utilities;

namespace IxleDex.Model
{
    // The projects, their chart settings and their records, kept in a SQL Server Compact database in the
    // user's local application data. Calls come from background tasks as well, so they run one at a time.
    // Errors are caught, logged and kept for DatabaseError.CheckForErrors.
    public static class Database
    {
        /// <summary>
        /// DatabaseFile and ConnectionString are recomputed from this field on every use, so
        /// changing it before Prepare moves every later job to the new location.
        /// </summary>
        public static string DatabaseDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IxleDex", "Database");

        /// <summary>
        /// Prepare takes this lock and then calls Run, which takes it again; C# locks are reentrant
        /// on the same thread, so the nesting does not deadlock.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// Indexed by (int)settings.ActiveTimeGroup, so enum values 0 to 3 map to 5, 15, 30 and 60
        /// minutes; any other value throws IndexOutOfRangeException in RetrieveRecordsData.
        /// </summary>
        private static readonly int[] TimeGroupMinutes = { 5, 15, 30, 60 };

        #region Tables
        /// <summary>
        /// Prepare runs these in this order inside one transaction. ChartSettings is keyed by
        /// ProjectID, which allows one row per project. Records has no key, only the ProjectID
        /// index that every record query filters on.
        /// </summary>
        private static readonly string[] CreateTables =
        {
            "CREATE TABLE Projects (ID uniqueidentifier NOT NULL PRIMARY KEY, Version int, CreatedDate datetime, ModifiedDate datetime, Title nvarchar(255), Location nvarchar(255), Position int, Notation ntext, Measurement int, RecordsMinSpeed float, RecordsMaxSpeed float, RecordsStartDate datetime, RecordsEndDate datetime, LastIP nvarchar(45))",
            "CREATE TABLE ChartSettings (ProjectID uniqueidentifier NOT NULL PRIMARY KEY, Version int, ActiveMinSpeed float, ActiveMaxSpeed float, ActiveStartDate datetime, ActiveEndDate datetime, UseCustomMinSpeed bit, UseCustomMaxSpeed bit, UseCustomStartDate bit, UseCustomEndDate bit, Percentile int, PercentileActive bit, SpeedLimit int, SpeedLimitActive bit, ActiveTimeGroup int, IncludeDirectionApproach bit, IncludeDirectionDepart bit, IncludeVehicleCar bit, IncludeVehicleTruck bit, IncludeVehicleMotorcycle bit, PanZoomHStartVCBS float, PanZoomHEndVCBS float, PanZoomHStartVCBT float, PanZoomHEndVCBT float, PanZoomHStartASBT float, PanZoomHEndASBT float, PanZoomVStartVCBS float, PanZoomVEndVCBS float, PanZoomVStartVCBT float, PanZoomVEndVCBT float, PanZoomVStartASBT float, PanZoomVEndASBT float, PanZoomHStartPBS float, PanZoomHEndPBS float)",
            "CREATE TABLE Records (ProjectID uniqueidentifier NOT NULL, Date datetime, EncodedOffset tinyint, TenthSecond int, Direction int, Speed int, ProjectSpeed float, Measurement int, Vehicle int)",
            "CREATE INDEX IX_Records_ProjectID ON Records (ProjectID)"
        };

        // The columns a project or its chart settings change after creation, in the order of ProjectValues and ChartSettingsValues
        private const string ProjectColumns = "ModifiedDate, Title, Location, Position, Notation, Measurement, RecordsMinSpeed, RecordsMaxSpeed, RecordsStartDate, RecordsEndDate, LastIP";
        /// <summary>
        /// 32 columns, which match ChartSettingsValues position by position and the reader ordinals
        /// 1 to 32 in RetrieveChartSettings, where ordinal 0 is Version.
        /// </summary>
        private const string ChartSettingsColumns = "ActiveMinSpeed, ActiveMaxSpeed, ActiveStartDate, ActiveEndDate, UseCustomMinSpeed, UseCustomMaxSpeed, UseCustomStartDate, UseCustomEndDate, Percentile, PercentileActive, SpeedLimit, SpeedLimitActive, ActiveTimeGroup, IncludeDirectionApproach, IncludeDirectionDepart, IncludeVehicleCar, IncludeVehicleTruck, IncludeVehicleMotorcycle, PanZoomHStartVCBS, PanZoomHEndVCBS, PanZoomHStartVCBT, PanZoomHEndVCBT, PanZoomHStartASBT, PanZoomHEndASBT, PanZoomVStartVCBS, PanZoomVEndVCBS, PanZoomVStartVCBT, PanZoomVEndVCBT, PanZoomVStartASBT, PanZoomVEndASBT, PanZoomHStartPBS, PanZoomHEndPBS";
        /// <summary>
        /// RetrieveAllRecords reads ordinals 0 to 7 in this order.
        /// </summary>
        private const string RecordColumns = "Date, EncodedOffset, TenthSecond, Direction, Speed, ProjectSpeed, Measurement, Vehicle";

        /// <summary>
        /// The 11 values line up with ProjectColumns by index, because AddParameters pairs names
        /// and values by position. Enums are stored as ints, and LastIP is stored as text that
        /// RetrieveProjects reads back with IPAddress.Parse.
        /// </summary>
        private static object[] ProjectValues(Project project)
        {
            return new object[] { project.ModifiedDate, project.Title, project.Location, (int)project.Position, project.Notation, (int)project.Measurement, project.RecordsMinSpeed, project.RecordsMaxSpeed, project.RecordsStartDate, project.RecordsEndDate, project.LastIP.ToString() };
        }

        /// <summary>
        /// Position matters here: entry n becomes the parameter named by the nth name of
        /// ChartSettingsColumns.
        /// </summary>
        private static object[] ChartSettingsValues(ChartSettingsClass settings)
        {
            return new object[]
            {
                settings.ActiveMinSpeed, settings.ActiveMaxSpeed, settings.ActiveStartDate, settings.ActiveEndDate,
                settings.UseCustomMinSpeed, settings.UseCustomMaxSpeed, settings.UseCustomStartDate, settings.UseCustomEndDate,
                settings.Percentile, settings.PercentileActive, settings.SpeedLimit, settings.SpeedLimitActive, (int)settings.ActiveTimeGroup,
                settings.IncludeDirectionApproach, settings.IncludeDirectionDepart, settings.IncludeVehicleCar, settings.IncludeVehicleTruck, settings.IncludeVehicleMotorcycle,
                settings.PanZoomHStartVehicleCountBySpeed, settings.PanZoomHEndVehicleCountBySpeed, settings.PanZoomHStartVehicleCountByTime, settings.PanZoomHEndVehicleCountByTime,
                settings.PanZoomHStartAverageSpeedByTime, settings.PanZoomHEndAverageSpeedByTime, settings.PanZoomVStartVehicleCountBySpeed, settings.PanZoomVEndVehicleCountBySpeed,
                settings.PanZoomVStartVehicleCountByTime, settings.PanZoomVEndVehicleCountByTime, settings.PanZoomVStartAverageSpeedByTime, settings.PanZoomVEndAverageSpeedByTime,
                settings.PanZoomHStartPercentileBySpeed, settings.PanZoomHEndPercentileBySpeed
            };
        }

        /// <summary>
        /// Direction, Measurement and Vehicle are stored as their enum ints, the same positions
        /// that In uses when it filters.
        /// </summary>
        private static object[] RecordValues(Record record)
        {
            return new object[] { record.Date, record.EncodedOffset, record.TenthSecond, (int)record.Direction, record.Speed, record.ProjectSpeed, (int)record.Measurement, (int)record.Vehicle };
        }
        #endregion

        #region Prepare
        // Creates the database and its tables when the file is missing, then calls lambda
        public static void Prepare(Action lambda)
        {
            // Holding the lock across the existence check and the creation keeps two concurrent
            // callers from both creating the file.
            lock (Lock)
            {
                // An existing file is used as it is; its tables are not checked.
                if (!File.Exists(DatabaseFile))
                {
                    Directory.CreateDirectory(DatabaseDirectory);
                    try
                    {
                        // If creation fails, the error is recorded and Run below still tries to
                        // open the file, which records a second error for the same job.
                        new SqlCeEngine(ConnectionString).CreateDatabase();
                        Log.Info("Database Created: {0}", DatabaseFile);
                    }
                    catch (SqlCeException e)
                    {
                        DatabaseError.Add("Prepare", e);
                    }
                    Run("Prepare", connection =>
                    {
                        using (SqlCeTransaction transaction = connection.BeginTransaction())
                        {
                            foreach (string sql in CreateTables)
                            {
                                // The empty names string gives no parameters, because
                                // AddParameters loops over the values and none are passed.
                                Execute(connection, transaction, sql, "");
                            }
                            // Commit is reached only when all four statements succeed; an
                            // exception skips it and leaves the transaction uncommitted when it is
                            // disposed.
                            transaction.Commit();
                        }
                    });
                }
            }
            // This runs outside the lock and runs even when creation failed, so callers learn
            // about failure only through DatabaseError.CheckForErrors.
            lambda();
        }
        #endregion

        #region Projects
        /// <summary>
        /// The callback gets the list after Run has released the lock, so it can call back into
        /// Database freely.
        /// </summary>
        public static void RetrieveProjects(Action<List<Project>> lambda)
        {
            // The list is created outside Run, so when a job fails partway the callback receives
            // whatever rows were read before the error, possibly none.
            List<Project> projects = new List<Project>();
            Run("RetrieveProjects", connection =>
            {
                // The ordinals are 0 ID, 1 Version, 2 CreatedDate and 3 onward the ProjectColumns
                // in order, and the reads below depend on that layout.
                using (SqlCeCommand command = new SqlCeCommand("SELECT ID, Version, CreatedDate, " + ProjectColumns + " FROM Projects", connection))
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only Title, Location and Notation go through Text and may be NULL; the
                        // other columns are read directly.
                        projects.Add(Project.CreateFromDatabase(
                            reader.GetGuid(0),
                            reader.GetInt32(1),
                            Utc(reader.GetDateTime(2)),
                            Utc(reader.GetDateTime(3)),
                            Text(reader, 4),
                            Text(reader, 5),
                            (Defines.CompassPosition)reader.GetInt32(6),
                            Text(reader, 7),
                            (Defines.Measurement)reader.GetInt32(8),
                            reader.GetDouble(9),
                            reader.GetDouble(10),
                            Utc(reader.GetDateTime(11)),
                            Utc(reader.GetDateTime(12)),
                            IPAddress.Parse(reader.GetString(13))
                        ));
                    }
                }
            });
            // The callback is called even when the job failed.
            lambda(projects);
        }

        public static void CreateProject(Project project)
        {
            // The first settings span the project's whole record range for speed and date.
            ChartSettingsClass settings = new ChartSettingsClass(project, ChartSettingsClass.CurrentVersion, project.RecordsMinSpeed, project.RecordsMaxSpeed, project.RecordsStartDate, project.RecordsEndDate);
            Run("CreateProject", connection =>
            {
                using (SqlCeTransaction transaction = connection.BeginTransaction())
                {
                    // The names string appears twice, once to build the INSERT text and once to
                    // name the parameters; both must list the same columns in the order of the
                    // value array.
                    Execute(connection, transaction, Insert("Projects", "ID, Version, CreatedDate, " + ProjectColumns), "ID, Version, CreatedDate, " + ProjectColumns,
                        new object[] { project.GUID, Project.CurrentVersion, project.CreatedDate }.Concat(ProjectValues(project)).ToArray());
                    Execute(connection, transaction, Insert("ChartSettings", "ProjectID, Version, " + ChartSettingsColumns), "ProjectID, Version, " + ChartSettingsColumns,
                        new object[] { project.GUID, ChartSettingsClass.CurrentVersion }.Concat(ChartSettingsValues(settings)).ToArray());
                    // The project row and its settings row are committed together, so a failure
                    // leaves neither.
                    transaction.Commit();
                }
            });
        }

        public static void UpdateProject(Project project)
        {
            Run("UpdateProject", connection =>
            {
                // No transaction is needed for a single statement. ID is appended last both in the
                // names and in the values, which matches Update's trailing WHERE ID = @ID. ID,
                // Version and CreatedDate are never changed.
                Execute(connection, null, Update("Projects", ProjectColumns, "ID"), ProjectColumns + ", ID", ProjectValues(project).Concat(new object[] { project.GUID }).ToArray());
            });
        }

        public static void DeleteProject(Project project)
        {
            Run("DeleteProject", connection =>
            {
                using (SqlCeTransaction transaction = connection.BeginTransaction())
                {
                    // All three deletes share one transaction, so an error leaves the project's
                    // rows as they were.
                    Execute(connection, transaction, "DELETE FROM Records WHERE ProjectID = @ProjectID", "ProjectID", project.GUID);
                    Execute(connection, transaction, "DELETE FROM ChartSettings WHERE ProjectID = @ProjectID", "ProjectID", project.GUID);
                    Execute(connection, transaction, "DELETE FROM Projects WHERE ID = @ID", "ID", project.GUID);
                    transaction.Commit();
                }
            });
        }
        #endregion

        #region Chart Settings
        // The stored settings; the defaults when they cannot be read
        public static ChartSettingsClass RetrieveChartSettings(Project project)
        {
            // This stays null when no row exists or when the job fails; both cases fall through to
            // the defaults below.
            ChartSettingsClass settings = null;
            Run("RetrieveChartSettings", connection =>
            {
                // Version is ordinal 0 here, which shifts every settings column up by one against
                // ChartSettingsValues.
                using (SqlCeCommand command = new SqlCeCommand("SELECT Version, " + ChartSettingsColumns + " FROM ChartSettings WHERE ProjectID = @ProjectID", connection))
                {
                    command.Parameters.AddWithValue("@ProjectID", project.GUID);
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            settings = new ChartSettingsClass(project, reader.GetInt32(0),
                                reader.GetDouble(1), reader.GetDouble(2), Utc(reader.GetDateTime(3)), Utc(reader.GetDateTime(4)),
                                reader.GetBoolean(5), reader.GetBoolean(6), reader.GetBoolean(7), reader.GetBoolean(8),
                                reader.GetInt32(9), reader.GetBoolean(10), reader.GetInt32(11), reader.GetBoolean(12), (ChartSettingsClass.TimeGroup)reader.GetInt32(13),
                                reader.GetBoolean(14), reader.GetBoolean(15), reader.GetBoolean(16), reader.GetBoolean(17), reader.GetBoolean(18),
                                reader.GetDouble(19), reader.GetDouble(20), reader.GetDouble(21), reader.GetDouble(22),
                                reader.GetDouble(23), reader.GetDouble(24), reader.GetDouble(25), reader.GetDouble(26),
                                reader.GetDouble(27), reader.GetDouble(28), reader.GetDouble(29), reader.GetDouble(30),
                                reader.GetDouble(31), reader.GetDouble(32));
                        }
                    }
                }
            });
            // The defaults match those CreateProject stores for a new project.
            return settings ?? new ChartSettingsClass(project, ChartSettingsClass.CurrentVersion, project.RecordsMinSpeed, project.RecordsMaxSpeed, project.RecordsStartDate, project.RecordsEndDate);
        }

        public static void UpdateChartSettings(ChartSettingsClass chartSettings)
        {
            Run("UpdateChartSettings", connection =>
            {
                // The row is located by the settings' own ProjectID, appended as the final
                // parameter.
                Execute(connection, null, Update("ChartSettings", ChartSettingsColumns, "ProjectID"), ChartSettingsColumns + ", ProjectID", ChartSettingsValues(chartSettings).Concat(new object[] { chartSettings.ProjectID }).ToArray());
            });
        }
        #endregion

        #region Records
        // The given records become the project's whole record set
        public static void CreateRecords(Project project, List<Record> records)
        {
            Run("CreateRecords", connection =>
            {
                using (SqlCeTransaction transaction = connection.BeginTransaction())
                {
                    // Deleting first makes this a replacement, so an empty list clears all of the
                    // project's records.
                    Execute(connection, transaction, "DELETE FROM Records WHERE ProjectID = @ProjectID", "ProjectID", project.GUID);
                    // One command is reused for every record and only its parameters change.
                    using (SqlCeCommand command = new SqlCeCommand(Insert("Records", "ProjectID, " + RecordColumns), connection))
                    {
                        command.Transaction = transaction;
                        foreach (Record record in records)
                        {
                            // AddParameters adds parameters rather than replacing them, so without
                            // this clear the second record would add a second @Date and so on.
                            command.Parameters.Clear();
                            AddParameters(command, "ProjectID, " + RecordColumns, new object[] { project.GUID }.Concat(RecordValues(record)).ToArray());
                            command.ExecuteNonQuery();
                        }
                    }
                    // The delete and every insert commit together, so an error keeps the old
                    // record set intact.
                    transaction.Commit();
                }
            });
        }

        // options (as ExportRawTrafficViewModel builds them): (date range applies, start, end), (car, truck, motorcycle), (approach, depart)
        public static List<Record> RetrieveAllRecords(Project project, Tuple<Tuple<bool, DateTime, DateTime>, Tuple<bool, bool, bool>, Tuple<bool, bool>> options = null)
        {
            // With options null, every record of the project is returned.
            List<Record> records = new List<Record>();
            Run("RetrieveAllRecords", connection =>
            {
                // The text stays empty until the WHERE clause is built, because In adds its
                // parameters to this command while the clause is being built.
                using (SqlCeCommand command = new SqlCeCommand("", connection))
                {
                    string where = "ProjectID = @ProjectID";
                    command.Parameters.AddWithValue("@ProjectID", project.GUID);
                    if (options != null)
                    {
                        // Both ends of the range are inclusive, and the dates are passed
                        // unchanged.
                        if (options.Item1.Item1)
                        {
                            where += " AND Date >= @StartDate AND Date <= @EndDate";
                            command.Parameters.AddWithValue("@StartDate", options.Item1.Item2);
                            command.Parameters.AddWithValue("@EndDate", options.Item1.Item3);
                        }
                        where += In(command, "Vehicle", options.Item2.Item1, options.Item2.Item2, options.Item2.Item3);
                        where += In(command, "Direction", options.Item3.Item1, options.Item3.Item2);
                    }
                    command.CommandText = "SELECT " + RecordColumns + " FROM Records WHERE " + where;
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The version is not stored, so every record read back is marked as
                            // the current version, and its date is marked as UTC.
                            records.Add(new Record(Record.CurrentVersion, Utc(reader.GetDateTime(0)), reader.GetByte(1), reader.GetInt32(2), (Defines.Direction)reader.GetInt32(3),
                                reader.GetInt32(4), reader.GetDouble(5), (Defines.Measurement)reader.GetInt32(6), (Defines.Vehicle)reader.GetInt32(7)));
                        }
                    }
                }
            });
            return records;
        }
        #endregion

        #region Chart Data
        // From the records within the project's chart settings (speed range, directions, vehicle types; the date range
        // for 1, 4 and 6, as Project cuts 2 and 3 itself): 1 count by whole speed, 2 count by time group, 3 rounded
        // average speed by time group, 4 speed at each whole percentile, 5 count of all records, 6 count within all limits
        public static Tuple<List<ChartDataPointIntInt>, List<ChartDataPointIntDate>, List<ChartDataPointIntDate>, List<ChartDataPointIntDouble>, int, int> RetrieveRecordsData(Project project, bool includeVCBS, bool includeVCBT, bool includeASBT, bool includePBS, bool includeCountAll)
        {
            // The filters come from the settings already attached to the project, not from a fresh
            // read of the database.
            ChartSettingsClass settings = project.ChartSettings;
            List<ChartDataPointIntInt> vehicleCountBySpeed = new List<ChartDataPointIntInt>();
            List<ChartDataPointIntDate> vehicleCountByTime = new List<ChartDataPointIntDate>();
            List<ChartDataPointIntDate> averageSpeedByTime = new List<ChartDataPointIntDate>();
            List<ChartDataPointIntDouble> percentileBySpeed = new List<ChartDataPointIntDouble>();
            // This stays 0 unless includeCountAll is set.
            int countAll = 0;
            List<Tuple<DateTime, double>> selected = new List<Tuple<DateTime, double>>();
            Run("RetrieveRecordsData", connection =>
            {
                if (includeCountAll)
                {
                    // The count covers the whole project and ignores every chart filter.
                    using (SqlCeCommand command = new SqlCeCommand("SELECT COUNT(*) FROM Records WHERE ProjectID = @ProjectID", connection))
                    {
                        command.Parameters.AddWithValue("@ProjectID", project.GUID);
                        countAll = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
                using (SqlCeCommand command = new SqlCeCommand("", connection))
                {
                    command.Parameters.AddWithValue("@ProjectID", project.GUID);
                    command.Parameters.AddWithValue("@MinSpeed", settings.ActiveMinSpeed);
                    command.Parameters.AddWithValue("@MaxSpeed", settings.ActiveMaxSpeed);
                    // The speed range is inclusive at both ends and is applied to ProjectSpeed;
                    // the In clauses then restrict direction and vehicle.
                    command.CommandText = "SELECT Date, ProjectSpeed FROM Records WHERE ProjectID = @ProjectID AND ProjectSpeed >= @MinSpeed AND ProjectSpeed <= @MaxSpeed"
                        + In(command, "Direction", settings.IncludeDirectionApproach, settings.IncludeDirectionDepart)
                        + In(command, "Vehicle", settings.IncludeVehicleCar, settings.IncludeVehicleTruck, settings.IncludeVehicleMotorcycle);
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            selected.Add(Tuple.Create(reader.GetDateTime(0), reader.GetDouble(1)));
                        }
                    }
                }
            });
            DateTime startDate = settings.ActiveStartDate;
            DateTime endDate = settings.ActiveEndDate;
            // This date cut is inclusive and is done in memory. The time groups below use the
            // uncut selected list.
            List<Tuple<DateTime, double>> inDateRange = selected.FindAll(x => x.Item1 >= startDate && x.Item1 <= endDate);

            if (includeVCBS)
            {
                // Math.Round rounds halves to even by default, so 42.5 goes to 42 and 43.5 to 44.
                // Speeds with no records get no point, and the points are ordered by ascending
                // speed.
                vehicleCountBySpeed = inDateRange.GroupBy(x => (int)Math.Round(x.Item2)).OrderBy(x => x.Key).Select(x => new ChartDataPointIntInt(x.Count(), x.Key)).ToList();
            }
            if (includeVCBT || includeASBT)
            {
                // For example, group index 1 gives 15 minutes, which is 9,000,000,000 ticks.
                long groupTicks = TimeSpan.FromMinutes(TimeGroupMinutes[(int)settings.ActiveTimeGroup]).Ticks;
                // Subtracting the remainder floors each time to its group start: 10:47 with
                // 15-minute groups goes to 10:45. Tick zero is a midnight and every group size
                // divides a day, so the starts fall on round clock times.
                foreach (var group in selected.GroupBy(x => x.Item1.Ticks - x.Item1.Ticks % groupTicks).OrderBy(x => x.Key))
                {
                    // new DateTime(ticks) is unspecified in kind, so the start is marked UTC to
                    // match the records' dates.
                    DateTime groupStart = Utc(new DateTime(group.Key));
                    if (includeVCBT)
                    {
                        vehicleCountByTime.Add(new ChartDataPointIntDate(group.Count(), groupStart));
                    }
                    if (includeASBT)
                    {
                        // The average is rounded to an int, halves to even.
                        averageSpeedByTime.Add(new ChartDataPointIntDate((int)Math.Round(group.Average(x => x.Item2)), groupStart));
                    }
                }
            }
            // The Count check guarantees distribution[0] exists.
            if (includePBS && inDateRange.Count > 0)
            {
                // Frequency distribution of the speeds, ascending; each percentile is the first speed whose cumulative count reaches its share
                var distribution = inDateRange.GroupBy(x => x.Item2).OrderBy(x => x.Key).Select(x => Tuple.Create(x.Key, x.Count())).ToList();
                int index = 0;
                long cumulative = distribution[0].Item2;
                for (int percentile = 1; percentile <= 100; percentile++)
                {
                    // For example, speeds 30 (2 records), 40 (1) and 50 (1) give N = 4: p1 to p50
                    // give 30, since 200 ≥ 50×4; p51 to p75 give 40; p76 to p100 give 50. At p100
                    // the cumulative count reaches N on the last entry, so the index never runs
                    // past the end.
                    while (cumulative * 100 < (long)percentile * inDateRange.Count)
                    {
                        index++;
                        cumulative += distribution[index].Item2;
                    }
                    percentileBySpeed.Add(new ChartDataPointIntDouble(percentile, distribution[index].Item1));
                }
            }
            // The last item is the count inside every limit, date included.
            return Tuple.Create(vehicleCountBySpeed, vehicleCountByTime, averageSpeedByTime, percentileBySpeed, countAll, inDateRange.Count);
        }
        #endregion

        #region Helpers
        private static string DatabaseFile
        {
            get { return Path.Combine(DatabaseDirectory, "IxleDex.sdf"); }
        }

        private static string ConnectionString
        {
            get { return String.Format("Data Source={0}", DatabaseFile); }
        }

        // Runs one job on its own connection, one job at a time; a database error is logged and kept for CheckForErrors
        private static void Run(string job, Action<SqlCeConnection> action)
        {
            lock (Lock)
            {
                // Only SqlCeException is caught; any other exception, such as IPAddress.Parse
                // rejecting stored text, reaches the caller.
                try
                {
                    // Each job gets its own connection, which is disposed when the job ends, even
                    // when it fails.
                    using (SqlCeConnection connection = new SqlCeConnection(ConnectionString))
                    {
                        connection.Open();
                        action(connection);
                    }
                }
                catch (SqlCeException e)
                {
                    DatabaseError.Add(job, e);
                }
            }
        }

        /// <summary>
        /// Pass a null transaction for a single statement that stands alone.
        /// </summary>
        private static void Execute(SqlCeConnection connection, SqlCeTransaction transaction, string sql, string names, params object[] values)
        {
            using (SqlCeCommand command = new SqlCeCommand(sql, connection))
            {
                if (transaction != null)
                {
                    command.Transaction = transaction;
                }
                AddParameters(command, names, values);
                command.ExecuteNonQuery();
            }
        }

        // One parameter @Name for each name of the list, in order
        private static void AddParameters(SqlCeCommand command, string names, object[] values)
        {
            // There must be at least as many names as values; extra names are ignored, since the
            // values decide how many parameters are added.
            string[] columns = names.Split(',');
            for (int i = 0; i < values.Length; i++)
            {
                // A null becomes DBNull.Value so that it is stored as SQL NULL.
                command.Parameters.AddWithValue("@" + columns[i].Trim(), values[i] ?? DBNull.Value);
            }
        }

        private static string Insert(string table, string columns)
        {
            // For example, Insert("T", "A, B") gives "INSERT INTO T (A, B) VALUES (@A, @B)".
            return String.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, columns, String.Join(", ", columns.Split(',').Select(x => "@" + x.Trim())));
        }

        private static string Update(string table, string columns, string key)
        {
            // For example, Update("T", "A, B", "ID") gives "UPDATE T SET A = @A, B = @B WHERE ID =
            // @ID".
            return String.Format("UPDATE {0} SET {1} WHERE {2} = @{2}", table, String.Join(", ", columns.Split(',').Select(x => String.Format("{0} = @{0}", x.Trim()))), key);
        }

        // " AND column IN (...)" over the included members, whose enum values are their positions
        private static string In(SqlCeCommand command, string column, params bool[] included)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < included.Length; i++)
            {
                if (included[i])
                {
                    names.Add("@" + column + i);
                    // The value is the flag's position, so flags must be passed in enum order,
                    // such as car, truck, motorcycle.
                    command.Parameters.AddWithValue("@" + column + i, i);
                }
            }
            // NULL equals nothing in SQL, so when no flag is set the clause matches no row.
            return String.Format(" AND {0} IN ({1})", column, names.Count > 0 ? String.Join(", ", names) : "NULL");
        }

        // The program keeps its dates in UTC; the store gives them back unmarked
        private static DateTime Utc(DateTime date)
        {
            // SpecifyKind only changes the marker and does not shift the clock value.
            return DateTime.SpecifyKind(date, DateTimeKind.Utc);
        }

        private static string Text(SqlCeDataReader reader, int ordinal)
        {
            // NULL text comes back as a C# null rather than throwing.
            return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
        }
        #endregion
    }
}
