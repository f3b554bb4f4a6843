// Stand-in for the phone's network link: the servers the run's settings name (HTTP_PROXY, HTTPS_PROXY, AWS_ENDPOINT_URL_S3,
// PHONE_GEOCODER) are reached through a loopback relay of this process that refuses connections while PHONE_NETWORK=off.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Android.Net
{
    public static class NetworkLink
    {
        static readonly string[] Variables = { "HTTP_PROXY", "HTTPS_PROXY", "AWS_ENDPOINT_URL_S3", "PHONE_GEOCODER" };
        static readonly Dictionary<string, Relay> relays = new Dictionary<string, Relay>();

        /// <summary>Puts a relay before each server the settings name, points the settings at it, and opens it while the network is on.</summary>
        public static void Start()
        {
            foreach (string name in Variables)
            {
                if (!System.Uri.TryCreate(Environment.GetEnvironmentVariable(name), UriKind.Absolute, out var uri))
                {
                    continue;
                }
                if (!relays.TryGetValue(uri.Authority, out var relay))
                {
                    relays[uri.Authority] = relay = new Relay(uri.Host, uri.Port);
                }
                Environment.SetEnvironmentVariable(name, Environment.GetEnvironmentVariable(name).Replace(uri.Authority, "127.0.0.1:" + relay.Port));
            }
            Update();
        }

        /// <summary>Follows PHONE_NETWORK: on, the relays listen; off, they stop listening and drop their open connections.</summary>
        public static void Update()
        {
            foreach (var relay in relays.Values)
            {
                if (Android.Provider.Settings.RedeLigada)
                {
                    relay.Open();
                }
                else
                {
                    relay.Close();
                }
            }
        }

        sealed class Relay
        {
            readonly string host;
            readonly int port;
            readonly List<TcpClient> connections = new List<TcpClient>();
            TcpListener listener;

            public Relay(string host, int port)
            {
                this.host = host;
                this.port = port;
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }

            public int Port { get; }

            public void Open()
            {
                if (listener == null)
                {
                    listener = new TcpListener(IPAddress.Loopback, Port);
                    listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    listener.Start();
                    // On the thread pool: whichever thread turns the network on, the relay never waits for it.
                    var from = listener;
                    _ = Task.Run(() => Accept(from));
                }
            }

            public void Close()
            {
                listener?.Stop();
                listener = null;
                lock (connections)
                {
                    connections.ForEach(c => c.Close());
                    connections.Clear();
                }
            }

            async Task Accept(TcpListener from)
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await from.AcceptTcpClientAsync();
                    }
                    catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                    {
                        return;
                    }
                    _ = Pipe(client);
                }
            }

            async Task Pipe(TcpClient client)
            {
                using var server = new TcpClient();
                lock (connections)
                {
                    connections.Add(client);
                    connections.Add(server);
                }
                try
                {
                    await server.ConnectAsync(host, port);
                    var a = client.GetStream();
                    var b = server.GetStream();
                    await Task.WhenAny(a.CopyToAsync(b), b.CopyToAsync(a));
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is System.IO.IOException || ex is InvalidOperationException)
                {
                }
                finally
                {
                    client.Close();
                    lock (connections)
                    {
                        connections.Remove(client);
                        connections.Remove(server);
                    }
                }
            }
        }
    }
}
