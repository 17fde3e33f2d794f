/*
 * Grasshopper component that builds a CollabFab.Unit from a designer name, a colour, a list of
 * dimensions and a list of pose numbers, and outputs it as a generic value. No input is checked
 * before building, so a unit is created even when the lists are empty.
 */
using Grasshopper.Kernel;

namespace CollabFabGH
{
    public class NewUnitFromPose : GH_Component
    {
        public NewUnitFromPose()
          : base("NewUnitFromPose", "UnitPS", "Description", "CollabFab", "Units") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Designer", "D", "Designer of the unit", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "Color of the unit", GH_ParamAccess.item);
            pManager.AddNumberParameter("Dimensions", "Dim", "Dimensions of the unit (Width, Depth, Height)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Pose", "PS", "Pose to create the unit on", GH_ParamAccess.list);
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
            var pose = new List<double>();

            DA.GetData(0, ref designer);
            DA.GetData(1, ref color);
            DA.GetDataList(2, dimensions);
            // The pose is read as a plain list of numbers, and no count is checked here before it
            // reaches the Unit constructor.
            DA.GetDataList(3, pose);

            // Same inputs as NewUnitFromPlane except that a numeric pose list replaces the plane.
            CollabFab.Unit unit = new CollabFab.Unit(designer, dimensions, pose, color);

            DA.SetData(0, unit);
        }

        protected override System.Drawing.Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid("a81ec7e9-6350-4901-b16d-dd04a5c115e4");
    }
}
