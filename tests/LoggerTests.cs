/*
 * Tests the static Logger by its visible effects: each test points the application-data folder at
 * a new temp directory, calls Init, logs, then reads the files under Logs. Since Logger keeps
 * static state across tests, each test calls Init again, and the last test loads a separate copy
 * of the assembly to reach a never-initialized Logger.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace Gnomic.IO.Tests {
    public class LoggerTests {
        static string FreshLogsFolder() {
            // On Unix, .NET takes the application-data folder from XDG_CONFIG_HOME, so every call
            // gets an empty logs folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
            return ApplicationData.GetFullPath("Logs");
        }

        [Fact]
        public void InitDeletesOldestLogsBeyondTenAndPicksNextNumberOfToday() {
            var logs = FreshLogsFolder();
            Directory.CreateDirectory(logs);
            // Month and day are unpadded, matching the names of the log files.
            var today = $"{DateTime.Today.Year}_{DateTime.Today.Month}_{DateTime.Today.Day}";
            var now = DateTime.Now;
            // Two files carry today's name with numbers 1 and 2; eleven old ones get older by the
            // hour.
            for (var i = 0; i < 13; i++) {
                var path = Path.Combine(logs, i < 2 ? $"{today}_{i + 1}.txt" : $"old{i}.txt");
                File.WriteAllText(path, "");
                // Math.Min gives old11 and old12 the same age; with old10 they are the three
                // oldest, so keeping ten plus the new log leaves 11.
                File.SetLastWriteTime(path, now.AddHours(-Math.Min(i, 11)));
            }

            Logger.Init(LogCategory.Info);
            Logger.Log(LogCategory.Info, "Test", "next");

            Assert.Equal(11, Directory.GetFiles(logs).Length);
            Assert.All(new[] { 10, 11, 12 }, i => Assert.False(File.Exists(Path.Combine(logs, $"old{i}.txt"))));
            Assert.True(File.Exists(Path.Combine(logs, "old9.txt")));
            // The new log takes number 3 after today's 1 and 2.
            Assert.EndsWith("\tnext", File.ReadAllText(Path.Combine(logs, $"{today}_3.txt")).TrimEnd());
        }

        [Fact]
        public void LogStringWritesTabSeparatedLineAboveThresholdToChosenOutputs() {
            var logs = FreshLogsFolder();
            Logger.Init(LogCategory.Info, LogOptions.File);
            Logger.Log(LogCategory.Debug, "Test", "dropped");
            Logger.Log(LogCategory.Info, "Test", "kept");

            // A line holds the timestamp, category, source and message, separated by tabs; the
            // Debug entry falls below Info and is not written.
            var fields = Assert.Single(File.ReadAllLines(Assert.Single(Directory.GetFiles(logs)))).Split('\t');
            Assert.Equal(new[] { "Info", "Test", "kept" }, fields[1..]);
            var time = DateTime.ParseExact(fields[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.True(Math.Abs((DateTime.Now - time).TotalMinutes) < 1);

            var console = new StringWriter();
            var stdout = Console.Out;
            // Console output goes to a StringWriter; the finally block restores it so other tests
            // still write to the real console.
            Console.SetOut(console);
            try {
                Logger.Init(LogCategory.Info, LogOptions.Console);
                Logger.Log(LogCategory.Warning, "Test", "shown");
            } finally {
                Console.SetOut(stdout);
            }
            Assert.EndsWith("\tWarning\tTest\tshown", console.ToString().TrimEnd());
            // A console-only Init adds no file.
            Assert.Single(Directory.GetFiles(logs));
        }

        [Fact]
        public void LogStringBuilderWritesLineFromSharedBuilder() {
            var logs = FreshLogsFolder();
            Logger.Init(LogCategory.Info);
            var sb = Logger.AcquireStringBuilder();
            sb.Append("built");
            Logger.Log(LogCategory.Error, "Test", sb);

            var line = Assert.Single(File.ReadAllLines(Assert.Single(Directory.GetFiles(logs))));
            Assert.EndsWith("\tError\tTest\tbuilt", line);
            // After Log, the shared builder holds the full formatted line.
            Assert.Equal(line, sb.ToString());
            // Acquiring returns the same builder, emptied.
            Assert.Same(sb, Logger.AcquireStringBuilder());
            Assert.Equal(0, sb.Length);
        }

        [Fact]
        public void LogBeforeInitThrows() {
            // A collectible load context gives a second copy of Logger whose static state is still
            // uninitialized.
            var context = new AssemblyLoadContext("fresh", true);
            try {
                var logger = context.LoadFromAssemblyPath(typeof(Logger).Assembly.Location).GetType(typeof(Logger).FullName);
                var category = logger.Assembly.GetType(typeof(LogCategory).FullName);
                // Parameter types must come from the loaded copy, since its LogCategory differs
                // from the test's own.
                var log = logger.GetMethod("Log", new[] { category, typeof(string), typeof(string) });
                var args = new[] { Enum.ToObject(category, 1), "Test", "early" };
                // DoNotWrapExceptions lets the InvalidOperationException surface instead of a
                // TargetInvocationException.
                Assert.Throws<InvalidOperationException>(() => log.Invoke(null, BindingFlags.DoNotWrapExceptions, null, args, null));
            } finally {
                context.Unload();
            }
        }
    }
}
