using System;
using System.Collections.Generic;

namespace GameLauncherCore
{
    public static class DiskSpaceEstimator
    {
        public struct FileChange
        {
            public long NewSize;
            public long OldSize;
            public long DownloadSize;

            public FileChange(long newSize, long oldSize, long downloadSize)
            {
                NewSize = newSize;
                OldSize = oldSize;
                DownloadSize = downloadSize;
            }
        }

        public const long SafetyMargin = 512L * 1024 * 1024;

        // files[] is in manifest order, which is the order the updater writes
        // and deletes. A delta file's patch is consumed as the file is
        // rewritten, so the bytes in flight at any moment are one delete plus
        // one write, and what is already on disk is never on disk a second time.
        public static long StreamingTargetPeak(IList<FileChange> files)
        {
            long peak = 0;
            long current = 0;
            for (int i = 0; i < files.Count; i++)
            {
                var f = files[i];
                peak = Math.Max(peak, current + f.NewSize);
                current += f.NewSize - f.OldSize;
            }
            return peak;
        }

        // Each DownloadFile holds its .tmp from open to flush, and the cap only
        // throttles at the moment a downloader asks for a file. So the peak is
        // that many of the manifest's largest download files together; it does
        // not shrink with the length of the patch list.
        public static long InFlightCachePeak(IList<FileChange> files, int filesInFlight)
        {
            if (filesInFlight < 1) filesInFlight = 1;
            var sizes = new List<long>(files.Count);
            for (int i = 0; i < files.Count; i++)
                if (files[i].DownloadSize > 0) sizes.Add(files[i].DownloadSize);
            sizes.Sort((s1, s2) => s2.CompareTo(s1));
            long sum = 0;
            for (int i = 0; i < sizes.Count && i < filesInFlight; i++)
                sum += sizes[i];
            return sum;
        }

        public static long InPlaceTargetGrowth(IList<FileChange> files)
        {
            long growth = 0;
            for (int i = 0; i < files.Count; i++)
            {
                long g = files[i].NewSize - files[i].OldSize;
                if (g > 0) growth += g;
            }
            return growth;
        }

        public static long IncrementalCachePeak(long largestPatchSize, long changedFilesSize, long largestChangedFile)
        {
            long modifiedFileBytes = Math.Min(changedFilesSize, 2L * largestPatchSize);
            return largestPatchSize + 2L * modifiedFileBytes + largestChangedFile;
        }

        public static List<KeyValuePair<string, long>> RequiredPerDrive(
            string rootDrive, long rootNeed, string cacheDrive, long cacheNeed)
        {
            var result = new List<KeyValuePair<string, long>>(2);
            if (String.Equals(rootDrive, cacheDrive, StringComparison.OrdinalIgnoreCase))
            {
                result.Add(new KeyValuePair<string, long>(
                    rootDrive, Math.Max(0L, rootNeed) + Math.Max(0L, cacheNeed) + SafetyMargin));
            }
            else
            {
                result.Add(new KeyValuePair<string, long>(rootDrive, Math.Max(0L, rootNeed) + SafetyMargin));
                result.Add(new KeyValuePair<string, long>(cacheDrive, Math.Max(0L, cacheNeed) + SafetyMargin));
            }
            return result;
        }
    }
}
