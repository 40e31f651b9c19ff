// Stand-in for the web service, the back-channel servers and the radio stream servers: the IPv6
// side. Names like id.localhost resolve to ::1 as well as 127.0.0.1, but Mono's HttpListener takes
// '*' prefixes on IPv4 only, so connections to [::1]:port are passed through to 127.0.0.1:port.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StationServer
{
    static class Ipv6Loopback
    {
        public static void Start(int port)
        {
            var listener = new TcpListener(IPAddress.IPv6Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    var server = new TcpClient();
                    try
                    {
                        server.Connect(IPAddress.Loopback, port);
                    }
                    catch (SocketException)
                    {
                        client.Close();
                        continue;
                    }
                    var open = new[] { 2 };
                    Pipe(client, server, open);
                    Pipe(server, client, open);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Copies one direction; when it ends the other side is told, and the second pipe to end closes both.</summary>
        static void Pipe(TcpClient from, TcpClient to, int[] open)
        {
            new Thread(() =>
            {
                try
                {
                    from.GetStream().CopyTo(to.GetStream());
                    to.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception)
                {
                    from.Close();
                    to.Close();
                }
                if (Interlocked.Decrement(ref open[0]) == 0)
                {
                    from.Close();
                    to.Close();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
