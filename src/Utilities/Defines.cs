/*
 * Holds the app's shared constants and the enums for direction, measurement, vehicle and compass
 * position. Their int values are stored by Database and serve as list indices. The nested classes
 * give the bit layout for unpacking a binary record byte.
 */
using System.Collections.Generic;

namespace IxleDex.Utilities
{
    public static class Defines
    {
        public const string AppVersion = "1.0.0";

        public const int MaxTrafficRecordsPerProject = 1000000;

        // Milliseconds a busy popup stays up at least, so that it can be read
        public const int ArtificialDelayForPopup = 1000;

        /// <summary>
        /// Database's In relies on Approach = 0 and Depart = 1 matching its flag positions.
        /// </summary>
        public enum Direction { Approach, Depart }

        public enum Measurement { MPH, KPH }

        public enum Vehicle { Car, Truck, Motorcycle }

        // Names with spaces are members with underscores; the index of CompassPositionNames is the member's value
        public enum CompassPosition
        {
            Undefined,
            /// <summary>
            /// None is an alias with the value 0, so CompassPositionName(None) gives "None".
            /// </summary>
            None = Undefined,
            North,
            North_East,
            East,
            South_East,
            South,
            South_West,
            West,
            North_West
        }

        /// <summary>
        /// Nine names, whose indices 0 to 8 match the enum values.
        /// </summary>
        public static readonly List<string> CompassPositionNames = new List<string>
        {
            "None", "North", "North East", "East", "South East", "South", "South West", "West", "North West"
        };

        public static readonly Measurement[] Measurements = { Measurement.MPH, Measurement.KPH };
        public static readonly Direction[] Directions = { Direction.Approach, Direction.Depart };
        public static readonly Vehicle[] Vehicles = { Vehicle.Car, Vehicle.Truck, Vehicle.Motorcycle };

        public static string CompassPositionName(CompassPosition position)
        {
            // A value outside 0 to 8 throws ArgumentOutOfRangeException.
            return CompassPositionNames[(int)position];
        }

        public static string MeasurementName(Measurement measurement)
        {
            return measurement.ToString();
        }

        // The 8th byte of a binary record: tenth second (bits 0-3), measurement (4), direction (5), classification (6-7)
        public static class EncodedBitOffsets
        {
            public const int TenthSecond = 0;
            public const int Measurement = 4;
            public const int Direction = 5;
            public const int Classification = 6;
        }

        public static class EncodedBitMasks
        {
            /// <summary>
            /// A field is read by shifting the byte right by its offset and then masking. For
            /// example, 0x67 gives tenth second 7, measurement 0, direction 1 and classification 1.
            /// </summary>
            public const int TenthSecond = 0x0F;
            public const int Measurement = 0x01;
            public const int Direction = 0x01;
            public const int Classification = 0x03;
        }
    }
}
