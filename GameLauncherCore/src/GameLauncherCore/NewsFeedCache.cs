using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace GameLauncherCore;

// The launcher's news feed, downloaded in the background and **kept** per product, per server and per
// language — so the block opens with what the server last sent, then is redrawn when the fresh answer
// arrives. One download per address runs at a time.
public sealed class NewsFeedCache
{
    private readonly Func<string, Task<string?>> download;

    private readonly Dictionary<string, Task<string?>> running = new(StringComparer.Ordinal);
    readonly object gate = new();

    public NewsFeedCache(Func<string, Task<string?>> download) =>
        this.download = download ?? throw new ArgumentNullException(nameof(download));

    public static string FileFor(string directory, string gameTitle, string serverId, string language) =>
        Path.Combine(directory, "news_" + Safe(gameTitle) + "_" + Safe(serverId) + "_" + Safe(language) + ".json");

    public Task<string?> DownloadAsync(string url)
    {
        lock (gate)
        {
            if (running.TryGetValue(url, out var pending)) return pending;
            pending = DownloadOnceAsync(url);
            if (!pending.IsCompleted) running[url] = pending;
            return pending;
        }
    }

    private async Task<string?> DownloadOnceAsync(string url)
    {
        try
        {
            return await Task.Run(() => download(url)).ConfigureAwait(false);
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            lock (gate) running.Remove(url);
        }
    }

    public static async Task<string?> ReadAsync(string path) => await Task.Run(() =>
    {
        try
        {
            if (!File.Exists(path)) return null;
            var text = File.ReadAllText(path, Encoding.UTF8);
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    });

    public static async Task<bool> WriteAsync(string path, string content) => await Task.Run(() =>
    {
        var temp = path + ".tmp";
        try
        {
            var folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(temp, content, new UTF8Encoding(false));
            File.Move(temp, path, overwrite: true);
            return true;
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            try { File.Delete(temp); } catch (Exception) { }
            return false;
        }
    });

    // Only a fresh payload that differs from what is shown replaces it, so a redraw never puts the same
    // page back under the cursor.
    public static bool NeedsRedraw(string shown, string fresh)
    {
        if (string.IsNullOrWhiteSpace(fresh)) return false;
        return !string.Equals(shown, fresh, StringComparison.Ordinal);
    }

    static string Safe(string part)
    {
        if (string.IsNullOrEmpty(part)) return "_";
        var invalid = Path.GetInvalidFileNameChars();
        return new string(part.Select(c => invalid.Contains(c) || c == '_' || char.IsWhiteSpace(c) ? '-' : c).ToArray());
    }
}
