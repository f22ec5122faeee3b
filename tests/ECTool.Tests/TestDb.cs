using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ECToolLibrary;
using Xunit;

// The library's singletons (ZALVEVELComm, DBManager's folder) are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ECTool.Tests
{
    [CollectionDefinition("DB", DisableParallelization = true)]
    public class DbCollection
    {
    }

    /// <summary>
    /// Temporary folders, free loopback ports, and a tool connected to the app's TCP server.
    /// </summary>
    internal static class TestDb
    {
        private static int s_iServerPort;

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

        /// <summary>
        /// The port of the TCP server ZALVEVELComm opens once for the whole test run.
        /// </summary>
        public static int ServerPort
        {
            get
            {
                if (s_iServerPort == 0)
                {
                    s_iServerPort = FreePort();
                    Assert.True(ZALVEVELComm.GetInstance().Open_TCP(s_iServerPort, 8));
                }
                return s_iServerPort;
            }
        }

        /// <summary>
        /// Connects a tool on 127.0.0.1 and returns it with the external number the server gave it.
        /// </summary>
        public static TcpClient ConnectTool(out int externalNum)
        {
            ZALVEVELComm comm = ZALVEVELComm.GetInstance();
            int port = ServerPort;
            using var connected = new ManualResetEventSlim();
            var byPort = new Dictionary<int, int>();
            ZALVEVELComm.ZALVEVELEventHandler handler = (s, e) => { lock (byPort) { byPort[e.m_iPort] = e.m_iExternalNum; } connected.Set(); };
            comm.ZALVEVELConnected += handler;
            try
            {
                TcpClient client = new TcpClient("127.0.0.1", port);
                int localPort = ((IPEndPoint)client.Client.LocalEndPoint).Port;
                DateTime until = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < until)
                {
                    lock (byPort)
                    {
                        if (byPort.TryGetValue(localPort, out externalNum))
                        {
                            return client;
                        }
                    }
                    connected.Wait(100);
                    connected.Reset();
                }
                throw new TimeoutException("the server did not report the tool");
            }
            finally
            {
                comm.ZALVEVELConnected -= handler;
            }
        }

        /// <summary>
        /// Reads exactly count bytes from the tool's side of the link.
        /// </summary>
        public static byte[] ReadBytes(TcpClient client, int count)
        {
            client.ReceiveTimeout = 5000;
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = client.GetStream().Read(buffer, read, count - read);
                Assert.True(n > 0);
                read += n;
            }
            return buffer;
        }

        public static byte[] Hex(string hex)
        {
            return Convert.FromHexString(hex.Replace(" ", ""));
        }
    }
}
