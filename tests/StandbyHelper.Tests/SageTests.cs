/*
 * Runs a SagexServer on a free loopback port, points the form's Sage settings at it, and reads the
 * Query box to see whether Sage counts as idle. Query rewrites the state file before each click.
 * The server reads that file afresh on each request, so one server serves every case. Dispose
 * closes the server before the base class closes the form and processes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SagexStandIn;
using Xunit;

namespace StandbyHelper.Tests
{
    public class SageTests : App
    {
        private readonly string _state = Path.Combine(Temp, "sagex-state");
        private SagexServer _server;

        private static int FreePort()
        {
            // Port 0 makes the system pick a free port. It is freed at once, either for the server
            // or as an address nothing listens on.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the sagex stand-in, and the program with Monitor Sage on and the given login.
        /// </summary>
        private void StartWithSage(string user = "", string password = "", string serverUser = null, string serverPassword = null)
        {
            Directory.CreateDirectory(Temp);
            // An empty state has no recordings, clients, contexts or airings, so Sage is idle.
            File.WriteAllText(_state, "");
            int port = FreePort();
            // A null server user means no authentication. The user and password go to the form's
            // settings.
            _server = new SagexServer(port, _state, serverUser, serverPassword);
            Start(s =>
            {
                s.MonitorSage = true;
                s.SageServer = "http://127.0.0.1:" + port;
                s.SageUser = user;
                s.SagePassword = password;
            });
        }

        private string Query(string state = "")
        {
            File.WriteAllText(_state, state);
            Click("btnQuery");
            return Find("txtIdleResults").Text;
        }

        public override void Dispose()
        {
            if (_server != null)
                _server.Dispose();
            base.Dispose();
        }

        [Fact]
        public void Query_shows_the_load_and_with_Monitor_Sage_whether_Sage_is_idle()
        {
            Start();
            // Without Monitor Sage, the line ends at Safe App.
            Assert.Matches(@"^CPU: \S+ Disk: \S+ Network: \S+ Safe App: False$", Query());

            StartWithSage();
            Assert.Matches(@"^CPU: \S+ Disk: \S+ Network: \S+ Safe App: False Sage Idle: True$", Query());
        }

        /// <summary>
        /// A recording, a client at another address or a UI context keeps Sage busy; the loopback
        /// client does not. An airing 10 minutes away counts as busy and one 30 minutes away as
        /// idle.
        /// </summary>
        [Theory]
        [InlineData("recording The News", false)]
        [InlineData("client 192.0.2.20", false)]
        [InlineData("client 127.0.0.1", true)]
        [InlineData("context 000000000001", false)]
        [InlineData("airing 10", false)]
        [InlineData("airing 30", true)]
        public void Each_of_the_four_checks_can_keep_Sage_busy(string state, bool idle)
        {
            StartWithSage();
            Assert.EndsWith("Sage Idle: " + idle, Query(state));
        }

        [Fact]
        public void An_unreachable_server_or_a_wrong_login_counts_as_busy()
        {
            int mark = Log().Length;
            Start(s =>
            {
                s.MonitorSage = true;
                // Nothing listens on a port that was just freed, so the request fails.
                s.SageServer = "http://127.0.0.1:" + FreePort();
            });
            Assert.EndsWith("Sage Idle: False", Query());

            // The form sends a different password than the server expects, so the answer is 401.
            StartWithSage("sage", "wrong", "sage", "secret");
            Assert.EndsWith("Sage Idle: False", Query());
            Assert.Contains("Error getting SageTV status: The remote server returned an error: (401)", Log(mark));

            // The matching login makes the same empty state idle.
            StartWithSage("sage", "secret", "sage", "secret");
            Assert.EndsWith("Sage Idle: True", Query());
        }
    }
}
