using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZenlaTec.Infra.Hurricane.Backup.Tests
{
    /// <summary>
    /// A stand-in server from stubs/, started on a free port of this machine until disposed.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        private readonly Process _process;

        public int Port { get; }

        /// <summary>
        /// Starts "stubs/script PORT argument" and waits until isReady answers true for the port.
        /// </summary>
        public StandIn(string script, string argument, Func<int, bool> isReady)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _process = Process.Start(new ProcessStartInfo(Path.Combine(TestEnvironment.StubsPath, script), $"{Port} {argument}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!isReady(Port))
            {
                if (_process.HasExited || DateTime.UtcNow > deadline)
                    throw new InvalidOperationException($"{script} did not start on port {Port}");
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// True when the port takes a TCP connection.
        /// </summary>
        public static bool Listens(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
