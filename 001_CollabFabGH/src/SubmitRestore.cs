/*
 * Grasshopper component that reverses a removal. The supplied units have Removed cleared, get a
 * UTC restore time and the restoring designer, and are sent in a RestoreUnits message over the
 * connector's WebSocket. It applies the same 200 ms throttle and Send/connector guard as
 * SubmitDeletion but leaves the connector's selection and highlight alone.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using CollabFab;

namespace CollabFabGH
{
    public class SubmitRestore : GH_Component
    {
        /// <summary>
        /// Moment of the last solution allowed past the throttle. Skipped solutions leave it
        /// unchanged.
        /// </summary>
        private DateTimeOffset lastSolveTime = DateTimeOffset.Now;
        public SubmitRestore() : base("SubmitRestore", "SR", "Restore units on the server", "CollabFab", "Server") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Connector", "C", "Connector client instance", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Send", "S", "Send restore to server", GH_ParamAccess.item);
            pManager.AddGenericParameter("Unit", "U", "Unit instance", GH_ParamAccess.list);
            pManager.AddTextParameter("Designer", "D", "The current designer who is restoring the file", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) { }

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
            List<Unit> units = new List<Unit>();
            string designer = "";

            DA.GetData(0, ref client);
            DA.GetData(1, ref send);
            DA.GetDataList(2, units);
            DA.GetData(3, ref designer);

            // Units are modified only when a send will follow.
            if (!send || client == null)
                return;

            foreach (var u in units)
            {
                // RemovalDate and Remover set by SubmitDeletion are left in place, and only the
                // restore fields are added.
                u.Removed = false;
                u.RestoreDate = DateTimeOffset.UtcNow;
                u.Restorer = designer;
            }

            var restoreMsg = new Message
            {
                Type = MessageType.RestoreUnits,
                Units = units
            };


            client.WSC.Send(restoreMsg.ToJson());
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("2c7d5267-f358-4d44-b8fe-fda833c7f0d6");
    }
}
