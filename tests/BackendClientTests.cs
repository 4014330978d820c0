using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Backend;
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.JsonFx;
using Galmetec.ServerEngine.Client.Model;
using Galmetec.ServerEngine.Client.Service;
using Galmetec.ServerEngine.Client.Threading;
using Xunit;

/// <summary>
/// The backend client against the backend stand-in, started on a free loopback port for each test.
/// Calls go as ServiceManager queues them: an AsyncTask run by AsyncCallManager off this thread,
/// its callback taken back here with RunNextCallback.
/// </summary>
public abstract class BackendTestBase : IDisposable
{
    protected readonly BackendServer server;

    protected BackendTestBase()
    {
        server = new BackendServer(BackendStore.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")), 0);
        server.Start();
        ServiceSettings.InjectedUrl = server.Url;
        CommunicationManager.SessionToken = null;
    }

    public void Dispose()
    {
        server.Dispose();
        ServiceSettings.InjectedUrl = null;
        CommunicationManager.SessionToken = null;
        TaskInspector.ServiceErrorHandler = null;
    }

    internal static AsyncTask Run(Func<object> method)
    {
        AsyncCallManager manager = new AsyncCallManager();
        AsyncTask finished = null;
        int callbackThread = -1;
        AsyncCallManager.AddTask(new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.High,
            TaskMethod = method,
            Callback = (result, task) => { finished = task; callbackThread = Thread.CurrentThread.ManagedThreadId; }
        });
        DateTime deadline = DateTime.UtcNow.AddSeconds(30);
        while (finished == null && DateTime.UtcNow < deadline)
        {
            manager.RunNextCallback();
            Thread.Sleep(2);
        }
        Assert.NotNull(finished);
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, callbackThread);
        return finished;
    }
}

[Collection("Backend")]
public class BackendClientTests : BackendTestBase
{
    // The login job of ConnectingDBState: an unknown device is refused, the game adds a user for
    // it, and the device then logs in as that user with a session.
    [Fact]
    public void NewDeviceIsRefusedThenAddedThenLogsIn()
    {
        UserService users = new UserService();

        User refused = (User)Run(() => users.LoginByDevice("device-new")).Result;
        Assert.Equal(-1, refused.UserId);

        User added = (User)Run(() => users.AddUser(new User { DevicesList = { "device-new" } })).Result;
        Assert.True(added.UserId > 2);

        User user = (User)Run(() => users.LoginByDevice("device-new")).Result;
        Assert.Equal(added.UserId, user.UserId);
        Assert.Equal(new List<string> { "device-new" }, user.DevicesList);
        Assert.False(string.IsNullOrEmpty(CommunicationManager.SessionToken));

        User alice = (User)Run(() => users.LoginByDevice("device-alice")).Result;
        Assert.Equal("Alice", alice.Username);
        Assert.Equal(new DateTime(2015, 1, 1, 0, 0, 0, DateTimeKind.Utc), alice.CreatedAt);
        Assert.Equal(User.Status.active, alice.UserStatus);
    }

    private class RecordingHandler : IServiceErrorHandler
    {
        public readonly List<string> Calls = new List<string>();
        public void NoInternetConnection() { Calls.Add("NoInternetConnection"); }
        public void InvalidParameters() { Calls.Add("InvalidParameters"); }
        public void ServerNotAvailable() { Calls.Add("ServerNotAvailable"); }
        public void InvalidResponse() { Calls.Add("InvalidResponse"); }
        public void BadSession() { Calls.Add("BadSession"); }
        public void UpdateRequired() { Calls.Add("UpdateRequired"); }
        public void UnknownError() { Calls.Add("UnknownError"); }
    }

