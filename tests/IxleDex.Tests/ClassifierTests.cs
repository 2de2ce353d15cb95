using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Caliburn.Micro;
using IxleDex.Model;
using IxleDex.Utilities;
using IxleDex.ViewModels;
using Xunit;
using Record = IxleDex.Model.Record;

namespace IxleDex.Tests
{
    // Traffic data from a collector: Classifier against the collector stand-in on 127.0.0.1:5175
    public class ClassifierTests
    {
        /// <summary>
        /// The records mix offsets (-5, +5:30, 0), both directions, both measurements and three
        /// vehicles, so each field has to survive the import.
        /// </summary>
        private static readonly Record[] Records =
        {
            new Record(1, new DateTime(2024, 5, 6, 7, 8, 9), Date.Offset.ToByte(TimeSpan.FromHours(-5)), 3, Defines.Direction.Approach, 42, 42, Defines.Measurement.MPH, Defines.Vehicle.Car),
            new Record(1, new DateTime(2024, 5, 6, 7, 9, 30), Date.Offset.ToByte(TimeSpan.FromHours(5.5)), 0, Defines.Direction.Depart, 97, 97, Defines.Measurement.KPH, Defines.Vehicle.Truck),
            new Record(1, new DateTime(2024, 5, 7, 23, 59, 59), Date.Offset.ToByte(TimeSpan.Zero), 9, Defines.Direction.Approach, 18, 18, Defines.Measurement.MPH, Defines.Vehicle.Motorcycle)
        };

        /// <summary>
        /// Writes each record's bytes back to back into a temp file with a unique name;
        /// WithCollector deletes it.
        /// </summary>
        private static string WriteWtrb()
        {
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wtrb");
            using (FileStream file = File.Create(fileName))
            {
                foreach (Record record in Records)
                    file.Write(record.Bytes, 0, record.Bytes.Length);
            }
            return fileName;
        }

        /// <summary>
        /// The collector always binds port 5175, so only one can run at a time. The finally stops
        /// it and cleans up Classifier even when an assertion fails.
        /// </summary>
        private static void WithCollector(string fileName, Action action)
        {
            var collector = new Collector.Server(fileName);
            collector.Start();
            try
            {
                action();
            }
            finally
            {
                collector.Stop();
                File.Delete(fileName);
                Classifier.CleanUp();
            }
        }

        /// <summary>
        /// Goes through the view model as the screen does; the four parts make 127.0.0.1.
        /// </summary>
        private static void RetrieveDataImportsRecords(string fileName)
        {
            WithCollector(fileName, () =>
            {
                var recorder = new MessageRecorder();
                Events.Manager.Subscribe(recorder);
                var viewModel = new AddTrafficDataControllerIPViewModel();
                viewModel.IPAddressPart1 = "127";
                viewModel.IPAddressPart2 = "0";
                viewModel.IPAddressPart3 = "0";
                viewModel.IPAddressPart4 = "1";
                Assert.True(viewModel.CanRetrieveData);

                viewModel.RetrieveData();

                // The import ends with this message, so the records are checked only after it
                // arrives.
                Assert.True(recorder.WaitFor(Events.Messages.ClassifierImportFinished));
                Assert.True(Record.ImportedRecords.SetEquals(Records));
                Assert.True(Classifier.RetrievedData);
                Assert.Equal(IPAddress.Loopback, Classifier.LastIP);
            });
        }

        [Fact]
        public void RetrieveData_WtrbOnCollector_ImportsItsRecords()
        {
            RetrieveDataImportsRecords(WriteWtrb());
        }

        [Fact]
        public void RetrieveData_ZippedCsvOnCollector_ImportsItsRecords()
        {
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            using (ZipArchive archive = ZipFile.Open(fileName, ZipArchiveMode.Create))
            {
                ZipArchiveEntry entry = archive.CreateEntry("records.csv");
                // A fixed time keeps the zip's bytes, which Classifier first checks for records, the same every run
                entry.LastWriteTime = new DateTimeOffset(2024, 5, 8, 12, 0, 0, TimeSpan.Zero);
                using (StreamWriter csv = new StreamWriter(entry.Open()))
                {
                    csv.WriteLine(Record.CSVColumns);
                    foreach (Record record in Records)
                        csv.WriteLine(record.CSV);
                }
            }

            RetrieveDataImportsRecords(fileName);
        }

