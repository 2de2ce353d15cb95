/*
 * Administrative helpers that only act when Flags.ADMIN is set. One removes the whole database
 * directory from disk, and the other builds a list of randomly generated Model.Record values for
 * testing. Both check the flag first. When it is off, they log an error and return without effect:
 * no deletion happens, or an empty list comes back.
 */
using System;
using System.Collections.Generic;

using Model = IxleDex.Model;

using System.Windows;

using System.IO;

namespace IxleDex.Utilities
{
    public static class Admin
    {
        /// <summary>
        /// Deletes the database directory and everything under it, because the recursive flag is
        /// true. If the directory does not exist, nothing happens and no error is logged.
        /// </summary>
        public static void DeleteDatabase()
        {
            if (!Flags.ADMIN)
            {
                Log.Error("Attempted Administrative Action But ADMIN Is Disabled");
                return;
            }

            if (Directory.Exists(Model.Database.DatabaseDirectory))
            {
                Directory.Delete(Model.Database.DatabaseDirectory, true);
            }
        }

        /// <summary>
        /// Builds count records. Each one gets a timestamp drawn from a fixed range of seconds, a
        /// tenthSecond from 0 to 9, a speed from 20 to 59 used for both speed and projectSpeed, MPH
        /// units, a fixed encodedOffset of 128, and random direction and vehicle values. The upper
        /// bounds of Random.Next are exclusive. A count of zero or less gives an empty list.
        /// </summary>
        public static List<Model.Record> CreateFakeRecords(int count)
        {
            List<Model.Record> records = new List<Model.Record>();
            if (!Flags.ADMIN)
            {
                Log.Error("Attempted Administrative Action But ADMIN Is Disabled");
                return records;
            }

            Random random = new Random();

            for (int i = 0; i < count; i++)
            {
                DateTime dateTime = Date.UTCFromSeconds(random.Next(1429574401, 1430135999));

                byte encodedOffset = 128;
                int tenthSecond = random.Next(0, 10);
                // Enum.Parse on a numeric string picks the member whose underlying value is 0 or
                // 1. In the same way, the vehicle line below picks value 0, 1 or 2.
                Defines.Direction direction = (Defines.Direction)Enum.Parse(typeof(Defines.Direction), random.Next(0, 2).ToString());

                int speed = random.Next(20, 60);

                Defines.Measurement measurement = Defines.Measurement.MPH;

                Defines.Vehicle vehicle = (Defines.Vehicle)Enum.Parse(typeof(Defines.Vehicle), random.Next(0, 3).ToString());

                records.Add(new Model.Record(
                        version: Model.Record.CurrentVersion,
                        date: dateTime,
                        encodedOffset: encodedOffset,
                        tenthSecond: tenthSecond,
                        direction: direction,
                        speed: speed,
                        projectSpeed: speed,
                        measurement: measurement,
                        vehicle: vehicle
                    ));
            }

            return records;
        }
    }
}
