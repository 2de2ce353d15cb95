/*
 * Keeps the window size, position and state and the last chart settings tab in a text file under
 * the roaming application data folder. Load runs once, when the class is first used, and fills a
 * SettingsValues by reflection: each name=value line is matched to a field of that name. Save
 * writes every instance field back in the same form, and both directions use the invariant
 * culture, so the file reads the same under any locale.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;

namespace IxleDex.Utilities
{
    public static class UserSettings
    {
        public class SettingsValues
        {
            public double WindowWidth = 1280;
            public double WindowHeight = 800;
            public double WindowTop = -99999;  // -99999: not set
            public double WindowLeft = -99999;
            public int LastChartSettingsTab = 0;
            /// <summary>
            /// The window state is stored as an int in a field because only fields are saved and
            /// loaded; the WindowState property is a cast over it and is not written itself.
            /// </summary>
            private int windowState = 0;

            public WindowState WindowState
            {
                get { return (WindowState)windowState; }
                set { windowState = (int)value; }
            }
        }

        /// <summary>
        /// NonPublic is included so that the private windowState field is saved and loaded along
        /// with the public fields.
        /// </summary>
        private const BindingFlags ValueFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static readonly string SettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxleDex", "settings.txt");

        public static SettingsValues Settings = Load();

        // One "name=value" line a setting
        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                using (StreamWriter file = new StreamWriter(SettingsFile))
                {
                    // Fields are written in the order reflection returns them; Load does not
                    // depend on that order, because it looks each name up.
                    foreach (FieldInfo field in typeof(SettingsValues).GetFields(ValueFields))
                        file.WriteLine("{0}={1}", field.Name, Convert.ToString(field.GetValue(Settings), CultureInfo.InvariantCulture));
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private static SettingsValues Load()
        {
            SettingsValues settings = new SettingsValues();
            if (!File.Exists(SettingsFile))
                return settings;
            try
            {
                foreach (string line in File.ReadAllLines(SettingsFile))
                {
                    // The line is split at the first '=' only, so a value that contains '=' stays
                    // whole.
                    string[] pair = line.Split(new[] { '=' }, 2);
                    FieldInfo field = typeof(SettingsValues).GetField(pair[0], ValueFields);
                    // Unknown names and lines without '=' are skipped. A value that cannot be
                    // converted throws, and the catch below ends the loop: fields read before that
                    // line keep their values, and the rest keep their defaults.
                    if (field != null && pair.Length == 2)
                        field.SetValue(settings, Convert.ChangeType(pair[1], field.FieldType, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            return settings;
        }
    }
}
