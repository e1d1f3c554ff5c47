// Plain stand-in for CursorCraft's list server: an in-memory server list over HTTP on 127.0.0.1.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Web;

public static class ListServerHost
{
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args[1]);
        Console.WriteLine($"List server listening on http://127.0.0.1:{args[0]}/");
        Thread.Sleep(Timeout.Infinite);
    }

    // Starts serving on http://127.0.0.1:{port}/ in the background; Stop() the listener to end it.
    public static HttpListener Start(int port, string key)
    {
        var servers = new ConcurrentDictionary<string, object>();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                try { Handle(context, servers, key); }
                catch (Exception e) { Reply(context.Response, 500, e.Message); }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Handle(HttpListenerContext context, ConcurrentDictionary<string, object> servers, string key)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        if (request.HttpMethod != "POST" || (path != "/add" && path != "/remove" && path != "/list"))
        {
            Reply(context.Response, 404, "Not found");
            return;
        }
        NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
        if (form["serverKey"] != key)
        {
            Reply(context.Response, 403, "Wrong serverKey");
            return;
        }
        string uuid = form["serverUuid"] ?? "";
        if (path == "/add")
            servers[uuid] = new
            {
                ip = request.RemoteEndPoint.Address.ToString(),
                name = form["serverName"] ?? "",
                port = int.Parse(form["serverPort"] ?? "0"),
                players = int.Parse(form["serverPlayers"] ?? "0"),
                capacity = int.Parse(form["serverCapacity"] ?? "0"),
                extras = form["serverExtras"] ?? ""
            };
        else if (path == "/remove")
            servers.TryRemove(uuid, out _);
        else
        {
            object[] list = servers.Values.ToArray();
            Reply(context.Response, 200, JsonSerializer.Serialize(new { count = list.Length, servers = list }, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }), "application/json");
            return;
        }
        Reply(context.Response, 200, "OK");
    }

    static void Reply(HttpListenerResponse response, int status, string text, string type = "text/plain")
    {
        byte[] body = Encoding.UTF8.GetBytes(text);
        response.StatusCode = status;
        response.ContentType = type;
        response.OutputStream.Write(body, 0, body.Length);
        response.Close();
    }
}
