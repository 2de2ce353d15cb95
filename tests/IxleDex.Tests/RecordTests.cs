/*
 * Checks that Record reads back, as the same set of records, the CSV and binary forms it writes
 * itself. It also checks that a version 0 CSV, which carries no offset, waits for a time zone
 * before it imports, and that bad lines are skipped. Other tests cover the offset and time
 * encodings, compass names and speed conversion. Each import ends with an ImportFinished message
 * on Events.Manager, which the recorder waits for. The imported set is then read from the static
 * Record.ImportedRecords.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using Xunit;
using Record = IxleDex.Model.Record;

namespace IxleDex.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test subscribes its own recorder. The
        /// field keeps the recorder alive while the manager holds only a weak reference to it.
        /// </summary>
        private readonly MessageRecorder recorder = new MessageRecorder();

        public RecordTests()
        {
            Events.Manager.Subscribe(recorder);
        }

        private void WaitFor(Events.Messages message)
        {
            Assert.True(recorder.WaitFor(message), "no " + message);
        }

        /// <summary>
        /// The three records differ in offset (−4:00 and +5:45), direction, unit and vehicle, so a
        /// field lost in a round trip would break the set equality.
        /// </summary>
        private static readonly List<Record> Records = new List<Record>
        {
            new Record(1, new DateTime(2015, 4, 21, 10, 0, 0), Date.Offset.ToByte(TimeSpan.FromHours(-4)), 3, Defines.Direction.Approach, 45, 45, Defines.Measurement.MPH, Defines.Vehicle.Car),
            new Record(1, new DateTime(2015, 4, 21, 10, 5, 30), Date.Offset.ToByte(TimeSpan.FromHours(-4)), 9, Defines.Direction.Depart, 38, 38, Defines.Measurement.MPH, Defines.Vehicle.Truck),
            new Record(1, new DateTime(2015, 4, 22, 23, 59, 59), Date.Offset.ToByte(new TimeSpan(5, 45, 0)), 0, Defines.Direction.Depart, 77, 77, Defines.Measurement.KPH, Defines.Vehicle.Motorcycle)
        };

        /// <summary>
        /// Binary content goes in as raw bytes and CSV as text. WaitFor consumes the ImportFinished
        /// message, so the next import in the same test has to publish its own.
        /// </summary>
        private HashSet<Record> Import(string contents, byte[] bytes = null)
        {
            string file = Path.GetTempFileName();
            if (bytes != null)
                File.WriteAllBytes(file, bytes);
            else
                File.WriteAllText(file, contents);
            Record.ProcessRecordsFromFile(file);
            WaitFor(Events.Messages.ImportFinished);
            return Record.ImportedRecords;
        }

        [Fact]
        public void Version1CsvWrittenByRecordImportsTheSameRecords()
        {
            // The header and each record's CSV are joined with newlines, the layout the importer
            // expects.
            string csv = Record.CSVColumns + "\n" + string.Join("\n", Records.Select(x => x.CSV));

            Assert.True(Import(csv).SetEquals(Records));
        }

        [Fact]
        public void BinaryFileWrittenByRecordImportsTheSameRecords()
        {
            // The binary file is simply each record's Bytes laid end to end, with no header.
            Assert.True(Import(null, Records.SelectMany(x => x.Bytes).ToArray()).SetEquals(Records));
        }

        [Fact]
        public void Version0CsvImportsAfterTheTimeZoneIsGiven()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "Date/Time,Tenth Second,Direction,Speed,Speed Measurement,Vehicle Classification\n"
                + "2015/01/10 08:15:00,4,A,31,M,C\n2015/07/10 08:20:00,7,D,52,K,B\n");

            Record.ProcessRecordsFromFile(file);
            // The import stops and asks for a zone because version 0 rows have no offset column.
            // ProcessRecordsWithTimeZone resumes it.
            WaitFor(Events.Messages.ImportRequestTimeZone);
            Record.ProcessRecordsWithTimeZone(Date.TimeZone.GetWindowsTimeZoneFromIANATimeZoneID("America/New_York"));
            WaitFor(Events.Messages.ImportFinished);

            // New York gives −5:00 for the January row and −4:00 for the July row, so the offset
            // follows daylight saving by date. The letters map as A→Approach, D→Depart, M→MPH,
            // K→KPH, C→Car and B→Motorcycle.
            Assert.True(Record.ImportedRecords.SetEquals(new[]
            {
                new Record(1, new DateTime(2015, 1, 10, 8, 15, 0), Date.Offset.ToByte(TimeSpan.FromHours(-5)), 4, Defines.Direction.Approach, 31, 31, Defines.Measurement.MPH, Defines.Vehicle.Car),
                new Record(1, new DateTime(2015, 7, 10, 8, 20, 0), Date.Offset.ToByte(TimeSpan.FromHours(-4)), 7, Defines.Direction.Depart, 52, 52, Defines.Measurement.KPH, Defines.Vehicle.Motorcycle)
            }));
        }

        [Fact]
        public void MalformedLinesAndFilesWithoutRecordsImportNothing()
        {
            Assert.Empty(Import(Record.CSVColumns + "\n"));
            Assert.Empty(Import("not traffic data at all\n"));

            // One row has the direction X and one is cut short after its date. Only the complete
            // row copied from Records[0] is expected to survive.
            string csv = Record.CSVColumns + "\nV1,2015/04/21 14:00:00,-04:00,3,X,45,M,C\nV1,2015/04/21 14:00:00\n" + Records[0].CSV;
            Assert.Equal(new[] { Records[0] }, Import(csv));
        }

        [Fact]
        public void OffsetsAndFourByteTimesRoundTrip()
        {
            foreach (TimeSpan offset in new[] { TimeSpan.Zero, TimeSpan.FromHours(-4), new TimeSpan(5, 30, 0), new TimeSpan(5, 45, 0), TimeSpan.FromHours(-12) })
            {
                Assert.Equal(offset, Date.Offset.FromByte(Date.Offset.ToByte(offset)));
                Assert.Equal(offset, Date.Offset.FromString(Date.Offset.ToString(offset)));
            }
            // A zero offset encodes as 128.
            Assert.Equal(128, Date.Offset.ToByte(TimeSpan.Zero));

            DateTime local = new DateTime(2030, 6, 1, 18, 30, 15);
            TimeSpan plus = new TimeSpan(5, 30, 0);
            // ToUTCBytes subtracts the offset, so 18:30:15 at +5:30 comes back as 13:00:15.
            Assert.Equal(local - plus, Date.UTCFromBytes(Date.ToUTCBytes(local, plus)));
            Assert.Equal(local, Date.UTCFromSeconds(Date.Seconds.FromDate(local)));
        }

        [Fact]
        public void EveryCompassPositionNameMapsBackToItsMember()
        {
            foreach (string name in Defines.CompassPositionNames)
            {
                // Enum members use underscores where the display names have whitespace.
                var position = (Defines.CompassPosition)Enum.Parse(typeof(Defines.CompassPosition), Regex.Replace(name, @"\s+", "_"));
                Assert.Equal(name, Defines.CompassPositionName(position));
            }
        }

        [Fact]
        public void ProjectSpeedConvertsToTheProjectMeasurement()
        {
            Record record = new Record(1, new DateTime(2015, 4, 21), 128, 0, Defines.Direction.Approach, 100, 100, Defines.Measurement.KPH, Defines.Vehicle.Car);

            record.UpdateProjectSpeed(Defines.Measurement.MPH);
            // 100 km/h is about 62.137 mph, and the test expects exactly 62.14.
            Assert.Equal(62.14, record.ProjectSpeed);
            record.UpdateProjectSpeed(Defines.Measurement.KPH);
            Assert.Equal(100, record.ProjectSpeed);
        }
    }
}
