/*
 * Grasshopper component with no inputs that outputs the CollabFab Status enum as two parallel
 * lists, names and integer values. A definition can use it to choose a status by name and forward
 * its number.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using CollabFab;

namespace CollabFabGH.EnumComponents
{
    public class StatusEnum : GH_Component
    {
        public StatusEnum()
          : base("Status", "S", "Description",
              "CollabFab", "Enums")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Status", "S", "Enum Names", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Values", "V", "Enum Values", GH_ParamAccess.list);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var eNames = new List<string>();
            var eValues = new List<int>();
            foreach (var name in Enum.GetNames(typeof(CollabFab.Status)))
            {
                var value = (CollabFab.Status)Enum.Parse(typeof(CollabFab.Status), name);
                eNames.Add(name);
                eValues.Add((int)value);
            }

            DA.SetDataList(0, eNames);
            DA.SetDataList(1, eValues);
        }

        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Saved definitions find this component type through this Guid, so changing it would break
        /// existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("807e5a49-48b0-4a9b-b523-da22a7f36a79");
    }
}
