/*
 * Exercises the Grasshopper client components end to end against a live CollaborationServer on a
 * loopback port. Each test builds Connector components that open WebSocket connections, wires
 * sender components to them, and polls the receiving Connectors until the server's broadcast shows
 * up. The constructor starts a fresh server for each test. Dispose switches off every Connector
 * the test made and then stops the server. Connector() connects and waits for the first unit list,
 * Submitted() adds one unit through SubmitUnit, and Sender() places a sending component and solves
 * it at once.
 */
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using CollabFab.Servers;
using CollabFabGH;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Xunit;
using static CollabFab.Tests.Canvas;

namespace CollabFab.Tests
{
    /// <summary>
    /// Two designers, each with a Connector, against the collaboration server stand-in started on a
    /// free port.
    /// </summary>
    public class CollaborationTests : IDisposable
    {
        /// <summary>
        /// Holds every Connector placed by Connector(), so Dispose can switch each one off before
        /// the server stops.
        /// </summary>
        private readonly List<WebSocketClientGH> _connectors = new List<WebSocketClientGH>();
        /// <summary>
        /// The port is picked once per test instance. The restart in
        /// ConnectorGetsAllUnitsClosesAndReconnects reuses it, so existing Connectors find the new
        /// server at the same Url.
        /// </summary>
        private readonly int _port = FreePort();
        /// <summary>
        /// This field is not readonly because a test replaces it with a new server on the same
        /// port.
        /// </summary>
        private CollaborationServer _server;

        public CollaborationTests()
        {
            // xunit creates a new instance for each test, so each test gets its own server on its
            // own port.
            _server = new CollaborationServer("localhost", _port);
            _server.Start();
            // Constructing a Canvas makes its new document the active one, so every object this
            // test places lands in an empty document.
            Canvas = new Canvas();
        }

        internal Canvas Canvas { get; }

        /// <summary>
        /// The value is read from the current server each time, so a Connector placed after a
        /// restart still gets the right address.
        /// </summary>
        internal string Url => _server.Url;

        /// <summary>
        /// Binding to port 0 makes the operating system choose an unused loopback port. The
        /// listener is stopped right after its port is read, so the server can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Turning input 1 off and solving closes each Connector's socket. This happens before the
        /// server stops, so no socket from this test is still open when the next test starts its
        /// server.
        /// </summary>
        public void Dispose()
        {
            foreach (var connector in _connectors)
            {
                Set(connector, 1, false);
                Expire(connector);
            }
            _server.Stop();
        }

        /// <summary>
        /// A designer's Connector, connected once its GetAllUnits answer has arrived.
        /// </summary>
        internal WebSocketClientGH Connector()
        {
            // Input 0 takes the server address and input 1 is the connect toggle.
            var connector = Canvas.Place<WebSocketClientGH>();
            Set(connector, 0, Url);
            _connectors.Add(connector);
            // Each attempt sets the toggle on and solves. It counts as connected only if the
            // component reports no error and its UnitList has been replaced within the wait. A
            // failed attempt toggles off and solves, so the next attempt opens a fresh socket.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                // This is compared by reference, not by count. An empty server answers with an
                // empty list, so only the replacement of the list object shows that the answer
                // arrived.
                var before = connector.UnitList;
                Set(connector, 1, true);
                Canvas.Solve();
                if (Errors(connector).Count == 0 && Until(() => connector.UnitList != before))
                {
                    return connector;
                }
                // WebSocketSharp's open hands a message that arrives during OnOpen to delegate
                // BeginInvoke, which .NET does not support: Connect throws and the socket stops
                // reading. The user sees the error and connects again.
                Set(connector, 1, false);
                Canvas.Solve();
            }
            // After three failed attempts the test stops here instead of waiting on a socket that
            // does not read.
            throw new InvalidOperationException("The Connector did not connect.");
        }

