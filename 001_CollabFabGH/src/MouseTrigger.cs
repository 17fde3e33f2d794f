/*
 * Grasshopper component that links Rhino viewport mouse events to two actions: a left-button drag
 * recomputes Grasshopper objects whose nicknames are given, and a double-click picks the nearest
 * unit box under the pointer and updates the WebSocket client's selection and highlight.
 * SolveInstance first detaches every handler, then reads the inputs, and reattaches the handlers
 * only when Enable is true and a client was supplied. Mouse-down stores a point that mouse-up
 * compares against. The handlers run later and read NickNames, ExcludeBase, client and
 * _includeRemoved as the latest solve left them.
 */
using CollabFab;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Components;
using Grasshopper.Kernel.Special;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI;
using System.Reflection;

namespace CollabFabGH
{
    public class MouseTrigger : GH_Component
    {
        /// <summary>
        /// Nicknames read by the scheduled recompute in HandleMouseUp, so that recompute uses
        /// whatever the latest solve loaded.
        /// </summary>
        public List<string> NickNames { get; private set; }
        public bool ExcludeBase { get; set; }
        private RhinoMouse Mouse { get; set; }
        /// <summary>
        /// Mouse-down and mouse-up points are kept together so that HandleMouseUp can measure how
        /// far the pointer moved between the two events.
        /// </summary>
        public System.Drawing.Point MouseUpPnt { get; private set; }
        public System.Drawing.Point MouseDownPnt { get; private set; }
        public WebSocketClientGH Client { get; private set; }
        public WebSocketClientGH client = null;
        /// <summary>
        /// Set from the IncludeHidden input; it controls both the RemovedUnits output and whether
        /// removed units can be picked by double-click.
        /// </summary>
        private bool _includeRemoved = false;
        
        public MouseTrigger()
          : base("MouseTrigger", "MT", "Description", "CollabFab", "Server")
        {
            ExcludeBase = false;
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Enable", "E", "Enable Mouse Detection in Rhino's viewport", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("ExcludeBase", "EB", "Exclude the base unit in selectable units", GH_ParamAccess.item, true);
            pManager.AddTextParameter("ComponentNicknames", "CN", "On mouse pointer up in Rhino's viewport, components with the input nicknames will recompute.", GH_ParamAccess.list);
            pManager.AddGenericParameter("WebSocketClient", "WSC", "Units Websocket Client", GH_ParamAccess.item);
            pManager.AddBooleanParameter("IncludeHidden", "IH", "Includes the hidden objects for selection", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGeometryParameter("RemovedUnits", "RU", "", GH_ParamAccess.list);
        }

        /// <summary>
        /// Mouse and NickNames are created lazily and then reused across solves, so handlers
        /// attached to the same Mouse can be detached on the next solve.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (Mouse == null) 
                Mouse = new RhinoMouse();
            if (NickNames == null) 
                NickNames = new List<string>();
         
            NickNames.Clear();

            // Detaching before reading inputs means an early return below leaves the component
            // with no live handlers.
            Subscribe(false);
           
            bool enable = false;
            bool exclude = false;
            NickNames.Clear();
            client = null;

            DA.GetData(0, ref enable);
            DA.GetData(1, ref exclude);
            DA.GetDataList(2, NickNames);
            // Without a Connector no handler is attached, so no click reaches a null client.
            if (!DA.GetData(3, ref client)) return;
            DA.GetData(4, ref _includeRemoved);

            ExcludeBase = exclude;
            Mouse.Enabled = enable;
            
            // Reattach only after ExcludeBase and Mouse.Enabled are updated, so the handlers see
            // this solve's values.
            Subscribe(enable);

            // Only units flagged Removed are collected; the list is empty unless IncludeHidden is
            // true.
            IEnumerable<Mesh> removedMeshes = client.UnitList.Where(o => o.Value.Removed).Select(o => o.Value.Mesh);
            DA.SetDataList(0, _includeRemoved ? removedMeshes : Array.Empty<Mesh>());
        }

