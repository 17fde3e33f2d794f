// Stand-in for Grasshopper (Rhino 8): the value list, number slider, group and data dam that the
// project reaches on the canvas. Only the members the project and its host call.
using System.Globalization;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel.Special
{
    /// <summary>
    /// One item of a value list: a name and the expression it emits.
    /// </summary>
    public class GH_ValueListItem
    {
        /// <summary>
        /// Creates an item.
        /// </summary>
        public GH_ValueListItem(string name, string expression)
        {
            Name = name;
            Expression = expression;
        }

        /// <summary>The name shown in the list.</summary>
        public string Name { get; set; }

        /// <summary>The expression: quoted text, a number, true or false.</summary>
        public string Expression { get; set; }

        /// <summary>Whether the item is selected.</summary>
        public bool Selected { get; set; }

        /// <summary>
        /// The value of the expression.
        /// </summary>
        public object Value
        {
            get
            {
                var text = Expression.Trim();
                if (text.Length >= 2 && text.StartsWith('"') && text.EndsWith('"'))
                {
                    return text.Substring(1, text.Length - 2);
                }
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                {
                    return number;
                }
                return bool.TryParse(text, out bool flag) ? flag : text;
            }
        }
    }

    /// <summary>
    /// A list of named values that emits the selected ones.
    /// </summary>
    public class GH_ValueList : GH_Param
    {
        /// <summary>
        /// Creates an empty list.
        /// </summary>
        public GH_ValueList() : base("Value List", "List", "Provides a list of preset values to choose from", null)
        {
        }

        /// <summary>The items.</summary>
        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();

        /// <summary>
        /// Selects the item at the index alone.
        /// </summary>
        public void SelectItem(int index)
        {
            for (int i = 0; i < ListItems.Count; i++)
            {
                ListItems[i].Selected = i == index;
            }
        }

        internal override IEnumerable<(GH_Path, object)> CollectedData()
        {
            return ListItems.Where(item => item.Selected).Select(item => (new GH_Path(0), item.Value)).ToList();
        }
    }

    /// <summary>
    /// A slider that emits one number.
    /// </summary>
    public class GH_NumberSlider : GH_Param
    {
        /// <summary>
        /// Creates a slider at zero.
        /// </summary>
        public GH_NumberSlider() : base("Number Slider", "Slider", "Numeric slider for single values", typeof(double))
        {
        }

        /// <summary>The value.</summary>
        public decimal CurrentValue { get; private set; }

        /// <summary>
        /// Sets the value.
        /// </summary>
        public void SetSliderValue(decimal value)
        {
            CurrentValue = value;
        }

        internal override IEnumerable<(GH_Path, object)> CollectedData()
        {
            return new[] { (new GH_Path(0), (object)(double)CurrentValue) };
        }
    }

    /// <summary>
    /// A group of objects on the canvas.
    /// </summary>
    public class GH_Group : GH_DocumentObject
    {
        /// <summary>
        /// Creates an empty group.
        /// </summary>
        public GH_Group() : base("Group", "Group", "A group of Grasshopper objects", "Params", "Util")
        {
        }

        /// <summary>The ids of the members.</summary>
        public List<Guid> ObjectIDs { get; } = new List<Guid>();

        /// <summary>
        /// A group holds no data, so there is nothing to expire.
        /// </summary>
        public override void ExpireSolution(bool recompute)
        {
        }
    }
}

namespace Grasshopper.Kernel.Components
{
    /// <summary>
    /// Holds data back until it is let through; transparent lets it through at once.
    /// </summary>
    public class GH_DataDamComponent : GH_Component
    {
        private List<object> _held = new List<object>();

        /// <summary>
        /// How the dam treats the data.
        /// </summary>
        public enum BufferMode
        {
            /// <summary>Keeps giving the data it last let through.</summary>
            Buffered,
            /// <summary>Lets the data through at once.</summary>
            Transparent
        }

        /// <summary>
        /// Creates a buffered dam.
        /// </summary>
        public GH_DataDamComponent() : base("Data Dam", "Dam", "Delay data on its way through the document", "Params", "Util")
        {
        }

        /// <summary>The mode.</summary>
        public BufferMode Mode { get; set; } = BufferMode.Buffered;

        /// <summary>The id of the component type.</summary>
        public override Guid ComponentGuid => new Guid("d7fe3a1b-5a3e-4f6b-9c3e-0f4d8d3b0a11");

        /// <inheritdoc/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data to hold back", GH_ParamAccess.list);
        }

        /// <inheritdoc/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Data", "D", "Data let through", GH_ParamAccess.list);
        }

        /// <inheritdoc/>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (Mode == BufferMode.Transparent)
            {
                _held = new List<object>();
                DA.GetDataList(0, _held);
            }
            DA.SetDataList(0, _held);
        }
    }
}