        /// <summary>
        /// Set fills the list input with all three numbers, so the default width gives dimensions
        /// [4, 2, 6]. The plane sits at height 3 with world X and Y axes, which puts the box centre
        /// at (0, 0, 3).
        /// </summary>
        internal NewUnitFromPlane Maker(string designer = "Ann", double width = 4)
        {
            var maker = Canvas.Place<NewUnitFromPlane>();
            Set(maker, 0, designer);
            Set(maker, 1, Color.Red);
            Set(maker, 2, width, 2.0, 6.0);
            Set(maker, 3, new Plane(new Point3d(0, 0, 3), Vector3d.XAxis, Vector3d.YAxis));
            return maker;
        }

        /// <summary>
        /// This fits only tests where the server starts with no units, because it waits for each
        /// Connector to hold exactly one. It returns the sending Connector's own copy of the unit.
        /// </summary>
        internal Unit Submitted(WebSocketClientGH from, params WebSocketClientGH[] seenBy)
        {
            var maker = Maker();
            var submit = Canvas.Place<SubmitUnit>();
            // SubmitUnit takes the Connector on input 0, the send toggle on input 1 and the unit
            // on input 2.
            Wire(from, 0, submit, 0);
            Set(submit, 1, true);
            Wire(maker, 0, submit, 2);
            Canvas.Solve();
            // The sender itself is included in the wait, so its UnitList also holds the unit
            // before the test reads it.
            Assert.True(Until(() => seenBy.Append(from).All(c => c.UnitList.Count == 1)));
            return from.UnitList.Values.Single();
        }

        /// <summary>
        /// The caller's inputs are set before the single expire. The message therefore goes out
        /// with every input in place, not once per Set.
        /// </summary>
        private T Sender<T>(WebSocketClientGH from, Action<T> inputs) where T : Grasshopper.Kernel.GH_Component, new()
        {
            var sender = Canvas.Place<T>();
            Wire(from, 0, sender, 0);
            Set(sender, 1, true);
            inputs(sender);
            // Solved at once, within the throttle's first 200 ms.
            Expire(sender);
            return sender;
        }

        [Fact]
        public void ConnectorGetsAllUnitsClosesAndReconnects()
        {
            // A Connector placed after the submission must receive the existing unit from the
            // server. Its plane must be restored and its 8-vertex box mesh rebuilt.
            var first = Connector();
            var unit = Submitted(first);
            var late = Connector();

            Assert.True(Until(() => late.UnitList.Count == 1));
            Assert.Equal(unit.Plane, late.UnitList[unit.Guid].Plane);
            Assert.Equal(8, late.UnitList[unit.Guid].Mesh.Vertices.Count);
            // Re-solving while the toggle is still on must keep the same socket object and not
            // open a second connection.
            var socket = late.WSC;
            Expire(late);
            Assert.Same(socket, late.WSC);

            Set(late, 1, false);
            Expire(late);
            // Switching off empties the local unit list at once. The socket closes asynchronously,
            // hence the wait.
            Assert.Empty(late.UnitList);
            Assert.True(Until(() => !late.WSC.IsAlive));

            // The server is restarted on the same port while the first Connector stays on. It must
            // reconnect without any solve from the test, which is given a longer 15-second wait.
            _server.Stop();
            Assert.True(Until(() => !first.WSC.IsAlive));
            _server = new CollaborationServer("localhost", _port);
            _server.Start();
            Assert.True(Until(() => first.WSC.IsAlive, 15000));
            Assert.Single(first.UnitList);
        }

        [Fact]
        public void SubmitUnitAddsNewUnitsThenUpdatesTheSelectedOne()
        {
            var ann = Connector();
            var bo = Connector();
            var unit = Submitted(ann, bo);
            var received = bo.UnitList[unit.Guid];

            // Bo's copy must carry a creation date and the pose of Ann's active viewport camera.
            // Both are set on Ann's side when the unit is submitted.
            Assert.NotEqual(DateTimeOffset.MinValue, received.CreatedDate);
            Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetCameraFrame(out var camera);
            Assert.Equal(Unit.PlaneToPose(camera), received.DesignerViewPose);

            ann.SelectedUnitGuid = unit.Guid;
            // Submitted does not return its maker, so it is found in the document. Expiring it
            // re-solves the wired SubmitUnit.
            var maker = Canvas.Doc.Objects.OfType<NewUnitFromPlane>().Single();
            Set(maker, 2, 9.0, 2.0, 6.0);
            Expire(maker);

            // With Ann's selection set, the change must update the existing unit rather than add a
            // second one. The update records Ann as modifier, and Ann's selection is cleared
            // afterwards.
            Assert.True(Until(() => bo.UnitList[unit.Guid].Dimensions.First() == 9));
            Assert.Single(bo.UnitList);
            Assert.Equal("Ann", bo.UnitList[unit.Guid].Modifier);
            Assert.Equal(Guid.Empty, ann.SelectedUnitGuid);
        }

