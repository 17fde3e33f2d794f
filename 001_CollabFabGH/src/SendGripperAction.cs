/*
 * Grasshopper component that, on each solve with Send true and a connector present, packs finger
 * distance, robot key and approach distance into a GripperAction, wraps it in a Message of type
 * Gripper and sends the JSON text through the connector's WSC socket. It has no outputs and keeps
 * no state between solves.
 */
using CollabFab;
using Grasshopper.Kernel;
using Rhino.Geometry;
using WebSocketSharp;

namespace CollabFabGH
{
    public class SendGripperAction : GH_Component
    {
        public SendGripperAction()
          : base("SendGripperAction", "SGA", "Description", "CollabFab", "Server") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Connector", "C", "Connector client instance", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Send", "S", "Send preview to server", GH_ParamAccess.item);
            pManager.AddNumberParameter("FingerDistance","FD","",GH_ParamAccess.item);
            pManager.AddIntegerParameter("RobotKey","RK","",GH_ParamAccess.item);
            pManager.AddNumberParameter("ApproachDistance","AD","",GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WebSocketClientGH connector = null;
            Boolean send = false;
            double fingerDistance = 0.0; 
            int robotKey = 0;
            double approachDistance = 0.0;

            DA.GetData(0, ref connector);
            DA.GetData(1, ref send);
            DA.GetData(2,ref fingerDistance);
            DA.GetData(3,ref robotKey);
            DA.GetData(4,ref approachDistance);

            // Nothing is sent unless Send is true and a connector was supplied; while Send stays
            // true, every recompute sends again.
            if (!send || connector == null)
                return;

            // The initializer sets FingerDistance and RobotKey to the same values already passed
            // to the constructor.
            var action = new GripperAction(fingerDistance, robotKey, approachDistance)
            {
                FingerDistance = fingerDistance,
                RobotKey = robotKey
            };

            var updateMessage = new Message
            {
                Type = MessageType.Gripper,
                GripperAction = action
            };

            // The message is serialized with the true argument of ToJson and sent as one text
            // frame through the connector's WSC.
            string message = updateMessage.ToJson(true);
            connector.WSC.Send(message);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("ce93b49d-af41-4b6d-a2d6-f534e4bb9d22");
    }
}
