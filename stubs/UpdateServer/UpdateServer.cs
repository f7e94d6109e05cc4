// Stand-in for the maker's update server, which cannot be had here. It answers every GET with the
// newest release's build number as the JSON UpdateChecker parses, {"Version": "<build>"}, read on
// each request from the first line ("V x.y, Build N") of the release changelog it was started with.
// Start: dotnet run --project stubs/UpdateServer -- <port> <changelog file>
using System.Net;
using System.Text;
using System.Text.Json;

namespace TrickyTracker.Stubs;

public static class UpdateServer
{
    public static void Main(string[] args)
    {
        using HttpListener listener = Start(int.Parse(args[0]), args[1]);
        Console.WriteLine($"Update server stand-in on http://127.0.0.1:{args[0]}/, serving {args[1]}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Listens on 127.0.0.1 at port until the returned listener is stopped.
    /// </summary>
    public static HttpListener Start(int port, string changelogPath)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string firstLine = File.ReadLines(changelogPath).First();
                string build = firstLine.Split("Build")[1].Trim();
                byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { Version = build }));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
        return listener;
    }
}
