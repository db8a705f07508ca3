using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace KPnPaganBD.Tests
{
    /// <summary>The stand-in server of stubs/ as a mono process on a free port of localhost.</summary>
    public sealed class Server : IDisposable
    {
        public readonly string Port;
        Process process;

        public Server()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port.ToString();
            free.Stop();
            Start();
        }

        public void Start()
        {
            string folder = Path.GetDirectoryName(new Uri(typeof(Server).Assembly.CodeBase).LocalPath);
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(folder, "KPnPaganServer.exe") + " " + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            for (DateTime end = DateTime.Now.AddSeconds(30); ; Thread.Sleep(100))
            {
                try
                {
                    using (new TcpClient("localhost", int.Parse(Port)))
                        return;
                }
                catch (SocketException) when (DateTime.Now < end)
                {
                }
            }
        }

        public void Kill()
        {
            process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            Kill();
        }

        /// <summary>A client connected and logged in as the seeded user.</summary>
        public KPnPagan Login()
        {
            KPnPagan client = new KPnPagan();
            client.Set_Appserver("localhost", Port);
            object data;
            string error;
            Assert.Equal(0, client.ProgramLogin(new object[] { "ADMIN", "kactus" }, out data, out error));
            return client;
        }

        /// <summary>
        /// Runs call while another session keeps the database busy for about two seconds, with the
        /// calls on client's channel timing out after 200 ms meanwhile; returns once it is free.
        /// </summary>
        public void WhileBusy(KPnPagan client, Action call)
        {
            KPnPagan busy = Login();
            object rows;
            string error;
            busy.EjecutarSQL(new object[] { "SELECT 1" }, out rows, out error);
            Thread slow = new Thread(() => busy.EjecutarSQL(new object[] { "WITH RECURSIVE n(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM n WHERE x < 8000000) SELECT COUNT(*) FROM n" }, out rows, out error));
            slow.Start();
            Thread.Sleep(300);
            ((IContextChannel)typeof(KPnPagan).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client)).OperationTimeout = TimeSpan.FromMilliseconds(200);
            call();
            slow.Join();
        }
    }
}
