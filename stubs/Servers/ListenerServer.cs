// Part of the server stand-ins: the HTTP listener that both of them serve on, started on a host
// and port, stopped, and started again on the same port.

using System.Net;

namespace CollabFab.Servers
{
    /// <summary>
    /// A stand-in server on an HttpListener that can be started, stopped and started again.
    /// </summary>
    public abstract class ListenerServer : IDisposable
    {
        private readonly object _gate = new object();
        private HttpListener _listener;

        /// <summary>
        /// Creates a server that will listen on the given host and port once started.
        /// </summary>
        protected ListenerServer(string host, int port)
        {
            Host = host;
            Port = port;
        }

        /// <summary>
        /// The host name the server listens on.
        /// </summary>
        protected string Host { get; }

        /// <summary>
        /// The port the server listens on.
        /// </summary>
        protected int Port { get; }

        /// <summary>
        /// Starts listening. Does nothing if already started; may be called again after Stop.
        /// </summary>
        public void Start()
        {
            lock (_gate)
            {
                if (_listener != null)
                {
                    return;
                }

                var listener = new HttpListener();
                listener.Prefixes.Add($"http://{Host}:{Port}/");
                // Requests to 127.0.0.1 carry that host rather than "localhost", so it needs its
                // own prefix to be accepted.
                if (string.Equals(Host, "localhost", StringComparison.OrdinalIgnoreCase))
                {
                    listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
                }

                listener.Start();
                _listener = listener;
                _ = Task.Run(() => AcceptAsync(listener));
            }
        }

        /// <summary>
        /// Stops listening and frees the port.
        /// </summary>
        public virtual void Stop()
        {
            HttpListener listener;
            lock (_gate)
            {
                listener = _listener;
                _listener = null;
            }

            listener?.Close();
        }

        /// <summary>
        /// Same as Stop.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Answers one request.
        /// </summary>
        protected abstract Task ServeAsync(HttpListenerContext context);

        private async Task AcceptAsync(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => ServeAsync(context));
            }
        }
    }
}
