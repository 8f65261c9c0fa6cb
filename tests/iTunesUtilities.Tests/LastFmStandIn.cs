/*
 * The proxy must be set before AlbumDataManager is initialised, so this fixture's constructor
 * finishes all server setup first. xUnit builds one instance for every test in the "last.fm"
 * collection and disposes it once they finish.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace iTunesUtilities.Tests
{
    /// <summary>
    /// Starts stubs/lastfm on a free port on this machine and routes the program's web requests
    /// through it, as run.sh does with http_proxy; stops it after the tests.
    /// </summary>
    public sealed class LastFmStandIn : IDisposable
    {
        private readonly Process server;
        public readonly string Proxy;

        public LastFmStandIn()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary folder until the server script is found.
            while (!File.Exists(Path.Combine(root, "stubs", "lastfm", "lastfm.py")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            // Binding port 0 makes the system choose a free port. The listener is stopped so the
            // Python server can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "lastfm", "lastfm.py") + "\" " + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Tries to connect up to 100 times, 100 ms apart (about 10 s), and carries on without
            // error if the server never answers.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Proxy = "http://127.0.0.1:" + port;
            WebRequest.DefaultWebProxy = new WebProxy(Proxy);
            iTunesLibrary.AlbumDataManager.InitAlbumDataManager();
        }

        public void Dispose()
        {
            // Kill ends the Python server.
            server.Kill();
        }
    }

    [CollectionDefinition("last.fm")]
    public class LastFmCollection : ICollectionFixture<LastFmStandIn> { }
}