    // A login on another device replaces the session: the first device's next call fails with
    // BadSession, the handler is told, and SessionHelper raises its event once on the main thread.
    [Fact]
    public void ReplacedSessionReachesErrorHandlerAndSessionHelper()
    {
        RecordingHandler handler = new RecordingHandler();
        TaskInspector.ServiceErrorHandler = handler;
        int sessionErrors = 0;
        Action onSessionError = () => sessionErrors++;
        SessionHelper.OnSessionErrorAction += onSessionError;
        try
        {
            UserService users = new UserService();
            Run(() => users.LoginByDevice("device-alice"));
            string firstDevice = CommunicationManager.SessionToken;
            Run(() => users.LoginByDevice("device-alice"));
            string secondDevice = CommunicationManager.SessionToken;
            Assert.NotEqual(firstDevice, secondDevice);

            Assert.True((bool)Run(() => users.PingUser(1)).Result);

            CommunicationManager.SessionToken = firstDevice;
            AsyncTask failed = Run(() => users.PingUser(1));
            Assert.Null(failed.Result);
            Assert.Equal(TaskErrorCodeEnum.BadSession, failed.TaskErrorCode);
            Assert.Equal(new List<string> { "BadSession" }, handler.Calls);

            SessionHelper.CheckSessionError();
            SessionHelper.CheckSessionError();
            Assert.Equal(1, sessionErrors);
        }
        finally
        {
            SessionHelper.OnSessionErrorAction -= onSessionError;
        }
    }

    // Other failures: an address where the backend has no such endpoint, and no backend at all.
    [Fact]
    public void WrongAddressAndMissingServerGiveNullWithTheirErrorCodes()
    {
        RecordingHandler handler = new RecordingHandler();
        TaskInspector.ServiceErrorHandler = handler;

        ServiceSettings.InjectedUrl = server.Url + "elsewhere";
        AsyncTask wrongAddress = Run(() => new UserService().PingUser(1));
        Assert.Null(wrongAddress.Result);
        Assert.Equal(TaskErrorCodeEnum.ServerNotAvailable, wrongAddress.TaskErrorCode);

        ServiceSettings.InjectedUrl = server.Url;
        server.Dispose();
        AsyncTask noServer = Run(() => new UserService().PingUser(1));
        Assert.Null(noServer.Result);
        Assert.Equal(TaskErrorCodeEnum.NoInternetConnection, noServer.TaskErrorCode);
        Assert.Equal(new List<string> { "ServerNotAvailable", "NoInternetConnection" }, handler.Calls);
    }

    // The match record job of the match host: the match gets its id when it starts, the finished
    // update settles it, and the player's history returns it with its dates and stats intact.
    [Fact]
    public void MatchStartedAndFinishedComesBackInHistory()
    {
        HeadlessMatchService matches = new HeadlessMatchService();
        DateTime started = new DateTime(2016, 5, 4, 10, 0, 0, DateTimeKind.Utc);
        Match match = new Match
        {
            StartedAt = started,
            Map = "map_valley",
            GameMode = 2,
            Region = "eu",
            UserStats = { new UserMatchStat { UserId = 1, Character = "Knight", Team = "West" } }
        };

        Match begun = (Match)Run(() => matches.StartMatch(match)).Result;
        Assert.True(begun.MatchId > 0);
        Assert.Equal(started, begun.StartedAt);

        begun.FinishedAt = started.AddMinutes(25);
        begun.WinnerTeam = "West";
        begun.UserStats[0].IsWin = true;
        begun.UserStats[0].Kills = 4;
        Assert.NotNull(Run(() => matches.UpdateMatch(begun)).Result);

        Match last = (Match)Run(() => new UserMatchesService().GetLastUserMatch(1)).Result;
        Assert.Equal(begun.MatchId, last.MatchId);
        Assert.Equal(started.AddMinutes(25), last.FinishedAt);
        Assert.Equal("West", last.WinnerTeam);
        Assert.Equal(4, last.UserStats[0].Kills);
        Assert.True(last.UserStats[0].IsWin);

        List<Match> history = (List<Match>)Run(() => new UserMatchesService().ReturnLastUserMatches(1, 0)).Result;
        Assert.Single(history);
    }
}

[CollectionDefinition("Backend", DisableParallelization = true)]
public class BackendCollection
{
}
