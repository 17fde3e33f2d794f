/*
 * Runs the CuroboCall, CuroboCallComponentAsync and ShrinkWrapCall components on a Canvas against
 * a MotionPlanningServer that each test starts on a free port. Planner fills inputs 0 to 3 in
 * order with the URL, both Targets, the start axes and the shared unit. After a solve, output 0
 * holds 1 or 0, output 1 holds one branch per planned target, and output 2 holds comma-joined rows
 * of axis values. The constructor switches the UI thread to a comma decimal separator and Dispose
 * restores it. The async tests poll with Until, because their results land after the solve
 * returns.
 */
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Text;
using CollabFab.Servers;
using CollabFabGH;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Xunit;
using static CollabFab.Tests.Canvas;

namespace CollabFab.Tests
{
    /// <summary>
    /// The motion-planning components against the motion-planning server stand-in on a free port.
    /// </summary>
    public class MotionPlanningTests : IDisposable
    {
        /// <summary>
        /// Both planes are fed to every planner, so a successful plan yields two rows and the
        /// branches {0} and {1}.
        /// </summary>
        private static readonly Plane[] Targets =
        [
            new Plane(new Point3d(100, 0, 500), Vector3d.XAxis, Vector3d.YAxis),
            new Plane(new Point3d(0, 200, 400), Vector3d.XAxis, Vector3d.YAxis),
        ];

        private readonly MotionPlanningServer _server = new MotionPlanningServer("localhost", CollaborationTests.FreePort());
        private readonly Canvas _canvas = new Canvas();
        /// <summary>
        /// Shared with every planner through input 3, so the tests can read the Reachability that a
        /// solve writes back into it.
        /// </summary>
        private readonly Unit _unit = new Unit("Ann", [4, 2, 6], Plane.WorldXY, Color.Red);

        /// <summary>
        /// Field initializers run before the constructor body, so this records the UI thread's
        /// culture before it is replaced; Dispose puts it back.
        /// </summary>
        private readonly CultureInfo _uiCulture = Ui(() => CultureInfo.CurrentCulture);

        public MotionPlanningTests()
        {
            _server.Start();
            // Rhino runs under a locale whose decimal separator is a comma.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            // InvariantCulture is read-only, so only a clone can have its NumberFormat changed.
            comma.NumberFormat.NumberDecimalSeparator = ",";
            // CurrentCulture is per thread, and the components solve on the UI thread, so the
            // culture is set there through Ui.
            Ui(() => CultureInfo.CurrentCulture = comma);
        }

        public void Dispose()
        {
            Ui(() => CultureInfo.CurrentCulture = _uiCulture);
            _server.Stop();
        }

        private T Planner<T>(params object[] start) where T : GH_Component, new() => Planner<T>(_canvas, start);

        private T Planner<T>(Canvas canvas, params object[] start) where T : GH_Component, new()
        {
            var planner = canvas.Place<T>();
            // Inputs are set by index, and these indices match the order the later tests use: 0
            // URL, 1 targets, 2 start, 3 unit.
            Set(planner, 0, _server.Url + "/generate");
            Set(planner, 1, Targets.Cast<object>().ToArray());
            Set(planner, 2, start);
            Set(planner, 3, _unit);
            return planner;
        }

        private static List<string> Csv(GH_Component planner) => Out(planner, 2).Cast<string>().ToList();

