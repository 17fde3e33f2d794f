/*
 * Grasshopper component that submits units to the server over the connector's WebSocket, either as
 * new units or as an edit of the unit selected on the connector. The choice rests on
 * client.SelectedUnitGuid. When it is empty, every input unit gets a creation time and the active
 * camera pose and is sent in an AddUnits message. Otherwise the first input unit's values are
 * copied onto the selected unit from client.UnitList, which is sent in an UpdateUnits message
 * before the selection is cleared and the highlight expired. There is no throttle, so each
 * solution with Send true sends.
 */
using CollabFab;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CollabFabGH
{
    public class SubmitUnit : GH_Component
    {
        public SubmitUnit() : base("SubmitUnit", "SBU", "Description", "CollabFab", "Server") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Connector", "C", "Connector client instance", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Send", "S", "Send preview to server", GH_ParamAccess.item);
            pManager.AddGenericParameter("Unit", "U", "Unit instance", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WebSocketClientGH client = null;
            bool send = false;
            List<Unit> units = new List<Unit>();

            DA.GetData(0, ref client);
            DA.GetData(1, ref send);
            DA.GetDataList(2, units);


            if (!send || client == null)
                return;

            // Read once per solution, so new and edited units both record the view the designer
            // had when submitting.
            var cameraPose = GetCameraPose();


            //Create a new preview
            if (client.SelectedUnitGuid.ToString().Equals(Guid.Empty.ToString()))
            {
                // Every unit gets the same camera pose but its own UtcNow reading.
                foreach(var unit in units)
                {
                    unit.CreatedDate = DateTimeOffset.UtcNow;
                    unit.DesignerViewPose = cameraPose;
                }
                var msg = new Message
                {
                    Type = MessageType.AddUnits,
                    Units = units
                };

                var msgJson = msg.ToJson();

                client.WSC.Send(msgJson);
            }
            //Submit modification
            else
            {
                // First throws if no UnitList entry has the selected GUID, so the selection must
                // still refer to a unit the connector holds.
                Unit selectedUnit = client.UnitList.First(o => o.Value.Guid == client.SelectedUnitGuid).Value;

                // Only the first input unit drives an edit, and any further units are ignored. An
                // empty Unit input makes this index throw.
                Unit changingUnit = units[0];

                // Fields are copied onto the stored unit instead of replacing it, so it keeps its
                // Guid, creation data and Designer, while the editor's name goes into Modifier.
                selectedUnit.Color = changingUnit.Color;
                selectedUnit.CollisionBox = changingUnit.CollisionBox;
                selectedUnit.Dimensions = changingUnit.Dimensions;
                selectedUnit.Materials = changingUnit.Materials;
                selectedUnit.ModifiedDate = DateTimeOffset.UtcNow;
                selectedUnit.Modifier = changingUnit.Designer;
                selectedUnit.Plane = changingUnit.Plane;
                selectedUnit.Pose = changingUnit.Pose;
                selectedUnit.Priority = changingUnit.Priority;
                selectedUnit.Status = changingUnit.Status;
                selectedUnit.Tags = changingUnit.Tags;
                selectedUnit.Weight = changingUnit.Weight;
                selectedUnit.ModifierViewPose = cameraPose;

                var msg = new Message
                {
                    Type = MessageType.UpdateUnits,
                    Units = [selectedUnit]
                };

                var msgJson = msg.ToJson();

                client.WSC.Send(msgJson);

                // Clearing the selection makes the next submission create a new unit unless
                // another unit is selected first.
                client.SelectedUnitGuid = Guid.Empty;

                client.ExpireHighlightComponent(new double[3], null);
            }
        }

        private double[] GetCameraPose()
        {
            // The pose comes from whichever view is active in the active Rhino document at solve
            // time.
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            Rhino.Display.RhinoViewport viewPort = doc.Views.ActiveView.ActiveViewport;

            Rhino.Geometry.Plane currentCameraPlane = Rhino.Geometry.Plane.Unset;
            viewPort.GetCameraFrame(out currentCameraPlane);

            // The camera frame is converted by Unit.PlaneToPose into the same pose format that
            // units carry.
            return Unit.PlaneToPose(currentCameraPlane);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("4d5d8624-a2bd-4f22-a393-b83124077ed2");
    }
}
