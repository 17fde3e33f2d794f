// Stand-in for the real CollabFab collaboration server. It is a WebSocket server (HttpListener
// with System.Net.WebSockets, any path) that keeps the shared units in memory by guid and passes
// each client Message on to the clients that should see it: unit changes go to every client as
// stored, previews, robot axes and simulation broadcasts go to every client as received, input
// updates go to the other clients, and gripper commands are only printed because no robot is
// attached. WebSocketSharp's own server is not used: on .NET it drops a session whose first
// message arrives while the session is opening (its delegate BeginInvoke is not supported).

using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.WebSockets;
using System.Text;

namespace CollabFab.Servers
{
    /// <summary>
    /// In-memory collaboration server speaking the CollabFab Message protocol over WebSocket.
    /// </summary>
    public sealed class CollaborationServer : ListenerServer
    {
        private readonly object _gate = new object();
        private readonly Dictionary<Guid, Unit> _units = new Dictionary<Guid, Unit>();
        private readonly ConcurrentDictionary<Guid, Session> _sessions = new ConcurrentDictionary<Guid, Session>();

        /// <summary>
        /// Creates a server that will listen on the given host and port once started.
        /// </summary>
        public CollaborationServer(string host, int port)
            : base(host, port)
        {
        }

        /// <summary>
        /// The address clients connect to, e.g. "ws://localhost:8888".
        /// </summary>
        public string Url => $"ws://{Host}:{Port}";

        /// <summary>
        /// Drops every session and frees the port. The stored units are kept.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            foreach (var session in _sessions.Values)
            {
                session.Socket.Abort();
            }
        }

        /// <inheritdoc/>
        protected override async Task ServeAsync(HttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }

            var session = new Session((await context.AcceptWebSocketAsync(null)).WebSocket);
            _sessions[session.Id] = session;
            try
            {
                var buffer = new byte[8192];
                using var received = new MemoryStream();
                while (session.Socket.State == WebSocketState.Open)
                {
                    var result = await session.Socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await session.Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                        break;
                    }

                    received.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }

                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        Handle(session, Encoding.UTF8.GetString(received.ToArray()));
                    }
                    else
                    {
                        Console.WriteLine("Collaboration server: ignored binary message");
                    }

                    received.SetLength(0);
                }
            }
            catch (WebSocketException)
            {
                // The client went away without closing.
            }
            finally
            {
                _sessions.TryRemove(session.Id, out _);
                session.Socket.Dispose();
            }
        }

        private void Handle(Session session, string text)
        {
            Message message;
            try
            {
                message = Message.FromJson(text);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Collaboration server: ignored unreadable message ({ex.Message})");
                return;
            }

            if (message == null)
            {
                Console.WriteLine("Collaboration server: ignored empty message");
                return;
            }

            lock (_gate)
            {
                switch (message.Type)
                {
                    case MessageType.GetAllUnits:
                        var all = new Message { Type = MessageType.GetAllUnits, Units = _units.Values.ToList() };
                        session.Send(all.ToJson());
                        break;
                    case MessageType.AddUnits:
                    case MessageType.UpdateUnits:
                    case MessageType.RestoreUnits:
                    case MessageType.RemoveUnits:
                        message.Units = Store(message.Type, message.Units ?? Enumerable.Empty<Unit>());
                        SendTo(_sessions.Values, message.ToJson());
                        break;
                    case MessageType.PreviewUnits:
                    case MessageType.SyncRobotAxes:
                    case MessageType.CuroboSimBroadcast:
                        SendTo(_sessions.Values, text);
                        break;
                    case MessageType.InputUpdate:
                        SendTo(_sessions.Values.Where(other => other != session), text);
                        break;
                    case MessageType.Gripper:
                        PrintGripperCommand(message.GripperAction);
                        break;
                    default:
                        Console.WriteLine($"Collaboration server: ignored message of type {message.Type}");
                        break;
                }
            }
        }

        private static void SendTo(IEnumerable<Session> sessions, string text)
        {
            foreach (var session in sessions)
            {
                session.Send(text);
            }
        }

        private List<Unit> Store(MessageType type, IEnumerable<Unit> units)
        {
            var stored = new List<Unit>();
            foreach (var unit in units.Where(u => u != null))
            {
                if (type == MessageType.RemoveUnits && _units.TryGetValue(unit.Guid, out var existing))
                {
                    existing.Removed = true;
                    existing.Remover = unit.Remover;
                    existing.RemovalDate = unit.RemovalDate;
                }
                else
                {
                    _units[unit.Guid] = unit;
                }

                stored.Add(_units[unit.Guid]);
            }

            return stored;
        }

        private static void PrintGripperCommand(GripperAction action)
        {
            if (action == null)
            {
                Console.WriteLine("Collaboration server: ignored gripper message without gripper_state");
                return;
            }

            var text = string.Format(
                CultureInfo.InvariantCulture,
                "Gripper command for robot {0}: finger distance {1}, approach {2}",
                action.RobotKey,
                action.FingerDistance,
                action.Approach ?? 0);
            Console.WriteLine(text);
        }

        /// <summary>
        /// One connected client.
        /// </summary>
        private sealed class Session
        {

            public Session(WebSocket socket)
            {
                Socket = socket;
            }

            public Guid Id { get; } = Guid.NewGuid();

            public WebSocket Socket { get; }

            public void Send(string text)
            {
                try
                {
                    lock (this)
                    {
                        Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
                    }
                }
                catch (Exception ex) when (ex is WebSocketException || ex is ObjectDisposedException)
                {
                    // The session is closing; it leaves the list when its receive loop ends.
                }
            }
        }
    }
}
