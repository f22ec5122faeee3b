using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ECTool.Tests
{
    /// <summary>
    /// Temporary folders and free loopback ports for the tests.
    /// </summary>
    internal static class TestDb
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ectool-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
