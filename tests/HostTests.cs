/*
 * Integration tests that run one ServerHost against local UDP and HTTP listeners in place of its
 * boards and count server. HostFixture routes NLog to memory and points the CountServer setting at
 * its own listener. It also binds the first cook and count board ports before building the host,
 * so nothing sent at start is missed. Tests act over HTTP, then wait on a Board from the datagram
 * count taken before the act. The whole collection shares the fixture, which is never reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LormeDor.ScoreboardWinService.Configs;
using LormeDor.ScoreboardWinService.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace LormeDor.ScoreboardWinService.Tests
{
    /// <summary>
    /// One ServerHost for the run, with the boards of Configs/scoreboards.json listened to on UDP
    /// and a count server of the fixture's answering 42 unless a test sets another body.
    /// </summary>
    public sealed class HostFixture : IDisposable
    {
        /// <summary>
        /// Keeps each message logged at Info or above as plain text in Logs, which the error tests
        /// search.
        /// </summary>
        public readonly MemoryTarget Log = new MemoryTarget { Layout = "${message}" };
        public readonly HttpListener CountServer = new HttpListener();
        public readonly HttpClient Client = new HttpClient { BaseAddress = new Uri($"http://localhost:{Settings.Default.ServerPort}/") };
        public readonly Board CookBoard;
        public readonly Board CountBoard;
        /// <summary>
        /// Read again at every count request, so a test can change the answer while the host keeps
        /// polling; it is never set back.
        /// </summary>
        public string CountBody = "{\"count\": 42}";
        private readonly ServerHost _host;

        public HostFixture()
        {
            SimpleConfigurator.ConfigureForTargetLogging(Log, LogLevel.Info);
            // Mono's settings provider does not read a test assembly's .config, so the setting is
            // pointed at the fixture's count server here, before the count service reads it.
            Settings.Default["CountServer"] = "http://localhost:8393/butchery/";
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs", "scoreboards.json");
            var config = JsonConvert.DeserializeObject<ScoreboardsNetConfig>(File.ReadAllText(path));
            // Only the first cook board and the first count board get a listener; datagrams to any
            // other board are not recorded.
            CookBoard = Listen(config.CookScoreboards[0].Port);
            CountBoard = Listen(config.CountScoreboards[0].Port);

            CountServer.Prefixes.Add(Settings.Default.CountServer);
            CountServer.Start();
            Run(() =>
            {
                // Every request gets CountBody with the default 200 status, whatever its path or
                // method.
                while (CountServer.IsListening)
                {
                    // After Stop or Close, GetContext throws; Run swallows that and the thread
                    // ends.
                    var response = CountServer.GetContext().Response;
                    var body = Encoding.ASCII.GetBytes(CountBody);
                    response.OutputStream.Write(body, 0, body.Length);
                    response.Close();
                }
            });

            // Built last, once both UDP sockets and the count server listen, so the host's first
            // datagrams and polls are caught.
            _host = new ServerHost();
        }

        private static Board Listen(int port)
        {
            var board = new Board();
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Run(() =>
            {
                var sender = new IPEndPoint(IPAddress.Any, 0);
                while (true)
                    board.Receive(udp.Receive(ref sender));
            });
            return board;
        }

        private static void Run(Action loop)
        {
            // A background thread does not keep the test process alive, since these loops never
            // return on their own.
            new Thread(() =>
            {
                try { loop(); }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // The host goes first, while the count server is still up; the UDP sockets close with
            // the process.
            _host.Dispose();
            CountServer.Close();
        }
    }

    /// <summary>
    /// xUnit creates one HostFixture for every class marked Collection("host"), runs their tests
    /// one at a time, and disposes it after the last.
    /// </summary>
    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    [Collection("host")]
    public class HostTests
    {
        private readonly HostFixture _host;

        public HostTests(HostFixture host)
        {
            _host = host;
        }

        private Task<HttpResponseMessage> PostOrder(string json)
        {
            return _host.Client.PostAsync("scoreboard/order", new StringContent(json, Encoding.UTF8, "application/json"));
        }

        [Fact]
        public void Start_ClearsTheCookBoardsAtOnce()
        {
            // Twenty rows fit in three datagrams of eight slots (8 + 8 + 4), so the host's first
            // three datagrams must clear every row.
            var rows = _host.CookBoard.WaitFor(r => r.Count == 20, 0, 3);

            Assert.All(rows.Values, Assert.Empty);
        }

        [Fact]
        public async Task PostOrder_AnswersTheCreatedStateAndShowsBarAndKitchenRows()
        {
            var from = _host.CookBoard.Received.Count;

            var response = await PostOrder("{\"message\": \"A12\", \"cookingPlace\": \"bar\"}");
            var created = JObject.Parse(await response.Content.ReadAsStringAsync());
            // The place may also be a number; with 1 the order lands on row 1 while the bar order
            // takes row 0.
            await PostOrder("{\"message\": \"K7\", \"cookingPlace\": 1}");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("A12", (string)created["message"]);
            Assert.Equal("bar", (string)created["cookingPlace"]);
            Assert.NotEqual(Guid.Empty, (Guid)created["id"]);
            Assert.True((DateTime)created["deletionTime"] > DateTime.Now);
            var rows = _host.CookBoard.WaitFor(r => r.Count == 20 && r[0] == "A12" && r[1] == "K7", from);
            Assert.Equal(Enumerable.Range(0, 20), rows.Keys.OrderBy(k => k));
            // 1052 bytes is the 28-byte header plus eight text fields of 128 bytes.
            Assert.All(_host.CookBoard.Received.Skip(from), d => Assert.Equal(1052, d.Length));
        }

        [Fact]
        public async Task DeleteOrder_AnswersNoContentAndTakesTheRowOff()
        {
            var created = JObject.Parse(await (await PostOrder("{\"message\": \"D5\", \"cookingPlace\": \"kitchen\"}")).Content.ReadAsStringAsync());
            _host.CookBoard.WaitFor(r => r.ContainsValue("D5"));
            var from = _host.CookBoard.Received.Count;

            var response = await _host.Client.DeleteAsync($"scoreboard/order/{created["id"]}");

            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            // Passes only on a full twenty-row refresh after the delete that no longer holds D5.
            _host.CookBoard.WaitFor(r => r.Count == 20 && !r.ContainsValue("D5"), from);
        }

        [Fact]
        public async Task PostOrder_AnswersNoBodyWith400AndAnUnknownPlaceWith500Logged()
        {
            var empty = await PostOrder("");
            // 7 names no place the host knows, so it answers 500 with the exception type in the
            // body and logs the request.
            var unknown = await PostOrder("{\"message\": \"X1\", \"cookingPlace\": 7}");

            Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
            Assert.Equal("Body is empty.", (string)JObject.Parse(await empty.Content.ReadAsStringAsync())["message"]);
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
            Assert.Contains("NotImplementedException", await unknown.Content.ReadAsStringAsync());
            // BaseAddress ends with '/', so the expected line carries the full request address.
            Assert.Contains($"Exception at uri: {_host.Client.BaseAddress}scoreboard/order, method: POST", _host.Log.Logs);
        }

        [Fact]
        public void CountBoard_ShowsThePolledCountAndKeepsItOnABadAnswerAndWhenTheServerIsGone()
        {
            _host.CountBoard.WaitFor(r => r[0] == "#8f42");
            _host.CountBody = "not json";
            var bad = _host.CountBoard.Received.Count;
            // The second datagram after the change comes from a poll that got the bad answer.
            Assert.Equal("#8f42", _host.CountBoard.WaitFor(r => true, bad + 1)[0]);
            // The count server is not started again, so later tests in the collection get no count
            // answers.
            _host.CountServer.Stop();
            var from = _host.CountBoard.Received.Count;

            // The second datagram after the stop comes from a poll that failed.
            var rows = _host.CountBoard.WaitFor(r => true, from + 1);

            Assert.Equal("#8f42", rows[0]);
            Assert.Contains("Exception in count update callback", _host.Log.Logs);
        }
    }
}
