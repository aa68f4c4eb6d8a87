/*
 * Exercises the terminal side over loopback TCP. A `TerminalManager` built around a
 * `TachoDataService` starts the listed terminals' listeners: port 17101 answers, and 17102 must
 * stay closed. `Exchange` sends raw bytes and collects the reply until the server closes the
 * connection. One test reaches private state (`_terminals`, `_receivers`, `OnCollect`) through
 * reflection, and one drives a `TcpReceiver` on a port the system picks.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Selriren.Zalvinia.TachoData.TachoTerminal;
using Xunit;

namespace TachoDataService.Tests
{
    public class TerminalTests
    {
        /// <summary>
        /// Connects once the terminal's listener thread is up.
        /// </summary>
        internal static TcpClient Connect(int port)
        {
            // Attempts 0 to 49 that fail are caught and followed by a 100 ms sleep, about 5
            // seconds in all; a failure on attempt 50 no longer matches the filter and is thrown.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", port);
                }
                catch (SocketException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        internal static string Exchange(int port, byte[] data)
        {
            using (var client = Connect(port))
            {
                var stream = client.GetStream();
                // A server that never closes makes `Read` throw after 10 seconds instead of
                // hanging the test.
                stream.ReadTimeout = 10000;
                stream.Write(data, 0, data.Length);
                var answer = new MemoryStream();
                var buffer = new byte[256];
                int read;
                // The loop ends only when `Read` returns 0, that is when the server closes the
                // connection, so the reply is all bytes up to the close.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    answer.Write(buffer, 0, read);
                }
                return Encoding.ASCII.GetString(answer.ToArray());
            }
        }

        [Fact]
        public void OnlyListedTerminalsStartAndUnrecognisedDataIsRefused()
        {
            // Disposing the manager at the end of the block stops its listeners.
            using (new TerminalManager(new TachoDataService()))
            {
                // TestTerminal is listed in appSettings "Terminals"; IdleTerminal is only in the section.
                Assert.Equal("Error! Can't recognize this.", Exchange(17101, Encoding.ASCII.GetBytes("hello")));
                // Both listeners start together, so IdleTerminal would be up by now.
                var refused = Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 17102));
                // A refused connection, not a timeout, shows nothing listens on 17102.
                Assert.Equal(SocketError.ConnectionRefused, refused.SocketErrorCode);
            }
        }

        [Fact]
        public void CollectingSparesAConnectionThatHasNotSentYet()
        {
            // Reads a private instance field by name; if the field is missing, `GetField` gives
            // null and the call throws.
            object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
            using (var manager = new TerminalManager(new TachoDataService()))
            using (var client = Connect(17101))
            {
                var terminal = ((IList)Field(manager, "_terminals"))[0];
                // Waits up to 5 seconds for the accepted connection to be listed; the result is
                // not checked, and a timeout shows up later as a failed read.
                SpinWait.SpinUntil(() => ((IList)Field(terminal, "_receivers")).Count == 1, 5000);
                // Collecting runs before the client sends anything; the reply read afterwards
                // shows the idle connection was kept.
                terminal.GetType().GetMethod("OnCollect", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(terminal, new object[] { null });
                client.GetStream().Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
                client.GetStream().ReadTimeout = 10000;
                // `ReadToEnd` returns once the terminal closes the connection after its reply.
                Assert.Equal("Error! Can't recognize this.", new StreamReader(client.GetStream()).ReadToEnd());
            }
        }

        [Fact]
        public void ReceiverHandsOnEachMessageOfAConnectionKeptOpen()
        {
            // Port 0 lets the system pick a free port, read back from `LocalEndpoint`.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            using (var client = new TcpClient("127.0.0.1", port))
            using (var receiver = new TcpReceiver(listener.AcceptTcpClient()))
            {
                var messages = new BlockingCollection<string>();
                receiver.OnData += (sender, e) => messages.Add(Encoding.ASCII.GetString(((TcpOnDataEventArgs)e).Data));
                foreach (var message in new[] { "first", "second" })
                {
                    // With ASCII, the string length equals the byte count written.
                    client.GetStream().Write(Encoding.ASCII.GetBytes(message), 0, message.Length);
                    // Each message must arrive as its own event within 10 seconds on the same open
                    // connection.
                    Assert.True(messages.TryTake(out var received, 10000));
                    Assert.Equal(message, received);
                }
            }
            listener.Stop();
        }
    }
}
