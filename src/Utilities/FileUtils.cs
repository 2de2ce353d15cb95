/*
 * Deletes a file and logs any exception through Log; it also keeps a shared last-used folder that
 * starts as the user's Documents folder.
 */
using System;
using System.IO;

namespace IxleDex.Utilities
{
    public static class FileUtils
    {
        public static string LastDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        // Returns true when the file is gone afterwards
        public static bool Delete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            // The result is checked after the try, so a missing path, or a null one (which
            // File.Exists reports as absent), also returns true.
            return !File.Exists(path);
        }
    }
}
