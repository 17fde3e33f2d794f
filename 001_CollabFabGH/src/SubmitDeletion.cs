/*
 * Grasshopper component that marks the supplied units as removed and sends them to the server in a
 * RemoveUnits message over the connector's WebSocket. It uses the same 200 ms throttle as the
 * other sending components. After sending, it clears the connector's selected unit and calls
 * ExpireHighlightComponent, so the selection and highlight kept on the connector end with the
 * deletion.
 */
using CollabFab;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace CollabFabGH
{
    public class SubmitDeletion : GH_Component
    {
        /// <summary>
        /// Time of the last solution that got past the throttle. Skipped solutions do not change
        /// it.
        /// </summary>
        private DateTimeOffset lastSolveTime = DateTimeOffset.Now;
        public SubmitDeletion() : base("SubmitDeletion", "SD", "Description", "CollabFab", "Server") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Connector", "C", "Connector client instance", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Send", "S", "Send preview to server", GH_ParamAccess.item);
            pManager.AddGenericParameter("Unit", "U", "Unit instance", GH_ParamAccess.list);
            pManager.AddTextParameter("Designer", "D", "The current designer who is removing the file", GH_ParamAccess.item);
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
            List<Unit> units = new List<Unit>();
            string designer = "";

            DA.GetData(0, ref client);
            DA.GetData(1, ref send);
            DA.GetDataList(2, units);
            DA.GetData(3, ref designer);


            // Units are only stamped when a send follows, so with Send false the inputs are left
            // unchanged.
            if (!send || client == null)
                return;
            
            // Each unit is flagged with Removed, its own UtcNow reading and the designer name. The
            // name stays empty when the Designer input supplies nothing.
            foreach(var unit in units)
            {
                unit.Removed = true;
                unit.RemovalDate = DateTimeOffset.UtcNow;
                unit.Remover = designer;
            }
      
            var msg = new Message
            {
                Type = MessageType.RemoveUnits,
                Units = units
            };

            client.WSC.Send(msg.ToJson());
            
            // Resetting to Guid.Empty makes SubmitUnit treat its next submission as a new unit
            // rather than as an edit of a deleted one.
            client.SelectedUnitGuid = Guid.Empty;

            // Called with a zeroed three-element array and null, the same call SubmitUnit makes
            // after an update.
            client.ExpireHighlightComponent(new double[3], null);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("9cd36f2c-cbf8-4b5e-ab50-225f90974290");
    }
}
