/*
 * Reads, writes and imports single traffic speed records, each holding a timestamp, an encoded UTC
 * offset, a tenth-second value, direction, speed, unit and vehicle class. A record can be rendered
 * as a CSV row or as an 8-byte binary block, and both forms can be parsed back. Importing a file
 * runs on a background task: ProcessRecordsFromFile finds the first recognizable two-byte header,
 * and for version 0 text it parks the request in ActivelyProcessingRecords and asks the UI for a
 * time zone before ProcessRecordsWithTimeZone resumes it. Parsed records collect in the static
 * ImportedRecords set, and ProcessRecordsFinish archives them to disk, publishes UI events and
 * runs the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Caliburn.Micro;

namespace IxleDex.Model
{
    using Utilities;

    /// <summary>
    /// Equality and hashing ignore ProjectSpeed, so converting units does not change whether two
    /// records match; the static members hold import state shared by all callers and background
    /// tasks.
    /// </summary>
    public class Record
    {
        /// <summary>
        /// First-byte values that mark a text record, one per format version; GetRecordType and
        /// GetRecordVersion compare a file's first byte against them.
        /// </summary>
        private enum ASCIIRecordInitiator : byte { Version0_19 = 49, Version0_20 = 50, Version1 = 86 };
        /// <summary>
        /// Second-byte values paired by name with ASCIIRecordInitiator; a text header is accepted
        /// only when both bytes belong to the same version.
        /// </summary>
        private enum ASCIIRecordInitiatorVersion : byte { Version0_19 = 57, Version0_20 = 48, Version1 = 49 };

        /// <summary>
        /// Lead byte of a binary record; it is also the sole entry of BinaryRecordInitiators, which
        /// the binary reader scans for.
        /// </summary>
        private enum BinaryRecordInitiator : byte { Version1 = 128 };
        /// <summary>
        /// Total size of a version 1 binary record including the lead byte: lead, four UTC bytes,
        /// offset, speed and one packed byte, matching the layout Bytes writes.
        /// </summary>
        private enum BinaryRecordLength : int { Version1 = 8 };

        /// <summary>
        /// Version passed by all three parser returns; the constructor logs an error for any larger
        /// version it is given.
        /// </summary>
        public static int CurrentVersion = 1;

        /// <summary>
        /// Lead bytes the binary reader accepts when hunting for the start of the next record.
        /// </summary>
        private static byte[] BinaryRecordInitiators = new byte[] { (byte)BinaryRecordInitiator.Version1 };

        /// <summary>
        /// Timestamp with the offset already applied: the version 1 parsers add the decoded offset
        /// to the UTC value, and the version 1 CSV row subtracts Offset to write UTC again.
        /// </summary>
        public DateTime Date;
        /// <summary>
        /// UTC offset packed into one byte and converted by Utilities.Date.Offset; compared in
        /// Equals and decoded through the Offset property.
        /// </summary>
        public byte EncodedOffset;
        public int TenthSecond;
        public Defines.Direction Direction;
        public int Speed;
        /// <summary>
        /// Speed in the project's unit, set by UpdateProjectSpeed; the parsers start it equal to
        /// Speed, and it takes no part in equality or hashing.
        /// </summary>
        public double ProjectSpeed;
        public Defines.Measurement Measurement;
        public Defines.Vehicle Vehicle;

        /// <summary>
        /// Records from the latest import; being a HashSet, lines or binary blocks that are equal
        /// by Equals collapse into one entry. Each import task replaces it with a fresh set before
        /// reading.
        /// </summary>
        public static HashSet<Record> ImportedRecords = new HashSet<Record>();
        /// <summary>
        /// Import source; both file import methods set it to LocalFile when they start.
        /// </summary>
        public static ImportMethodType ImportMethod = ImportMethodType.RemoteCollector;

        /// <summary>
        /// Maps a one-letter direction code to a Direction, ignoring case; any other text gives
        /// null, and the callers' .Value then throws, which the parser's catch turns into a skipped
        /// line.
        /// </summary>
        private static Defines.Direction? DecodeASCIIDirection(string direction)
        {
            if (direction.ToUpper() == "A")
                return Defines.Direction.Approach;

            if (direction.ToUpper() == "D")
                return Defines.Direction.Depart;

            return null;
        }

        /// <summary>
        /// Maps M or K, in either case, to MPH or KPH; anything else yields null.
        /// </summary>
        private static Defines.Measurement? DecodeASCIIMeasurement(string measurement)
        {
            if (measurement.ToUpper() == "M")
                return Defines.Measurement.MPH;

            if (measurement.ToUpper() == "K")
                return Defines.Measurement.KPH;

            return null;
        }

        /// <summary>
        /// Maps C to Car, T to Truck and both B and M to Motorcycle, ignoring case, so a row
        /// exported with B reads back as Motorcycle.
        /// </summary>
        private static Defines.Vehicle? DecodeASCIIVehicle(string vehicle)
        {
            if (vehicle.ToUpper() == "C")
                return Defines.Vehicle.Car;

            if (vehicle.ToUpper() == "T")
                return Defines.Vehicle.Truck;

            if (vehicle.ToUpper() == "B" || vehicle.ToUpper() == "M")
                return Defines.Vehicle.Motorcycle;

            return null;
        }

        /// <summary>
        /// Unpacks the last byte of a binary record into tenth second, unit, direction and vehicle
        /// class using the shift and mask pairs from Defines, then turns the three index fields
        /// into enum values through the Defines lookup arrays. It is the inverse of the packing
        /// done in Bytes.
        /// </summary>
        private static Tuple<int, Defines.Measurement, Defines.Direction, Defines.Vehicle> ParseVersion1EncodedByte(byte encodedByte)
        {
            int tenthSecond = (encodedByte >> Defines.EncodedBitOffsets.TenthSecond) & Defines.EncodedBitMasks.TenthSecond;
            int measurement = (encodedByte >> Defines.EncodedBitOffsets.Measurement) & Defines.EncodedBitMasks.Measurement;
            int direction = (encodedByte >> Defines.EncodedBitOffsets.Direction) & Defines.EncodedBitMasks.Direction;
            // The class index is capped at 2, so any larger masked value selects the same
            // Defines.Vehicles entry as 2.
            int vehicle = Math.Min(2, (encodedByte >> Defines.EncodedBitOffsets.Classification) & Defines.EncodedBitMasks.Classification);

            return Tuple.Create(tenthSecond, Defines.Measurements[measurement],
                Defines.Directions[direction], Defines.Vehicles[vehicle]);
        }

        /// <summary>
        /// Builds a record from one 8-byte binary block; returns null for any other length or lead
        /// byte, and also when decoding throws, after logging the exception.
        /// </summary>
        private static Record CreateFromRawTrafficData(byte[] rawTrafficData)
        {
            try
            {
                if (rawTrafficData.Length == (int)BinaryRecordLength.Version1 && rawTrafficData[0] == (byte)BinaryRecordInitiator.Version1)
                {
                    // Bytes 1 to 4 are the UTC time; the offset from byte 5 is then added so Date
                    // holds the offset-adjusted time, the same as in the text parser.
                    DateTime utcDateTime = Utilities.Date.UTCFromBytes(new byte[] { rawTrafficData[1], rawTrafficData[2], rawTrafficData[3], rawTrafficData[4] });
                    byte encodedOffset = rawTrafficData[5];
                    utcDateTime = utcDateTime.Add(Utilities.Date.Offset.FromByte(encodedOffset));

                    // Speed is one unsigned byte, so binary records hold speeds from 0 to 255.
                    int speed = rawTrafficData[6];
                    double projectSpeed = speed;

                    var version1EncodedByteData = ParseVersion1EncodedByte(rawTrafficData[7]);
                    int tenthSecond = version1EncodedByteData.Item1;
                    Defines.Measurement measurement = version1EncodedByteData.Item2;
                    Defines.Direction direction = version1EncodedByteData.Item3;
                    Defines.Vehicle vehicle = version1EncodedByteData.Item4;

                    return new Record(CurrentVersion, utcDateTime, encodedOffset, tenthSecond, direction, speed, projectSpeed, measurement, vehicle);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Parses one comma-separated line according to the version detected for the whole file,
        /// returning null for lines that do not fit so callers can skip them. A header row from
        /// CSVColumns, for instance, starts with "Version" rather than "V1" and is dropped.
        /// Conversion failures and unknown letters are logged and also give null.
        /// </summary>
        private static Record CreateFromRawTrafficData(RecordVersion recordVersion, string rawTrafficData, TimeZoneInfo specifiedTimeZone = null)
        {
            // Split keeps empty fields, so a trailing comma adds a field and fails the exact
            // field-count checks below.
            var values = new List<string>(rawTrafficData.Split(new char[] { ',' }));

            try
            {
                if (values.Count > 0)
                {
                    if (recordVersion == RecordVersion.Version1)
                    {
                        // Version 1 rows have exactly eight fields: tag, UTC time, offset text,
                        // tenth second, direction, speed, unit and class.
                        if (values[0] == "V1" && values.Count == 8)
                        {
                            // The offset text is converted to its byte form first, and that byte,
                            // not the text, is decoded and added, so Date and EncodedOffset come
                            // from the same value.
                            DateTime utcDateTime = Convert.ToDateTime(values[1]);
                            byte encodedOffset = Utilities.Date.Offset.ToByte(Utilities.Date.Offset.FromString(values[2]));
                            utcDateTime = utcDateTime.Add(Utilities.Date.Offset.FromByte(encodedOffset));

                            int tenthSecond = Convert.ToInt32(values[3]);
                            Defines.Direction direction = DecodeASCIIDirection(values[4]).Value;
                            int speed = Convert.ToInt32(values[5]);
                            double projectSpeed = speed;
                            Defines.Measurement measurement = DecodeASCIIMeasurement(values[6]).Value;
                            Defines.Vehicle vehicle = DecodeASCIIVehicle(values[7]).Value;

                            return new Record(CurrentVersion, utcDateTime, encodedOffset, tenthSecond, direction, speed, projectSpeed, measurement, vehicle);
                        }
                    }
                    else if (recordVersion == RecordVersion.Version0)
                    {
                        // Version 0 rows carry no tag; the first field must be a date whose first
                        // two characters are 19, 20 or 21, which also rejects a header row.
                        if (values[0].Length >= 2)
                        {
                            if (values[0].Substring(0, 2) == "19" || values[0].Substring(0, 2) == "20" || values[0].Substring(0, 2) == "21")
                            {
                                // Six fields are required, and without a chosen time zone every
                                // version 0 line is skipped.
                                if (values.Count == 6 && specifiedTimeZone != null)
                                {
                                    // The row's time is kept as Date unchanged; the offset is
                                    // whatever the chosen zone reports for that date and time, so
                                    // rows on either side of a daylight saving change get
                                    // different offsets.
                                    DateTime utcDateTime = Convert.ToDateTime(values[0]);
                                    byte encodedOffset = Utilities.Date.Offset.ToByte(specifiedTimeZone.GetUtcOffset(utcDateTime));

                                    int tenthSecond = Convert.ToInt32(values[1]);
                                    Defines.Direction direction = DecodeASCIIDirection(values[2]).Value;
                                    int speed = Convert.ToInt32(values[3]);
                                    double projectSpeed = speed;
                                    Defines.Measurement measurement = DecodeASCIIMeasurement(values[4]).Value;
                                    Defines.Vehicle vehicle = DecodeASCIIVehicle(values[5]).Value;

                                    return new Record(CurrentVersion, utcDateTime, encodedOffset, tenthSecond, direction, speed, projectSpeed, measurement, vehicle);
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Log.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Decodes EncodedOffset on every read; used by CSV, Bytes and GetHashCode.
        /// </summary>
        public TimeSpan Offset
        {
            get
            {
                return Utilities.Date.Offset.FromByte(EncodedOffset);
            }
        }

        /// <summary>
        /// Copies every value as given; a version above CurrentVersion is logged as an error but
        /// the record is still filled in.
        /// </summary>
        public Record(int version, DateTime date, byte encodedOffset, int tenthSecond, Defines.Direction direction, int speed, double projectSpeed, Defines.Measurement measurement, Defines.Vehicle vehicle)
        {
            if (version > CurrentVersion)
                Log.Error("Record Version Is Newer Than Current Version - Cannot Open");

            Date = date;
            EncodedOffset = encodedOffset;
            TenthSecond = tenthSecond;
            Direction = direction;
            Speed = speed;
            ProjectSpeed = projectSpeed;
            Measurement = measurement;
            Vehicle = vehicle;
        }

        /// <summary>
        /// Two records are equal when date, encoded offset, tenth second, direction, speed, unit
        /// and class all match, with ProjectSpeed left out. Any object whose exact type is not
        /// Record, subclasses included, is rejected.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj.GetType() == typeof(Record))
            {
                Record recordRight = (Record)obj;

                if (!ReferenceEquals(this, recordRight))
                {
                    if (Date == recordRight.Date
                        && EncodedOffset == recordRight.EncodedOffset
                        && TenthSecond == recordRight.TenthSecond
                        && Direction == recordRight.Direction
                        && Speed == recordRight.Speed
                        && Measurement == recordRight.Measurement
                        && Vehicle == recordRight.Vehicle)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hashes the text built from the formatted fields, so records that Equals treats as the
        /// same produce the same string and land in the same HashSet bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return (String.Format("{0}{1}{2}{3}{4}{5}",
                Date, Offset, TenthSecond, Direction, Speed, Measurement, Vehicle)).GetHashCode();
        }

        /// <summary>
        /// Object.Equals handles nulls first: two nulls are equal, one null is not, and otherwise
        /// the instance Equals decides.
        /// </summary>
        public static bool operator ==(Record left, Record right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(Record left, Record right)
        {
            return !Object.Equals(left, right);
        }

        /// <summary>
        /// Sets ProjectSpeed to Speed in the project's unit, rounded to two places. Example: 100
        /// KPH for an MPH project gives 100 × 0.621371192 = 62.137…, rounded to 62.14; 60 MPH for a
        /// KPH project gives 60 ÷ 0.621371192 = 96.56. A matching unit copies Speed as it is.
        /// </summary>
        public void UpdateProjectSpeed(Defines.Measurement projectMeasurement)
        {
            if (Measurement != projectMeasurement)
            {
                if (projectMeasurement == Defines.Measurement.MPH)
                {
                    ProjectSpeed = Math.Round((Speed * 0.621371192), 2);
                }
                else
                {
                    ProjectSpeed = Math.Round((Speed / 0.621371192), 2);
                }
            }
            else
            {
                ProjectSpeed = Speed;
            }
        }

        /// <summary>
        /// Chooses which of the two CSV layouts CSVColumns and CSV produce; both properties read
        /// the same flag, so the header always matches the rows.
        /// </summary>
        private static bool ExportCSVAsVersion0 = false;

        /// <summary>
        /// Header line for CSV export, listing columns in the order CSV writes them.
        /// </summary>
        public static string CSVColumns
        {
            get
            {
                if (!ExportCSVAsVersion0)
                {
                    return (
                        "Version,UTC Date/Time,UTC Offset,Tenth Second,Direction,Speed,Speed Measurement,Vehicle Classification"
                    );
                }
                else
                {
                    return (
                        "Date/Time,Tenth Second,Direction,Speed,Speed Measurement,Vehicle Classification"
                    );
                }
            }
        }

        /// <summary>
        /// One exported row. The version 1 layout writes Date minus Offset, undoing the offset the
        /// parsers added, so a row read back by the V1 parser gets the same Date; the version 0
        /// layout writes Date as stored and has no offset column.
        /// </summary>
        public string CSV
        {
            get
            {
                if (!ExportCSVAsVersion0)
                {
                    string directionVal = Direction == Defines.Direction.Approach ? "A" : "D";
                    string measurementVal = Measurement == Defines.Measurement.MPH ? "M" : "K";
                    // Any class other than Car or Truck is written as B, which DecodeASCIIVehicle
                    // reads back as Motorcycle.
                    string vehicleVal = Vehicle == Defines.Vehicle.Car ? "C" : (Vehicle == Defines.Vehicle.Truck ? "T" : "B");

                    return (String.Format(
                        "{0},{1},{2},{3},{4},{5},{6},{7}",
                        "V1",
                        Date.Subtract(Offset).ToString("yyyy/MM/dd HH:mm:ss"),
                        Utilities.Date.Offset.ToString(Offset),
                        TenthSecond.ToString(),
                        directionVal,
                        Speed.ToString(),
                        measurementVal,
                        vehicleVal
                    ));
                }
                else
                {
                    string directionVal = Direction == Defines.Direction.Approach ? "A" : "D";
                    string measurementVal = Measurement == Defines.Measurement.MPH ? "M" : "K";
                    string vehicleVal = Vehicle == Defines.Vehicle.Car ? "C" : (Vehicle == Defines.Vehicle.Truck ? "T" : "B");

                    return (String.Format(
                        "{0},{1},{2},{3},{4},{5}",
                        Date.ToString("yyyy/MM/dd HH:mm:ss"),
                        TenthSecond.ToString(),
                        directionVal,
                        Speed.ToString(),
                        measurementVal,
                        vehicleVal
                    ));
                }
            }
        }

        /// <summary>
        /// Packs the record into the 8-byte layout CreateFromRawTrafficData reads: lead byte, four
        /// UTC bytes, encoded offset, speed, and the packed byte.
        /// </summary>
        public byte[] Bytes
        {
            get
            {
                byte firstByte = (byte)BinaryRecordInitiator.Version1;

                var UTCBytes = Utilities.Date.ToUTCBytes(Date, Offset);

                // Each field is shifted to its Defines offset and the results are added into one
                // byte, the reverse of the shift-and-mask in ParseVersion1EncodedByte; enum values
                // are stored as their positions in the Defines arrays.
                int tenthSecondDataBits = (TenthSecond << Defines.EncodedBitOffsets.TenthSecond);
                int measurementDataBits = (Array.IndexOf(Defines.Measurements, Measurement) << Defines.EncodedBitOffsets.Measurement);
                int directionDataBits = (Array.IndexOf(Defines.Directions, Direction) << Defines.EncodedBitOffsets.Direction);
                int vehicleDataBits = (Array.IndexOf(Defines.Vehicles, Vehicle) << Defines.EncodedBitOffsets.Classification);

                byte lastByte = (byte)(tenthSecondDataBits + measurementDataBits + directionDataBits + vehicleDataBits);

                // The cast keeps only the low 8 bits of Speed, so a speed of 300 would be written
                // as 44.
                byte[] bytes = { firstByte, UTCBytes[0], UTCBytes[1], UTCBytes[2], UTCBytes[3], EncodedOffset, (byte)Speed, lastByte };

                return bytes;
            }
        }

        #region Import & Export

        /// <summary>
        /// Writes the current ImportedRecords to a new GUID-named pair of files under the user's
        /// local application data folder: a manifest with id, time, count and source, and a data
        /// file of concatenated 8-byte records. The callback runs once on every path: after
        /// writing, after a logged write failure, when a folder cannot be created, and when there
        /// are no records, in which case nothing is written.
        /// </summary>
        public static void ArchiveImportedRecords(Action lambda)
        {
            if (ImportedRecords.Count > 0)
            {
                string guid = Guid.NewGuid().ToString().ToUpper();

                string archiveLocationImport = String.Format(
                    "{0}\\IxleDex",
                    System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    );
                string archiveLocationImports = String.Format(
                    "{0}\\Imports",
                    archiveLocationImport
                    );

                string archiveManifestFileName = String.Format("{0}.wtrm", guid);
                string archiveDataFileName = String.Format("{0}.wtrb", guid);

                // Each folder level is checked and created separately; a failure at either level
                // logs, runs the callback and returns without writing.
                if (!Directory.Exists(archiveLocationImport))
                {
                    try
                    {
                        Directory.CreateDirectory(archiveLocationImport);
                    }
                    catch
                    {
                        Log.Error("AppDomain Data Directory Does Not Exist, Could Not Create: {0}", archiveLocationImport);
                        lambda.Invoke();
                        return;
                    }
                }

                if (!Directory.Exists(archiveLocationImports))
                {
                    try
                    {
                        Directory.CreateDirectory(archiveLocationImports);
                    }
                    catch
                    {
                        Log.Error("Imports Directory Does Not Exist, Could Not Create: {0}", archiveLocationImports);
                        lambda.Invoke();
                        return;
                    }
                }

                try
                {
                    using (StreamWriter archiveManifestFile = new StreamWriter(String.Format(@"{0}\{1}", archiveLocationImports, archiveManifestFileName)))
                    {
                        // The manifest is hand-built text in a JSON-like shape with single quotes.
                        string fileContents = ""
                        + "{"
                        + "\r\n" + "    'guid': '" + guid + "',"
                        + "\r\n" + "    'date': '" + Utilities.Date.Seconds.Now() + "',"
                        + "\r\n" + "    'count': '" + ImportedRecords.Count + "',"
                        + "\r\n" + "    'source': 'file'"
                        + "\r\n" + "}";

                        archiveManifestFile.WriteLine(fileContents);
                        archiveManifestFile.Close();
                    }

                    // Records go out in the set's enumeration order, 8 bytes each, so the data
                    // file length is the count times 8 and the binary import path can read it
                    // back.
                    using (FileStream archiveDataFile = File.OpenWrite(String.Format(@"{0}\{1}", archiveLocationImports, archiveDataFileName)))
                    {
                        foreach (var record in ImportedRecords)
                        {
                            var data = record.Bytes;
                            archiveDataFile.Write(data, 0, data.Length);
                        }
                        archiveDataFile.Close();
                    }
                }
                catch(Exception e)
                {
                    Log.Error(e);
                }
            }

            lambda.Invoke();
            
            return;
        }

        #region Read Records

        /// <summary>
        /// Where imported records came from; the file imports set LocalFile.
        /// </summary>
        public enum ImportMethodType
        {
            RemoteCollector = 0,
            LocalCollector = 1,
            LocalFile = 2
        }

        /// <summary>
        /// Record encoding decided from the first byte of a header pair.
        /// </summary>
        public enum RecordType
        {
            Binary,
            ASCII,
            Undefined
        }

        /// <summary>
        /// Format version decided from both header bytes for text, or from the lead byte alone for
        /// binary.
        /// </summary>
        public enum RecordVersion
        {
            Version0,
            Version1,
            Undefined
        }

        /// <summary>
        /// Pairs the type and version for two adjacent bytes; callers accept a position only when
        /// neither is Undefined, so a text lead byte followed by the wrong second byte is rejected.
        /// </summary>
        private static Tuple<RecordType, RecordVersion> GetRecordIdentity(byte firstByte, byte secondByte)
        {
            return new Tuple<RecordType, RecordVersion>(
                GetRecordType(firstByte, secondByte),
                GetRecordVersion(firstByte, secondByte)
            );
        }

        /// <summary>
        /// Looks at the first byte only: the three text lead values map to ASCII and the binary
        /// lead value maps to Binary.
        /// </summary>
        private static RecordType GetRecordType(byte firstByte, byte secondByte)
        {
            if (firstByte == (byte)ASCIIRecordInitiator.Version0_19)
            {
                return RecordType.ASCII;
            }
            else if (firstByte == (byte)ASCIIRecordInitiator.Version0_20)
            {
                return RecordType.ASCII;
            }
            else if (firstByte == (byte)ASCIIRecordInitiator.Version1)
            {
                return RecordType.ASCII;
            }
            else if (firstByte == (byte)BinaryRecordInitiator.Version1)
            {
                return RecordType.Binary;
            }

            return RecordType.Undefined;
        }

        /// <summary>
        /// Text versions need both the matching lead byte and second byte; binary needs just the
        /// lead byte, so any second byte passes.
        /// </summary>
        private static RecordVersion GetRecordVersion(byte firstByte, byte secondByte)
        {
            if (firstByte == (byte)ASCIIRecordInitiator.Version0_19 && secondByte == (byte)ASCIIRecordInitiatorVersion.Version0_19)
            {
                return RecordVersion.Version0;
            }
            else if (firstByte == (byte)ASCIIRecordInitiator.Version0_20 && secondByte == (byte)ASCIIRecordInitiatorVersion.Version0_20)
            {
                return RecordVersion.Version0;
            }
            else if (firstByte == (byte)ASCIIRecordInitiator.Version1 && secondByte == (byte)ASCIIRecordInitiatorVersion.Version1)
            {
                return RecordVersion.Version1;
            }
            else if (firstByte == (byte)BinaryRecordInitiator.Version1)
            {
                return RecordVersion.Version1;
            }

            return RecordVersion.Undefined;
        }

        /// <summary>
        /// Encodes the string as UTF-8 and checks its first two bytes; strings shorter than two
        /// characters give Undefined.
        /// </summary>
        private static RecordVersion GetRecordVersion(string rawTrafficRecord)
        {
            if (rawTrafficRecord.Length >= 2)
            {
                byte[] rawTrafficBytes = Encoding.UTF8.GetBytes(rawTrafficRecord);

                if (rawTrafficBytes.Length >= 2)
                {
                    return GetRecordVersion(rawTrafficBytes[0], rawTrafficBytes[1]);
                }
            }

            return RecordVersion.Undefined;
        }

        /// <summary>
        /// Same check on a byte array; fewer than two bytes gives Undefined.
        /// </summary>
        private static RecordVersion GetRecordVersion(byte[] rawTrafficRecord)
        {
            if (rawTrafficRecord.Length >= 2)
            {
                return GetRecordVersion(rawTrafficRecord[0], rawTrafficRecord[1]);
            }

            return RecordVersion.Undefined;
        }

        /// <summary>
        /// Static holder for a version 0 import waiting for the user to pick a time zone.
        /// ProcessRecordsFromFile fills it, ProcessRecordsWithTimeZone reads it, and Clean empties
        /// it from the cancel, error and finish paths. It holds one pending import, and starting
        /// another overwrites it.
        /// </summary>
        private struct ActivelyProcessingRecords
        {
            public static RecordType recordsType = RecordType.Undefined;
            public static RecordVersion recordsVersion = RecordVersion.Undefined;

            public static string fileName = "";

            public static bool viaClassifier = false;
            public static bool viaArchive = false;

            public static Action lambda = null;

            /// <summary>
            /// Resets every field to its starting value, including dropping the stored callback
            /// reference.
            /// </summary>
            public static void Clean()
            {
                recordsType = RecordType.Undefined;
                recordsVersion = RecordVersion.Undefined;

                fileName = "";

                viaClassifier = false;
                viaArchive = false;

                lambda = null;
            }
        }

        /// <summary>
        /// Quick test on the start of a file: slides a two-byte window forward one byte at a time
        /// looking for valid header pairs. One text header is enough at once; binary needs several
        /// hits spaced one record apart: 3 for files over 16 bytes, 2 for over 8, else 1. Files
        /// under 8 bytes, unreadable files and scans without enough hits return false.
        /// </summary>
        public static bool FileIsRecords(string fileName)
        {
            if (!File.Exists(fileName))
            {
                Log.Error("File For Records Analysis Does Not Exist: {0}", fileName);
                return false;
            }

            Stream fileStream = null;

            try
            {
                using (fileStream = File.OpenRead(fileName))
                {
                    if (fileStream != null && fileStream.Length >= 8)
                    {
                        // Caps the scan at 64 steps of the index counter, so only the start of a
                        // large file is examined.
                        int maxReadLength = (int)Math.Min(fileStream.Length, 64);

                        int validRecordCount = 0;

                        // Example: a 20-byte file needs 3 binary headers, a 12-byte file 2, and an
                        // 8-byte file 1.
                        int minValidRecordCount = fileStream.Length > 16 ? 3 : fileStream.Length > 8 ? 2 : 1;

                        for (int index = 1; index < maxReadLength; index++)
                        {
                            // Two bytes are read per step; the Position -= 1 at the end of the
                            // step moves back one, so the window slides by a single byte.
                            int data1 = fileStream.ReadByte();
                            if (data1 == -1)
                                break;

                            int data2 = fileStream.ReadByte();
                            if (data2 == -1)
                                break;

                            RecordType recordsType = RecordType.Undefined;
                            RecordVersion recordsVersion = RecordVersion.Undefined;

                            var identify = GetRecordIdentity((byte)data1, (byte)data2);
                            recordsType = identify.Item1;
                            recordsVersion = identify.Item2;

                            if (recordsType != RecordType.Undefined && recordsVersion != RecordVersion.Undefined)
                            {
                                validRecordCount++;

                                if (recordsType == RecordType.ASCII || validRecordCount == minValidRecordCount)
                                {
                                    Log.Info("File Is Records: {0}", fileName);

                                    fileStream.Dispose();
                                    return true;
                                }

                                // File is too short for a full payload, stop trying.
                                if (fileStream.Length <= fileStream.Position + 7)
                                    break;

                                // After a binary hit the position jumps so that, with the step
                                // back below, the next pair read starts 8 bytes after this header,
                                // at the following record; index also jumps to count those bytes
                                // toward the 64-step limit.
                                fileStream.Position += ((int)BinaryRecordLength.Version1 - 1);
                                index += (int)BinaryRecordLength.Version1;
                            }

                            fileStream.Position -= 1;
                        }
                    }

                    fileStream.Dispose();
                }
            }
            catch
            {
                Log.Info("File Is Not Records: {0}", fileName);
                if (fileStream != null)
                    fileStream.Dispose();

                return false;
            }

            Log.Info("File Is Not Records: {0}", fileName);
            return false;
        }

        /// <summary>
        /// Starts a file import on a background task. It clears ImportedRecords and finds the first
        /// position anywhere in the file where a valid header pair appears, and that pair alone
        /// decides type and version for the whole file. Version 0 text pauses for a time zone,
        /// other formats go straight to ProcessRecordsFromValidFile, and a file with no header
        /// finishes with an empty set.
        /// </summary>
        public static void ProcessRecordsFromFile(string fileName, bool viaClassifier = false, bool viaArchive = false, Action lambda = null)
        {
            if (!File.Exists(fileName))
            {
                Log.Error("File For Records Processing Does Not Exist: {0}", fileName);
                return;
            }

            Task.Factory.StartNew(() =>
            {
                ImportedRecords = new HashSet<Record>();
                ImportMethod = ImportMethodType.LocalFile;

                Stream fileStream = null;

                try
                {
                    bool recordsExist = false;
                    RecordType recordsType = RecordType.Undefined;
                    RecordVersion recordsVersion = RecordVersion.Undefined;

                    using (fileStream = File.OpenRead(fileName))
                    {
                        if (fileStream != null)
                        {
                            if (fileStream.Length > 0)
                            {
                                // Slides byte by byte like FileIsRecords, but with no 64-step
                                // limit and stopping at the first valid pair.
                                for (int index = 1; index <= fileStream.Length; index++)
                                {
                                    int data1 = fileStream.ReadByte();
                                    if (data1 == -1)
                                        break;

                                    int data2 = fileStream.ReadByte();
                                    if (data2 == -1)
                                        break;

                                    var identify = GetRecordIdentity((byte)data1, (byte)data2);
                                    recordsType = identify.Item1;
                                    recordsVersion = identify.Item2;

                                    if (recordsType != RecordType.Undefined && recordsVersion != RecordVersion.Undefined)
                                    {
                                        recordsExist = true;
                                        break;
                                    }

                                    fileStream.Position -= 1;
                                }
                            }

                            fileStream.Dispose();

                            if (recordsExist)
                            {
                                // Version 0 rows have no offset, so the request is parked in
                                // ActivelyProcessingRecords and the UI is asked for a time zone;
                                // the flow resumes in ProcessRecordsWithTimeZone or ends in
                                // CancelActivelyProcessingRecords, and neither the finish step nor
                                // the callback runs here.
                                if (recordsVersion == RecordVersion.Version0)
                                {
                                    ActivelyProcessingRecords.recordsType = recordsType;
                                    ActivelyProcessingRecords.recordsVersion = recordsVersion;
                                    ActivelyProcessingRecords.fileName = fileName;
                                    ActivelyProcessingRecords.viaClassifier = viaClassifier;
                                    ActivelyProcessingRecords.viaArchive = viaArchive;
                                    ActivelyProcessingRecords.lambda = lambda;

                                    Events.Manager.PublishOnUIThread(Events.Messages.ImportRequestTimeZone);
                                }
                                else
                                {
                                    ProcessRecordsFromValidFile(
                                        recordsType,
                                        recordsVersion,
                                        fileName,
                                        viaClassifier,
                                        viaArchive,
                                        lambda
                                    );
                                }
                            }
                        }
                    }

                    // With no header the import still finishes, publishing the finish events for
                    // an empty set; when not via archive, nothing is written because the set is
                    // empty.
                    if (!recordsExist)
                    {
                        ProcessRecordsFinish(viaClassifier, viaArchive, lambda);
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including opening the file, goes to the shared error path,
                    // which clears state and runs the callback.
                    ProcessRecordsException(e, fileStream, fileName, viaClassifier, lambda);
                }

                return;
            });
        }

        /// <summary>
        /// Resumes a parked version 0 import with the chosen zone; the stored values are passed as
        /// arguments, so the Clean in the later finish step does not affect the running import.
        /// </summary>
        public static void ProcessRecordsWithTimeZone(TimeZoneInfo specifiedTimeZone)
        {
            ProcessRecordsFromValidFile(
                ActivelyProcessingRecords.recordsType,
                ActivelyProcessingRecords.recordsVersion,
                ActivelyProcessingRecords.fileName,
                ActivelyProcessingRecords.viaClassifier,
                ActivelyProcessingRecords.viaArchive,
                ActivelyProcessingRecords.lambda,
                specifiedTimeZone
            );
        }

        /// <summary>
        /// Abandons the parked import: classifier cleanup when it was a classifier import, closes
        /// the small modal, runs the stored callback, then clears the holder.
        /// </summary>
        public static void CancelActivelyProcessingRecords()
        {
            if (ActivelyProcessingRecords.viaClassifier)
                Classifier.CleanUp();

            Events.Manager.PublishOnUIThread(Events.Messages.CloseMiniModal);

            if (ActivelyProcessingRecords.lambda != null)
                ActivelyProcessingRecords.lambda.Invoke();

            ActivelyProcessingRecords.Clean();
        }

        /// <summary>
        /// Reads the whole file on a background task in the given format and fills a fresh
        /// ImportedRecords. Lines or blocks that fail to parse are skipped; an exception anywhere
        /// goes to ProcessRecordsException and skips the finish step, and otherwise
        /// ProcessRecordsFinish runs, even for an empty file.
        /// </summary>
        public static void ProcessRecordsFromValidFile(
            RecordType recordsType,
            RecordVersion recordsVersion,
            string fileName,
            bool viaClassifier,
            bool viaArchive,
            Action lambda = null,
            TimeZoneInfo specifiedTimeZone = null
        )
        {
            if (!File.Exists(fileName))
            {
                Log.Error("File For Records Processing Does Not Exist: {0}", fileName);
                return;
            }

            Task.Factory.StartNew(() =>
            {
                ImportedRecords = new HashSet<Record>();
                ImportMethod = ImportMethodType.LocalFile;

                Stream fileStream = null;

                try
                {
                    using (fileStream = File.OpenRead(fileName))
                    {
                        if (fileStream != null)
                        {
                            if (fileStream.Length > 0)
                            {
                                // ImportBegin is published only for non-empty files.
                                Events.Manager.PublishOnUIThread(Events.Messages.ImportBegin);

                                if (recordsType == RecordType.Binary)
                                {
                                    bool reading = true;

                                    // Binary loop: skip bytes until a lead byte, read the rest of
                                    // the record, parse it, repeat. Bytes between records are
                                    // ignored, so stray data does not stop the import.
                                    while (reading)
                                    {
                                        byte recordsByte = 0;

                                        for (int index = 1; index <= fileStream.Length; index++)
                                        {

                                            int data = fileStream.ReadByte();
                                            if (data == -1)
                                            {
                                                reading = false;
                                                break;
                                            }

                                            recordsByte = (byte)data;

                                            if (BinaryRecordInitiators.Contains(recordsByte))
                                                break;
                                        }

                                        if (BinaryRecordInitiators.Contains(recordsByte))
                                        {
                                            int recordSize = 0;

                                            if (recordsByte == (byte)BinaryRecordInitiator.Version1)
                                            {
                                                recordSize = (int)BinaryRecordLength.Version1;
                                            }

                                            if (recordSize > 0)
                                            {
                                                byte[] rawTrafficData = new byte[recordSize];

                                                rawTrafficData[0] = recordsByte;

                                                // If the file ends part way through a record,
                                                // reading is cleared and the partial record is
                                                // dropped.
                                                for (int index = 1; index < recordSize; index++)
                                                {
                                                    int data = fileStream.ReadByte();
                                                    if (data != -1)
                                                        rawTrafficData[index] = (byte)data;
                                                    else
                                                        reading = false;
                                                }

                                                if (reading)
                                                {
                                                    Record record = CreateFromRawTrafficData(rawTrafficData);
                                                    if (record != null)
                                                        ImportedRecords.Add(record);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The scan reached the end of the file without finding
                                            // a lead byte, so reading stops.
                                            reading = false;
                                        }
                                    }
                                }
                                else if (recordsType == RecordType.ASCII)
                                {
                                    string recordLine;

                                    // Text mode reads line by line, as UTF-8 unless a byte order
                                    // mark says otherwise; each line is parsed with the file-level
                                    // version, and null results such as header rows are skipped.
                                    using (StreamReader file = new StreamReader(fileStream, encoding: Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: 65536))
                                    {
                                        while ((recordLine = file.ReadLine()) != null)
                                        {
                                            Record record = CreateFromRawTrafficData(recordsVersion, recordLine, specifiedTimeZone);
                                            if (record != null)
                                                ImportedRecords.Add(record);
                                        }

                                        file.Close();
                                    }
                                }
                            }

                            fileStream.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    ProcessRecordsException(e, fileStream, fileName, viaClassifier, lambda);
                    return;
                }

                ProcessRecordsFinish(viaClassifier, viaArchive, lambda);
            });
        }

        /// <summary>
        /// Error path shared by both import steps: clears parked state, closes the stream, cleans
        /// up the classifier when needed, tells the UI to refresh, reopen the add-data modal and
        /// show an error, logs, then runs the callback.
        /// </summary>
        private static void ProcessRecordsException(Exception e, Stream fileStream, string fileName, bool viaClassifier, Action lambda = null)
        {
            ActivelyProcessingRecords.Clean();

            if (fileStream != null)
                fileStream.Dispose();

            if (viaClassifier)
                Classifier.CleanUp();

            Events.Manager.PublishOnUIThread(Events.Messages.ImportedRecordsUpdated);
            Events.Manager.PublishOnUIThread(Events.Messages.OpenModalAddTrafficData);
            Events.Manager.PublishOnUIThread(Events.Messages.ImportError);

            Log.Error("Error Opening File For Read: {0}", fileName);
            Log.Error(e);

            if (lambda != null)
                lambda.Invoke();
        }

        /// <summary>
        /// Completes an import. With viaArchive set, only the callback runs: records are not
        /// archived again and no import events are published. Otherwise the classifier is cleaned
        /// up if used and the records are archived, and the archive callback refreshes the UI, sets
        /// Classifier.RetrievedData, publishes the matching finish event and finally runs the
        /// caller's callback.
        /// </summary>
        public static void ProcessRecordsFinish(bool viaClassifier, bool viaArchive, Action lambda = null)
        {
            ActivelyProcessingRecords.Clean();

            if (viaArchive)
            {
                if (lambda != null)
                    lambda.Invoke();
            }
            else
            {
                if (viaClassifier)
                    Classifier.CleanUp();

                ArchiveImportedRecords(() =>
                {
                    Events.Manager.PublishOnUIThread(Events.Messages.ImportedRecordsUpdated);
                    Events.Manager.PublishOnUIThread(Events.Messages.CloseSecondaryModal);

                    // RetrievedData is reset first and becomes true only for a classifier import
                    // that produced at least one record.
                    Classifier.RetrievedData = false;

                    if (viaClassifier)
                    {
                        if (ImportedRecords.Count > 0)
                        {
                            Classifier.RetrievedData = true;
                        }

                        Events.Manager.PublishOnUIThread(Events.Messages.ClassifierImportFinished);
                    }
                    else
                    {
                        Events.Manager.PublishOnUIThread(Events.Messages.ImportFinished);
                    }

                    if (lambda != null)
                        lambda.Invoke();

                    return;
                });
            }
        }

        #endregion

        #endregion
    }
}