        [Fact]
        public void Connect_DeleteRecords_EmptiesTheCollector()
        {
            WithCollector(WriteWtrb(), () =>
            {
                var recorder = new MessageRecorder();
                Events.Manager.Subscribe(recorder);
                bool? deleted = null, retrieved = null;

                // The shell offers the delete after an import, which left Classifier.LastIP set
                Classifier.LastIP = IPAddress.Loopback;
                // The assertion right after relies on Connect having called back before it
                // returns.
                Classifier.Connect(Classifier.ClassifierAction.DeleteRecords, Classifier.LastIP, (success, fileName) => deleted = success);
                Assert.True(deleted);

                // After the delete the collector sends a zero length, so this retrieval has to
                // fail.
                Classifier.Connect(Classifier.ClassifierAction.RetrieveRecords, IPAddress.Loopback, (success, fileName) => retrieved = success);
                Assert.False(retrieved);
                Assert.True(recorder.WaitFor(Events.Messages.ClassifierError_NoDataReceived));
            });
        }

        [Fact]
        public void Connect_CollectorServesNeitherRecordsNorZip_ReportsUnknownData()
        {
            // Plain text that is neither records nor a zip archive.
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(fileName, "no traffic records here, nor a zip archive");

            WithCollector(fileName, () =>
            {
                var recorder = new MessageRecorder();
                Events.Manager.Subscribe(recorder);
                bool? retrieved = null;

                Classifier.Connect(Classifier.ClassifierAction.RetrieveRecords, IPAddress.Loopback, (success, name) => retrieved = success);

                Assert.False(retrieved);
                Assert.True(recorder.WaitFor(Events.Messages.ClassifierError_UnknownDataReceived));
            });
        }

        [Fact]
        public void Connect_CollectorResetsWhenAskedForData_ReportsNoDataReceived()
        {
            var recorder = new MessageRecorder();
            Events.Manager.Subscribe(recorder);
            bool? retrieved = null;
            // The test plays the collector itself on the same port so that it can break off
            // mid-exchange: it answers the version request, then drops the data request.
            var listener = new TcpListener(IPAddress.Loopback, Collector.Server.Port);
            listener.Start();
            var collector = new Thread(() =>
            {
                using (Socket peer = listener.AcceptSocket())
                {
                    byte[] command = new byte[1];
                    peer.Receive(command);
                    peer.Send(new byte[] { 0xF2, 0x01 });
                    peer.Receive(command);
                    // This has to be set before the using disposes the socket, or the close is an
                    // ordinary one.
                    peer.LingerState = new LingerOption(true, 0); // closes with a reset
                }
            });
            collector.Start();

            try
            {
                Classifier.Connect(Classifier.ClassifierAction.RetrieveRecords, IPAddress.Loopback, (success, name) => retrieved = success);
            }
            finally
            {
                // Stopping the listener after the thread has ended frees port 5175 for the next
                // test.
                collector.Join();
                listener.Stop();
                Classifier.CleanUp();
            }

            Assert.False(retrieved);
            Assert.True(recorder.WaitFor(Events.Messages.ClassifierError_NoDataReceived));
        }

        [Fact]
        public void Connect_NothingListening_ReportsConnectionError()
        {
            var recorder = new MessageRecorder();
            Events.Manager.Subscribe(recorder);
            bool? retrieved = null;

            Classifier.Connect(Classifier.ClassifierAction.RetrieveRecords, IPAddress.Loopback, (success, fileName) => retrieved = success);

            Assert.False(retrieved);
            Assert.True(recorder.WaitFor(Events.Messages.ClassifierError_UnknownConnectionError));
        }

        [Fact]
        public void CanRetrieveData_InvalidAddress_IsFalse()
        {
            // All four parts empty.
            var viewModel = new AddTrafficDataControllerIPViewModel();
            Assert.False(viewModel.CanRetrieveData);

            // First part 0, a part over 255, the broadcast address, a part typed as letters only
            foreach (string[] parts in new[] { new[] { "0", "0", "0", "1" }, new[] { "127", "0", "0", "256" }, new[] { "255", "255", "255", "255" }, new[] { "127", "0", "0", "x" } })
            {
                viewModel.IPAddressPart1 = parts[0];
                viewModel.IPAddressPart2 = parts[1];
                viewModel.IPAddressPart3 = parts[2];
                viewModel.IPAddressPart4 = parts[3];
                Assert.False(viewModel.CanRetrieveData, string.Join(".", parts));
            }
        }
    }
}
