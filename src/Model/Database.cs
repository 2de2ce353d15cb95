// PLACEHOLDER - to be written (issue 3)
using System;
using System.Collections.Generic;
namespace IxleDex.Model
{
    public static class Database
    {
        public static string DatabaseDirectory = "";
        public static void Prepare(Action lambda) { throw new NotImplementedException(); }
        public static void RetrieveProjects(Action<List<Project>> lambda) { throw new NotImplementedException(); }
        public static void CreateProject(Project project) { throw new NotImplementedException(); }
        public static void UpdateProject(Project project) { throw new NotImplementedException(); }
        public static void DeleteProject(Project project) { throw new NotImplementedException(); }
        public static ChartSettingsClass RetrieveChartSettings(Project project) { throw new NotImplementedException(); }
        public static void UpdateChartSettings(ChartSettingsClass chartSettings) { throw new NotImplementedException(); }
        public static void CreateRecords(Project project, List<Record> records) { throw new NotImplementedException(); }
        public static List<Record> RetrieveAllRecords(Project project, Tuple<Tuple<bool, DateTime, DateTime>, Tuple<bool, bool, bool>, Tuple<bool, bool>> options = null) { throw new NotImplementedException(); }
        public static Tuple<List<ChartDataPointIntInt>, List<ChartDataPointIntDate>, List<ChartDataPointIntDate>, List<ChartDataPointIntDouble>, int, int> RetrieveRecordsData(Project project, bool includeVCBS, bool includeVCBT, bool includeASBT, bool includePBS, bool includeCountAll) { throw new NotImplementedException(); }
    }
    public static class DatabaseError
    {
        public static void CheckForErrors() { throw new NotImplementedException(); }
    }
}
