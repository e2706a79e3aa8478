/*
 * Writes timestamped, tab-separated log lines to a daily numbered text file, the console, or both,
 * after a one-time Init call. Init prunes old files, picks a fresh file name and stores its path
 * in folderPath; both public Log overloads then drop entries below the LogCategory threshold,
 * build a line, and hand it to the private Log, which routes it according to LogOptions.
 * AcquireStringBuilder hands out one shared, cleared builder for composing messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Gnomic.IO {
    public static class Logger {
        const string LogFolderName = "Logs";
        const int MaxNumberOfLogs = 10;
        static readonly Encoding Encoding = Encoding.UTF8;
        static readonly string DateFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// One buffer shared by every caller; each AcquireStringBuilder call clears whatever a
        /// previous caller left in it.
        /// </summary>
        static readonly StringBuilder stringBuilder = new StringBuilder(1024);

        static bool isInitialized;

        /// <summary>
        /// Holds the log directory during Init and the chosen log file's path afterward.
        /// </summary>
        static string folderPath;

        public static LogCategory LogCategory;

        public static LogOptions LogOptions;


        private static void CheckIsInitialized() {
            if (!isInitialized)
                throw new InvalidOperationException("Not initialized, call Init() before using");
        }

        /// <summary>
        /// Opens and closes the file in append mode for every line, and silently drops any write
        /// failure, so logging never throws from here.
        /// </summary>
        private static void Log(LogCategory category, string line) {
            if ((LogOptions & LogOptions.File) == LogOptions.File) {
                try {
                    using (StreamWriter sw = new StreamWriter(folderPath, true, Encoding)) {
                        sw.WriteLine(line);
                    }
                } catch (Exception) { }
            }

            if ((LogOptions & LogOptions.Console) == LogOptions.Console) {
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// Must run before any public Log call, which otherwise throws InvalidOperationException.
        /// </summary>
        public static void Init(LogCategory categoryLevel, LogOptions options = LogOptions.File) {
            LogCategory = categoryLevel;
            LogOptions = options;

            folderPath = ApplicationData.GetFullPath(LogFolderName);


            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            else {
                var fileNames = Directory.GetFiles(folderPath);

                // Pruning only starts once there are more than MaxNumberOfLogs files; exactly 10
                // are left untouched.
                if (fileNames.Length > MaxNumberOfLogs) {
                    var fileNamesByWriteTime = new SortedList<(DateTime, string), string>(fileNames.Length - MaxNumberOfLogs);
                    foreach (var oldFileName in fileNames) {
                        // The key pairs the write time with the name, so two files with equal
                        // timestamps still get distinct keys.
                        fileNamesByWriteTime[(Directory.GetLastWriteTime(oldFileName), oldFileName)] = oldFileName;
                    }

                    // SortedList keeps write times, then names, in ascending order, so the first Count -
                    // MaxNumberOfLogs entries are the oldest. With 13 files, indices 0 to 2 are
                    // deleted and 10 remain.
                    for (int i = 0; i < fileNamesByWriteTime.Count - MaxNumberOfLogs; i++) {
                        try {
                            File.Delete(fileNamesByWriteTime.Values[i]);
                        } catch (Exception ex) {
                            Log(LogCategory.Error, $"Exception deleting old log: {fileNamesByWriteTime.Values[i]}, {ex.GetType().Name}: {ex.Message}");
                        }
                    }
                }
            }

            var initFileName = $"{DateTime.Today.Year}_{DateTime.Today.Month}_{DateTime.Today.Day}";
            var fileNamesOfToday = Directory.GetFiles(folderPath, $"{initFileName}*");

            // Numbering starts after the count of files matching today's prefix; with three
            // matches the first candidate is suffix 4, and the loop keeps incrementing while that
            // file exists.
            var n = fileNamesOfToday.Length;
            var path = "";

            string fileName;
            do {
                n++;
                fileName = $"{initFileName}_{n}";
                path = Path.Combine(folderPath, fileName + ".txt");
            } while (File.Exists(path));

            // From here on folderPath is a file path, not a directory.
            folderPath = path;
            isInitialized = true;
        }

        public static void Log(LogCategory category, string type, StringBuilder sb) {
            CheckIsInitialized();

            // Categories compare by declaration order, so with a Warning threshold, Debug and Info
            // entries are skipped.
            if (category < LogCategory)
                return;

            // Each Insert goes to index 0, so the reversed order yields time, category, type, then
            // the caller's text; the caller's builder is modified in place.
            sb
                .Insert(0, '\t')
                .Insert(0, type.ToString())
                .Insert(0, '\t')
                .Insert(0, category.ToString())
                .Insert(0, '\t')
                .Insert(0, DateTime.Now.ToString(DateFormat));

            var line = sb.ToString();
            Log(category, line);
        }

        public static void Log(LogCategory category, string type, string msg) {
            CheckIsInitialized();

            if (category < LogCategory)
                return;

            var line = $"{DateTime.Now.ToString(DateFormat)}\t{category}\t{type}\t{msg}";
            Log(category, line);
        }

        public static StringBuilder AcquireStringBuilder() {
            stringBuilder.Clear();
            return stringBuilder;
        }
    }

    /// <summary>
    /// Declaration order sets severity for the threshold comparison in Log.
    /// </summary>
    public enum LogCategory {
        Debug,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Values combine bitwise; Log tests File and Console independently.
    /// </summary>
    [Flags]
    public enum LogOptions {
        None = 0,
        File = 1,
        Console = 2,
        FileAndConsole = File | Console
    }
}
