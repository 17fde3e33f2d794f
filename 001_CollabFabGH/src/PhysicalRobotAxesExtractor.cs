/*
 * Grasshopper component that reads the current axis values for one robot tag from the WebSocket
 * client's RobotCurrentAxes dictionary and outputs them as a number list. The last list found is
 * kept in a field, so when the tag is absent the component outputs the previous values again.
 */
using Grasshopper.Kernel;

namespace CollabFabGH
{
    public class PhysicalRobotAxesExtractor : GH_Component
    {
        public List<double> axisList;
        /// <summary>
        /// Reset to -1 at the start of every solve, so a missing RobotTag input looks up key -1.
        /// </summary>
        public int robotTag = -1;
        
        public PhysicalRobotAxesExtractor()
          : base("PhysicalRobotAxesExtractor", "RRS", "Description", "CollabFab", "Setup") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("WebsocketClient","WSC", "Websocket client component",GH_ParamAccess.item);
            pManager.AddIntegerParameter("RobotTag","RT","Incoming Robot Sim Tag",GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Axes","A","",GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Created once; later solves keep the last assigned list.
            if(axisList == null) axisList = new List<double>();
            WebSocketClientGH wsc = null;
            robotTag = -1;

            DA.GetData(0,ref wsc);
            DA.GetData(1,ref robotTag);

            var dict = wsc.RobotCurrentAxes;
            // Both a null dictionary and an unknown tag leave axisList unchanged, so the output
            // repeats the earlier axes or is empty before the first match.
            if (dict != null && dict.ContainsKey(robotTag))
            {
                axisList = dict[robotTag];
            }
            DA.SetDataList(0,axisList);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("cc7ba44b-f4c8-43d6-adb7-5a9c0d91d965");
    }
}
