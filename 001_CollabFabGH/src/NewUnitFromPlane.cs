/*
 * Grasshopper component that builds a CollabFab.Unit from a designer name, a colour, a list of
 * dimensions and a plane, and outputs it as a generic value. The plane is the only input that must
 * be present; designer, colour and dimensions fall back to an empty string, Color.Empty and an
 * empty list when not supplied.
 */
using Grasshopper.Kernel;

namespace CollabFabGH
{
    public class NewUnitFromPlane : GH_Component
    {
        public NewUnitFromPlane()
          : base("NewUnitFromPlane", "UnitPL", "Description", "CollabFab", "Units") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Designer", "D", "Designer of the unit", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "Color of the unit", GH_ParamAccess.item);
            pManager.AddNumberParameter("Dimensions", "Dim", "Dimensions of the unit (Width, Depth, Height)", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "PL", "Plane to create the unit on", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Unit", "U", "The created unit", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string designer = string.Empty;
            System.Drawing.Color color = System.Drawing.Color.Empty;
            var dimensions = new List<double>();
            Rhino.Geometry.Plane plane = Rhino.Geometry.Plane.Unset;

            DA.GetData(0, ref designer);
            DA.GetData(1, ref color);
            DA.GetDataList(2, dimensions);

            // A missing plane ends the solve with no output, so no unit is built on Plane.Unset.
            if (!DA.GetData(3, ref plane)) return;

            // The dimension list is passed as given, so its length and order depend on what was
            // connected to the input.
            CollabFab.Unit unit = new CollabFab.Unit(designer, dimensions, plane, color);

            // Return the created unit
            DA.SetData(0, unit);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("7c3e4979-6456-451d-9bf4-7f7379ed4657");
    }
}
