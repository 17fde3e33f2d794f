/*
 * Grasshopper component that sends a plane and a plane component name to the server as a Message
 * of type InputUpdate, serialized to JSON and sent through the connector's WSC socket. It sends on
 * every solve while Send is true and the connector and its socket exist, and it has no outputs.
 */
using CollabFab;
using Grasshopper.Kernel;
using Rhino.Geometry;
using WebSocketSharp;

namespace CollabFabGH
{
    public class SendInputPlane : GH_Component
    {
        public SendInputPlane()
          : base("SendInputPlane", "SIP", "Description", "CollabFab", "Server") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("WebSocketClient", "WSC", "Connector client instance", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Send", "S", "Send preview to server", GH_ParamAccess.item);
            pManager.AddPlaneParameter("Plane","P","Input Plane",GH_ParamAccess.item);
            pManager.AddTextParameter("PlaneComponentName","PCN","Input Plane Component",GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WebSocketClientGH connector = null;
            Boolean send = false;
            Plane plane = Plane.Unset;
            // Plane and name default to Plane.Unset and an empty string, and these defaults are
            // sent as they are when the inputs are missing.
            string planeName = "";

            DA.GetData(0, ref connector);
            DA.GetData(1, ref send);
            DA.GetData(2,ref plane);
            DA.GetData(3,ref planeName);

            // The property pattern fails both when connector is null and when its WSC is null, so
            // Send is never called on a missing socket.
            if (!send || connector is not { WSC: not null })
                return;

            var updateMessage = new Message
            {
                Type = MessageType.InputUpdate,
                InputUpdate = plane,
                PlaneNickname = planeName
            };

            // PlaneNickname travels with the plane so the receiving side can tell which input
            // component the plane belongs to.
            string message = updateMessage.ToJson(true);
            connector.WSC.Send(message);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("f2b68f20-416a-4b7a-b28d-d733fdfd2371");
    }
}
