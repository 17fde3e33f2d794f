using System;
using System.Collections.Generic;
using System.Linq; // Additional namespace for LINQ
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using CollabFab;

namespace CollabFabGH
{
    /// <summary>
    /// Converts in both directions at once. The pose input becomes a plane, and the plane input
    /// becomes a pose. The two conversions do not depend on each other.
    /// </summary>
    public class CoordinateConvertor : GH_Component
    {
        // Overriding constructor
        public CoordinateConvertor()
            : base("CoordinateConvertor", "CCTR", "Description", "CollabFab", "Units")
        {
        }

        // Registering input parameters for the component
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Both inputs have defaults, so the component still produces output when nothing is
            // connected.
            pManager.AddNumberParameter("Pose", "PS", "Pose to create the unit on", GH_ParamAccess.list, new double[] { 0, 0, 0, 1, 0, 0, 0 });
            pManager.AddPlaneParameter("Plane", "PL", "Plane to create the unit on", GH_ParamAccess.item, Plane.WorldXY);
        }

        // Registering output parameters for the component
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPlaneParameter("Plane", "PL", "Plane to create the unit on", GH_ParamAccess.item);
            pManager.AddNumberParameter("Pose", "PS", "Pose to create the unit on", GH_ParamAccess.list);
        }

        // SolveInstance method - the heart of the component
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Variables to store the inputs
            List<double> pose = new List<double>();
            Plane p = Plane.WorldXY;

            // Retrieving the data from the inputs
            DA.GetDataList(0, pose);
            // The return value is ignored. If no plane arrives, p keeps its WorldXY default.
            DA.GetData(1, ref p);

            // An empty pose list stops both outputs, including the plane-to-pose conversion, which
            // does not use the pose.
            if (pose.Count < 1) return;
            
            DA.SetData(0, Unit.PoseToPlane(pose));
            DA.SetDataList(1, Unit.PlaneToPose(p, 1));
        }

        protected override Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("779cf191-3fb5-48bb-b22c-225af2b3df3d");
            }
        }
    }
}
