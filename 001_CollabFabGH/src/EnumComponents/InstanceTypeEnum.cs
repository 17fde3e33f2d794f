/*
 * Input-free Grasshopper component that outputs each member of the CollabFab InstanceType enum
 * twice: once as a name list and once as a matching list of integer values. Downstream components
 * can then choose an instance type by name and send its number.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using CollabFab;
using Rhino.UI;

namespace CollabFabGH.EnumComponents
{
    public class InstanceTypeEnum : GH_Component
    {
        public InstanceTypeEnum()
          : base("InstanceType", "IT", "Description",
              "CollabFab", "Enums")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("InstanceType", "IT", "Enum Names", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Values", "V", "Enum Values", GH_ParamAccess.list);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var eNames = new List<string>();
            var eValues = new List<int>();
            // The loop fills both lists in step, so index i of the name list pairs with index i of
            // the value list.
            foreach (var name in Enum.GetNames(typeof(CollabFab.InstanceType)))
            {
                var value = (CollabFab.InstanceType)Enum.Parse(typeof(CollabFab.InstanceType), name);
                eNames.Add(name);
                eValues.Add((int)value);
            }

            DA.SetDataList(0, eNames);
            DA.SetDataList(1, eValues);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("112431d3-4994-4014-b197-a62964c93b3b");
    }
}
