/*
 * Converts a Model.Project into indented JSON through a plain transfer object, a Project with a
 * nested ChartSettings, and parses that JSON back into the same transfer object. Writing goes
 * through SerializeFromProject, then CreateFromProject, then ChartSettings.CreateFromProject, and
 * finally JsonConvert. Along the way, dates become second counts via Date.Seconds.FromDate with a
 * zero offset, enums are cast to int and the IP becomes a string. The lowercase property names are
 * used unchanged as JSON keys, since no naming attributes are applied. Deserialize yields the
 * transfer object, not a Model.Project.
 */
using Newtonsoft.Json;
using System;
using IxleDex.Model;
using Model = IxleDex.Model;

using Caliburn.Micro;

using System.ComponentModel.Composition;

using System.Windows;



namespace IxleDex.Utilities
{
    public class JSONUtils
    {



        public class Project
        {
            /// <summary>
            /// A public field, which Json.NET also writes and reads. Every serialized project
            /// therefore carries the key "type" with this value. When the key is present in the
            /// input, deserialization replaces the initial value with the one read.
            /// </summary>
            public string type = "Project"; // Cannot Be Changed

            /// <summary>
            /// Filled from Model.Project.CurrentArchiveVersion at write time, so the file records
            /// which archive layout produced it.
            /// </summary>
            public int version { get; set; }
            public long createdDate { get; set; } // In UTC
            public long archiveUTCCreatedDate { get; set; } // In UTC
            public string title { get; set; }
            public string location { get; set; }
            public int position { get; set; }
            public string notation { get; set; }
            public String lastIP { get; set; }
            public ChartSettings chartSettings { get; set; }

            /// <summary>
            /// Json.NET throws on malformed JSON. Keys missing from the input leave their defaults:
            /// 0, false or null, and chartSettings becomes null when that object is absent.
            /// </summary>
            public static JSONUtils.Project Deserialize(string JSONString)
            {
                return JsonConvert.DeserializeObject<JSONUtils.Project>(JSONString);
            }

            public static string SerializeFromProject(Model.Project project)
            {
                return JsonConvert.SerializeObject(JSONUtils.Project.CreateFromProject(project), Formatting.Indented);
            }

            /// <summary>
            /// Requires project.LastIP and project.ChartSettings to be non-null, because one is
            /// read through ToString and the other through ChartSettings.CreateFromProject.
            /// Position is stored as its int value. Both date fields are stored as second counts
            /// computed with a zero TimeSpan offset.
            /// </summary>
            static JSONUtils.Project CreateFromProject(Model.Project project)
            {
                return new JSONUtils.Project
                {
                    version = Model.Project.CurrentArchiveVersion,
                    createdDate = Date.Seconds.FromDate(project.CreatedDate, new TimeSpan()),
                    archiveUTCCreatedDate = Date.Seconds.FromDate(DateTime.UtcNow, new TimeSpan()), // <- This May Be Unnecessary
                    title = project.Title,
                    location = project.Location,
                    position = (int)project.Position,
                    notation = project.Notation,
                    lastIP = project.LastIP.ToString(),
                    chartSettings = ChartSettings.CreateFromProject(project),
                };
            }



            /// <summary>
            /// Carries its own version number, so the chart settings layout can change separately
            /// from the outer project layout.
            /// </summary>
            public class ChartSettings
            {
                public int version { get; set; }
                public int percentile { get; set; }
                public bool percentileActive { get; set; }
                public int speedLimit { get; set; }
                public bool speedLimitActive { get; set; }
                public int activeTimeGroup { get; set; }
                public double activeMinSpeed { get; set; }
                public double activeMaxSpeed { get; set; }
                /// <summary>
                /// Stored as second counts, in the same way as createdDate, rather than as DateTime
                /// values.
                /// </summary>
                public long activeStartDate { get; set; }
                public long activeEndDate { get; set; }

                public bool useCustomMinSpeed { get; set; }
                public bool useCustomMaxSpeed { get; set; }
                public bool useCustomStartDate { get; set; }
                public bool useCustomEndDate { get; set; }

                public bool includeDirectionApproach { get; set; }
                public bool includeDirectionDepart { get; set; }

                public bool includeVehicleCar { get; set; }
                public bool includeVehicleTruck { get; set; }
                public bool includeVehicleMotorcycle { get; set; }

