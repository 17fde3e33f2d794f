using System;
using System.Linq; // Additional namespace for LINQ
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using Newtonsoft.Json.Linq;

namespace CollabFabGH
{
    /// <summary>
    /// Exposes a unit's reachability and instance type as separate outputs.
    /// </summary>
    public class DeconstructFabricability : GH_Component
    {
        // Overriding constructor
        public DeconstructFabricability()
            : base("DeconstructFabricability", "DecFB", "Description", "CollabFab", "Units")
        {
        }

        // Registering input parameters for the component
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Unit", "U", "The unit to deconstruct", GH_ParamAccess.item);
        }

        // Registering output parameters for the component
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Both outputs are numeric, so the values set below must convert to numbers.
            pManager.AddNumberParameter("Reachability", "R", "Reachability of the unit", GH_ParamAccess.item);
            pManager.AddNumberParameter("InstanceType", "T", "Instance type of the unit", GH_ParamAccess.item);
        }

        // SolveInstance method - the heart of the component
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Variables to store the inputs
            CollabFab.Unit unit = null;

            // Retrieving the data from the inputs
            if (!DA.GetData(0, ref unit)) return;
            
            // Reports whatever the unit holds. The CuroboCall components write it only on a
            // reachable result.
            DA.SetData(0, unit.Reachability);
            DA.SetData(1, unit.InstanceType.Value);

        }

        protected override Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("2dfedb2b-a7bb-45b8-9518-3f376649b4e0");
            }
        }
    }
}
