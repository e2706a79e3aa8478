/*
 * Builds an absolute path inside the user's application-data folder, under a subfolder named after
 * the running app domain.
 */
using System;
using System.IO;

namespace Gnomic.IO {
    public static class ApplicationData {
        public static string GetFullPath(string path) {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            return Path.GetFullPath(Path.Combine(folder, AppDomain.CurrentDomain.FriendlyName, path));
        }
    }
}