        /// <summary>
        /// Removing each handler before adding it keeps one subscription per event even when
        /// SolveInstance runs many times with Enable true.
        /// </summary>
        private void Subscribe(bool enabled)
        {
            if (enabled)
            {
                Mouse.OnMousePointerDoubleClick -= HandleDoubleClick;
                Mouse.OnMousePointerDown -= HandleMouseDown;
                Mouse.OnMousePointerUp -= HandleMouseUp;
                
                Mouse.OnMousePointerDoubleClick += HandleDoubleClick;
                Mouse.OnMousePointerDown += HandleMouseDown;
                Mouse.OnMousePointerUp += HandleMouseUp;
                string message = "On mouse pointer up in Rhino's viewport, components with the input nicknames will recompute.";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, message);
            }
            else
            {
                ClearRuntimeMessages();
                Mouse.OnMousePointerDoubleClick -= HandleDoubleClick;
                Mouse.OnMousePointerDown -= HandleMouseDown;
                Mouse.OnMousePointerUp -= HandleMouseUp;
            }
        }

        /// <summary>
        /// Mouse-up fires for every button, but only the left button leads to a recompute.
        /// </summary>
        private void HandleMouseUp(MouseCallbackEventArgs args)
        {
            MouseUpPnt = args.ViewportPoint;

            if (args.MouseButton != MouseButton.Left)
                return;

            // Euclidean pixel distance between the down and up points, e.g. down (10,10) and up
            // (13,14) give 5, so the recompute runs, while up (12,12) gives about 2.8 and returns
            // early.
            var pntDiff = Math.Sqrt(Math.Pow(MouseUpPnt.X - MouseDownPnt.X, 2) + Math.Pow(MouseUpPnt.Y - MouseDownPnt.Y, 2));
            if (pntDiff < 4) // if drag difference is less than 4 pixels, assume it is a click, not a drag
                return;

            // The recompute runs as a scheduled solution instead of directly from the mouse event,
            // with a 1 ms delay.
            GH_Document.GH_ScheduleDelegate del = doc =>
            {
                // int.MaxValue as the limit means every object matching any nickname is returned.
                var list = doc.FindObjects(NickNames, int.MaxValue);
                var canvas = Grasshopper.Instances.ActiveCanvas;
                
                #region logging/debug
                
                RhinoApp.WriteLine(canvas.ActiveInteraction?.ToString());
                #endregion

                // list.Count is read on every pass, so group members appended below are also
                // visited within this same loop.
                for (int i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    var type = item.GetType();
                    
                    switch (item)
                    {
                        // A data dam is switched to Transparent so that data passes through on the
                        // expire that follows.
                        case GH_DataDamComponent component:
                            component.Mode = GH_DataDamComponent.BufferMode.Transparent;
                            break;
                        
                        // The type is matched by its full name and its private counter field is
                        // reset to 0 through reflection; no reference to that type is needed at
                        // compile time.
                        case not null when type.FullName!.Equals("RemoSharp.Utilities.SingleTrueFilter"):
                            var fieldInfo = type.GetField("counter",BindingFlags.NonPublic | BindingFlags.Instance);
                            fieldInfo?.SetValue(item, 0);
                            break;
                        
                        // Groups are expanded into their member objects, and continue skips
                        // expiring the group itself.
                        case GH_Group group:
                            list.AddRange(group.ObjectIDs.Select(o => doc.FindObject(o, false)));
                            continue;
                    }
                    
                    item.ExpireSolution(true);
                }
            };
            Grasshopper.Instances.ActiveDocument.ScheduleSolution(1,del);
        }
        
        private void HandleMouseDown(MouseCallbackEventArgs args)
        {
            MouseDownPnt = args.ViewportPoint;
        }

