// Game server stand-in: not the real game server. A plain HTTP server on 127.0.0.1 (a free port)
// that answers the three requests the game sends: its current time, the end of the current week
// and the list of daily notifications (platformBildirim.json).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed class GameServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string notifications;

    /// <summary>The server's clock.</summary>
    public Func<DateTime> Clock = () => DateTime.Now;

    public string Address { get; }

    public GameServer()
    {
        using (StreamReader reader = new StreamReader(typeof(GameServer).Assembly.GetManifestResourceStream("platformBildirim.json")))
        {
            notifications = reader.ReadToEnd();
        }
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Address = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Address + "/");
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    private void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            DateTime now = Clock();
            // The week runs from Sunday to Saturday and ends on Saturday at 23:59:59.
            DateTime weekEnd = now.Date.AddDays(7 - (int)now.DayOfWeek).AddSeconds(-1);
            string body = (context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath) switch
            {
                "GET /game/time" => now.ToString("yyyy-MM-dd HH:mm:ss"),
                "GET /game/weekEndDate" => weekEnd.ToString("yyyy-MM-dd HH:mm:ss"),
                "POST /game/platformBildirim" => notifications,
                _ => null
            };
            context.Response.StatusCode = body == null ? 404 : 200;
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not Found");
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
