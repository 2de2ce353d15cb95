/*
 * Holds one project's chart settings and saves them through a dirty flag. These are the speed and
 * date filters, the direction and vehicle-type filters, the percentile and speed-limit markers,
 * the time grouping and the pan/zoom ranges of each chart. The constructor and UpdateFromJSON fill
 * every value. The Set methods and the public include and time-group setters change a single
 * value, and they raise NeedsUpdate only when the value really differs. Update is the one place
 * that writes to the database, and it acts only while NeedsUpdate is set. The pan/zoom setters and
 * UpdateFromJSON call it themselves, while the other setters leave the write to a later Update
 * call.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using IxleDex.Utilities;
namespace IxleDex.Model {
    /// <summary>
    /// Most stored values have private setters. Outside code changes them only through the
    /// constructor, UpdateFromJSON, the Set methods, or the public setters of PercentileActive,
    /// SpeedLimitActive, ActiveTimeGroup and the five Include flags.
    /// </summary>
    public class ChartSettingsClass {
        /// <summary>
        /// Copied from the owner project's GUID in the constructor and never reassigned afterwards.
        /// </summary>
        public Guid ProjectID { get; private set; }

        /// <summary>
        /// Pan/zoom values come in start/end pairs. Start fields default to 0 and end fields to 1,
        /// the same defaults the constructor parameters use. Three charts have both an H and a V
        /// pair, while the percentile-by-speed chart has only an H pair.
        /// </summary>
        private double _panZoomHStartVehicleCountBySpeed;
        public double PanZoomHStartVehicleCountBySpeed {
            get { return _panZoomHStartVehicleCountBySpeed; }
            private set { _panZoomHStartVehicleCountBySpeed = value; }
        }

        private double _panZoomHEndVehicleCountBySpeed = 1;
        public double PanZoomHEndVehicleCountBySpeed {
            get { return _panZoomHEndVehicleCountBySpeed; }
            private set { _panZoomHEndVehicleCountBySpeed = value; }
        }

        private double _panZoomHStartVehicleCountByTime;
        public double PanZoomHStartVehicleCountByTime {
            get { return _panZoomHStartVehicleCountByTime; }
            private set { _panZoomHStartVehicleCountByTime = value; }
        }

        private double _panZoomHEndVehicleCountByTime = 1;
        public double PanZoomHEndVehicleCountByTime {
            get { return _panZoomHEndVehicleCountByTime; }
            private set { _panZoomHEndVehicleCountByTime = value; }
        }

        private double _panZoomHStartAverageSpeedByTime;
        public double PanZoomHStartAverageSpeedByTime {
            get { return _panZoomHStartAverageSpeedByTime; }
            private set { _panZoomHStartAverageSpeedByTime = value; }
        }

        private double _panZoomHEndAverageSpeedByTime = 1;
        public double PanZoomHEndAverageSpeedByTime {
            get { return _panZoomHEndAverageSpeedByTime; }
            private set { _panZoomHEndAverageSpeedByTime = value; }
        }

        private double _panZoomVStartVehicleCountBySpeed;
        public double PanZoomVStartVehicleCountBySpeed {
            get { return _panZoomVStartVehicleCountBySpeed; }
            private set { _panZoomVStartVehicleCountBySpeed = value; }
        }

        private double _panZoomVEndVehicleCountBySpeed = 1;
        public double PanZoomVEndVehicleCountBySpeed {
            get { return _panZoomVEndVehicleCountBySpeed; }
            private set { _panZoomVEndVehicleCountBySpeed = value; }
        }

        private double _panZoomVStartVehicleCountByTime;
        public double PanZoomVStartVehicleCountByTime {
            get { return _panZoomVStartVehicleCountByTime; }
            private set { _panZoomVStartVehicleCountByTime = value; }
        }

        private double _panZoomVEndVehicleCountByTime = 1;
        public double PanZoomVEndVehicleCountByTime {
            get { return _panZoomVEndVehicleCountByTime; }
            private set { _panZoomVEndVehicleCountByTime = value; }
        }

        private double _panZoomVStartAverageSpeedByTime;
        public double PanZoomVStartAverageSpeedByTime {
            get { return _panZoomVStartAverageSpeedByTime; }
            private set { _panZoomVStartAverageSpeedByTime = value; }
        }

        private double _panZoomVEndAverageSpeedByTime = 1;
        public double PanZoomVEndAverageSpeedByTime {
            get { return _panZoomVEndAverageSpeedByTime; }
            private set { _panZoomVEndAverageSpeedByTime = value; }
        }

        private double _panZoomHStartPercentileBySpeed;
        public double PanZoomHStartPercentileBySpeed {
            get { return _panZoomHStartPercentileBySpeed; }
            private set { _panZoomHStartPercentileBySpeed = value; }
        }

        private double _panZoomHEndPercentileBySpeed = 1;
        public double PanZoomHEndPercentileBySpeed {
            get { return _panZoomHEndPercentileBySpeed; }
            private set { _panZoomHEndPercentileBySpeed = value; }
        }

        public bool UseCustomMinSpeed { get; private set; }

        /// <summary>
        /// The stored value is used only while UseCustomMinSpeed is true. Otherwise the getter
        /// returns the project's RecordsMinSpeed, so an old custom value can stay in the field
        /// unseen. Example: records minimum 12, field 20, flag false gives 12.
        /// </summary>
        private double _activeMinSpeed;
        public double ActiveMinSpeed {
            get { return (UseCustomMinSpeed ? _activeMinSpeed : OwnerProject.RecordsMinSpeed);  }
            private set { _activeMinSpeed = value; }
        }

        public bool UseCustomMaxSpeed { get; private set; }

        /// <summary>
        /// Mirrors ActiveMinSpeed: the stored value is used only while UseCustomMaxSpeed is true,
        /// otherwise RecordsMaxSpeed is returned.
        /// </summary>
        private double _activeMaxSpeed;
        public double ActiveMaxSpeed {
            get { return (UseCustomMaxSpeed ? _activeMaxSpeed : OwnerProject.RecordsMaxSpeed);  }
            private set { _activeMaxSpeed = value; }
        }

        public bool UseCustomStartDate { get; private set; }

        /// <summary>
        /// When the start date is not custom, the getter recomputes it from the project's
        /// RecordsStartDate on every read. It therefore follows any change to the project's records
        /// without this object being updated.
        /// </summary>
        private DateTime _activeStartDate;
        public DateTime ActiveStartDate {
            get { return (UseCustomStartDate ? _activeStartDate : Date.DateWithMinTimeForDay(OwnerProject.RecordsStartDate));  }
            private set { _activeStartDate = value; }
        }

        public bool UseCustomEndDate { get; private set; }

        /// <summary>
        /// Same fallback as ActiveStartDate, but with RecordsEndDate passed through
        /// DateWithMaxTimeForDay.
        /// </summary>
        private DateTime _activeEndDate;
        public DateTime ActiveEndDate {
            get { return (UseCustomEndDate ? _activeEndDate : Date.DateWithMaxTimeForDay(OwnerProject.RecordsEndDate));  }
            private set { _activeEndDate = value; }
        }

        /// <summary>
        /// True when any one of the four filters narrows the data. Example: both directions and all
        /// vehicle types included, full date range, but a min speed of 30 against a records minimum
        /// of 10, gives true.
        /// </summary>
        public bool IsLimited {
            get {
                if (IsSpeedLimited || IsDateLimited || IsDirectionLimited || IsVehicleLimited) {
                    return true;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Compares the effective values, not the UseCustom flags. A custom min speed that happens
        /// to equal RecordsMinSpeed therefore still counts as not limited.
        /// </summary>
        public bool IsSpeedLimited {
            get {
                if (ActiveMinSpeed == OwnerProject.RecordsMinSpeed && ActiveMaxSpeed == OwnerProject.RecordsMaxSpeed) {
                    return false;
                } else {
                    return true;
                }
            }
        }

        /// <summary>
        /// Both sides go through the same normalization the date getters use. A non-custom start
        /// and end therefore always compare equal here and count as not limited.
        /// </summary>
        public bool IsDateLimited {
            get {
                if (ActiveStartDate == Date.DateWithMinTimeForDay(OwnerProject.RecordsStartDate) && ActiveEndDate == Date.DateWithMaxTimeForDay(OwnerProject.RecordsEndDate)) {
                    return false;
                } else {
                    return true;
                }
            }
        }

        /// <summary>
        /// Excluding either direction counts as limited, and so does excluding both.
        /// </summary>
        public bool IsDirectionLimited {
            get {
                if (IncludeDirectionApproach && IncludeDirectionDepart) {
                    return false;
                } else {
                    return true;
                }
            }
        }

        /// <summary>
        /// Limited unless all three vehicle types are included.
        /// </summary>
        public bool IsVehicleLimited {
            get {
                if (IncludeVehicleCar && IncludeVehicleTruck && IncludeVehicleMotorcycle) {
                    return false;
                } else {
                    return true;
                }
            }
        }

        /// <summary>
        /// Default of 85 matches the constructor's default. After construction it changes through
        /// SetPercentile, which compares it first and raises NeedsUpdate.
        /// </summary>
        private int _percentile = 85;
        public int Percentile {
            get { return _percentile; }
            private set { _percentile = value; }
        }

        /// <summary>
        /// This public setter does not raise NeedsUpdate. A change here reaches the database only
        /// when some other change, or UpdateFromJSON, leads to an Update that does write.
        /// </summary>
        private bool _percentileActive = true;
        public bool PercentileActive {
            get { return _percentileActive; }
            set { _percentileActive = value; }
        }

        private int _speedLimit = 0;
        public int SpeedLimit
        {
            get { return _speedLimit; }
            private set { _speedLimit = value; }
        }

        /// <summary>
        /// Like PercentileActive, changing this does not raise NeedsUpdate, so it is saved only
        /// alongside another flagged change.
        /// </summary>
        private bool _speedLimitActive = false;
        public bool SpeedLimitActive
        {
            get { return _speedLimitActive; }
            set { _speedLimitActive = value; }
        }

        /// <summary>
        /// The members take the implicit values 0 to 3. TimeGroupValues lists the same integers to
        /// check values read from JSON, so a new member must be added there as well.
        /// </summary>
        public enum TimeGroup {
            Minutes5,
            Minutes15,
            Minutes30,
            Minutes60
        }

        /// <summary>
        /// The backing field starts as Minutes5, value 0. The constructor's assignment through this
        /// setter therefore raises NeedsUpdate only for the other groups.
        /// </summary>
        private TimeGroup _activeTimeGroup;
        public TimeGroup ActiveTimeGroup {
            get { return _activeTimeGroup; }
            set {
                if (_activeTimeGroup != value) {
                    NeedsUpdate = true;
                    _activeTimeGroup = value;
                }
            }
        }

        /// <summary>
        /// The include fields start as false. The constructor's assignment of true, the default, to
        /// each one goes through these setters and raises NeedsUpdate, so a later Update call
        /// writes the settings.
        /// </summary>
        private bool _includeDirectionApproach;
        public bool IncludeDirectionApproach {
            get { return _includeDirectionApproach; }
            set {
                if (_includeDirectionApproach != value) {
                    NeedsUpdate = true;
                    _includeDirectionApproach = value;
                }
            }
        }

        private bool _includeDirectionDepart;
        public bool IncludeDirectionDepart {
            get { return _includeDirectionDepart; }
            set {
                if (_includeDirectionDepart != value) {
                    NeedsUpdate = true;
                    _includeDirectionDepart = value;
                }
            }
        }

        private bool _includeVehicleCar;
        public bool IncludeVehicleCar {
            get { return _includeVehicleCar; }
            set {
                if (_includeVehicleCar != value) {
                    NeedsUpdate = true;
                    _includeVehicleCar = value;
                }
            }
        }

        private bool _includeVehicleTruck;
        public bool IncludeVehicleTruck {
            get { return _includeVehicleTruck; }
            set {
                if (_includeVehicleTruck != value) {
                    NeedsUpdate = true;
                    _includeVehicleTruck = value;
                }
            }
        }

        private bool _includeVehicleMotorcycle;
        public bool IncludeVehicleMotorcycle {
            get { return _includeVehicleMotorcycle; }
            set {
                if (_includeVehicleMotorcycle != value) {
                    NeedsUpdate = true;
                    _includeVehicleMotorcycle = value;
                }
            }
        }

        /// <summary>
        /// Dirty flag shared by all change-checking setters and Set methods. Only Update clears it,
        /// right before it writes to the database.
        /// </summary>
        private bool NeedsUpdate;

        /// <summary>
        /// The project must be non-null, because its GUID is read at once and the non-custom Active
        /// getters read its record bounds. The version passed in is compared with CurrentVersion.
        /// An older version is only logged, while a newer one is logged and also queues a
        /// WTAUpdateAvailable message. The constructor itself never calls Update.
        /// </summary>
        public ChartSettingsClass(Project project, int version, double activeMinSpeed, double activeMaxSpeed, DateTime activeStartDate, DateTime activeEndDate, bool useCustomMinSpeed = false, bool useCustomMaxSpeed = false, bool useCustomStartDate = false, bool useCustomEndDate = false, int percentile = 85, bool percentileActive = true, int speedLimit = 0, bool speedLimitActive = false, TimeGroup activeTimeGroup = TimeGroup.Minutes5, bool includeDirectionApproach = true, bool includeDirectionDepart = true, bool includeVehicleCar = true, bool includeVehicleTruck = true, bool includeVehicleMotorcycle = true, double panZoomHStartVCBS = 0.0, double panZoomHEndVCBS = 1.0, double panZoomHStartVCBT = 0.0, double panZoomHEndVCBT = 1.0, double panZoomHStartASBT = 0.0, double panZoomHEndASBT = 1.0, double panZoomVStartVCBS = 0.0, double panZoomVEndVCBS = 1.0, double panZoomVStartVCBT = 0.0, double panZoomVEndVCBT = 1.0, double panZoomVStartASBT = 0.0, double panZoomVEndASBT = 1.0, double panZoomHStartPBS = 0.0, double panZoomHEndPBS = 1.0) {
            if (version < CurrentVersion) {
                Utilities.Log.Error("Possible Chart Settings Version Issue: Database Version Is Older Than Current Version");
            } else if (version > CurrentVersion) {
                Utilities.Log.Error("Possible Chart Settings Version Issue: Database Version Is Newer Than Current Version");
                // The message is not sent right away. It is registered to run when the process
                // finishes and is then published on the UI thread.
                Utilities.Events.AddEventForProcessFinish(() => {
                    Utilities.Events.Manager.PublishOnUIThread(Utilities.Events.Messages.WTAUpdateAvailable);
                });
            }
            OwnerProject = project;
            ProjectID = OwnerProject.GUID;
            // The flags are stored next to the values, and the Active getters read the flags. A
            // speed or date passed in with its flag false is therefore stored but hidden behind
            // the project's record bounds.
            UseCustomMinSpeed = useCustomMinSpeed;
            UseCustomMaxSpeed = useCustomMaxSpeed;
            ActiveMinSpeed = activeMinSpeed;
            ActiveMaxSpeed = activeMaxSpeed;
            UseCustomStartDate = useCustomStartDate;
            UseCustomEndDate = useCustomEndDate;
            // The dates are normalized here just as SetActiveStartDate and SetActiveEndDate
            // normalize their input, so later comparisons in those methods match the stored form.
            ActiveStartDate = Date.DateWithMinTimeForDay(activeStartDate);
            ActiveEndDate = Date.DateWithMaxTimeForDay(activeEndDate);
            Percentile = percentile;
            PercentileActive = percentileActive;
            SpeedLimit = speedLimit;
            SpeedLimitActive = speedLimitActive;
            // Unlike the assignments above, these use the public setters, which raise NeedsUpdate
            // whenever the argument differs from the field's default.
            ActiveTimeGroup = activeTimeGroup;
            IncludeDirectionApproach = includeDirectionApproach;
            IncludeDirectionDepart = includeDirectionDepart;
            IncludeVehicleCar = includeVehicleCar;
            IncludeVehicleTruck = includeVehicleTruck;
            IncludeVehicleMotorcycle = includeVehicleMotorcycle;
            PanZoomHStartVehicleCountBySpeed = panZoomHStartVCBS;
            PanZoomHEndVehicleCountBySpeed = panZoomHEndVCBS;
            PanZoomHStartVehicleCountByTime = panZoomHStartVCBT;
            PanZoomHEndVehicleCountByTime = panZoomHEndVCBT;
            PanZoomHStartAverageSpeedByTime = panZoomHStartASBT;
            PanZoomHEndAverageSpeedByTime = panZoomHEndASBT;
            PanZoomVStartVehicleCountBySpeed = panZoomVStartVCBS;
            PanZoomVEndVehicleCountBySpeed = panZoomVEndVCBS;
            PanZoomVStartVehicleCountByTime = panZoomVStartVCBT;
            PanZoomVEndVehicleCountByTime = panZoomVEndVCBT;
            PanZoomVStartAverageSpeedByTime = panZoomVStartASBT;
            PanZoomVEndAverageSpeedByTime = panZoomVEndASBT;
            PanZoomHStartPercentileBySpeed = panZoomHStartPBS;
            PanZoomHEndPercentileBySpeed = panZoomHEndPBS;
        }

        /// <summary>
        /// Supplies the record bounds behind the non-custom speeds and dates, and its modification
        /// date is touched each time Update writes.
        /// </summary>
        Project OwnerProject;

        /// <summary>
        /// Compared with the database version given to the constructor. CurrentArchiveVersion below
        /// is compared with the version found in JSON.
        /// </summary>
        public static int CurrentVersion = 2;

        public static int CurrentArchiveVersion = 2;

        /// <summary>
        /// Overwrites every setting from an archived JSON object, then forces NeedsUpdate and calls
        /// Update. The result is written even when every value matched. Only a newer archive
        /// version triggers a warning, and an older one is read with no notice.
        /// </summary>
        public void UpdateFromJSON(Utilities.JSONUtils.Project.ChartSettings JSONChartSettings) {
            if (JSONChartSettings.version > CurrentArchiveVersion) {
                Utilities.Log.Error("Possible Issue: Chart Settings Version Is Newer Than Current Version, Will Attempt");
                Utilities.Events.AddEventForProcessFinish(() => {
                    Utilities.Events.Manager.PublishOnUIThread(Utilities.Events.Messages.WTAUpdateAvailable);
                });
            }

            Percentile = JSONChartSettings.percentile;
            PercentileActive = JSONChartSettings.percentileActive;
            SpeedLimit = JSONChartSettings.speedLimit;
            SpeedLimitActive = JSONChartSettings.speedLimitActive;
            // The JSON integer is used only if it matches a TimeGroup member's value. Example: 2
            // becomes Minutes30, while 9 or -1 falls back to Minutes5.
            ActiveTimeGroup = (TimeGroupValues.Contains(JSONChartSettings.activeTimeGroup) ? (TimeGroup)JSONChartSettings.activeTimeGroup : TimeGroup.Minutes5);
            ActiveMinSpeed = JSONChartSettings.activeMinSpeed;
            ActiveMaxSpeed = JSONChartSettings.activeMaxSpeed;
            // Seconds are converted by UTCFromSeconds and stored as given. The start/end-of-day
            // normalization used by the constructor and the Set methods is not applied here.
            ActiveStartDate = Utilities.Date.UTCFromSeconds(JSONChartSettings.activeStartDate);
            ActiveEndDate = Utilities.Date.UTCFromSeconds(JSONChartSettings.activeEndDate);
            UseCustomMinSpeed = JSONChartSettings.useCustomMinSpeed;
            UseCustomMaxSpeed = JSONChartSettings.useCustomMaxSpeed;
            UseCustomStartDate = JSONChartSettings.useCustomStartDate;
            UseCustomEndDate = JSONChartSettings.useCustomEndDate;
            IncludeDirectionApproach = JSONChartSettings.includeDirectionApproach;
            IncludeDirectionDepart = JSONChartSettings.includeDirectionDepart;
            IncludeVehicleCar = JSONChartSettings.includeVehicleCar;
            IncludeVehicleTruck = JSONChartSettings.includeVehicleTruck;
            IncludeVehicleMotorcycle = JSONChartSettings.includeVehicleMotorcycle;
            PanZoomHStartVehicleCountBySpeed = JSONChartSettings.panZoomHStartVehicleCountBySpeed;
            PanZoomHEndVehicleCountBySpeed = JSONChartSettings.panZoomHEndVehicleCountBySpeed;
            PanZoomHStartVehicleCountByTime = JSONChartSettings.panZoomHStartVehicleCountByTime;
            PanZoomHEndVehicleCountByTime = JSONChartSettings.panZoomHEndVehicleCountByTime;
            PanZoomHStartAverageSpeedByTime = JSONChartSettings.panZoomHStartAverageSpeedByTime;
            PanZoomHEndAverageSpeedByTime = JSONChartSettings.panZoomHEndAverageSpeedByTime;
            PanZoomVStartVehicleCountBySpeed = JSONChartSettings.panZoomVStartVehicleCountBySpeed;
            PanZoomVEndVehicleCountBySpeed = JSONChartSettings.panZoomVEndVehicleCountBySpeed;
            PanZoomVStartVehicleCountByTime = JSONChartSettings.panZoomVStartVehicleCountByTime;
            PanZoomVEndVehicleCountByTime = JSONChartSettings.panZoomVEndVehicleCountByTime;
            PanZoomVStartAverageSpeedByTime = JSONChartSettings.panZoomVStartAverageSpeedByTime;
            PanZoomVEndAverageSpeedByTime = JSONChartSettings.panZoomVEndAverageSpeedByTime;
            PanZoomHStartPercentileBySpeed = JSONChartSettings.panZoomHStartPercentileBySpeed;
            PanZoomHEndPercentileBySpeed = JSONChartSettings.panZoomHEndPercentileBySpeed;

            // Needed because most assignments above use private setters that never raise the flag.
            NeedsUpdate = true;
            Update();
        }

        /// <summary>
        /// Compares the new speed with the effective value, then turns the custom flag on unless
        /// the speed equals RecordsMinSpeed. Trace with records minimum 10 and flag false: Set(10)
        /// does nothing. Set(15) turns the flag on and stores 15. Set(10) turns the flag off, and
        /// the getter returns 10 again. Saving waits for a later Update.
        /// </summary>
        public void SetActiveMinSpeed(double speed) {
            if (speed != ActiveMinSpeed) {
                if (speed == OwnerProject.RecordsMinSpeed) {
                    UseCustomMinSpeed = false;
                } else {
                    UseCustomMinSpeed = true;
                }
                NeedsUpdate = true;
                ActiveMinSpeed = speed;
            }
        }

        /// <summary>
        /// Mirrors SetActiveMinSpeed, using RecordsMaxSpeed to choose the custom flag.
        /// </summary>
        public void SetActiveMaxSpeed(double speed) {
            if (speed != ActiveMaxSpeed) {
                if (speed == OwnerProject.RecordsMaxSpeed) {
                    UseCustomMaxSpeed = false;
                } else {
                    UseCustomMaxSpeed = true;
                }
                NeedsUpdate = true;
                ActiveMaxSpeed = speed;
            }
        }

        /// <summary>
        /// The input is normalized before comparing, so any time that normalizes to the current
        /// start date changes nothing. Picking the records start date's day clears the custom flag.
        /// </summary>
        public void SetActiveStartDate(DateTime date) {
            var newDate = Date.DateWithMinTimeForDay(date);
            if (newDate != ActiveStartDate) {
                if (newDate == Date.DateWithMinTimeForDay(OwnerProject.RecordsStartDate)) {
                    UseCustomStartDate = false;
                } else {
                    UseCustomStartDate = true;
                }
                NeedsUpdate = true;
                ActiveStartDate = newDate;
            }
        }

        /// <summary>
        /// Normalized with DateWithMaxTimeForDay. Choosing the records end date's day clears the
        /// custom flag, and any other day sets it.
        /// </summary>
        public void SetActiveEndDate(DateTime date) {
            var newDate = Date.DateWithMaxTimeForDay(date);
            if (newDate != ActiveEndDate) {
                if (newDate == Date.DateWithMaxTimeForDay(OwnerProject.RecordsEndDate)) {
                    UseCustomEndDate = false;
                } else {
                    if (!UseCustomEndDate) {
                        UseCustomEndDate = true;
                    }
                }
                NeedsUpdate = true;
                ActiveEndDate = newDate;
            }
        }

        /// <summary>
        /// Stores any integer without a range check. The change is saved only when Update is called
        /// later.
        /// </summary>
        public void SetPercentile(int percentile) {
            if (percentile != Percentile) {
                NeedsUpdate = true;
                Percentile = percentile;
            }
        }

        /// <summary>
        /// Like SetPercentile: no range check, and the value is flagged but not written until
        /// Update runs.
        /// </summary>
        public void SetSpeedLimit(int speedLimit) {
            if (speedLimit != SpeedLimit) {
                NeedsUpdate = true;
                SpeedLimit = speedLimit;
            }
        }

        /// <summary>
        /// If any one of the four values differs, all four are replaced and Update is called at
        /// once. That call also saves any other change flagged earlier, such as a new speed filter.
        /// </summary>
        public void SetPanZoomForVehicleCountBySpeed(double hStart, double hEnd, double vStart, double vEnd) {
            if (hStart != PanZoomHStartVehicleCountBySpeed || hEnd != PanZoomHEndVehicleCountBySpeed || vStart != PanZoomVStartVehicleCountBySpeed || vEnd != PanZoomVEndVehicleCountBySpeed) {
                NeedsUpdate = true;
                PanZoomHStartVehicleCountBySpeed = hStart;
                PanZoomHEndVehicleCountBySpeed = hEnd;
                PanZoomVStartVehicleCountBySpeed = vStart;
                PanZoomVEndVehicleCountBySpeed = vEnd;
                Update();
            }
        }

        public void SetPanZoomForVehicleCountByTime(double hStart, double hEnd, double vStart, double vEnd) {
            if (hStart != PanZoomHStartVehicleCountByTime || hEnd != PanZoomHEndVehicleCountByTime || vStart != PanZoomVStartVehicleCountByTime || vEnd != PanZoomVEndVehicleCountByTime) {
                NeedsUpdate = true;
                PanZoomHStartVehicleCountByTime = hStart;
                PanZoomHEndVehicleCountByTime = hEnd;
                PanZoomVStartVehicleCountByTime = vStart;
                PanZoomVEndVehicleCountByTime = vEnd;
                Update();
            }
        }

        /// <summary>
        /// Same compare-replace-save sequence as the other pan/zoom setters, applied to the
        /// average-speed-by-time chart.
        /// </summary>
        public void SetPanZoomForAverageSpeedByTime(double hStart, double hEnd, double vStart, double vEnd) {
            if (hStart != PanZoomHStartAverageSpeedByTime || hEnd != PanZoomHEndAverageSpeedByTime || vStart != PanZoomVStartAverageSpeedByTime || vEnd != PanZoomVEndAverageSpeedByTime) {
                NeedsUpdate = true;
                PanZoomHStartAverageSpeedByTime = hStart;
                PanZoomHEndAverageSpeedByTime = hEnd;
                PanZoomVStartAverageSpeedByTime = vStart;
                PanZoomVEndAverageSpeedByTime = vEnd;
                Update();
            }
        }

        /// <summary>
        /// The percentile-by-speed chart keeps only a horizontal range, so only two values are
        /// compared and saved.
        /// </summary>
        public void SetPanZoomForPercentileBySpeed(double hStart, double hEnd) {
            if (hStart != PanZoomHStartPercentileBySpeed || hEnd != PanZoomHEndPercentileBySpeed) {
                NeedsUpdate = true;
                PanZoomHStartPercentileBySpeed = hStart;
                PanZoomHEndPercentileBySpeed = hEnd;
                Update();
            }
        }

        /// <summary>
        /// Holds the integer value of each TimeGroup member, which UpdateFromJSON uses to check the
        /// stored time group.
        /// </summary>
        private static List<int> TimeGroupValues = new List<int> { (int)TimeGroup.Minutes5, (int)TimeGroup.Minutes15, (int)TimeGroup.Minutes30, (int)TimeGroup.Minutes60 };

        /// <summary>
        /// Does nothing unless NeedsUpdate is set, so repeated calls without new changes cause no
        /// database writes. When set, it clears the flag and then writes these settings. It then
        /// marks the owner project as modified, checks for database errors and logs the write, in
        /// that order.
        /// </summary>
        public void Update() {
            if (NeedsUpdate) {
                NeedsUpdate = false;
                Database.UpdateChartSettings(this);
                OwnerProject.UpdateModificationDate();
                DatabaseError.CheckForErrors();
                Utilities.Log.Info("Chart Settings Database Updated");
            }
        }
    }
}
