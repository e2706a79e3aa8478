/*
 * Sets up logging at Info level to both file and console, logs each command-line argument, then
 * logs a count built in the logger's shared StringBuilder, and prints where the logs folder
 * resolves.
 */
using System;

namespace Gnomic.IO.Example {
    static class Program {
        static void Main(string[] args) {
            Logger.Init(LogCategory.Info, LogOptions.FileAndConsole);
            foreach (var arg in args)
                Logger.Log(LogCategory.Info, "Argument", arg);
            Logger.Log(LogCategory.Debug, "Example", "Below the threshold, so not logged");

            var sb = Logger.AcquireStringBuilder();
            sb.Append($"Logged {args.Length} arguments");
            Logger.Log(LogCategory.Info, "Example", sb);

            Console.WriteLine(ApplicationData.GetFullPath("Logs"));
        }
    }
}
