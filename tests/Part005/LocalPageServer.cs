/*
 * Runs an HttpListener on a loopback port found by briefly binding a TcpListener to port 0. A
 * background loop answers each request from the page dictionary by absolute path, with 404 for
 * unknown paths, until the listener is closed.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PelreNix.Tests.Part005;

/// <summary>Serves made-up pages by path from 127.0.0.1 on a free port; any other path gets 404.</summary>
internal sealed class LocalPageServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public string Host { get; }

    public LocalPageServer(IReadOnlyDictionary<string, string> pages)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Host = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener.Prefixes.Add(Host + "/");
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                HttpListenerContext ctx;
                // Dispose closes the listener, which makes GetContextAsync throw; the catch then
                // ends the loop instead of faulting the task.
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                // Only the path is matched, so a query string does not change the page served.
                // AbsolutePath keeps percent-encoding, which the %20 key in the lookup test relies
                // on.
                bool known = pages.TryGetValue(ctx.Request.Url!.AbsolutePath, out var page);
                ctx.Response.StatusCode = known ? 200 : 404;
                if (known) await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(page!));
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}
