/*
 * Appends a line stamped with the current local time to a text file in the program's folder under
 * the common application data folder, creating that folder when it is missing.
 */
using System;
using System.IO;

namespace GalroNix {
    static class Log
    {
        private static readonly object fileLock = new object();

        public static void WriteLine(String line)
        {
            Directory.CreateDirectory(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GalroNix"));
            string logPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "GalroNix\\OSCEWLog.txt");
            // The lock keeps concurrent callers from opening the file at the same time; each call
            // opens, appends and closes it.
            lock (fileLock)
            using (StreamWriter writer = new StreamWriter(logPath, true))
            {
                writer.WriteLine(DateTime.Now + ": " + line);
            }
        }
    }
}
