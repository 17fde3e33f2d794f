/*
 * Runs the same server motion request as the synchronous component, but off the UI thread, using
 * two solves per request. The first solve reads the inputs and passes them to AsyncSolveInstance,
 * which starts a background task running CallCurobo. That call writes reachability, the motion
 * tree, the CSV list and any error into fields. The task then sets _shouldExpire and asks the UI
 * thread to expire the solution, and the second solve outputs those fields. A reachable result can
 * also be broadcast over a websocket client.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Threading.Tasks;
using CollabFab;
using Grasshopper.Kernel.Data;
using RestSharp;

namespace CollabFabGH
{
    public class CuroboCallComponentAsync : GH_Component
    {
        /// <summary>
        /// Set by the background task once its results are stored. It decides which of the two
        /// solve paths runs and whether expiry reaches downstream objects.
        /// </summary>
        private bool _shouldExpire = false;
        /// <summary>
        /// Start angles used when Start holds a single value. They are replaced by the last
        /// waypoint of each reachable motion.
        /// </summary>
        public double[] _lastAxes = { 0, -1.57, 0, 0, 0, 0 };

        /// <summary>
        /// These output fields are read by the second solve and keep the previous request's values
        /// until a call overwrites them.
        /// </summary>
        private Reachability reachability = Reachability.Untested;
        private DataTree<double> robotMotionTree = new DataTree<double>();
        private List<string> robotMotionCSV = new List<string>();
        private string error = "";

        /// <summary>
        /// Filled by SolveInstance from inputs 7 to 9, then passed on as arguments to the
        /// background task.
        /// </summary>
        public WebSocketClientGH wsClient = null;
        public bool broadcastSimulation = false;
        public int broadcastRobotTag = -1;

        public CuroboCallComponentAsync()
            : base("CuroboCallAsync", "CBCA", "Calling the Curobo server to compute robot motion", "CollabFab", "Server")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("URL", "URL", "URL of the Curobo server", GH_ParamAccess.item, "http://localhost:5000/generate");
            pManager.AddPlaneParameter("Targets", "TG", "Target poses for the robot to reach", GH_ParamAccess.list);
            pManager.AddNumberParameter("Start", "ST", "Starting joint angles of the robot", GH_ParamAccess.list, new[] { 0.0 });
            pManager.AddGenericParameter("Unit", "U", "Unit containing the stick pose", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Visualize", "V", "Whether to visualize the robot motion", GH_ParamAccess.item, false);
            pManager.AddNumberParameter("CuroboScale", "CS", "Scale factor for the robot motion", GH_ParamAccess.item, 1e-3);
            pManager.AddNumberParameter("VisualScale", "VS", "Scale factor for the visualization", GH_ParamAccess.item, 1.0);
            // These three inputs have no defaults, so no request starts until all of them carry
            // data.
            pManager.AddGenericParameter("WebsocketClient", "WSC", "Websocket client to broadcast robot sim", GH_ParamAccess.item);
            pManager.AddBooleanParameter("BroadcastRobotSim", "BRS", "Broadcast robot simulation to other users", GH_ParamAccess.item);
            pManager.AddIntegerParameter("BroadcastRobotTag", "BRT", "The tag index of the broadcasted robot simulation to other users", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Reachability", "R", "Reachability of the robot motion", GH_ParamAccess.item);
            pManager.AddNumberParameter("RobotMotion", "RM", "Robot motion joint angles", GH_ParamAccess.tree);
            pManager.AddTextParameter("RobotMotionCSV", "CSV", "Robot motion joint angles in csv", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            // This pass reads no inputs. It outputs the fields and the error the task wrote, then
            // clears the flag so the next input change starts a new request.
            if (_shouldExpire)
            {
                // The enum is cast to int to fit the integer output.
                DA.SetData(0, (int)reachability);
                DA.SetDataTree(1, robotMotionTree);
                DA.SetDataList(2, robotMotionCSV);
                if (error != "")
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
                _shouldExpire = false;
            }
            else
            {
                string url = "";
                List<Plane> targetPlanes = new List<Plane>();
                List<double> start = new List<double>();
                Unit unit = null;
                bool visualize = false;
                double curoboScale = 1e-3;
                double visualScale = 1;

                if (!DA.GetData(0, ref url)) return;
                if (!DA.GetDataList(1, targetPlanes)) return;
                if (!DA.GetDataList(2, start)) return;
                if (!DA.GetData(3, ref unit)) return;
                if (!DA.GetData(4, ref visualize)) return;
                if (!DA.GetData(5, ref curoboScale)) return;
                if (!DA.GetData(6, ref visualScale)) return;
                if (!DA.GetData(7, ref wsClient)) return;
                if (!DA.GetData(8, ref broadcastSimulation)) return;
                if (!DA.GetData(9, ref broadcastRobotTag)) return;
                
                AsyncSolveInstance(url, targetPlanes, start, unit, visualize, curoboScale, visualScale, wsClient, broadcastSimulation, broadcastRobotTag);
            }
        }

        /// <summary>
        /// Skipping the base call on the first solve keeps downstream components from recomputing
        /// on the empty outputs while the request is pending.
        /// </summary>
        protected override void ExpireDownStreamObjects()
        {
            if (_shouldExpire)
            {
                base.ExpireDownStreamObjects();
            }
        }

        /// <summary>
        /// Takes this solve's inputs as arguments, so a later solve while the request runs changes
        /// neither the request nor the unit it marks.
        /// </summary>
        private void AsyncSolveInstance(string url, List<Plane> targetPlanes, List<double> start, Unit unit, bool visualize, double curoboScale, double visualScale, WebSocketClientGH wsClient, bool broadcastSimulation, int broadcastRobotTag)
        {
            // Task.Run returns at once, so the first solve ends with no outputs set.
            Task.Run(() =>
            {
                try
                {
                    CallCurobo(url, targetPlanes, start, unit, visualize, curoboScale, visualScale, wsClient, broadcastSimulation, broadcastRobotTag);
                }
                catch (Exception ex)
                {
                    // An exception leaves its message in error, and the flag and re-solve below
                    // still follow.
                    error = ex.Message;
                }
                // Set whether or not the call succeeded. After a failed call, the second pass
                // outputs whatever the result fields still hold, and the error.
                _shouldExpire = true;
                // ExpireSolution is invoked on the UI thread, and true schedules a new solution,
                // which takes the _shouldExpire path.
                RhinoApp.InvokeOnUiThread(() =>
                {
                    this.ExpireSolution(true);
                });

            });
        }

        private void CallCurobo(string url, List<Plane> targetPlanes, List<double> start, Unit unit, bool visualize, double curoboScale, double visualScale, WebSocketClientGH wsClient, bool broadcastSimulation, int broadcastRobotTag)
        {
            // Cleared first so that a message from an earlier failed call does not appear after
            // this one succeeds.
            error = "";
            var poses = targetPlanes.Select(o => Unit.PlaneToPose(o));
            var dimensions = unit.Dimensions;
            var startAxes = start.Count == 1 ? _lastAxes.ToList() : start;
            var curoboCall = CuroboCall.ComputeRequest(poses, startAxes, unit.Pose, dimensions, visualize, curoboScale, visualScale);
            using var client = new RestClient(url);
            var request = new RestRequest();
            request.AddHeader("Content-Type", "application/json");

            var body = curoboCall.ToJson();
            request.AddJsonBody(body);
            var response = client.ExecutePost(request);
            if (!response.IsSuccessful)
            {
                // Returning here also leaves reachability unchanged, so the second solve reports
                // the previous request's reachability along with this error.
                error = "Failed to connect to Curobo server";
                return;
            }
            var jsonResponse = response.Content ?? "";
            var curoboCallResponse = CuroboCall.FromJson(jsonResponse);

            if (curoboCallResponse == null)
            {
                error = "Invalid response from Curobo server";
                return;
            }

            // Stored before the Reachable check, so an unreachable reply still updates the output.
            reachability = curoboCallResponse.Reachability;

            if (curoboCallResponse.Reachability == Reachability.Reachable)
            {
                var robotMotion = new DataTree<double>();
                var robotMotionCSV = new List<string>();
                var i = 0;
                foreach (var axes in curoboCallResponse.RobotMotion)
                {
                    robotMotion.AddRange(axes, new GH_Path(i));
                    robotMotionCSV.Add(Utilities.ToCsvLine(axes));
                    i++;
                }
                // Marks the Unit object passed in, and keeps the final waypoint for the next
                // request whose Start has one value.
                unit.Reachability = curoboCallResponse.Reachability;
                _lastAxes = curoboCallResponse.RobotMotion.Last();

                robotMotionTree = robotMotion;
                // The local list shadows the field here, hence the this qualifier.
                this.robotMotionCSV = robotMotionCSV;

                // Only reachable results are broadcast. The message maps the chosen tag to the
                // full parsed reply, is serialized to JSON and is sent through the client's WSC.
                if (broadcastSimulation)
                {
                    var message = new Message();
                    message.Type = MessageType.CuroboSimBroadcast;
                    message.RobotMotion = new Dictionary<int, CuroboCall> { { broadcastRobotTag, curoboCallResponse } };
                    var json = message.ToJson();
                    wsClient.WSC.Send(json);
                }
            }
            else
            {
                robotMotionTree = new DataTree<double>();
                // No local list is in scope in this branch, so this assigns the field, clearing
                // both motion outputs for an unreachable reply.
                robotMotionCSV = new List<string>();
            }
        }

        protected override Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("04abd39f-6921-47e7-b4a6-061448906a11");
    }
}
