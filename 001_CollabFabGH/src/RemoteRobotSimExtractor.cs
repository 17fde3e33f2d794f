/*
 * Grasshopper component that looks up one robot tag in the WebSocket client's RobotMotion
 * dictionary and outputs its position, acceleration, jerk and velocity series as text lists. Each
 * entry of every series is converted to one CSV line through Utilities.ToCsvLine. The four lists
 * are kept in fields, so a solve whose tag is not found outputs the lists from the last matching
 * solve.
 */
using Grasshopper.Kernel;

namespace CollabFabGH
{
    public class RemoteRobotSimExtractor : GH_Component
    {
        public List<string> positionList;
        public List<string> accelerationsList;
        public List<string> jerksList;
        public List<string> velocitiesList;

        /// <summary>
        /// Reset to -1 before the input is read, so a missing RobotTag input looks up key -1.
        /// </summary>
        public int robotTag = -1;
        
        public RemoteRobotSimExtractor()
          : base("RemoteRobotSimExtractor", "RRS", "Description", "CollabFab", "Setup") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("WebsocketClient","WSC", "Websocket client component",GH_ParamAccess.item);
            pManager.AddIntegerParameter("RobotTag","RT","Incoming Robot Sim Tag",GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Positions","P","",GH_ParamAccess.list);
            pManager.AddTextParameter("Accelerations","A","",GH_ParamAccess.list);
            pManager.AddTextParameter("Jerks","J","",GH_ParamAccess.list);
            pManager.AddTextParameter("Velocities","V","",GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Only the position list gets an empty default here; the other three lists are
            // assigned only when a tag matches.
            if(positionList == null) positionList = new List<string>();
            WebSocketClientGH wsc = null;
            robotTag = -1;
            DA.GetData(0,ref wsc);
            DA.GetData(1,ref robotTag);

            var dict = wsc.RobotMotion;
            // An unknown tag skips the conversion entirely, leaving all four lists as they were
            // after the previous solve.
            if (dict.ContainsKey(robotTag))
            {
                var positions = dict[robotTag].RobotMotion;
                var accels = dict[robotTag].Acceleration;
                var jerks = dict[robotTag].Jerk;
                var vels = dict[robotTag].Velocity;
                
                // Each series entry becomes one text item, so every output list has one line per
                // entry of the matching series.
                positionList = positions.Select(o => Utilities.ToCsvLine(o)).ToList();
                accelerationsList = accels.Select(o => Utilities.ToCsvLine(o)).ToList();
                jerksList = jerks.Select(o => Utilities.ToCsvLine(o)).ToList();
                velocitiesList =vels.Select(o=>Utilities.ToCsvLine(o)).ToList();
                
            }
            DA.SetDataList(0,positionList);
            DA.SetDataList(1,accelerationsList);
            DA.SetDataList(2,jerksList);
            DA.SetDataList(3,velocitiesList);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("b46d6e62-8765-4c8c-89ed-b8c186d89c1e");
    }
}
