/*
 * Grasshopper component with no inputs that lists every member of the CollabFab Currency enum. It
 * outputs the names and their integer values as two parallel lists, so a definition can pick a
 * currency by name and pass its number on.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using CollabFab;

namespace CollabFabGH.EnumComponents
{
    public class CurrencyEnum : GH_Component
    {
        public CurrencyEnum()
          : base("Currency", "C", "Description",
              "CollabFab", "Enums")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Currency", "C", "Enum Names", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Values", "V", "Enum Values", GH_ParamAccess.list);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var eNames = new List<string>();
            var eValues = new List<int>();
            // Each name is parsed back to its enum member, so the value at index i of the Values
            // list belongs to the name at index i of the Currency list.
            foreach (var name in Enum.GetNames(typeof(CollabFab.Currency)))
            {
                var value = (CollabFab.Currency)Enum.Parse(typeof(CollabFab.Currency), name);
                eNames.Add(name);
                eValues.Add((int)value);
            }

            DA.SetDataList(0, eNames);
            DA.SetDataList(1, eValues);
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("cb24f7cc-8432-4d99-b482-85fc690b5a87");
    }
}
