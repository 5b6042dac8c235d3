using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Caltetix.Comm;
using Caltetix.Comm.Net;
using LoggerStandIn;
using Xunit;

namespace Caltetix.Tests
{
    public class ConnectionTests : IClassFixture<LoggerFixture>
    {
        private readonly LoggerFixture _fx;

        public ConnectionTests(LoggerFixture fx) { _fx = fx; }

        /// <summary>
        /// Keeps the lines the connection passes on; Got waits up to five seconds for one.
        /// </summary>
        private class Lines : IConnectionListener
        {
            private readonly List<string> _lines = new List<string>();
            public void onConnectionOpen(string connectionId) { }
            public void onConnectionClosed(string connectionId) { }
            public void onMessageReceived(string message) { lock (_lines) _lines.Add(message); }
            /// <summary>
            /// Remove both tests for the line and consumes it, so a repeated reply must arrive
            /// again to be matched.
            /// </summary>
            public bool Got(string line) { return SpinWait.SpinUntil(() => { lock (_lines) return _lines.Remove(line); }, 5000); }
        }

        private static EthernetConnection Open(int port, Lines lines)
        {
            EthernetConnection conn = new EthernetConnection(new NetworkConnectionConfig("127.0.0.1", port, 4000));
            Assert.True(conn.open());
            conn.addListener(lines);
            return conn;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Send_AfterTheLoggerDroppedTheLink_FailsOnceThenReconnects(bool collecting)
        {
            // This test uses its own StandIn, not the fixture's, because it stops it and starts
            // another on the same port.
            StandIn s = new StandIn("LC2", 0, 3);
            s.Start();
            Lines lines = new Lines();
            EthernetConnection conn = Open(s.Port, lines);
            conn.Send("SV", 10000);
            Assert.True(lines.Got(s.Firmware));

            s.Stop();
            // Restarting on the same port leaves the connection's old socket dead while the
            // address still answers.
            s = new StandIn("LC2", s.Port, 3);
            s.Start();
            // The first send after the drop, on either path, is expected to throw SocketException.
            Assert.ThrowsAny<SocketException>(() => { if (collecting) conn.EnableDataCollection("MS 1", 5); else conn.Send("SV 1", 500, false); });
            Thread.Sleep(100);      // the receive thread sees the dropped link and ends
            // The next Send is expected to reconnect and get a reply from the new StandIn.
            conn.Send("SV", 10000);
            Assert.True(lines.Got(s.Firmware));
            conn.close();
            s.Stop();
        }

        [Fact]
        public void Send_WithoutWakingAWhileAfterTheLastSend_WaitsForTheReply()
        {
            StandIn s = _fx.Get("LC2");
            Lines lines = new Lines();
            EthernetConnection conn = Open(s.Port, lines);
            conn.Send("SV", 10000);
            Thread.Sleep(1500);
            // After 1.5 seconds idle, a send with false as its third argument still has to bring
            // the ID reply.
            conn.Send("ID", 1000, false);
            Assert.True(lines.Got("Datalogger ID: " + s.Id));
            conn.close();
        }
    }
}
