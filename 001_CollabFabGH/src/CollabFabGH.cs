using CollabFab;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using System.Net.NetworkInformation;
using Rhino.DocObjects;

namespace CollabFabGH
{
    public class DeconstructForPreview : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructForPreview class.
        /// </summary>
        public DeconstructForPreview()
          : base("DeconstructForPreview", "DecPRV",
              "Description",
              "CollabFab", "Units")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Unit", "U", "The unit to deconstruct", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Guid", "G", "Guid of the unit", GH_ParamAccess.item);
            pManager.AddTextParameter("Designer", "D", "Designer of the unit", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "Color of the unit", GH_ParamAccess.item);
            pManager.AddGenericParameter("Materials", "M", "Materials of the unit", GH_ParamAccess.list);
            pManager.AddNumberParameter("Dimensions", "Dim", "Dimensions of the unit", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "P", "Plane of the unit", GH_ParamAccess.item);
            pManager.AddNumberParameter("Pose", "PS", "Pose of the unit", GH_ParamAccess.list);
            pManager.AddNumberParameter("DesignerViewPose", "DVP", "Designer view pose of the unit", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Removed", "R", "Removed status of the unit", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CollabFab.Unit unit = null;
            // A missing or non-unit input leaves every output empty.
            if (!DA.GetData(0, ref unit)) return; // Try to get the unit input; if fail, exit method

            DA.SetData(0, unit.Guid); // Set the Guid output
            DA.SetData(1, unit.Designer); // Set the Designer output
            DA.SetData(2, unit.Color); // Set the Color output
            DA.SetDataList(3, unit.Materials); // Set the Materials output
            DA.SetDataList(4, unit.Dimensions); // Set the Dimensions output 
            DA.SetData(5, unit.Plane); // Set the Plane output
            DA.SetDataList(6, unit.Pose); // Set the Pose output
            DA.SetDataList(7, unit.DesignerViewPose); // Set the DesignerViewPose output
            DA.SetData(8, unit.Removed); // Set the Removed output
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("a1434b41-6cc3-4c8a-ac59-330038335657"); }
        }
    }

    public class DeconstructNames : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructNames class.
        /// </summary>
        public DeconstructNames()
          : base("DeconstructNames", "DecUnit",
              "Description",
              "CollabFab", "Units")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Unit", "U", "The unit to deconstruct", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Builder", "B", "Builder of the unit", GH_ParamAccess.item);
            pManager.AddTextParameter("Designer", "D", "Designer of the unit", GH_ParamAccess.item);
            pManager.AddTextParameter("Inspector", "I", "Inspector of the unit", GH_ParamAccess.item);
            pManager.AddTextParameter("Remover", "R", "Remover of the unit", GH_ParamAccess.item);
            pManager.AddTextParameter("Restorer", "RS", "Restorer of the unit", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CollabFab.Unit unit = null;
            if (!DA.GetData(0, ref unit)) return; // Try to get the unit input; if fail, exit method

            DA.SetData(0, unit.Builder); // Set the Builder output
            DA.SetData(1, unit.Designer); // Set the Designer output
            DA.SetData(2, unit.Inspector); // Set the Inspector output
            DA.SetData(3, unit.Remover); // Set the Remover output  
            DA.SetData(4, unit.Restorer); // Set the Restorer output
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("43176641-eb9d-4029-9476-92afe7059426"); }
        }
    }

    public class DeconstructState : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructState class.
        /// </summary>
        public DeconstructState()
          : base("DeconstructState", "DecST",
              "Description",
              "CollabFab", "Units")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Unit", "U", "The unit to deconstruct", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Status", "S", "Status of the unit", GH_ParamAccess.item);
            pManager.AddTextParameter("Priority", "P", "Priority of the unit", GH_ParamAccess.item);
            pManager.AddNumberParameter("Cost", "C", "Cost of the unit", GH_ParamAccess.item);
            pManager.AddTextParameter("CostCurrency", "CC", "Cost currency of the unit", GH_ParamAccess.item);
            pManager.AddTextParameter("Tags", "T", "Tags of the unit", GH_ParamAccess.list);
            pManager.AddNumberParameter("Weight", "W", "Weight of the unit", GH_ParamAccess.item);
            pManager.AddTextParameter("CommentMessages", "CM", "Comment messages of the unit", GH_ParamAccess.list);
            pManager.AddTextParameter("Connections", "CN", "Connections of the unit", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CollabFab.Unit unit = null;
            if (!DA.GetData(0, ref unit)) return; // Try to get the unit input; if fail, exit method

            DA.SetData(0, unit.Status); // Set the Status output
            DA.SetData(1, unit.Priority); // Set the Priority output
            DA.SetData(2, unit.Cost); // Set the Cost output
            // The Tags list is written to output 4.
            DA.SetDataList(4, unit.Tags); // Set the Tags output   
            DA.SetData(5, unit.Weight); // Set the Weight output   
            DA.SetDataList(6, unit.CommentMessages); // Set the CommentMessages output
            DA.SetDataList(7, unit.Connections); // Set the Connections output
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;
        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("89e14305-c02a-4e75-91e8-2f33d14cfd3c"); }
        }
    }

    public class DeconstructTimeStamps : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructTimeStamps class.
        /// </summary>
        public DeconstructTimeStamps()
          : base("DeconstructTimeStamps", "DecUnit",
              "Description",
              "CollabFab", "Units")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Unit", "U", "The unit to deconstruct", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTimeParameter("BuiltDate", "BD", "Built date of the unit", GH_ParamAccess.item);
            pManager.AddTimeParameter("ConfirmedDate", "CD", "Confirmed date of the unit", GH_ParamAccess.item);
            pManager.AddTimeParameter("CreatedDate", "CRD", "Created date of the unit", GH_ParamAccess.item);
            pManager.AddTimeParameter("InspectedDate", "ID", "Inspected date of the unit", GH_ParamAccess.item);
            pManager.AddTimeParameter("RemovalDate", "RD", "Removal date of the unit", GH_ParamAccess.item);
            pManager.AddTimeParameter("RestoreDate", "RSD", "Restore date of the unit", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CollabFab.Unit unit = null;
            if (!DA.GetData(0, ref unit)) return; // Try to get the unit input; if fail, exit method

            // DateTimeOffset.DateTime keeps the clock time and drops the offset, so dates recorded
            // under different offsets are not converted to a common zone.
            DA.SetData(0, new GH_Time(unit.BuiltDate.DateTime)); // Set the BuiltDate output
            DA.SetData(1, new GH_Time(unit.ConfirmedDate.DateTime)); // Set the ConfirmedDate output
            DA.SetData(2, new GH_Time(unit.CreatedDate.DateTime)); // Set the CreatedDate output
            DA.SetData(3, new GH_Time(unit.InspectedDate.DateTime)); // Set the InspectedDate output
            DA.SetData(4, new GH_Time(unit.RemovalDate.DateTime)); // Set the RemovalDate output
            // RestoreDate is nullable; when no restore has happened, the output is left empty
            // rather than set to a default date.
            if(unit.RestoreDate != null)
                DA.SetData(5, new GH_Time(unit.RestoreDate.Value.DateTime)); // Set the RestoreDate output
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("3d74398c-fb6b-4bbb-abe4-079a957c2510"); }
        }
    }

    public class DeconstructToBox : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructToBox class.
        /// </summary>
        public DeconstructToBox()
          : base("DeconstructToBox", "DecTBox",
              "Description",
              "CollabFab", "Units")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Unit", "U", "The unit to deconstruct", GH_ParamAccess.item);
            // Defaults to 255, fully opaque.
            pManager.AddIntegerParameter("Transparency", "T", "Color Transparency 0-255", GH_ParamAccess.item, 255); // Add a new Transparency input parameter
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBoxParameter("UnitBoxes", "UB", "", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "", GH_ParamAccess.item);
            pManager.AddTextParameter("Guid", "ID", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CollabFab.Unit unit = null;
            int transparency = 0;
            DA.GetData(0, ref unit);
            DA.GetData(1, ref transparency); // Get the transparency value

            // Clamps into the byte range that Color.FromArgb accepts. For example, 300 becomes 255
            // and -5 becomes 0.
            transparency = transparency < 0 ? 0 : transparency; // Set the min value to 0
            transparency = transparency > 255 ? 255 : transparency; // Set the max value to 255

            // The result of GetData is not checked above, so a missing unit is caught here and all
            // outputs stay empty.
            if (unit == null) return;

            DA.SetData(0, Utilities.UnitToBox(unit));
            // The transparency input replaces the unit's own alpha, and only its RGB channels are
            // kept.
            DA.SetData(1, System.Drawing.Color.FromArgb(transparency, unit.Color.R, unit.Color.G, unit.Color.B)); // Set the color output to the unit color and the transparency value
            DA.SetData(2, unit.Guid.ToString());
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("9193aa8e-a260-4340-b1d5-914a10a08204"); }
        }
    }


    public class DeconstructUnit : GH_Component
    {
        /// <summary>
        /// Holds the raw "Name;Type;IsList" strings in the same order as the output parameters.
        /// Index i here must match Output[i].
        /// </summary>
        private List<string> currentFields;

        /// <summary>
        /// Initializes a new instance of the DeconstructUnit class.
        /// </summary>
        public DeconstructUnit()
          : base("DeconstructUnit", "DecUnit",
              "Description",
              "CollabFab", "Units")
        {
            // Subscribed once per instance so that rewiring the Fields input refills the value
            // list.
            this.Params.ParameterSourcesChanged += DeconstructUnit_ParameterSourcesChanged;
            this.currentFields = new List<string>();
        }

        private void DeconstructUnit_ParameterSourcesChanged(object sender, GH_ParamServerEventArgs e)
        {
            // Check if some sources were removed from the Enum Component
            // Check ParameterIndex. 1 is the index of the "Field" parameter
            // Check ParameterSide. Only the input side is of interest
            if (e.ParameterIndex != 1 || e.ParameterSide != GH_ParameterSide.Input) return;
            PopulateFieldsInput();
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Unit", "U", "The unit to deconstruct", GH_ParamAccess.item);
            pManager.AddTextParameter("Fields", "F", "Optional list of fields to output. If empty, all fields are output.", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // No outputs are registered here; they are created at run time from the Fields input.
            return;
        }



        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CollabFab.Unit unit = null;
            List<string> fields = new List<string>();
            // Get data
            if (!DA.GetData(0, ref unit)) return;
            if (!DA.GetDataList(1, fields)) return;
            // Stops when the Unit input has no wire, even if GetData produced a value.
            if (this.Params.Input[0].SourceCount == 0) return;

            bool fieldsUnchanged = CheckInputchange(fields);
            if (!fieldsUnchanged)
            {
                PopulateOutputParameters(fields);
            }
            else
            {
                // Relies on Output[i] describing currentFields[i]; both are set together in
                // PopulateOutputParameters.
                for (int i = 0; i < this.currentFields.Count; i++)
                {
                    string key = this.currentFields[i].Split(";")[0];
                    var access = this.Params.Output[i].Access;
                    switch(access)
                    {
                        case GH_ParamAccess.item:
                            // The key must match a public property name of Unit exactly, including
                            // case. GetProperty returns null for any other key, and the GetValue
                            // call then throws.
                            var value = unit.GetType().GetProperty(key).GetValue(unit, null);
                            DA.SetData(i, value);
                            break;
                        case GH_ParamAccess.list:
                            var values = unit.GetType().GetProperty(key).GetValue(unit, null) as System.Collections.IEnumerable;
                            DA.SetDataList(i, values);
                            break;
                        case GH_ParamAccess.tree:
                            var trees = unit.GetType().GetProperty(key).GetValue(unit, null) as System.Collections.IEnumerable;
                            DataTree<object> tree = new DataTree<object>();
                            int iPath = 0;
                            // Each element of the property becomes its own branch, {0}, {1} and so
                            // on. The property must implement IEnumerable, or the cast yields null
                            // and the loop throws.
                            foreach(var subtree in trees)
                            {
                                var pth = new GH_Path(iPath);
                                tree.Add(subtree, pth);
                                iPath++;
                            }
                            DA.SetDataTree(i, tree);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Check if the given fields match the current fields.
        /// </summary>
        private bool CheckInputchange(List<string> fields)
        {
            // The comparison depends on order, so the same fields in a different order count as a
            // change and rebuild the outputs.
            if (fields.Count != this.currentFields.Count) return false;
            for (int i = 0; i < fields.Count; i++)
            {
                if(!fields[i].Equals(this.currentFields[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Populate the output parameters based on the fields input.
        /// </summary>
        private void PopulateOutputParameters(List<string> fields)
        {
            // Grasshopper does not allow parameters to be added or removed while a solution is
            // running. This work is deferred by scheduling it to run 1 ms after the current
            // solution ends.
            this.OnPingDocument().ScheduleSolution(1, (doc) =>
            {
                // Check if we need to remove any output parameters
                if(this.Params.Output.Count > fields.Count)
                {
                    foreach (var item in this.currentFields)
                    {
                        bool contains = fields.Any(f => f.Equals(item));
                        if (!contains)
                        {
                            var index = -1;
                            for (int i = 0; i < this.Params.Output.Count; i++)
                            {
                                // Only the first output with a matching name is removed for each
                                // dropped field.
                                if (this.Params.Output[i].Name.Equals(item.Split(';')[0]))
                                {
                                    index = i;
                                    break;
                                }
                            }
                            if (index == -1) continue;
                            this.Params.UnregisterOutputParameter(this.Params.Output[index]);
                        }
                    }
                }

                // Register additional output parameters
                for (int i = this.Params.Output.Count; i < fields.Count; i++)
                {
                    IGH_Param param = new Param_GenericObject();
                    this.Params.RegisterOutputParam(param);
                }
                // Set output parameters based on the fields
                for (int i = 0; i < fields.Count; i++)
                {
                    // Each field string has the form "Name;Type;IsList", for example
                    // "Plane;Geometry;False". Fewer than three parts throws at the indexing. A
                    // third part that is not "True" or "False" makes Boolean.Parse throw.
                    var f = fields[i].Split(";")[0];
                    var t = fields[i].Split(";")[1];
                    var l = Boolean.Parse(fields[i].Split(";")[2]);

                    var param = this.Params.Output[i];
                    param.Name = f;
                    param.NickName = f;
                    param.Description = $"Field of type {t}";
                    // "Tree" takes priority over the list flag, so a tree field gets tree access
                    // even if IsList is True.
                    if (t.Equals("Tree"))
                    {
                        param.Access = GH_ParamAccess.tree;
                    }
                    else if (l)
                    {
                        param.Access = GH_ParamAccess.list;
                    }
                    else
                    {
                        param.Access = GH_ParamAccess.item;
                    }
                }
                // This is assigned only after the outputs are rebuilt. On the next solve,
                // CheckInputchange sees the same list and writes values instead of rebuilding
                // again. The first solve after a change therefore writes no data. The
                // ExpireSolution call below triggers the second solve, which fills the outputs.
                this.currentFields = fields;
                this.Params.RepairParamAssociations();
                UpdateWires(doc);
                this.ExpireSolution(true);
            });
        }

        /// <summary>
        /// Deletes and rebuilds wire references on the whole document so that connections to
        /// removed or renumbered outputs drop away.
        /// </summary>
        public static void UpdateWires(GH_Document doc)
        {
            // Unfortunately you can't 'update' wires when you are adding or removing output parameters
            // But you can delete all the objects, which makes the references null, which makes them disconnect
            // Merging a blank document into the main document doesn't change any of the objects, but allows you to delete all the objects
            GH_Document empty = new GH_Document();
            doc.MergeDocument(empty, true, true);
            // The temporary point parameter is placed off the visible canvas and removed in the
            // same call, so it never stays in the document.
            Param_Point temp = new Param_Point();
            temp.CreateAttributes();
            temp.Attributes.Pivot = new PointF(-1000, -1000);
            doc.AddObject(temp, false, int.MaxValue); // Add the point to the document
            doc.RemoveObject(temp, false);// Remove the point from the document
        }

        /// <summary>
        /// Populate the options of the fields input based on the unit properties.
        /// </summary>
        private void PopulateFieldsInput()
        {
            // Only the first source is read, and only when it is a value list. Any other source
            // type leaves the list untouched.
            if (this.Params.Input[1].SourceCount == 0) return;
            IGH_Param fields = this.Params.Input[1].Sources[0];
            GH_ValueList fieldsInputComponent = fields as GH_ValueList;
            if (fieldsInputComponent == null) return;
            this.OnPingDocument().ScheduleSolution(1, (doc) =>
            {
                // Skip if one item is already named 'guid'
                bool hasGuidField = fieldsInputComponent.ListItems.Any(u => u.Name.ToLower().Equals("guid"));
                if (hasGuidField) return;

                fieldsInputComponent.ListItems.Clear();
                Type myType = typeof(CollabFab.Unit);
                PropertyInfo[] properties = myType.GetProperties();
                foreach (var prop in properties)
                {
                    string propName = prop.Name;
                    string propType = prop.PropertyType.Name;
                    // String implements IEnumerable, so it is excluded by name; otherwise every
                    // text property would be treated as a list.
                    bool isList = prop.PropertyType.GetInterfaces().Contains(typeof(System.Collections.IEnumerable)) && propType != "String";

                    propType = MapSpecialTypes(propName, propType);

                    // The expression is wrapped in quotes so the value list emits it as text. For
                    // a List<string> property named Tags the item is "Tags;List`1;True", because
                    // Type.Name of a generic list is "List`1".
                    fieldsInputComponent.ListItems.Add(new GH_ValueListItem(propName, $"\"{propName};{propType};{isList}\""));
                }
                // Selects the first item so the list emits a valid field string straight after it
                // is filled.
                fieldsInputComponent.SelectItem(0);
                fieldsInputComponent.ExpireSolution(true);
            });
        }

        /// <summary>
        /// Map special types to 'Geometry' or 'Tree' string.
        /// </summary>
        private static string MapSpecialTypes(string propName, string propType)
        {
            // PopulateOutputParameters checks the returned strings "Geometry" and "Tree"; "Tree"
            // switches the output to tree access.
            string[] geometryTypes = { "Point3d", "Vector3d", "Plane", "Line", "Circle", "Arc", "Rectangle3d", "Box", "Brep", "Mesh", "Curve", "Surface" };
            string[] treeTypes = { "RobotMotion" };

            if (geometryTypes.Contains(propName))
            {
                return "Geometry";
            }
            else if (treeTypes.Contains(propName))
            {
                return "Tree";
            }
            return propType;
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("3b2ab60d-87f6-483f-9658-f1bc46819bfb"); }
        }
    }

    public class EnvUnitsFromPlane : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the EnvUnitsFromPlane class.
        /// </summary>
        public EnvUnitsFromPlane()
          : base("EnvUnitsFromPlane", "BasePL", "Description", "CollabFab", "Units")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Designer", "D", "Designer of the unit", GH_ParamAccess.item);
            pManager.AddColourParameter("Color", "C", "Color of the unit", GH_ParamAccess.item, Color.Tan);
            pManager.AddNumberParameter("Dimensions", "Dim", "Dimensions of the unit (Width, Depth, Height)", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "PL", "Plane to create the unit on", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Unit", "U", "The created unit", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Preview", "P", "preview of collision boxes", GH_ParamAccess.item);
            
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object can be used to retrieve data from input parameters and 
        /// to store data in output parameters.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string designer = string.Empty;
            System.Drawing.Color colorInput = System.Drawing.Color.Empty;
            List<double> dimensions = new List<double>();
            Plane plane = Plane.Unset;

            DA.GetData(0, ref designer);
            DA.GetData(1, ref colorInput);
            DA.GetDataList(2, dimensions);
            // Only the plane is required. An unconnected designer stays an empty string, the
            // colour falls back to Tan, and dimensions may be an empty list.
            if (!DA.GetData(3, ref plane)) return;

            // Marks the unit as environment rather than a buildable unit.
            CollabFab.Unit unit = new CollabFab.Unit(designer, dimensions, plane, colorInput)
            {
                InstanceType = InstanceType.BaseUnit,
                
            };
            // The preview box is built from the unit itself, so it reflects whatever the
            // constructor stored from dimensions and plane.
            Box box = Utilities.UnitToBox(unit);
            
            DA.SetData(0, unit);
            DA.SetData(1, box);
            
            
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("1444720e-f9ee-4429-83f4-1f5d28ca0955"); }
        }
    }
}