        [Fact]
        public void DeletionAndRestoreMarkUnitsForEveryone()
        {
            var ann = Connector();
            var bo = Connector();
            var unit = Submitted(ann, bo);
            // Assembly reads Bo's Connector, so the deletion sent by Ann is seen only through the
            // server.
            var assembly = Canvas.Place<Assembly>();
            Wire(bo, 0, assembly, 0);

            Sender<SubmitDeletion>(ann, s =>
            {
                Set(s, 2, unit);
                Set(s, 3, "Ann");
            });

            // A deleted unit stays in UnitList, marked Removed. On Assembly it leaves output 0 and
            // appears on output 2.
            Assert.True(Until(() => bo.UnitList[unit.Guid].Removed && Out(assembly, 0).Count == 0));
            Assert.Single(Out(assembly, 2));
            Assert.Equal("Ann", bo.UnitList[unit.Guid].Remover);

            Sender<SubmitRestore>(ann, s =>
            {
                // The restore is sent from Ann's Connector with Bo's copy and "Bo" as restorer.
                // Ann's copy must then show the restore fields, so the change travels back through
                // the server.
                Set(s, 2, bo.UnitList[unit.Guid]);
                Set(s, 3, "Bo");
            });

            Assert.True(Until(() => !ann.UnitList[unit.Guid].Removed && Out(assembly, 0).Count == 1));
            Assert.Equal("Bo", ann.UnitList[unit.Guid].Restorer);
            Assert.NotNull(ann.UnitList[unit.Guid].RestoreDate);
        }

        [Fact]
        public void AssemblyAndUnitPreviewShowWhatTheServerSent()
        {
            var ann = Connector();
            var bo = Connector();
            var assembly = Canvas.Place<Assembly>();
            Wire(bo, 0, assembly, 0);
            var boxes = Canvas.Place<DeconstructToBox>();
            Wire(assembly, 0, boxes, 0);
            var previews = Canvas.Place<UnitPreview>();
            Wire(bo, 0, previews, 0);
            var unit = Submitted(ann, bo);

            // The unit's box comes out centred at the maker plane's origin (0, 0, 3). Assembly's
            // output 2 also yields the unit.
            Assert.True(Until(() => Out(boxes, 0).Count == 1));
            Assert.Equal(new Point3d(0, 0, 3), One<Box>(boxes, 0).Center);
            Assert.Equal(unit.Guid, One<Unit>(assembly, 2).Guid);

            // Maker("Cy") places a second NewUnitFromPlane. Its output is wired into SendPreview,
            // so the preview carries designer "Cy".
            Sender<SendPreview>(ann, s => Wire(Maker("Cy"), 0, s, 2));

            Assert.True(Until(() => Out(assembly, 1).Count == 1));
            // Only Assembly and the extractors are expired by a message; UnitPreview reads on its own solve.
            Expire(previews);
            Assert.Equal("Cy", One<Unit>(previews, 0).Designer);
        }

        [Fact]
        public void SendPreviewReachesOthersTrimmed()
        {
            var ann = Connector();
            var bo = Connector();
            var maker = Maker();
            Sender<SendPreview>(ann, s => Wire(maker, 0, s, 2));

            // Bo keys received previews by designer name.
            Assert.True(Until(() => bo.designPreviews.ContainsKey("Ann")));
            var received = bo.designPreviews["Ann"];
            // Only these five fields travel in a preview. They are sorted here because the order
            // of SuppliedProperties is not fixed.
            Assert.Equal(["color", "designer", "dimensions", "guid", "pose"], received.SuppliedProperties.OrderBy(p => p));
            Assert.Equal([4, 2, 6], received.Dimensions);

            // The last step of a quick drag still reaches the others.
            Set(maker, 2, 5.0, 2.0, 6.0);
            Expire(maker);
            Assert.True(Until(() => bo.designPreviews["Ann"].Dimensions.First() == 5));
        }

