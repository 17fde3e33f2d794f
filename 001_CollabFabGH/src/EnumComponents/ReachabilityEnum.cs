/*
 * Input-free Grasshopper component that lists the CollabFab Reachability enum. It outputs the
 * member names and, index for index, their integer values, so a definition can turn a chosen name
 * into the number the rest of the system uses.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using CollabFab;

namespace CollabFabGH.EnumComponents
{
    public class ReachabilityEnum : GH_Component
    {
        public ReachabilityEnum()
          : base("Reachability", "R", "Description",
              "CollabFab", "Enums")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Reachability", "R", "Enum Names", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Values", "V", "Enum Values", GH_ParamAccess.list);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var eNames = new List<string>();
            var eValues = new List<int>();
            // Because each name is parsed straight back to its member, the two output lists always
            // have the same length and order.
            foreach (var name in Enum.GetNames(typeof(CollabFab.Reachability)))
            {
                var value = (CollabFab.Reachability)Enum.Parse(typeof(CollabFab.Reachability), name);
                eNames.Add(name);
                eValues.Add((int)value);
            }

            DA.SetDataList(0, eNames);
            DA.SetDataList(1, eValues);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("5447d8c6-e54c-4059-a5d2-53ca0f0716eb");
    }
}
