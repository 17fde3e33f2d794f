// Stand-in for the real CollabFab collaboration server. It is a WebSocket server (service at
// path "/") that keeps the shared units in memory by guid and passes each client Message on to
// the clients that should see it: unit changes go to every client as stored, previews, robot
// axes and simulation broadcasts go to every client as received, input updates go to the other
// clients, and gripper commands are only printed because no robot is attached.

using System.Globalization;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace CollabFab.Servers
{
    /// <summary>
    /// In-memory collaboration server speaking the CollabFab Message protocol over WebSocket.
    /// </summary>
    public sealed class CollaborationServer : IDisposable
    {
        private readonly object _gate = new object();
        private readonly Dictionary<Guid, Unit> _units = new Dictionary<Guid, Unit>();
        private readonly string _host;
        private readonly int _port;
        private WebSocketServer _server;

        /// <summary>
        /// Creates a server that will listen on the given host and port once started.
        /// </summary>
        public CollaborationServer(string host, int port)
        {
            _host = host;
            _port = port;
        }

        /// <summary>
        /// The address clients connect to, e.g. "ws://localhost:8888".
        /// </summary>
        public string Url => $"ws://{_host}:{_port}";

        /// <summary>
        /// Starts listening. Does nothing if already started; may be called again after Stop.
        /// </summary>
        public void Start()
        {
            lock (_gate)
            {
                if (_server != null)
                {
                    return;
                }

                var server = new WebSocketServer(Url);
                server.ReuseAddress = true;
                server.AddWebSocketService<Session>("/", session => session.Owner = this);
                server.Start();
                _server = server;
            }
        }

        /// <summary>
        /// Closes every session and frees the port. The stored units are kept.
        /// </summary>
        public void Stop()
        {
            WebSocketServer server;
            lock (_gate)
            {
                server = _server;
                _server = null;
            }

            if (server != null && server.IsListening)
            {
                server.Stop();
            }
        }

        /// <summary>
        /// Same as Stop.
        /// </summary>
        public void Dispose()
        {
            Stop();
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
                        session.SendToSender(all.ToJson());
                        break;
                    case MessageType.AddUnits:
                    case MessageType.UpdateUnits:
                    case MessageType.RestoreUnits:
                    case MessageType.RemoveUnits:
                        message.Units = Store(message.Type, message.Units ?? Enumerable.Empty<Unit>());
                        session.SendToAll(message.ToJson());
                        break;
                    case MessageType.PreviewUnits:
                    case MessageType.SyncRobotAxes:
                    case MessageType.CuroboSimBroadcast:
                        session.SendToAll(text);
                        break;
                    case MessageType.InputUpdate:
                        session.SendToOthers(text);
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
        /// One connected client; hands its messages to the owning server.
        /// </summary>
        private sealed class Session : WebSocketBehavior
        {
            public CollaborationServer Owner { get; set; }

            public void SendToSender(string text)
            {
                Send(text);
            }

            public void SendToAll(string text)
            {
                Sessions.Broadcast(text);
            }

            public void SendToOthers(string text)
            {
                foreach (var id in Sessions.ActiveIDs.Where(id => id != ID))
                {
                    Sessions.SendTo(text, id);
                }
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.IsText)
                {
                    Owner.Handle(this, e.Data);
                }
                else
                {
                    Console.WriteLine("Collaboration server: ignored binary message");
                }
            }
        }
    }
}
