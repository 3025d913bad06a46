// Stand-in for the WatsonTcp package, which the registry does not serve. Written from what this
// project calls: a client (used by the app) and a server (used by the player stand-in) over real
// TCP, each message framed as a 4-byte big-endian length followed by its bytes.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace WatsonTcp
{
    public class ConnectionEventArgs : EventArgs
    {
        public Connection Client { get; set; }
    }

    public class DisconnectionEventArgs : EventArgs
    {
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public byte[] Data { get; set; }
    }

    public class ClientEvents
    {
        public event EventHandler<ConnectionEventArgs> ServerConnected;
        public event EventHandler<DisconnectionEventArgs> ServerDisconnected;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        internal void Connected(object sender) => ServerConnected?.Invoke(sender, new ConnectionEventArgs());
        internal void Disconnected(object sender) => ServerDisconnected?.Invoke(sender, new DisconnectionEventArgs());
        internal void Received(object sender, MessageReceivedEventArgs args) => MessageReceived?.Invoke(sender, args);
    }

    public class ServerEvents
    {
        public event EventHandler<ConnectionEventArgs> ClientConnected;
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        internal void Connected(object sender, Connection client) => ClientConnected?.Invoke(sender, new ConnectionEventArgs { Client = client });
        internal void Received(object sender, MessageReceivedEventArgs args) => MessageReceived?.Invoke(sender, args);
    }

    /// <summary>One TCP connection: sends frames and reads them on its own thread until it closes.</summary>
    public class Connection
    {
        private readonly TcpClient _tcp;
        private readonly NetworkStream _stream;
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        internal Connection(TcpClient tcp)
        {
            _tcp = tcp;
            _stream = tcp.GetStream();
        }

        internal void Start(Action<MessageReceivedEventArgs> received, Action closed)
        {
            new Thread(() =>
            {
                try
                {
                    byte[] data;
                    while ((data = ReadFrame()) != null)
                        received(new MessageReceivedEventArgs { Data = data });
                }
                catch (Exception) { }
                Close();
                closed?.Invoke();
            }) { IsBackground = true }.Start();
        }

        public bool Connected => _tcp.Connected;

        public async Task SendAsync(byte[] data)
        {
            byte[] frame = new byte[4 + data.Length];
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length)).CopyTo(frame, 0);
            data.CopyTo(frame, 4);
            await _sendLock.WaitAsync();
            try { await _stream.WriteAsync(frame, 0, frame.Length); }
            finally { _sendLock.Release(); }
        }

        public void Close() => _tcp.Close();

        private byte[] ReadFrame()
        {
            byte[] header = ReadExactly(4);
            return header == null ? null : ReadExactly(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0)));
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = _stream.Read(buffer, read, count - read)) == 0) return null;
            return buffer;
        }
    }

    public class WatsonTcpClient
    {
        private readonly string _ip;
        private readonly int _port;
        private Connection _connection;

        public WatsonTcpClient(string ip, int port)
        {
            _ip = ip;
            _port = port;
        }

        public ClientEvents Events { get; } = new ClientEvents();

        public bool Connected => _connection != null && _connection.Connected;

        /// <summary>Throws when nothing can be reached at the address.</summary>
        public void Connect()
        {
            TcpClient tcp = new TcpClient();
            tcp.Connect(IPAddress.Parse(_ip), _port);
            _connection = new Connection(tcp);
            Events.Connected(this);
            _connection.Start(args => Events.Received(this, args), () => Events.Disconnected(this));
        }

        public Task SendAsync(byte[] data) => _connection.SendAsync(data);
    }

    public class WatsonTcpServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly System.Collections.Concurrent.ConcurrentBag<Connection> _clients =
            new System.Collections.Concurrent.ConcurrentBag<Connection>();

        public WatsonTcpServer(string ip, int port)
        {
            _listener = new TcpListener(IPAddress.Parse(ip), port);
        }

        public ServerEvents Events { get; } = new ServerEvents();

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Connection client = new Connection(_listener.AcceptTcpClient());
                        _clients.Add(client);
                        Events.Connected(this, client);
                        // No event is raised when a client's connection closes, where WatsonTcp's
                        // server reports it through ClientDisconnected.
                        client.Start(args => Events.Received(this, args), null);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening and closes every connection.</summary>
        public void Dispose()
        {
            _listener.Stop();
            foreach (Connection client in _clients) client.Close();
        }
    }
}
