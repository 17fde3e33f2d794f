/*
 * Grasshopper component that sends one robot's current axis values to the server over the
 * connector's WebSocket. Solutions are throttled to one per 200 ms, and a skipped solution is
 * rescheduled so the latest values still go out. When Send is true and a connector is present, the
 * axes are keyed by the robot tag in a SyncRobotAxes message and sent as the full JSON from
 * Message.ToJson.
 */
using CollabFab;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using Rhino.DocObjects;
using Rhino.Runtime;
using System.Security.Cryptography;

namespace CollabFabGH
{
    public class SendRobotAxes : GH_Component
    {
        /// <summary>
        /// Start time of the last solution allowed past the 200 ms throttle. Skipped solutions
        /// leave it untouched.
        /// </summary>
        private DateTimeOffset lastSolveTime = DateTimeOffset.Now;
        public SendRobotAxes() : base("SendRobotAxes", "SRA", "Description", "CollabFab", "Server") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Connector", "C", "Connector client instance", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Send", "S", "Send preview to server", GH_ParamAccess.item);

            pManager.AddNumberParameter("Axes", "A", "Current Axes Values", GH_ParamAccess.list);
            pManager.AddIntegerParameter("RobotTag", "T", "Robot Tag Integer", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var timeNow = DateTimeOffset.Now;
            if ((timeNow - lastSolveTime).TotalMilliseconds < 200)
            {
                // Solved again once the 200 ms have passed, so the last change is still sent.
                OnPingDocument()?.ScheduleSolution(200 - (int)(timeNow - lastSolveTime).TotalMilliseconds, doc => ExpireSolution(false));
                return;
            }

            lastSolveTime = timeNow;

            
            WebSocketClientGH client = null;
            bool send = false;

            List<double> axes = new List<double>();
            // Stays -1 if the RobotTag input supplies nothing, and -1 is then used as the
            // dictionary key.
            int tag = -1;

            DA.GetData(0, ref client);
            DA.GetData(1, ref send);
            DA.GetDataList(2, axes);
            DA.GetData(3, ref tag);


            if (!send || client == null)
                return;

            // The message carries a single-entry map from tag to axis list in input order. For
            // example, tag 1 with six axis inputs gives key 1 holding those six numbers.
            var msg = new Message
            {
                Type = MessageType.SyncRobotAxes,
                RobotCurrentAxes = new Dictionary<int, List<double>>
                {
                    { tag, axes }
                }
            
            };

            var msgJson = msg.ToJson();

            client.WSC.Send(msgJson);

        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("62a252ab-987a-4a91-955d-9f6d80957f2a");
    }
}
