// Stand-in for the real CollabFab servers: starts the collaboration server (WebSocket) and the
// motion-planning server (HTTP) side by side and runs until Ctrl+C or SIGTERM.
// Options: --host NAME (default localhost), --collab-port N (default 8888),
// --planner-port N (default 5000).

using System.Runtime.InteropServices;

namespace CollabFab.Servers
{
    /// <summary>
    /// Entry point of the stand-in servers.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Reads the options, starts both servers and waits for Ctrl+C or SIGTERM.
        /// </summary>
        public static int Main(string[] args)
        {
            string host = "localhost";
            int collabPort = 8888;
            int plannerPort = 5000;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                bool ok = value != null;
                switch (args[i])
                {
                    case "--host":
                        host = value;
                        break;
                    case "--collab-port":
                        ok = ok && int.TryParse(value, out collabPort);
                        break;
                    case "--planner-port":
                        ok = ok && int.TryParse(value, out plannerPort);
                        break;
                    default:
                        ok = false;
                        break;
                }

                if (!ok)
                {
                    Console.Error.WriteLine("Usage: Servers [--host NAME] [--collab-port N] [--planner-port N]");
                    return 2;
                }

                i++;
            }

            using var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                stopped.Set();
            });

            using var collaboration = new CollaborationServer(host, collabPort);
            using var planner = new MotionPlanningServer(host, plannerPort);
            collaboration.Start();
            planner.Start();
            Console.WriteLine($"Collaboration server: {collaboration.Url}");
            Console.WriteLine($"Motion-planning server: {planner.Url}");
            Console.WriteLine("Press Ctrl+C to stop.");

            stopped.Wait();
            Console.WriteLine("Stopping.");
            return 0;
        }
    }
}
