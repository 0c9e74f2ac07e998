using System;
using System.Globalization;

namespace GameLauncherCore;

// The words the play screen shows under its bar while a patch downloads:
// "340 of 1,000 MB · 1.8 MB/s · about 4 min left".
public static class DownloadProgressText
{
    // Shown, not the progress line, once a stage has no fixed end.
    public const string Unpacking = "Unpacking…";

    private const string Separator = " · ";
    private const double KB = 1024;
    private const double MB = 1024.0 * 1024;
    private const double GB = 1024.0 * 1024 * 1024;

    // What the play screen shows right now, or null while it has nothing true to show.
    //
    // Unpacking gets a fixed word instead of a guess.
    public static string Describe(PatchStage stage, IDownloadTotals totals, double? bytesPerSecond)
    {
        if (stage == PatchStage.ExtractingFilesFromArchive) return Unpacking;
        if (totals == null || totals.BytesToDownload <= 0) return null;

        switch (stage)
        {
            case PatchStage.DownloadingFiles:
            case PatchStage.UpdatingFiles:
                if (totals.BytesDownloaded >= totals.BytesToDownload) return null;
                return Format(totals.BytesDownloaded, totals.BytesToDownload, bytesPerSecond);

            default: return null;
        }
    }
    // The same reading, split for the screen — size and speed on the left, time remaining on the right — or `null` whenever
    // `Describe` has nothing true to show, so the two agree without the screen doing any arithmetic.
    public static DownloadProgressParts DescribeParts(PatchStage stage, IDownloadTotals totals, double? bytesPerSecond)
    {
        var full = Describe(stage, totals, bytesPerSecond);
        if (full == null) return null;
        if (full == Unpacking) return new DownloadProgressParts(Unpacking, "");

        var done = Math.Max(0L, totals.BytesDownloaded);
        var total = totals.BytesToDownload;
        var left = Size(Math.Min(done, total)) + " of " + Size(total);
        var right = "";
        if (bytesPerSecond is double speed && speed > 0 && !double.IsInfinity(speed))
        {
            left += Separator + Speed(speed);
            if (total > done) right = TimeLeft((total - done) / speed);
        }
        return new DownloadProgressParts(left, right);
    }

    // "340 of 1,000 MB · 1.8 MB/s · about 4 min left".
    //
    // Without a speed the line is only "340 of 1,000 MB".
    public static string Format(long done, long total, double? bytesPerSecond)
    {
        if (done < 0) done = 0;
        if (total > 0 && done > total) done = total;

        var parts = Size(done) + " of " + Size(total);
        if (bytesPerSecond is double speed && speed > 0 && !double.IsInfinity(speed))
        {
            parts += Separator + Speed(speed);
            if (total > done) parts += Separator + TimeLeft((total - done) / speed);
        }
        return parts;
    }

    // A count of bytes in gigabytes, megabytes or kilobytes, whichever is the largest unit it reaches.
    public static string Size(long bytes)
    {
        if (bytes < 0) bytes = 0;
        if (bytes >= GB) return Number(bytes / GB) + " GB";
        if (bytes >= MB) return Number(bytes / MB) + " MB";
        // Never under 1 KB once there is a byte, so a download that is underway never reads as empty.
        return (bytes > 0 ? Math.Max(1L, (long)Math.Round(bytes / KB, MidpointRounding.AwayFromZero)) : 0L)
            .ToString(CultureInfo.InvariantCulture) + " KB";
    }

    // Megabytes per second from one megabyte per second up, kilobytes per second below that.
    public static string Speed(double bytesPerSecond)
    {
        if (bytesPerSecond >= MB) return Number(bytesPerSecond / MB) + " MB/s";
        // Never "0" while bytes are moving: that would say the download has stopped.
        return Math.Max(1L, (long)Math.Round(bytesPerSecond / KB, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture) + " KB/s";
    }

    // Seconds under a minute, then minutes, then hours and minutes.
    public static string TimeLeft(double seconds)
    {
        if (double.IsNaN(seconds) || seconds < 0) seconds = 0;
        if (seconds < 10) return "about " + Math.Max(1L, (long)Math.Ceiling(seconds)).ToString(CultureInfo.InvariantCulture) + " s left";

        if (seconds < 60)
        {
            // Rounded to five seconds, so the figure does not change on every reading.
            var coarse = ((long)(Math.Round(seconds / 5.0, MidpointRounding.AwayFromZero) * 5.0));
            if (coarse >= 60) return "about 1 min left";
            return "about " + coarse.ToString(CultureInfo.InvariantCulture) + " s left";
        }

        var minutes = (long)Math.Round(seconds / 60.0, MidpointRounding.AwayFromZero);
        if (minutes < 60) return "about " + minutes.ToString(CultureInfo.InvariantCulture) + " min left";

        var hours = minutes / 60;
        var rest = minutes % 60;
        return "about " + hours.ToString(CultureInfo.InvariantCulture) + " h"
            + (rest > 0 ? " " + rest.ToString(CultureInfo.InvariantCulture) + " min" : "") + " left";
    }

    // One place for the unit decimal, so "1.2 MB" and "12 MB" read the same everywhere they appear.
    //
    // Culture-invariant.
    private static string Number(double value)
    {
        // Above ten the fraction is noise, and a rounded whole number fits a crowded line.
        if (value < 9.95) return value.ToString("0.0", CultureInfo.InvariantCulture);
        return Math.Round(value, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture);
    }
}

// What `DownloadProgressText.DescribeParts` splits a download's reading into.
//
// Two places because the left one is the sentence, read across the screen, while the right one is a wait — anchoring
// it right keeps the line from jumping as the speed figure grows a digit.
public sealed class DownloadProgressParts(string left, string right)
{
    public string Left { get; } = left ?? "";
    public string Right { get; } = right ?? "";
}
