/*
 * Runs the daily-maze screens end to end against a local HTTP server from DailyMazeServer.Start,
 * on a free loopback port. Before each Boot, the program is pointed at that server through the
 * DAILY_MAZE_URL environment variable. The tests cover listing years and days, switching years
 * while a reply is still outstanding, and playing a day to three stars. They also cover the error
 * when no server answers or it reports maintenance, and resuming a suspended daily game after a
 * restart. Dispose closes whatever server the test started.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// デイリー迷路: サーバーの代わり(stubs/DailyMazeServer)に WebRequest でつなぐ
public class DailyTests : Play
{
    /// <summary>
    /// Each test instance picks its own port, so servers from different tests do not share one.
    /// </summary>
    readonly int iPort = FreePort();
    HttpListener server;

    /// <summary>
    /// Binding to port 0 lets the OS choose an unused port; the number is read and the listener is
    /// stopped so the server can bind it.
    /// </summary>
    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// The URL and the maintenance flag must be set before Boot so the program starts with them;
    /// with bServer false nothing listens, so loading fails. Returns the daily screen text.
    /// </summary>
    string BootDaily(bool bServer)
    {
        Environment.SetEnvironmentVariable("DAILY_MAZE_URL", "http://127.0.0.1:" + iPort + "/");
        DailyMazeServer.bMaintenance = false;
        if (bServer) server = DailyMazeServer.Start(iPort);
        Boot();
        return Do("daily");
    }

    public override void Dispose()
    {
        // server stays null in tests that never started one.
        if (server != null) server.Close();
        base.Dispose();
    }

    [Fact]
    public void DailyMazesAreListedPlayedAndCounted()
    {
        string s = BootDaily(true);
        Assert.Contains("TextNextRelease: 2099/01/01\nTextTotalStars: 0\n", s);
        Assert.Contains("Year: 2026\nimage: ImageBar\nYear: 2025\n", s);
        Assert.Contains("Day: 261201 2026-12-01 7x7\nDay: 261115 2026-11-15 9x9\nDay: 260110 2026-01-10 7x7\n", s);
        // 2025 の応答が届く前に 2026 を押し直す
        DailyMazeSelect select = (DailyMazeSelect)UnityEngine.Object.FindObjectOfType(typeof(DailyMazeSelect));
        select.OnClickYearButton("2025");
        select.OnClickYearButton("2026");
        // The late reply for the first 2025 click must not disturb the list; the 2025 days must
        // appear under the bar right after their year.
        s = Do("year 2025");
        Assert.Contains("Year: 2026\nYear: 2025\nimage: ImageBar\n", s);
        Assert.Contains("Day: 251224 2025-12-24 7x7\nDay: 250505 2025-05-05 7x7\n", s);

        s = Do("year 2026;day 261201");
        Assert.Contains("LabelLevel: 261201\n", s);
        // "wait 3" gives the result panel time to appear after the goal.
        s = Do("tap;tap*4;swipe left;tap*2;swipe left;tap*4;wait 3");
        Assert.Contains("Star3\n[ButtonRetry]\n[ButtonBack]\n", s);
        Assert.Contains("[ad] native", Engine.Log);
        Assert.Contains("TextTotalStars: 3\n", Do("quit;daily"));
        // The daily star total shows only on the daily screen, not on its home screen.
        s = Do("dailyhome");
        Assert.DoesNotContain("TextTotalStars", s);
        Assert.Contains("[ButtonDaily]", s);
    }

    [Fact]
    public void ErrorWithoutTheServerThenLoadsOnceItRuns()
    {
        Assert.Contains("Error: Could not load the daily mazes", BootDaily(false));
        // The failed first load is not kept: once the server runs, opening the daily screen again
        // loads the list.
        server = DailyMazeServer.Start(iPort);
        string s = Do("daily");
        Assert.DoesNotContain("Error: Could not", s);
        Assert.Contains("Year: 2026", s);
    }

    [Fact]
    public void MaintenanceShowsTheErrorPanel()
    {
        Environment.SetEnvironmentVariable("DAILY_MAZE_URL", "http://127.0.0.1:" + iPort + "/");
        server = DailyMazeServer.Start(iPort);
        // bMaintenance is static and shared by all tests, so it is set only around this Boot and
        // cleared again right after the daily command.
        DailyMazeServer.bMaintenance = true;
        Boot();
        string s = Do("daily");
        DailyMazeServer.bMaintenance = false;
        Assert.Contains("Error: Could not load the daily mazes", s);
        Assert.True(DataManager.Instance.dailyDataMng.isMente);
    }

    [Fact]
    public void SuspendedDailyMazeGoesOnAfterTheProgramStartsAgain()
    {
        BootDaily(true);
        Do("day 261201;tap;tap*2;suspend");

        // The moves before and after the restart add up to the run in
        // DailyMazesAreListedPlayedAndCounted: tap, tap*2 here plus tap*2 later equal its
        // tap;tap*4.
        string s = Restart();
        Assert.Contains("LabelLevel: 261201\n", s);
        Assert.Contains("you: cell (3,1) facing E", s);
        s = Do("tap*2;swipe left;tap*2;swipe left;tap*4;wait 3");
        Assert.Contains("Star3\n[ButtonRetry]\n[ButtonBack]\n", s);
        Assert.Contains("TextTotalStars: 3\n", Do("quit;daily"));
    }
}
