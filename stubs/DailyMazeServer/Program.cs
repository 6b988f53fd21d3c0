// Stand-in for the game's daily maze server (not the real one): a small HTTP server on 127.0.0.1
// that answers WebRequest in JSON from the mazes in mazes.txt (release_date,num_grid,data_string a
// line) and today's date. With --maintenance every answer is {"errcd":1}.
// Start: dotnet run --project stubs/DailyMazeServer -- PORT [--maintenance]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;

public static class DailyMazeServer
{
    public static bool bMaintenance;

    public static void Main(string[] args)
    {
        bMaintenance = Array.IndexOf(args, "--maintenance") >= 0;
        int port = args.Length > 0 && args[0] != "--maintenance" ? int.Parse(args[0]) : 8080;
        Start(port);
        Console.WriteLine("daily maze server on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                byte[] body = JsonSerializer.SerializeToUtf8Bytes(bMaintenance ? new Dictionary<string, object> { { "errcd", 1 } } : Answer(ctx.Request.Url.AbsolutePath.Trim('/'), ctx.Request.QueryString["year"]));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static Dictionary<string, object> Answer(string path, string year)
    {
        DateTime today = DateTime.Today;
        List<string[]> mazes = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "mazes.txt"))
            .Where(l => l.Trim() != string.Empty).Select(l => l.Trim().Split(new[] { ',' }, 3)).ToList();
        Func<string[], DateTime> date = m => DateTime.ParseExact(m[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
        List<string[]> released = mazes.Where(m => date(m) <= today).OrderByDescending(date).ToList();
        Dictionary<string, object> reply = new Dictionary<string, object> { { "errcd", 0 } };
        switch (path)
        {
            case "years":
                reply["years"] = released.Select(m => date(m).Year).Distinct().ToArray();
                break;
            case "level_data":
                reply["levelData"] = released.Where(m => date(m).Year.ToString() == year)
                    .Select(m => new Dictionary<string, object> { { "release_date", m[0] }, { "num_grid", int.Parse(m[1]) }, { "data_string", m[2] } }).ToArray();
                break;
            case "next_release":
                string[] next = mazes.Where(m => date(m) > today).OrderBy(date).FirstOrDefault();
                if (next == null) reply["errcd"] = 2;
                else reply["next_release"] = next[0];
                break;
            default:
                reply["errcd"] = 2;
                break;
        }
        return reply;
    }
}
