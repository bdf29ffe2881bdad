/*
 * Tests PluginSocketClient against a real TcpListener on loopback. ConnectAndGreet starts the
 * listener, records each raised message and signals an event, connects the client, accepts the
 * connection and sends one greeting. It then waits for the greeting to be raised. xUnit creates a
 * new instance for each test, so each test gets its own listener and client, and Dispose closes
 * both afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Automation.PluginAccessibility;
using Xunit;

namespace PluginAccessibility.Tests
{
    public class PluginSocketClientTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port. The real port is read from
        /// LocalEndpoint after Start.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly PluginSocketClient client = new PluginSocketClient();
        readonly List<string> messages = new List<string>();
        readonly AutoResetEvent received = new AutoResetEvent(false);

        /// <summary>
        /// Connects the client to the listener on 127.0.0.1 and has the listener send one message.
        /// </summary>
        TcpClient ConnectAndGreet()
        {
            listener.Start();
            // The list is locked because the test thread reads it too.
            client.OnMessageReceived += message =>
            {
                lock (messages) messages.Add(message);
                received.Set();
            };
            client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            // The client's connection is queued by the started listener, so this accept returns
            // even though Connect was called first.
            TcpClient server = listener.AcceptTcpClient();
            byte[] greeting = Encoding.UTF8.GetBytes("#CONNECT##RUNNING");
            server.GetStream().Write(greeting, 0, greeting.Length);
            // The test fails if the greeting is not raised within five seconds, which lets later
            // asserts read messages[0].
            Assert.True(received.WaitOne(5000));
            return server;
        }

        public void Dispose()
        {
            // In ClosedConnectionRaisesNoFurtherMessage this is the second Close on the same
            // client.
            client.Close();
            listener.Stop();
        }

        [Fact]
        public void RaisesWhatTheListenerSendsAndDeliversWhatItSends()
        {
            using (TcpClient server = ConnectAndGreet())
            {
                Assert.Equal("#CONNECT##RUNNING", messages[0]);
                client.Send("#START#");
                byte[] buffer = new byte[64];
                // The timeout stops a missing send from hanging the test. The assert expects the
                // whole message to arrive in one Read.
                server.GetStream().ReadTimeout = 5000;
                int count = server.GetStream().Read(buffer, 0, buffer.Length);
                Assert.Equal("#START#", Encoding.UTF8.GetString(buffer, 0, count));
            }
        }

        [Fact]
        public void ClosedConnectionRaisesNoFurtherMessage()
        {
            using (TcpClient server = ConnectAndGreet())
            {
                client.Close();
            }
            // The pause gives any late receive time to be raised before the list is checked to
            // hold only the greeting.
            Thread.Sleep(500);
            lock (messages) Assert.Equal(new[] { "#CONNECT##RUNNING" }, messages);
        }
    }
}