        /// <summary>
        /// Casts a ray through the clicked pixel and sorts the candidate units by the distance to
        /// where the ray first meets each unit's box, so the closest hit comes first.
        /// </summary>
        private void HandleDoubleClick(MouseCallbackEventArgs args)
        {
            var rhinoDoc = RhinoDoc.ActiveDoc;
            var vp = rhinoDoc.Views.ActiveView.ActiveViewport;
            vp.GetFrustumLine(args.ViewportPoint.X, args.ViewportPoint.Y, out Line rayCast);
            var gotHit = false;
            Unit? unit = client?
                .UnitList?
                .Where(o => _includeRemoved || !o.Value.Removed) //exclude removed if not included
                .OrderBy(pair =>
                {
                    var (_, value) = pair;
                    var p = value.Plane;
                    // With ExcludeBase on, a base unit is given the same key as a miss, so it
                    // cannot be chosen ahead of a real hit.
                    if (value.InstanceType == InstanceType.BaseUnit && ExcludeBase)
                        return double.MaxValue; // sort base unit last 
                    // Only the first three dimensions are used, as width, depth and height along
                    // the plane's X, Y and Z axes.
                    var dimensions = value.Dimensions.ToArray();
                    double[] dims = [dimensions[0], dimensions[1], dimensions[2]];

                    // Each interval is centred on the plane origin, e.g. a width of 2 gives an X
                    // range of -1 to 1.
                    var xInterval = new Interval(-dims[0] / 2, dims[0] / 2);
                    var yInterval = new Interval(-dims[1] / 2, dims[1] / 2);
                    var zInterval = new Interval(-dims[2] / 2, dims[2] / 2);
                    Box box = new Box(p!.Value, xInterval, yInterval, zInterval);
                    var hit = Intersection.LineBox(rayCast, box, rhinoDoc.ModelAbsoluteTolerance, out var line);
                    if (!hit)
                        return double.MaxValue;
                    
                    // gotHit is set inside the sort key, so it becomes known only once
                    // FirstOrDefault() forces the sort to run.
                    gotHit = true;
                    // T0 and T1 are parameters on rayCast, so both overlap endpoints are measured
                    // from the ray start and the nearer one is the sort key, e.g. 10 and 14 give
                    // 10.
                    Point3d p1 = rayCast.PointAt(line.T0);
                    Point3d p2 = rayCast.PointAt(line.T1);
                    double l1 = p1.DistanceTo(rayCast.From);
                    double l2 = p2.DistanceTo(rayCast.From);
                    double distance = l1 < l2 ? l1 : l2;
                    return distance;
                })
                .FirstOrDefault().Value;
            
            // On a miss, unit is whichever entry sorted first, or null when the client or its unit
            // list is empty.
            if (!gotHit) //Clicked outside any box
            {
                client.SelectedUnitGuid = Guid.Empty; //remove selected guid
                var defaultPlane = Plane.WorldXY; //remove highlight
                double[] defaultPose = { 1, 0, 0, 1 }; //identity
                double[] defaultEuler = Utilities.PoseToEuler(defaultPose);
                client.ExpireHighlightComponent(defaultEuler, unit);
            }
            else //Clicked inside one of the unit boxes
            {
                // Double-clicking the unit that is already selected clears the selection; any
                // other hit unit becomes the selected one.
                client.SelectedUnitGuid = client.SelectedUnitGuid.ToString().Equals(unit.Guid.ToString()) ? Guid.Empty : unit.Guid;
                var plane = unit.Plane.Value;
                var aPose = unit.Pose.ToList();
                // Takes the four values that follow the first three in the unit's pose, e.g.
                // indices 3 to 6 of a seven-value pose.
                List<double> unitPose = aPose.Slice(3, 4);
                double[] euler = Utilities.PoseToEuler(unitPose);
                client.ExpireHighlightComponent(euler, unit);
            }
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("39453855-EE65-4302-8383-F55A25DE6592");
    }
}
