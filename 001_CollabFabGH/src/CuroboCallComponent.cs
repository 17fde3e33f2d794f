/*
 * Sends target planes, a start joint configuration and a unit's pose and dimensions to a
 * motion-planning server over HTTP. It outputs the returned reachability and, when reachable, the
 * joint-angle motion as a tree and as CSV lines. SolveInstance builds the request with
 * CuroboCall.ComputeRequest, posts it synchronously with RestSharp and parses the reply with
 * CuroboCall.FromJson. The _lastAxes field is the only state kept between solves.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Drawing;
using CollabFab;
using Grasshopper.Kernel.Data;
using RestSharp;

namespace CollabFabGH
{
    public class CuroboCallComponent : GH_Component
    {
        /// <summary>
        /// These joint angles carry over from one solve to the next. They start as a fixed
        /// six-value configuration and are overwritten only after a reachable result.
        /// </summary>
        private double[] _lastAxes = { 0, -1.57, 0, 0, 0, 0 };
        
        public CuroboCallComponent()
            : base("CuroboCall", "CBC", "Calling the Curobo server to compute robot motion", "CollabFab", "Server")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("URL", "URL", "URL of the Curobo server", GH_ParamAccess.item, "http://localhost:5000/generate");
            pManager.AddPlaneParameter("Targets", "TG", "Target poses for the robot to reach", GH_ParamAccess.list);
            // The one-element default acts as a marker: a Start list of exactly one value makes
            // SolveInstance use _lastAxes instead.
            pManager.AddNumberParameter("Start", "ST", "Starting joint angles of the robot", GH_ParamAccess.list, new[] { 0.0 });
            pManager.AddGenericParameter("Unit", "U", "Unit containing the stick pose", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Visualize", "V", "Whether to visualize the robot motion", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("CuroboScale", "CS", "Scale factor for the robot motion", GH_ParamAccess.item, 1e-3);
            pManager.AddNumberParameter("VisualScale", "VS", "Scale factor for the visualization", GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Reachability", "R", "Reachability of the robot motion", GH_ParamAccess.item);
            pManager.AddNumberParameter("RobotMotion", "RM", "Robot motion joint angles", GH_ParamAccess.tree);
            pManager.AddTextParameter("RobotMotionCSV", "CSV", "Robot motion joint angles in csv", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string url = "";
            List<Plane> targetPlanes = new List<Plane>();
            List<double> start = new List<double>();
            Unit unit = null;
            bool visualize = false;
            double curoboScale = 1e-3;
            double visualScale = 1;

            // Any input that yields no data ends the solve with no outputs set. Targets has no
            // default, so nothing is sent until it is connected.
            if (!DA.GetData(0, ref url)) return;
            if (!DA.GetDataList(1, targetPlanes)) return;
            if (!DA.GetDataList(2, start)) return;
            if (!DA.GetData(3, ref unit)) return;
            if (!DA.GetData(4, ref visualize)) return;
            if (!DA.GetData(5, ref curoboScale)) return;
            if (!DA.GetData(6, ref visualScale)) return;
            
            var poses = targetPlanes.Select(o => Unit.PlaneToPose(o));
            var dimensions = unit.Dimensions;
            // Example: with the default Start [0.0] the six stored angles are sent, while a
            // six-value Start is sent unchanged.
            var startAxes = start.Count == 1 ? _lastAxes.ToList() : start;
            var curoboCall = CuroboCall.ComputeRequest(poses, startAxes, unit.Pose, dimensions, visualize, curoboScale, visualScale);
            using var client = new RestClient(url);
            var request = new RestRequest();
            request.AddHeader("Content-Type", "application/json");
            
            var body = curoboCall.ToJson();
            request.AddJsonBody(body);
            // The POST runs synchronously, so the Grasshopper solution waits for the server's
            // reply.
            var response = client.ExecutePost(request);
            if (!response.IsSuccessful)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to connect to Curobo server");
                return;
            }
            // A null body becomes an empty string before parsing, and a null result from FromJson
            // is reported as an error.
            var jsonResponse = response.Content ?? "";
            var curoboCallResponse = CuroboCall.FromJson(jsonResponse);

            if (curoboCallResponse == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid response from Curobo server");
                return;
            }

            // Reachability is output for every parsed reply, while the motion outputs are filled
            // only for Reachable.
            DA.SetData(0, curoboCallResponse.Reachability);
            if (curoboCallResponse.Reachability == Reachability.Reachable)
            {
                var robotMotion = new DataTree<double>();
                var robotMotionCSV = new List<string>();
                var i = 0;
                foreach (var axes in curoboCallResponse.RobotMotion)
                {
                    // Each waypoint gets its own branch and a CSV line, in the same order. Three
                    // waypoints give branches {0}, {1}, {2} and three lines.
                    robotMotion.AddRange(axes, new GH_Path(i));
                    robotMotionCSV.Add(Utilities.ToCsvLine(axes));
                    i++;
                }
                // Writes the result onto the Unit object received as input. The final waypoint is
                // kept so that a later solve with a one-value Start continues from where this
                // motion ends.
                unit.Reachability = curoboCallResponse.Reachability;
                _lastAxes = curoboCallResponse.RobotMotion.Last();
                DA.SetDataTree(1, robotMotion);
                DA.SetDataList(2, robotMotionCSV);
            }
            else
            {
                // Empty outputs replace any earlier motion, so an unreachable target shows no
                // path.
                DA.SetDataTree(1, new DataTree<double>());
                DA.SetDataList(2, new List<string>());
            }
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
                return new Guid("75b2f6dc-9c33-4522-8c61-45413e693ac4");
            }
        }
    }
}
