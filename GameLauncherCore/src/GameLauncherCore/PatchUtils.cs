using System.Diagnostics;
using System.Globalization;

namespace GameLauncherCore
{
    public static class PatchUtils
    {
        // The separator that is not this system's own, so paths written on the other kind of system still split.
        public static readonly char AltDirectorySeparatorChar = Path.DirectorySeparatorChar == '/' ? '\\' : '/';

        private static FileStream instanceLock;

        public static string ToMegabytes(long bytes) => (bytes / 1048576.0).ToString("0.00", CultureInfo.InvariantCulture);

        public static string ToKilobytes(long bytes) => (bytes / 1024.0).ToString("0.00", CultureInfo.InvariantCulture);

        public static string GetPathWithTrailingSeparatorChar(string path)
        {
            char last = path[path.Length - 1];
            return last == Path.DirectorySeparatorChar || last == AltDirectorySeparatorChar || last == '/' ? path : path + Path.DirectorySeparatorChar;
        }

        public static string GetCurrentExecutablePath() => Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName;

        // The SelfPatcher stands beside the launcher's executable.
        public static string GetDefaultSelfPatcherExecutablePath(string name)
        {
            if (OperatingSystem.IsWindows() && !Path.HasExtension(name))
                name += ".exe";
            return Path.Combine(Path.GetDirectoryName(GetCurrentExecutablePath()) ?? AppContext.BaseDirectory, name);
        }

        // The launcher's installed version, from Launcher_version.data; empty when there is none.
        public static string GetCurrentAppVersion()
        {
            string path = Path.Combine(LauncherStorage.VersionsDirectory, "Launcher_version.data");
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }

        // True when another launcher process already holds the launcher folder's lock. The lock is held for the
        // life of this process and released by the system when it ends.
        public static bool SingleInstanceCheck()
        {
            string path = Path.Combine(LauncherStorage.DataDirectory, "launcher.lock");
            try
            {
                instanceLock = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static void AddIgnoredPath(VersionInfo versionInfo, string path)
        {
            if (!versionInfo.IgnoredPaths.Contains(path))
                versionInfo.IgnoredPaths.Add(path);
        }
    }
}