        [Fact]
        public void CuroboCallGivesThePathAndContinuesFromItsEnd()
        {
            var planner = Planner<CuroboCallComponent>(0.1, 0.2, 0.3, 0.4, 0.5, 0.6);
            _canvas.Solve();

            Assert.Equal(1, One<int>(planner, 0));
            // The expected rows use '.' decimals while the UI thread uses ',', so output formatted
            // with the current culture would fail here. Only the first axis moves (0, then π/2);
            // the other five are carried over from the start values.
            Assert.Equal(["0,0.2,0.3,0.4,0.5,0.6", $"{Math.PI / 2},0.2,0.3,0.4,0.5,0.6"], Csv(planner));
            Assert.Equal(new[] { new GH_Path(0), new GH_Path(1) }, planner.Params.Output[1].VolatileData.Paths);
            Assert.Equal(Reachability.Reachable, _unit.Reachability);

            // A lone 0.0 gives the default axes in the next test. Here the rows still end in 0.2
            // to 0.6, which shows the second plan starts where the first path ended (π/2, 0.2 to
            // 0.6) and not from -1.57, 0, 0, 0, 0.
            Set(planner, 2, 0.0);
            Expire(planner);
            Assert.All(Csv(planner), row => Assert.EndsWith(",0.2,0.3,0.4,0.5,0.6", row));
        }

        [Fact]
        public void CuroboCallStartsFromTheDefaultAxes()
        {
            var planner = Planner<CuroboCallComponent>(0.0);
            _canvas.Solve();

            Assert.Equal("0,-1.57,0,0,0,0", Csv(planner)[0]);
        }

        [Fact]
        public void CuroboCallReportsAnUnreachableTarget()
        {
            var planner = Planner<CuroboCallComponent>(0.0);
            // This single far plane replaces both Targets, so nothing is planned: output 0 is 0,
            // both trees are empty, and the unit's Reachability stays Unset.
            Set(planner, 1, new Plane(new Point3d(5000, 0, 0), Vector3d.XAxis, Vector3d.YAxis));
            _canvas.Solve();

            Assert.Equal(0, One<int>(planner, 0));
            Assert.Empty(Out(planner, 1));
            Assert.Empty(Csv(planner));
            Assert.Equal(Reachability.Unset, _unit.Reachability);
        }

        [Fact]
        public void CuroboCallReportsARefusedConnection()
        {
            var planner = Planner<CuroboCallComponent>(0.0);
            // Stopping before the solve makes the request fail to connect; the component reports
            // exactly one error and leaves output 0 empty.
            _server.Stop();
            _canvas.Solve();

            Assert.Equal(["Failed to connect to Curobo server"], Errors(planner));
            Assert.Empty(Out(planner, 0));
        }

        [Fact]
        public void CuroboCallAsyncPublishesAndBroadcastsToAcceptingDesigners()
        {
            using var collaboration = new CollaborationTests();
            var ann = collaboration.Connector();
            var bo = collaboration.Connector();
            // Bo's input 3 is turned on so that bo receives the broadcast that the extractor later
            // reads.
            Set(bo, 3, true);
            Expire(bo);
            var canvas = collaboration.Canvas;
            var received = Planner<CuroboCallComponentAsync>(canvas, 0.0);
            // This planner goes through bo with input 8 off, and its input 9 matches the
            // extractor's input 1 below.
            Set(received, 7, bo);
            Set(received, 8, false);
            Set(received, 9, 7);
            var extractor = canvas.Place<RemoteRobotSimExtractor>();
            Wire(bo, 0, extractor, 0);
            Set(extractor, 1, 7);
            // The three URLs in turn check that errors are replaced on each run and not
            // accumulated: a malformed one gives exactly one error, a free port gives only the
            // connection error, and the real server clears both.
            Set(received, 0, "localhost 5000");
            canvas.Solve();
            Assert.True(Until(() => Ui(() => Errors(received).Count) == 1));
            Set(received, 0, $"http://localhost:{CollaborationTests.FreePort()}/generate");
            Expire(received);
            Assert.True(Until(() => Ui(() => Errors(received).SequenceEqual(["Failed to connect to Curobo server"]))));
            Set(received, 0, _server.Url + "/generate");
            canvas.Solve();
            Assert.True(Until(() => Csv(received).Count == 2));
            Assert.Empty(Ui(() => Errors(received)));

            var sent = Planner<CuroboCallComponentAsync>(canvas, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6);
            Wire(ann, 0, sent, 7);
            // Sent goes through ann with input 8 on, so its path travels to bo and reaches the
            // extractor wired to bo's output.
            Set(sent, 8, true);
            Set(sent, 9, 7);
            canvas.Solve();

            Assert.True(Until(() => Out(extractor, 0).Count == 2));
            Assert.Equal(1, One<int>(sent, 0));
            Assert.Equal(Csv(sent), Out(extractor, 0));
            // Output 3 carries rows whose unplanned axes are zero, unlike output 0, which equals
            // sent's own rows.
            Assert.Equal(["0,0,0,0,0,0", $"{Math.PI / 2},0,0,0,0,0"], Out(extractor, 3));
            Assert.Equal(2, Out(extractor, 1).Count);
            Assert.Equal(2, Out(extractor, 2).Count);

            // Received was given only 0.0, so rows ending in 0.2 to 0.6 show it now continues from
            // the end of the path broadcast by sent.
            Expire(received);
            Assert.True(Until(() => Csv(received).Count == 2 && Csv(received).All(row => row.EndsWith(",0.2,0.3,0.4,0.5,0.6"))));
        }

