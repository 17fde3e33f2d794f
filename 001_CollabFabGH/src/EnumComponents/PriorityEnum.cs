/*
 * Grasshopper component that takes no input and outputs the CollabFab Priority enum as a list of
 * member names plus a parallel list of integer values. A definition can use it to pick a priority
 * by name and pass its numeric value on.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using CollabFab;

namespace CollabFabGH.EnumComponents
{
    public class PriorityEnum : GH_Component
    {
        public PriorityEnum()
          : base("Priority", "P", "Description",
              "CollabFab", "Enums")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Priority", "P", "Enum Names", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Values", "V", "Enum Values", GH_ParamAccess.list);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var eNames = new List<string>();
            var eValues = new List<int>();
            foreach (var name in Enum.GetNames(typeof(CollabFab.Priority)))
            {
                var value = (CollabFab.Priority)Enum.Parse(typeof(CollabFab.Priority), name);
                eNames.Add(name);
                eValues.Add((int)value);
            }

            DA.SetDataList(0, eNames);
            DA.SetDataList(1, eValues);
        }

        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Grasshopper identifies this component type by this Guid in saved definitions, so it has
        /// to stay constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("a728a56e-98c6-47bf-a175-253b66f1b937");
    }
}
