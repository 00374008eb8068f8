/*
 * Runs the test server once per process and gives each caller a new settings file naming it. Port
 * starts the server under a lock on first read, so concurrent first readers start one server and
 * later readers get the stored port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BelsaTra.BaseServicesNet;
using ManagedConfig;

namespace IxroVex.Tests
{
    /// <summary>
    /// Starts the server stand-in (stubs/TormeraServer) once, on a free loopback port, and points the program's setting at it.
    /// </summary>
    public static class ServerFixture
    {
        static readonly object gate = new object();
        static int port;

        public static int Port
        {
            get
            {
                lock (gate)
                {
                    // Zero means not started yet. Start never returns zero, because it either
                    // returns a port it has connected to or throws.
                    if (port == 0)
                        port = Start();
                    return port;
                }
            }
        }

        static int Start()
        {
            // Port 0 lets the OS choose. The listener is stopped at once so the server can bind
            // the same port, though another process could take it in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int free = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string catalogue = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.json");
            // Main runs on a background thread so it blocks neither the caller nor process exit.
            // It receives the port and catalogue.json from the test output folder.
            new Thread(() => TormeraServer.Program.Main(new[] { free.ToString(), catalogue })) { IsBackground = true }.Start();
            // Tries to connect every 50 ms, up to 200 times; the first connection that succeeds
            // shows the server is listening.
            for (int i = 0; i < 200; i++)
            {
                try { using (new TcpClient("127.0.0.1", free)) return free; }
                catch (SocketException) { Thread.Sleep(50); }
            }
            throw new InvalidOperationException("the server stand-in did not start");
        }

        /// <summary>Uses a fresh settings file whose server address names the stand-in.</summary>
        public static void PointProgramAtServer()
        {
            Config.FilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Reading Port here starts the server on first use.
            Config.Instance.Set(CommonConfig.key_TormeraServerAddress, "127.0.0.1:" + Port);
        }
    }
}
