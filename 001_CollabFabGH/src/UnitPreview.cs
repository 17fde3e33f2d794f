/*
 * Grasshopper component that outputs the design previews held by a connector, as the values of its
 * designPreviews collection. It only reads from the connector and does nothing when no connector
 * is wired.
 */
using CollabFab;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace CollabFabGH
{
    public class UnitPreview : GH_Component
    {
        public UnitPreview() : base("UnitPreview", "UnitPreview", "Description", "CollabFab", "Units") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("WSC", "WSC", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Preview", "Preview", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WebSocketClientGH client = null;

            DA.GetData(0, ref client);

            if (client == null)
                return;

            // The output is a snapshot taken at solve time and changes only when this component
            // solves again.
            DA.SetDataList(0, client.designPreviews.Values);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("d6cc9bb8-2b70-4193-9a70-f290948cf56d");
    }
}
