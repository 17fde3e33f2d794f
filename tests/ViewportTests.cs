/*
 * Drives Rhino's active view with mouse events on the UI thread to test MouseTrigger, with
 * SelectionHighlight showing its pick, over three units submitted through a Connector; it also
 * tests VizorTrigger on a mesh in the Rhino document. The constructor waits until the Connector
 * lists all three units. It then places the highlight, three sliders and a point parameter named
 * MouseTarget-EulerX/Y/Z and MouseTarget-Origin, and finally the trigger, enabled, with group name
 * "Bundle" and the Connector on input 3. The tests find the values the trigger writes through
 * those nicknames. Dispose disables the trigger before disposing the collaboration.
 */
using System.Drawing;
using CollabFabGH;
using CollabFabRH;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using Xunit;
using static CollabFab.Tests.Canvas;

namespace CollabFab.Tests
{
    /// <summary>
    /// MouseTrigger on units held by a Connector, seen from the default camera straight above, and
    /// VizorTrigger on Rhino's document.
    /// </summary>
    public class ViewportTests : IDisposable
    {
        /// <summary>
        /// Centre lies over the stacked _lower and _upper units, and OverBase lies over _base
        /// alone.
        /// </summary>
        private static readonly Point Centre = new Point(500, 500);
        private static readonly Point OverBase = new Point(600, 500);

        private readonly CollaborationTests _collaboration = new CollaborationTests();
        private readonly Unit _lower = new Unit("Ann", [4, 4, 2], new Plane(new Point3d(0, 0, 1), Vector3d.XAxis, Vector3d.YAxis), Color.Red);
        /// <summary>
        /// Its X axis is world Y, a 90° turn about Z, which the EulerZ slider is expected to
        /// report.
        /// </summary>
        private readonly Unit _upper = new Unit("Ann", [4, 4, 2], new Plane(new Point3d(0, 0, 5), Vector3d.YAxis, -Vector3d.XAxis), Color.Blue);
        /// <summary>
        /// Base units are skipped while trigger input 1 keeps its default, as
        /// BaseUnitsArePickedOnlyWhenNotExcluded shows.
        /// </summary>
        private readonly Unit _base = new Unit("Site", [4, 4, 2], new Plane(new Point3d(100, 0, 1), Vector3d.XAxis, Vector3d.YAxis), Color.Tan) { InstanceType = InstanceType.BaseUnit };
        private readonly WebSocketClientGH _connector;
        private readonly MouseTrigger _trigger;
        private readonly SelectionHighlight _highlight;

        public ViewportTests()
        {
            var canvas = _collaboration.Canvas;
            _connector = _collaboration.Connector();
            var submit = canvas.Place<SubmitUnit>();
            Wire(_connector, 0, submit, 0);
            Set(submit, 1, true);
            Set(submit, 2, _lower, _upper, _base);
            canvas.Solve();
            // Submission travels through the collaboration connection, so the unit list fills
            // asynchronously and has to be polled.
            Assert.True(Until(() => _connector.UnitList.Count == 3));

            _highlight = canvas.Place<SelectionHighlight>();
            Wire(_connector, 0, _highlight, 0);
            foreach (var axis in new[] { "EulerX", "EulerY", "EulerZ" })
            {
                canvas.Place<GH_NumberSlider>().NickName = "MouseTarget-" + axis;
            }
            canvas.Place<Param_Point>().NickName = "MouseTarget-Origin";
            _trigger = canvas.Place<MouseTrigger>();
            Set(_trigger, 0, true);
            // Names the group whose members a large enough drag recomputes.
            Set(_trigger, 2, "Bundle");
            Wire(_connector, 0, _trigger, 3);
            canvas.Solve();
        }

        public void Dispose()
        {
            // Disabled first so that no mouse handling runs once the collaboration is torn down.
            Set(_trigger, 0, false);
            Expire(_trigger);
            _collaboration.Dispose();
        }

        private static void DoubleClick(Point point) => Ui(() => RhinoDoc.ActiveDoc.Views.ActiveView.MouseDoubleClick(point, MouseButton.Left));

