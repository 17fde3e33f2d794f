using System;
using System.Linq;
using CollabFab;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

namespace CollabFabGH
{
    /// <summary>
    /// Lists the units and design previews held by a live collaboration connection, once filtered
    /// and once in full.
    /// </summary>
    public class Assembly : GH_Component
    {
        /// <summary>
        /// Each implementation of GH_Component must provide a public
        /// constructor without any arguments.
        /// Category represents the Tab in which the component will appear,
        /// Subcategory the panel. If you use non-existing tab or panel names,
        /// new tabs/panels will automatically be created.
        /// </summary>
        public Assembly()
          : base("Assembly", "Assembly",
              "Description",
              "CollabFab", "Setup")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("WSC", "WSC", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output order must match the SetDataList indices in SolveInstance: 0 is the assembled
            // units, 1 the previews and 2 all units.
            pManager.AddGenericParameter("Assembly", "A", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("Preview", "P", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("AllUnits", "AU", "", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            WebSocketClientGH wsc = null;
            DA.GetData(0, ref wsc);

            // Units flagged Removed stay in UnitList, so they still appear on AllUnits. Only this
            // output leaves them out.
            DA.SetDataList(0, wsc.UnitList.Values.Where(o => (!o.Removed)));
            DA.SetDataList(1, wsc.designPreviews.Values);
            DA.SetDataList(2, wsc.UnitList.Values);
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
            get { return new Guid("ec4c960e-2fc3-4b9a-9345-61565d3a49f1"); }
        }
    }
}
