using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;

namespace GameLauncherCore
{
    // Cheap drive facts consulted before every parallel I/O decision. A drive
    // probed earlier in this process is taken from the cache rather than
    // probed again: a game folder does not move drives while running.
    internal static class DriveProbe
    {
        private static readonly ConcurrentDictionary<string, int> cache =
            new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static int HashThreadsFor(string folder)
        {
            int cpu = Math.Clamp(Environment.ProcessorCount / 2, 1, 4);
            if (PatchParameters.FileHashThreads > 0)
                return Math.Clamp(PatchParameters.FileHashThreads, 1, 16);
            string root;
            try
            {
                root = Path.GetPathRoot(Path.GetFullPath(folder));
            }
            catch
            {
                return Math.Min(cpu, 2);
            }
            if (String.IsNullOrEmpty(root))
                return Math.Min(cpu, 2);
            return cache.GetOrAdd(root, d =>
            {
                bool? seekPenalty = IncursSeekPenalty(d);
                if (seekPenalty == true) return 1;
                if (seekPenalty == false) return cpu;
                return Math.Min(cpu, 2);
            });
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct STORAGE_PROPERTY_QUERY
        {
            public int PropertyId;
            public int QueryType;
            public byte AdditionalParameters;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEVICE_SEEK_PENALTY_DESCRIPTOR
        {
            public uint Version;
            public uint Size;
            public byte IncursSeekPenalty;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFileW(
            string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
            uint creationDisposition, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(
            IntPtr device, uint ioControlCode, ref STORAGE_PROPERTY_QUERY inBuffer, uint inBufferSize,
            out DEVICE_SEEK_PENALTY_DESCRIPTOR outBuffer, uint outBufferSize,
            out uint bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private const uint IOCTL_STORAGE_QUERY_PROPERTY = 0x002D1400;
        private const int StorageDeviceSeekPenaltyProperty = 7;
        private const int PropertyStandardQuery = 0;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint OPEN_EXISTING = 3;

        // Returns whether reads on the drive pay a seek at every random
        // position (spinning media), or null when it cannot be said. The
        // device is opened without any access rights, which is enough for
        // this query.
        public static bool? IncursSeekPenalty(string driveRoot)
        {
            if (!OperatingSystem.IsWindows() || driveRoot.Length < 2 || driveRoot[1] != ':')
                return null;
            IntPtr device = IntPtr.Zero;
            try
            {
                device = CreateFileW(
                    "\\\\.\\" + driveRoot.Substring(0, 2), 0,
                    FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                if (device == IntPtr.Zero || device == INVALID_HANDLE_VALUE)
                    return null;
                var query = new STORAGE_PROPERTY_QUERY
                {
                    PropertyId = StorageDeviceSeekPenaltyProperty,
                    QueryType = PropertyStandardQuery
                };
                DEVICE_SEEK_PENALTY_DESCRIPTOR rsp;
                uint returned;
                if (!DeviceIoControl(device, IOCTL_STORAGE_QUERY_PROPERTY,
                        ref query, (uint)Marshal.SizeOf<STORAGE_PROPERTY_QUERY>(),
                        out rsp, (uint)Marshal.SizeOf<DEVICE_SEEK_PENALTY_DESCRIPTOR>(),
                        out returned, IntPtr.Zero) || returned < 9)
                    return null;
                return rsp.IncursSeekPenalty != 0;
            }
            catch
            {
                return null;
            }
            finally
            {
                if (device != IntPtr.Zero && device != INVALID_HANDLE_VALUE)
                    CloseHandle(device);
            }
        }
    }
}
