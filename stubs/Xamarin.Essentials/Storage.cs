// Stands in for the Xamarin.Essentials package (storage): there is no device here, so the data lives in files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory => Folder("cache");

        public static string AppDataDirectory => Folder("appdata");

        internal static string Folder(string name = "")
        {
            string root = Environment.GetEnvironmentVariable("RENVETEC_DATA_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenveTec");
            return Directory.CreateDirectory(Path.Combine(root, name)).FullName;
        }

        internal static T Read<T>(string file) where T : new()
        {
            string path = Path.Combine(Folder(), file);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();
        }

        internal static void Write(string file, object value)
        {
            File.WriteAllText(Path.Combine(Folder(), file), JsonConvert.SerializeObject(value));
        }
    }

    /// <summary>
    /// Values are kept unencrypted in a JSON file in the data folder, where the platform keeps them
    /// in its encrypted key store.
    /// </summary>
    public static class SecureStorage
    {
        const string Name = "securestorage.json";
        static readonly object gate = new object();

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
                return Task.FromResult(FileSystem.Read<Dictionary<string, string>>(Name).TryGetValue(key, out string value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            lock (gate)
            {
                var values = FileSystem.Read<Dictionary<string, string>>(Name);
                values[key] = value;
                FileSystem.Write(Name, values);
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (gate)
                FileSystem.Write(Name, new Dictionary<string, string>());
        }
    }

    public static class VersionTracking
    {
        /// <summary>
        /// Of the platform's version-tracking values only this one exists here, and it stays false
        /// until Track runs.
        /// </summary>
        public static bool IsFirstLaunchForCurrentVersion { get; private set; }

        // Called by the host at each launch of the app, as the platform does: records the version launched.
        public static void Track()
        {
            var versions = FileSystem.Read<List<string>>("versions.json");
            IsFirstLaunchForCurrentVersion = !versions.Contains(AppInfo.VersionString);
            if (IsFirstLaunchForCurrentVersion)
            {
                versions.Add(AppInfo.VersionString);
                FileSystem.Write("versions.json", versions);
            }
        }
    }
}