        /// <summary>
        /// Sends no move events, so the drag distance is only the gap between the press point and
        /// the release point.
        /// </summary>
        private static void Drag(Point from, Point to) => Ui(() =>
        {
            RhinoDoc.ActiveDoc.Views.ActiveView.MouseDown(from, MouseButton.Left);
            RhinoDoc.ActiveDoc.Views.ActiveView.MouseUp(to, MouseButton.Left);
        });

        /// <summary>
        /// Returns null when nothing is highlighted.
        /// </summary>
        private Unit Selected() => Out(_highlight, 0).Cast<Unit>().SingleOrDefault();

        private double Slider(string axis) =>
            (double)_collaboration.Canvas.Doc.Objects.OfType<GH_NumberSlider>().Single(s => s.NickName == "MouseTarget-" + axis).CurrentValue;

        [Fact]
        public void DoubleClickSelectsTheUnitInFrontThenClears()
        {
            DoubleClick(Centre);

            // Seen from above, _upper at z=5 lies in front of _lower at z=1, so it wins the pick.
            Assert.True(Until(() => Selected()?.Guid == _upper.Guid));
            Assert.Equal(_upper.Guid, _connector.SelectedUnitGuid);
            Assert.Equal(90, Slider("EulerZ"), 6);
            Assert.Equal(0, Slider("EulerX"), 6);
            var origin = _collaboration.Canvas.Doc.Objects.OfType<Param_Point>().Single();
            // The origin parameter fills after the pick, so it is polled before it is read.
            Assert.True(Until(() => Ui(() => origin.VolatileData.AllData(true).Count()) == 1));
            Assert.Equal(new Point3d(0, 0, 5), origin.VolatileData.AllData(true).Single());

            // A second double-click on the same unit clears the selection. A click on an empty
            // spot, such as (900, 900), clears it as well.
            DoubleClick(Centre);
            Assert.True(Until(() => Selected() == null));
            Assert.Equal(Guid.Empty, _connector.SelectedUnitGuid);

            DoubleClick(Centre);
            Assert.True(Until(() => Selected() != null));
            DoubleClick(new Point(900, 900));
            Assert.True(Until(() => Selected() == null));

            // A trigger given something other than a Connector neither fails nor reacts.
            var stray = _collaboration.Canvas.Place<MouseTrigger>();
            Set(stray, 0, true);
            Set(stray, 2, "Bundle");
            Set(stray, 3, "no connector");
            Expire(stray);
            Assert.Empty(Errors(stray));
            DoubleClick(Centre);
            Assert.True(Until(() => Selected() != null));
        }

        [Fact]
        public void BaseUnitsArePickedOnlyWhenNotExcluded()
        {
            // _base is the only unit under this point, yet nothing is picked while base units are
            // excluded.
            DoubleClick(OverBase);
            Assert.Equal(Guid.Empty, _connector.SelectedUnitGuid);

            Set(_trigger, 1, false);
            Expire(_trigger);
            DoubleClick(OverBase);
            Assert.Equal(_base.Guid, _connector.SelectedUnitGuid);
        }

        [Fact]
        public void RemovedUnitsArePickedAndShownOnlyWhenIncluded()
        {
            // While input 4 keeps its default, output 0 lists the removed unit and picking still
            // reaches it.
            _connector.UnitList[_upper.Guid].Removed = true;
            Expire(_trigger);
            Assert.Single(Out(_trigger, 0));
            DoubleClick(Centre);
            Assert.Equal(_upper.Guid, _connector.SelectedUnitGuid);

            // With removed units excluded, output 0 empties and the pick falls through to _lower
            // beneath.
            Set(_trigger, 4, false);
            Expire(_trigger);
            Assert.Empty(Out(_trigger, 0));
            DoubleClick(Centre);
            Assert.Equal(_lower.Guid, _connector.SelectedUnitGuid);
            Assert.True(Until(() => Selected()?.Guid == _lower.Guid));

            // With every unit removed and still excluded, a pick selects nothing and clears the
            // highlight.
            _connector.UnitList[_lower.Guid].Removed = true;
            _connector.UnitList[_base.Guid].Removed = true;
            DoubleClick(Centre);
            Assert.Equal(Guid.Empty, _connector.SelectedUnitGuid);
            Assert.True(Until(() => Selected() == null));
        }

