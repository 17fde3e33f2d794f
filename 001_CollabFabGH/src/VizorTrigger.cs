/*
 * Grasshopper component that, when enabled, applies a combined transform to one Rhino document
 * object found by its id and then redraws the views. Inputs are read in order, and a failed read
 * ends the solve without a message. A lazy mode throttles work using the time of the last applied
 * transform. The transformation itself is handed to the shared CollabFabTransformer instance.
 */
using Grasshopper.Kernel;
using System;
using CollabFab;
using Rhino.DocObjects;
using Rhino;
using Rhino.UI;
using CollabFabRH;
using System.CodeDom;

namespace CollabFabGH
{
    public class VizorTrigger : GH_Component
    {
        /// <summary>
        /// Time of the last transform passed to the transformer. It starts at MinValue, so the
        /// first lazy solve is never throttled.
        /// </summary>
        DateTimeOffset _lastTransform = DateTimeOffset.MinValue;
        public VizorTrigger() : base("VizorTrigger", "MT", "Description", "CollabFab", "Server")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Enable", "E", "Enable Mouse Detection in Rhino's viewport", GH_ParamAccess.item, false);
            pManager.AddGenericParameter("GUID", "GUID", "", GH_ParamAccess.item);
            pManager.AddTransformParameter("Transform", "X", "", GH_ParamAccess.item);
            pManager.AddTransformParameter("ExtraTransform", "EX", "", GH_ParamAccess.item);
            // Defaults to true, so throttling is on unless this input is set to false.
            pManager.AddBooleanParameter("Lazy", "L", "skips work to prevent recursion", GH_ParamAccess.item, true);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {


        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool enable = false;
            var guid = Guid.Empty;
            Rhino.Geometry.Transform transform = Rhino.Geometry.Transform.Identity;
            Rhino.Geometry.Transform extraTransform = Rhino.Geometry.Transform.Identity;
            bool lazy = true;

            if (!DA.GetData(0, ref enable)) { return; }
            if (!DA.GetData(1, ref guid)) { return; }
            if (!DA.GetData(2, ref transform)) { return; }
            if (!DA.GetData(3, ref extraTransform)) { return; }
            if (!DA.GetData(4, ref lazy)) { return; }

            if (!enable)
            {
                return;
            }

            var dt = DateTimeOffset.UtcNow;
            if (lazy)
            {
                // Solves within 500 ms of the last applied transform are dropped. For example, a
                // solve 300 ms after one returns without transforming, while one 600 ms after
                // proceeds.
                if ((dt - _lastTransform).TotalMilliseconds < 500)
                {
                    return;
                }
            }
            var obj = Rhino.RhinoDoc.ActiveDoc?.Objects.FindId(guid);
            if (obj is null)
            {
                Rhino.RhinoApp.WriteLine($"Object {guid.ToString()} was not found.");
                return;
            }

            CollabFabTransformer transformer = CollabFabTransformer.Instance;
            if (transformer is null)
            {
                Rhino.RhinoApp.WriteLine("CollabFabTransformer has not been loaded by Rhino.");
                return;
            }
            // Stamped only after both the object and the transformer are found, so failed lookups
            // don't open a throttle window.
            _lastTransform = dt;
            // Matrix product applies transform first and extraTransform second, for example a move
            // of 10 in X, then a rotation about the origin.
            transformer.TransformWithEvents(obj, extraTransform * transform);

            // Redraw so the moved object appears in the viewports.
            Rhino.RhinoDoc.ActiveDoc.Views.Redraw();

        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("6e77c1f4-1aaa-4f29-81fc-b4af5306f106");
    }
}
