/*
 * Integration tests of ParseController, its leaderboards, the user handler and the country lookup,
 * run against a Parse backend. Launch builds a controller and sends Awake and Start. Frames then
 * pumps Update until a condition holds or the time runs out. The tests share static state:
 * HttpClient.DefaultProxy, Application.internetReachability, ParseUser.CurrentUser and several
 * singletons. For that reason parallel runs are disabled. Each Inited call uses a fresh GUID as
 * the app id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PClient;
using Parse;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PClientTests
{
    // The code's fixed IP-service addresses go to this machine, where nothing answers unless a test serves them.
    static readonly IWebProxy nowhere = new WebProxy("http://127.0.0.1:9");

    static PClientTests()
    {
        // The static constructor runs once before the first test. Tests that change the proxy must
        // put this value back.
        HttpClient.DefaultProxy = nowhere;
    }

    /// <summary>
    /// Builds a ParseController as the scene does and sends Awake and Start.
    /// </summary>
    static ParseController Launch(string appId)
    {
        ParseController controller = new GameObject("ParseController").AddComponent<ParseController>();
        controller.appId = appId;
        controller.StageLeaderBoardTag = "Week";
        controller.RaceLeaderboardTag = "Race";
        controller.gameObject.SendMessage("Awake");
        controller.gameObject.SendMessage("Start");
        return controller;
    }

    static void Frames(ParseController controller, Func<bool> until)
    {
        // At most 500 frames of 10 ms each, about five seconds. The final assert turns a timeout
        // into a failure.
        for (int frame = 0; frame < 500 && !until(); frame++)
        {
            controller.gameObject.SendMessage("Update");
            Thread.Sleep(10);
        }
        Assert.True(until());
    }

    static ParseController Inited()
    {
        ParseController controller = Launch(Guid.NewGuid().ToString());
        Frames(controller, () => controller.HasInited);
        return controller;
    }

    static void Row(string className, string column, string key, int score, bool mine = false)
    {
        ParseObject po = new ParseObject(className) { [column] = key, ["Score"] = score };
        // Attaching CurrentUser makes the row count as this player's own score.
        if (mine)
            po["User"] = ParseUser.CurrentUser;
        // Blocks until the row is stored, so later queries see it.
        po.SaveAsync().Wait();
    }

    static ParseUser StoredUser()
    {
        return ParseUser.Query.WhereEqualTo("UID", ParseConfig.Instance.GetUID()).FindAsync().Result.Single();
    }

    [Fact]
    public void FirstLaunchSignsUpARandomPlayerForThisDevice()
    {
        Inited();
        ParseUser stored = StoredUser();
        Assert.StartsWith("Player", stored.Username);
        Assert.Equal(ParseUser.CurrentUser.Username, stored.Username);
        Assert.Equal(CountryCode.Instance.Country_Code, stored["Country"]);
        foreach (string money in new[] { "Gold", "Sliver", "Copper" })
            Assert.Equal(0, stored[money]);
        // The password is the device's own, not one that every player shares.
        Assert.True(ParseUser.LogInAsync(stored.Username, "123456", CancellationToken.None).ContinueWith(t => t.IsFaulted).Result);
    }

    [Fact]
    public void LaterLaunchLogsInByDeviceAndKeepsTheBetterOfTwoRows()
    {
        ParseController first = Inited();
        // The app id, name and week are captured before LogOut, because the later launches need
        // them.
        string app = first.appId, name = ParseUser.CurrentUser.Username, week = ServerTime.Instance.WeekString;
        // Two week rows, 5 and 9, and two stage-1 race rows, 30 and 20. The assertions below
        // expect the week board to keep only 9 and my race score to be 20.
        Row("Week", "Week", week, 5, true);
        Row("Week", "Week", week, 9, true);
        Row("Race", "Total", "time1", 30, true);
        Row("Race", "Total", "time1", 20, true);
        PUserHandle.Instance.user.LogOut();

        // While unreachable, 20 frames must neither log in nor finish init. The finally block
        // restores reachability so that later launches and later tests are online.
        Application.internetReachability = NetworkReachability.NotReachable;
        try
        {
            ParseController offline = Launch(app);
            for (int frame = 0; frame < 20; frame++)
                offline.gameObject.SendMessage("Update");
            Assert.Null(ParseUser.CurrentUser);
            Assert.False(offline.HasInited);
        }
        finally
        {
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        ParseController later = Launch(app);
        Frames(later, () => later.HasInited);
        Assert.Equal(name, ParseUser.CurrentUser.Username);
        Assert.Equal(new[] { 9 }, later.GetLeaderboardData(LeaderboardType.Week, 1, 10, false, new CancellationTokenSource()).Result.Select(po => po.Get<int>("Score")));
        Assert.Equal(20, later.GetLeaderboardMyScore(1));
        Assert.Equal(1, later.GetLeaderboardTotalCount(1).Result);

        // A newer account of this device whose password this install doesn't hold: the log-in fails and Init ends.
        new ParseUser { Username = "Other", Password = "other", ["UID"] = ParseConfig.Instance.GetUID() }.SignUpAsync(CancellationToken.None).Wait();
        ParseController refused = Launch(app);
        // Waits on CanInit rather than HasInited, because this launch ends without logging in.
        Frames(refused, () => refused.CanInit());
        Assert.Null(ParseUser.CurrentUser);
    }

    [Fact]
    public void WeekBoardSavesIncrementsAndPullsRanks()
    {
        ParseController controller = Inited();
        // Two saves of 50 appear below as a single row of 51.
        controller.SaveLeaderboardData(new WeekLeaderboardData(50), LeaderboardType.Week);
        controller.SaveLeaderboardData(new WeekLeaderboardData(50), LeaderboardType.Week);
        foreach (int score in new[] { 10, 30, 70 })
            Row("Week", "Week", ServerTime.Instance.WeekString, score);
        // This row is under a different week key, so it must not appear in this week's ranks.
        Row("Week", "Week", "2000-W01", 60);

        Func<int, int, bool, IEnumerable<int>> scores = (min, max, ascend) =>
            controller.GetLeaderboardData(LeaderboardType.Week, min, max, ascend, new CancellationTokenSource()).Result?.Select(po => po.Get<int>("Score"));
        // Ranks 1 to 3, descending, are 70, 51 and 30. The 10 is rank 4. Ascending, rank 1 is 10,
        // so ranks 2 to 3 are 30 and 51. A min above the max gives null.
        Assert.Equal(new[] { 70, 51, 30 }, scores(1, 3, false));
        Assert.Equal(new[] { 30, 51 }, scores(2, 3, true));
        Assert.Null(scores(3, 2, true));
    }

    [Fact]
    public void RaceBoardCountsMyRankAndTheTotalOfAStage()
    {
        ParseController controller = Inited();
        // Before any save, stage 2 reports 100000 as my score.
        Assert.Equal(100000, controller.GetLeaderboardMyScore(2));
        controller.SaveLeaderboardData(new WeekLeaderboardData(40), LeaderboardType.Total, 2);
        foreach (int score in new[] { 20, 40, 90 })
            Row("Race", "Total", "time2", score);
        Row("Race", "Total", "time3", 10);

        // Stage 2 holds my 40 plus 20, 40 and 90, so four rows. Three of them score 40 or less,
        // which matches the expected 3. The stage-3 row is left out of both counts.
        Assert.Equal(40, controller.GetLeaderboardMyScore(2));
        Assert.Equal(3, controller.GetLeaderboardMyCount(2).Result);
        Assert.Equal(4, controller.GetLeaderboardTotalCount(2).Result);
    }

    [Fact]
    public void UserOperationsEndWithTheirResultAndQueueBehindTheRunningOne()
    {
        ParseController controller = Inited();
        PUserHandle handle = PUserHandle.Instance;
        string name = ParseUser.CurrentUser.Username;
        List<string> results = new List<string>();
        // Notes the result count, issues one operation and pumps frames until its callback adds a
        // result, so each call runs alone.
        Action<PUserHandle.UserHandleType, string, string> handleAndWait = (type, first, second) =>
        {
            int count = results.Count;
            handle.Handle(type, first, second, result => results.Add(type + " " + result));
            Frames(controller, () => results.Count > count);
        };

        // In order: an empty name and a wrong password both fail to log in, setting the same
        // country twice fails the second time, a nickname change succeeds, and Fetch picks up Gold
        // changed on the server.
        handleAndWait(PUserHandle.UserHandleType.Loggin, "", "123456");
        handleAndWait(PUserHandle.UserHandleType.Loggin, name, "wrong");
        handleAndWait(PUserHandle.UserHandleType.Reset, "Country", "DE");
        Assert.Equal("DE", StoredUser()["Country"]);
        handleAndWait(PUserHandle.UserHandleType.Reset, "Country", "DE");
        handleAndWait(PUserHandle.UserHandleType.Reset, "Nickname", "Bob");
        ParseUser stored = StoredUser();
        stored["Gold"] = 7;
        stored.SaveAsync().Wait();
        handleAndWait(PUserHandle.UserHandleType.Fetch, null, null);
        Assert.Equal(7, ParseUser.CurrentUser["Gold"]);
        Assert.Equal(new[] { "Loggin IsFaulted", "Loggin IsFaulted", "Reset IsSucceed", "Reset IsFaulted", "Reset IsSucceed", "Fetch IsSucceed" }, results);

        results.Clear();
        // Both requests are issued back to back while the server object is locked. Their results
        // must arrive in issue order, and only then does InRunning clear.
        lock (ParseServer.Current)
        {
            handle.Handle(PUserHandle.UserHandleType.Reset, "Country", "IT", result => results.Add("Reset " + result));
            handle.Handle(PUserHandle.UserHandleType.Fetch, null, null, result => results.Add("Fetch " + result));
        }
        Frames(controller, () => results.Count == 2 && !handle.InRunning);
        Assert.Equal(new[] { "Reset IsSucceed", "Fetch IsSucceed" }, results);

        // After LogOut, HasLoggin is false and a Fetch reports failure.
        handle.user.LogOut();
        Assert.False(handle.HasLoggin);
        handleAndWait(PUserHandle.UserHandleType.Fetch, null, null);
        Assert.Equal("Fetch IsFaulted", results.Last());
    }

    [Fact]
    public void CountryCodeOfTheIpAddressIsSavedOnTheUser()
    {
        // Port 0 lets the system pick a free port. The loop serves two requests: it reads the
        // request line's target and skips headers up to the blank line.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        ManualResetEventSlim signedIn = new ManualResetEventSlim();
        Task.Run(() =>
        {
            for (int i = 0; i < 2; i++)
            {
                using (TcpClient client = server.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    string target = reader.ReadLine().Split(' ')[1];
                    while (reader.ReadLine() != "")
                    {
                    }
                    // Replies are held until the user has signed in, so the country code arrives
                    // after the user exists.
                    signedIn.Wait();
                    string body = target.EndsWith("/json/127.0.0.1") ? "{\"ip\":\"127.0.0.1\",\"country_code\":\"FR\"}" : "127.0.0.1";
                    byte[] answer = System.Text.Encoding.ASCII.GetBytes(
                        "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                    client.GetStream().Write(answer);
                }
            }
        });
        // The proxy now points at the local listener, so the fixed IP-service requests reach it.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
        // A new CountryCode, as at a launch: it asks on its first OnUpdate.
        typeof(CountryCode).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        try
        {
            string got = null;
            ParseController controller = Launch(Guid.NewGuid().ToString());
            CountryCode.Instance.onGetCountryCode += code => got = code;
            Frames(controller, () => controller.HasInited);
            signedIn.Set();
            Frames(controller, () => got != null);
            Assert.Equal("FR", got);
            Assert.Equal("FR", CountryCode.Instance.Country_Code);
            Frames(controller, () => "FR".Equals(StoredUser()["Country"]));
        }
        finally
        {
            // Restores the unreachable proxy and stops the listener even if an assertion failed.
            HttpClient.DefaultProxy = nowhere;
            server.Stop();
        }
    }

    [Fact]
    public void Base95DigitsComeLowestFirstPaddedToFour()
    {
        ParseController controller = new GameObject("ParseController").AddComponent<ParseController>();
        // A digit d appears as character 32+d, lowest digit first, padded with '!'. So 0 gives a
        // space, 94 gives '~', and 190 = 2×95 gives digits 0 and 2, which are a space and a quote
        // mark.
        Assert.Equal(" !!!", controller.GetLast4(controller._10ChangeTo95(0)));
        Assert.Equal("~!!!", controller.GetLast4(controller._10ChangeTo95(94)));
        Assert.Equal(" \"!!", controller.GetLast4(controller._10ChangeTo95(190)));
        // 95⁴ has five digits, 0,0,0,0,1. Only the four lowest are kept, and all are spaces.
        Assert.Equal("    ", controller.GetLast4(controller._10ChangeTo95(95L * 95 * 95 * 95)));
    }
}
