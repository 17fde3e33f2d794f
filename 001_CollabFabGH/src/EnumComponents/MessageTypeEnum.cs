/*
 * Grasshopper component without inputs that exposes the CollabFab MessageType enum. It outputs one
 * list of member names and one list of their integer values, in the same order, so message types
 * can be chosen by name in a definition.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using CollabFab;

namespace CollabFabGH.EnumComponents
{
    public class MessageTypeEnum : GH_Component
    {
        public MessageTypeEnum()
          : base("MessageType", "MT", "Description",
              "CollabFab", "Enums")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("MessageType", "MT", "Enum Names", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Values", "V", "Enum Values", GH_ParamAccess.list);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var eNames = new List<string>();
            var eValues = new List<int>();
            foreach (var name in Enum.GetNames(typeof(CollabFab.MessageType)))
            {
                // Enum.Parse maps each name back to its member, and the cast to int gives the
                // number written to the second output at the same index.
                var value = (CollabFab.MessageType)Enum.Parse(typeof(CollabFab.MessageType), name);
                eNames.Add(name);
                eValues.Add((int)value);
            }

            DA.SetDataList(0, eNames);
            DA.SetDataList(1, eValues);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("bb0d8dad-4796-4041-a542-fbd23ba5dca8");
    }
}
