/*
 * Starts the StubServer.Srv server on a background thread the first time it is used and afterwards
 * only switches its data folder. The server's address is published through the STUB_SERVER
 * environment variable.
 */
using System;
using System.Net.Sockets;
using System.Threading;

// The server stand-in, started once in the test process; each test points it at its own data folder.
public static class ServerHost
{
    static int port;

    public static void Use(string dataPath)
    {
        // The lock lets only one caller start the server, and keeps data folder changes from
        // interleaving.
        lock (typeof(ServerHost))
        {
            if (port == 0)
            {
                var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                // Port 0 lets the system pick a free port; the listener is closed again so the
                // server can bind that port.
                l.Start(); port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port; l.Stop();
                new Thread(() => StubServer.Srv.Main(new[] { "--port", port.ToString(), "--data", dataPath })) { IsBackground = true }.Start();
                // Waits at most 200 × 50 ms, ten seconds, for the server to accept connections.
                for (int i = 0; i < 200 && !Listening(); i++) Thread.Sleep(50);
            }
            StubServer.Srv.Data = dataPath;
            System.IO.Directory.CreateDirectory(dataPath);
            StubServer.Srv.Users();
        }
        Environment.SetEnvironmentVariable("STUB_SERVER", "http://127.0.0.1:" + port);
    }

    static bool Listening()
    {
        // A refused connection raises SocketException, which counts as not yet listening.
        try { using (var c = new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
    }
}
