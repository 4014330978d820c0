/*
 * Each test builds a fresh BackendServer from seed.json and points the client's static settings at
 * it, and Dispose clears those settings again. Run queues a high-priority task with
 * AsyncCallManager and pumps callbacks on the test thread until that task reports back.
 * RecordingHandler logs, in order, which error-handler methods TaskInspector invokes, so a test
 * can check both the error code on the task and the notification it caused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Backend;
using Galmetec.ServerEngine.Client.Communication;
using Galmetec.ServerEngine.Client.Service;
using Galmetec.ServerEngine.Client.Threading;
using Xunit;

/// <summary>
/// The backend client against the backend stand-in, started on a free loopback port for each test.
/// Calls go as ServiceManager queues them: an AsyncTask run by AsyncCallManager off this thread,
/// its callback taken back here with RunNextCallback.
/// </summary>
[Collection("Backend")]
public class BackendClientTests : IDisposable
{
    private readonly BackendServer server;

    public BackendClientTests()
    {
        // Port 0 is passed to the server, and its actual address is then read back through
        // server.Url.
        server = new BackendServer(BackendStore.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")), 0);
        server.Start();
        ServiceSettings.InjectedUrl = server.Url;
        // Clearing the token keeps a login from an earlier test from carrying into this one.
        CommunicationManager.SessionToken = null;
    }

    public void Dispose()
    {
        server.Dispose();
        // These are static, so leaving them set would aim later tests at a disposed server or an
        // old handler.
        ServiceSettings.InjectedUrl = null;
        CommunicationManager.SessionToken = null;
        TaskInspector.ServiceErrorHandler = null;
    }

    private static AsyncTask Run(Func<object> method)
    {
        // AddTask is static, while this instance is only used to run queued callbacks on the
        // calling thread.
        AsyncCallManager manager = new AsyncCallManager();
        AsyncTask finished = null;
        // Stays -1 if the callback never ran.
        int callbackThread = -1;
        AsyncCallManager.AddTask(new AsyncTask
        {
            Priority = AsyncTaksPriorityEnum.High,
            TaskMethod = method,
            Callback = (result, task) => { finished = task; callbackThread = Thread.CurrentThread.ManagedThreadId; }
        });
        // If nothing arrives within 30 seconds the loop ends and Assert.NotNull reports the
        // timeout.
        DateTime deadline = DateTime.UtcNow.AddSeconds(30);
        while (finished == null && DateTime.UtcNow < deadline)
        {
            manager.RunNextCallback();
            Thread.Sleep(2);
        }
        Assert.NotNull(finished);
        // Proves that RunNextCallback delivered the callback on the test thread rather than on the
        // worker.
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, callbackThread);
        return finished;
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
            // Logging in twice with the same device id must yield a new token, so the first one
            // has been replaced.
            Run(() => users.LoginByDevice("device-alice"));
            string firstDevice = CommunicationManager.SessionToken;
            Run(() => users.LoginByDevice("device-alice"));
            string secondDevice = CommunicationManager.SessionToken;
            Assert.NotEqual(firstDevice, secondDevice);

            // The newer token still works, so a later failure comes from the old token alone.
            Assert.True((bool)Run(() => users.PingUser(1)).Result);

            // Reusing the first token makes the call as the replaced device would.
            CommunicationManager.SessionToken = firstDevice;
            AsyncTask failed = Run(() => users.PingUser(1));
            Assert.Null(failed.Result);
            Assert.Equal(TaskErrorCodeEnum.BadSession, failed.TaskErrorCode);
            Assert.Equal(new List<string> { "BadSession" }, handler.Calls);

            // Calling the check a second time must not raise the event again.
            SessionHelper.CheckSessionError();
            SessionHelper.CheckSessionError();
            Assert.Equal(1, sessionErrors);
        }
        finally
        {
            // The event is static, so the subscription is removed even if an assertion fails.
            SessionHelper.OnSessionErrorAction -= onSessionError;
        }
    }

    // Other failures: an address where the backend has no such endpoint, and no backend at all.
    [Fact]
    public void WrongAddressAndMissingServerGiveNullWithTheirErrorCodes()
    {
        RecordingHandler handler = new RecordingHandler();
        TaskInspector.ServiceErrorHandler = handler;

        // The suffix gives a reachable server but an address with no endpoint, which maps to
        // ServerNotAvailable.
        ServiceSettings.InjectedUrl = server.Url + "elsewhere";
        AsyncTask wrongAddress = Run(() => new UserService().PingUser(1));
        Assert.Null(wrongAddress.Result);
        Assert.Equal(TaskErrorCodeEnum.ServerNotAvailable, wrongAddress.TaskErrorCode);

        ServiceSettings.InjectedUrl = server.Url;
        // With the server disposed, the connection itself fails, which maps to
        // NoInternetConnection.
        server.Dispose();
        AsyncTask noServer = Run(() => new UserService().PingUser(1));
        Assert.Null(noServer.Result);
        Assert.Equal(TaskErrorCodeEnum.NoInternetConnection, noServer.TaskErrorCode);
        Assert.Equal(new List<string> { "ServerNotAvailable", "NoInternetConnection" }, handler.Calls);
    }
}

/// <summary>
/// Tests in this collection run one at a time because they share the client's static URL, token and
/// handler.
/// </summary>
[CollectionDefinition("Backend", DisableParallelization = true)]
public class BackendCollection
{
}
