/*
 * Grasshopper component that outputs the units from the WebSocket client whose key equals the
 * client's SelectedUnitGuid, the value that MouseTrigger's double-click sets or clears. When no
 * key matches, the output is an empty list.
 */
using CollabFab;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace CollabFabGH
{
    public class SelectionHighlight : GH_Component
    {
        public SelectionHighlight()
          : base("SelectionHighlight", "SH", "Description", "CollabFab", "Setup") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("WSC", "WSC", "GH Websocket client", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("HighlightUnits", "HU", "highlight units", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WebSocketClientGH wsc = null;
            DA.GetData(0,ref wsc);
            // Keys are compared directly with SelectedUnitGuid, so the output holds every matching
            // unit; once a double-click clears the selection, only an entry stored under that
            // cleared value could still match.
            var selected = wsc.UnitList.Where(u => u.Key == wsc.SelectedUnitGuid)?.Select(u => u.Value);
            DA.SetDataList(0,selected);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("91656b42-9b05-4b91-a1df-212af296db61");
    }
}