        [Fact]
        public void LeftDragOfFourPixelsRecomputesTheNamedComponents()
        {
            var canvas = _collaboration.Canvas;
            var dam = canvas.Place<GH_DataDamComponent>();
            var maker = _collaboration.Maker();
            var group = canvas.Place<GH_Group>();
            group.NickName = "Bundle";
            group.ObjectIDs.Add(dam.InstanceGuid);
            group.ObjectIDs.Add(maker.InstanceGuid);
            canvas.Solve();
            var made = One<Unit>(maker, 0).Guid;

            // A move of (3, 2) is about 3.6 px, below the threshold, so the dam stays Buffered and
            // the maker keeps its unit. The sleep gives any recompute time to show.
            Drag(new Point(100, 100), new Point(103, 102));
            Thread.Sleep(200);
            Assert.Equal(made, One<Unit>(maker, 0).Guid);
            Assert.Equal(GH_DataDamComponent.BufferMode.Buffered, dam.Mode);

            // A move of (3, 4) is exactly 5 px, past the threshold, so the grouped dam opens and
            // the maker produces a new unit.
            Drag(new Point(100, 100), new Point(103, 104));
            Assert.True(Until(() => dam.Mode == GH_DataDamComponent.BufferMode.Transparent && One<Unit>(maker, 0).Guid != made));

            made = One<Unit>(maker, 0).Guid;
            Set(_trigger, 0, false);
            Expire(_trigger);
            // With the trigger disabled, even a 100-pixel drag recomputes nothing.
            Drag(new Point(100, 100), new Point(200, 200));
            Thread.Sleep(200);
            Assert.Equal(made, One<Unit>(maker, 0).Guid);
        }

        [Fact]
        public void VizorTriggerMovesTheRhinoObjectAtMostOncePer500Ms()
        {
            var canvas = _collaboration.Canvas;
            // A size-2 unit at WorldXY puts vertex 0 at (-1, -1, -1), the reference point for the
            // moves below.
            var mesh = new Unit("Ann", [2, 2, 2], Plane.WorldXY, Color.Red).Mesh;
            var id = RhinoDoc.ActiveDoc.Objects.Add(mesh);
            var vizor = canvas.Place<VizorTrigger>();
            Set(vizor, 0, true);
            Set(vizor, 2, Transform.Translation(new Vector3d(10, 0, 0)));
            Set(vizor, 3, Transform.Translation(new Vector3d(0, 5, 0)));
            // Clears the static Instance so the trigger runs as if no CollabFabTransformer had
            // been loaded.
            typeof(CollabFabTransformer).GetProperty(nameof(CollabFabTransformer.Instance)).SetValue(null, null);
            var printed = new StringWriter();
            var console = Console.Out;
            // Synchronized, so that writes to the console from another thread land in the buffer
            // intact.
            Console.SetOut(TextWriter.Synchronized(printed));
            try
            {
                Set(vizor, 1, Guid.NewGuid());
                canvas.Solve();
                Set(vizor, 1, id);
                canvas.Solve();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("was not found.", printed.ToString());
            Assert.Contains("CollabFabTransformer has not been loaded by Rhino.", printed.ToString());
            // Neither a missing object nor a missing transformer moves the mesh.
            Assert.Equal(new Point3d(-1, -1, -1), mesh.Vertices[0]);

            _ = new CollabFabTransformer();
            Expire(vizor);
            // Two expiries in quick succession move the mesh once: (-1, -1, -1) plus (10, 0, 0)
            // and (0, 5, 0) gives (9, 4, -1).
            Expire(vizor);

            Assert.Equal(new Point3d(9, 4, -1), mesh.Vertices[0]);
            // Waiting past 500 ms lets the next expiry apply both translations again, giving (19,
            // 9, -1).
            Thread.Sleep(550);
            Expire(vizor);
            Assert.Equal(new Point3d(19, 9, -1), mesh.Vertices[0]);
        }
    }
}