        [Fact]
        public void CuroboCallAsyncKeepsTheInputsOfItsRunningRequest()
        {
            var url = $"http://localhost:{CollaborationTests.FreePort()}/";
            // This listener accepts one request and holds its reply until changed is set, which
            // keeps the request running while the inputs change.
            using var slow = new HttpListener { Prefixes = { url } };
            slow.Start();
            using var changed = new ManualResetEventSlim();
            _ = Task.Run(() =>
            {
                var context = slow.GetContext();
                changed.Wait();
                context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(CuroboCall.ComputeResponse([[0, 0, 0, 0, 0, 0], [1, 0, 0, 0, 0, 0]], Reachability.Reachable).ToJson()));
                context.Response.Close();
            });
            var planner = Planner<CuroboCallComponentAsync>(0.0);
            Set(planner, 0, url);
            // An unconnected client is enough here, since input 8 is off and nothing is published.
            Set(planner, 7, new WebSocketClientGH());
            Set(planner, 8, false);
            Set(planner, 9, -1);
            _canvas.Solve();

            // The user wires something else into Unit while the request runs.
            Set(planner, 3, "no unit");
            Expire(planner);
            // Released only after the re-solve with the bad Unit input, so the reply arrives while
            // that invalid input is set; it must still reach _unit without raising an error.
            changed.Set();

            Assert.True(Until(() => Csv(planner).Count == 2));
            Assert.Empty(Ui(() => Errors(planner)));
            Assert.Equal(Reachability.Reachable, _unit.Reachability);
        }

        [Fact]
        public void ShrinkWrapCallWrapsTheUnitsOrWarns()
        {
            var wrap = _canvas.Place<ShrinkWrapCall>();
            Set(wrap, 0, _server.Url + "/shrink-wrap");
            // Ann spans x from -2 to 2 around the origin, and Bo (size 2 at x=10) spans 9 to 11,
            // so one wrapping box runs from -2 to 11 with 8 vertices and 6 faces.
            Set(wrap, 1, _unit, new Unit("Bo", [2, 2, 2], new Plane(new Point3d(10, 0, 0), Vector3d.XAxis, Vector3d.YAxis), Color.Blue));
            _canvas.Solve();

            var mesh = One<Mesh>(wrap, 0);
            var xs = Enumerable.Range(0, mesh.Vertices.Count).Select(i => mesh.Vertices[i].X).ToList();
            Assert.Equal(8, mesh.Vertices.Count);
            Assert.Equal(6, mesh.Faces.Count);
            Assert.Equal(-2, xs.Min());
            Assert.Equal(11, xs.Max());

            // With the server down, ShrinkWrapCall reports the connection failure as a warning
            // rather than the error the planners raise.
            _server.Stop();
            Expire(wrap);
            Assert.Equal(["Failed to connect to Curobo server"], wrap.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        }
    }
}