        [Fact]
        public void SelectionHighlightGivesTheSelectedUnit()
        {
            var ann = Connector();
            var unit = Submitted(ann);
            var highlight = Canvas.Place<SelectionHighlight>();
            Wire(ann, 0, highlight, 0);
            Canvas.Solve();
            // With no unit selected, the highlight has no output.
            Assert.Empty(Out(highlight, 0));

            ann.SelectedUnitGuid = unit.Guid;
            // ExpireHighlightComponent touches the canvas, so it is called on Rhino's UI thread.
            Ui(() => ann.ExpireHighlightComponent([0, 0, 0], unit));

            Assert.True(Until(() => Out(highlight, 0).Count == 1));
            // The highlight yields the very Unit object from Ann's list, not a copy.
            Assert.Same(unit, One<Unit>(highlight, 0));
        }

        [Fact]
        public void RobotAxesReachTheExtractorByTag()
        {
            var ann = Connector();
            var bo = Connector();
            var extractor = Canvas.Place<PhysicalRobotAxesExtractor>();
            Wire(bo, 0, extractor, 0);
            // Input 1 is the tag the extractor listens for. It matches the tag of 3 set on the
            // sender's input 3.
            Set(extractor, 1, 3);
            var sender = Sender<SendRobotAxes>(ann, s =>
            {
                Set(s, 2, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6);
                Set(s, 3, 3);
            });

            Assert.True(Until(() => Out(extractor, 0).Count == 6));
            // The six values arrive in the order they were sent.
            Assert.Equal([0.1, 0.2, 0.3, 0.4, 0.5, 0.6], Out(extractor, 0).Cast<double>());

            Set(sender, 2, 0.7);
            Expire(sender);
            // A later single value replaces the previous six rather than being added to them.
            Assert.True(Until(() => Out(extractor, 0).Count == 1));
        }

        [Fact]
        public void InputPlaneReachesTheOtherCanvasParameter()
        {
            var ann = Connector();
            // The second Connector only needs to be connected. Both Connectors share this canvas,
            // and the plane is routed by matching the nickname "Target".
            Connector();
            var target = Canvas.Place<Param_Plane>();
            target.NickName = "Target";
            var sent = new Plane(new Point3d(5, 6, 7), Vector3d.YAxis, Vector3d.ZAxis);
            Sender<SendInputPlane>(ann, s =>
            {
                Set(s, 2, sent);
                Set(s, 3, "Target");
            });

            // VolatileData is read on the UI thread because the received plane is written there.
            Assert.True(Until(() => Ui(() => target.VolatileData.AllData(true).Count()) == 1));
            var plane = (Plane)target.VolatileData.AllData(true).Single();
            // Exact equality is not required, since the plane is sent as seven numbers and
            // rebuilt.
            Assert.True(plane.Origin.DistanceTo(sent.Origin) < 1e-9 && (plane.ZAxis - sent.ZAxis).Length < 1e-9);
        }

        private static string Printed(TextWriter printed, StringWriter sink)
        {
            // The captured text is read under a lock on the synchronized writer, so the read is
            // not mixed with a write from the server's thread.
            lock (printed)
            {
                return sink.ToString();
            }
        }

        [Fact]
        public void GripperCommandReachesTheServer()
        {
            // The server reports gripper commands by printing them, so console output is captured
            // into a synchronized writer. The finally block restores the console for later tests.
            var sink = new StringWriter();
            var printed = TextWriter.Synchronized(sink);
            var console = Console.Out;
            Console.SetOut(printed);
            try
            {
                Sender<SendGripperAction>(Connector(), s =>
                {
                    Set(s, 2, 30.0);
                    Set(s, 3, 2);
                    Set(s, 4, 5.0);
                });

                // The printed text shows 30.0 as "30" and 5.0 as "5".
                Assert.True(Until(() => Printed(printed, sink).Contains("Gripper command for robot 2: finger distance 30, approach 5")));
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
