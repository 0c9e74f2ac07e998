using System.Net;
using System.Net.Sockets;

namespace GameLauncher.Tests;

// A static file server on 127.0.0.1 over a folder of the test's own; answers Range requests, counts requests
// per path, and can be stopped to play a host that is down.
public sealed class TestHost : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, int> hits = new Dictionary<string, int>();

    public string Root { get; } = Directory.CreateTempSubdirectory("host").FullName;
    public string Url { get; }

    public TestHost()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public int Hits(string path)
    {
        lock (hits)
            return hits.TryGetValue(path, out int count) ? count : 0;
    }

    public string Put(string path, string text) => Put(path, System.Text.Encoding.UTF8.GetBytes(text));

    public string Put(string path, byte[] data)
    {
        string file = Path.Combine(Root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, data);
        return Url + path;
    }

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/'));
            lock (hits)
                hits[path] = Hits(path) + 1;
            string file = Path.Combine(Root, path);
            try
            {
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    continue;
                }
                byte[] data = File.ReadAllBytes(file);
                int from = 0;
                string range = context.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes="))
                {
                    from = int.Parse(range.Substring(6).Split('-')[0]);
                    if (from >= data.Length)
                    {
                        context.Response.StatusCode = 416;
                        continue;
                    }
                    context.Response.StatusCode = 206;
                    context.Response.AddHeader("Content-Range", $"bytes {from}-{data.Length - 1}/{data.Length}");
                }
                context.Response.ContentLength64 = data.Length - from;
                await context.Response.OutputStream.WriteAsync(data, from, data.Length - from);
            }
            catch (Exception)
            {
            }
            finally
            {
                try { context.Response.Close(); } catch (Exception) { }
            }
        }
    }

    public void Dispose()
    {
        try { listener.Stop(); } catch (Exception) { }
        try { Directory.Delete(Root, true); } catch (Exception) { }
    }
}