                /// <summary>
                /// Start and end pairs for horizontal (H) and vertical (V) pan and zoom, one pair
                /// per named chart. They are copied one to one from the model as doubles.
                /// </summary>
                public double panZoomHStartVehicleCountBySpeed { get; set; }
                public double panZoomHEndVehicleCountBySpeed { get; set; }
                public double panZoomHStartVehicleCountByTime { get; set; }
                public double panZoomHEndVehicleCountByTime { get; set; }
                public double panZoomHStartAverageSpeedByTime { get; set; }
                public double panZoomHEndAverageSpeedByTime { get; set; }

                public double panZoomVStartVehicleCountBySpeed { get; set; }
                public double panZoomVEndVehicleCountBySpeed { get; set; }
                public double panZoomVStartVehicleCountByTime { get; set; }
                public double panZoomVEndVehicleCountByTime { get; set; }
                public double panZoomVStartAverageSpeedByTime { get; set; }
                public double panZoomVEndAverageSpeedByTime { get; set; }

                public double panZoomHStartPercentileBySpeed { get; set; }
                public double panZoomHEndPercentileBySpeed { get; set; }

                /// <summary>
                /// Copies each model chart setting into the matching property. The only conversions
                /// are ActiveTimeGroup, cast to int, and the two active dates, converted to second
                /// counts.
                /// </summary>
                public static ChartSettings CreateFromProject(Model.Project project)
                {
                    return new ChartSettings
                    {
                        version = Model.ChartSettingsClass.CurrentArchiveVersion,
                        percentile = project.ChartSettings.Percentile,
                        percentileActive = project.ChartSettings.PercentileActive,
                        speedLimit = project.ChartSettings.SpeedLimit,
                        speedLimitActive = project.ChartSettings.SpeedLimitActive,
                        activeTimeGroup = (int)project.ChartSettings.ActiveTimeGroup,
                        activeMinSpeed = project.ChartSettings.ActiveMinSpeed,
                        activeMaxSpeed = project.ChartSettings.ActiveMaxSpeed,
                        activeStartDate = Date.Seconds.FromDate(project.ChartSettings.ActiveStartDate, new TimeSpan()),
                        activeEndDate = Date.Seconds.FromDate(project.ChartSettings.ActiveEndDate, new TimeSpan()),

                        useCustomMinSpeed = project.ChartSettings.UseCustomMinSpeed,
                        useCustomMaxSpeed = project.ChartSettings.UseCustomMaxSpeed,
                        useCustomStartDate = project.ChartSettings.UseCustomStartDate,
                        useCustomEndDate = project.ChartSettings.UseCustomEndDate,

                        includeDirectionApproach = project.ChartSettings.IncludeDirectionApproach,
                        includeDirectionDepart = project.ChartSettings.IncludeDirectionDepart,

                        includeVehicleCar = project.ChartSettings.IncludeVehicleCar,
                        includeVehicleTruck = project.ChartSettings.IncludeVehicleTruck,
                        includeVehicleMotorcycle = project.ChartSettings.IncludeVehicleMotorcycle,

                        panZoomHStartVehicleCountBySpeed = project.ChartSettings.PanZoomHStartVehicleCountBySpeed,
                        panZoomHEndVehicleCountBySpeed = project.ChartSettings.PanZoomHEndVehicleCountBySpeed,
                        panZoomHStartVehicleCountByTime = project.ChartSettings.PanZoomHStartVehicleCountByTime,
                        panZoomHEndVehicleCountByTime = project.ChartSettings.PanZoomHEndVehicleCountByTime,
                        panZoomHStartAverageSpeedByTime = project.ChartSettings.PanZoomHStartAverageSpeedByTime,
                        panZoomHEndAverageSpeedByTime = project.ChartSettings.PanZoomHEndAverageSpeedByTime,

                        panZoomVStartVehicleCountBySpeed = project.ChartSettings.PanZoomVStartVehicleCountBySpeed,
                        panZoomVEndVehicleCountBySpeed = project.ChartSettings.PanZoomVEndVehicleCountBySpeed,
                        panZoomVStartVehicleCountByTime = project.ChartSettings.PanZoomVStartVehicleCountByTime,
                        panZoomVEndVehicleCountByTime = project.ChartSettings.PanZoomVEndVehicleCountByTime,
                        panZoomVStartAverageSpeedByTime = project.ChartSettings.PanZoomVStartAverageSpeedByTime,
                        panZoomVEndAverageSpeedByTime = project.ChartSettings.PanZoomVEndAverageSpeedByTime,

                        panZoomHStartPercentileBySpeed = project.ChartSettings.PanZoomHStartPercentileBySpeed,
                        panZoomHEndPercentileBySpeed = project.ChartSettings.PanZoomHEndPercentileBySpeed
                    };
                }
            }
        }
    }
}
