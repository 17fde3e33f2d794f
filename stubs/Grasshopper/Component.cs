// Stand-in for Grasshopper (Rhino 8): components, their parameter server and managers, the data
// access handed to SolveInstance, and the assembly info that Grasshopper reads on load. A
// component solves once per item of its item inputs (longest list), after its sources.
using System.Collections;
using System.Drawing;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// What a component reads and writes in one solve.
    /// </summary>
    public interface IGH_DataAccess
    {
        /// <summary>Reads one item of an input.</summary>
        bool GetData<T>(int index, ref T destination);

        /// <summary>Reads all items of an input.</summary>
        bool GetDataList<T>(int index, List<T> list);

        /// <summary>Writes one item to an output.</summary>
        bool SetData(int index, object data);

        /// <summary>Writes a list to an output.</summary>
        bool SetDataList(int index, IEnumerable data);

        /// <summary>Writes a tree to an output.</summary>
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    /// <summary>
    /// Tells which parameter's wires changed.
    /// </summary>
    public class GH_ParamServerEventArgs : EventArgs
    {
        /// <summary>
        /// Describes the changed parameter.
        /// </summary>
        public GH_ParamServerEventArgs(GH_ParameterSide side, int index)
        {
            ParameterSide = side;
            ParameterIndex = index;
        }

        /// <summary>Its side.</summary>
        public GH_ParameterSide ParameterSide { get; }

        /// <summary>Its index on that side.</summary>
        public int ParameterIndex { get; }
    }

    /// <summary>
    /// The inputs and outputs of a component.
    /// </summary>
    public class GH_ComponentParamServer
    {
        private readonly GH_Component _owner;

        internal GH_ComponentParamServer(GH_Component owner)
        {
            _owner = owner;
        }

        /// <summary>The inputs.</summary>
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();

        /// <summary>The outputs.</summary>
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();

        /// <summary>Raised when the wires of a parameter change.</summary>
        public event EventHandler<GH_ParamServerEventArgs> ParameterSourcesChanged;

        /// <summary>
        /// Adds an output.
        /// </summary>
        public void RegisterOutputParam(IGH_Param param)
        {
            Output.Add(param);
            RepairParamAssociations();
        }

        /// <summary>
        /// Removes an output and its wires.
        /// </summary>
        public bool UnregisterOutputParameter(IGH_Param param)
        {
            foreach (var recipient in param.Recipients.ToList())
            {
                recipient.RemoveSource(param);
            }
            return Output.Remove(param);
        }

        /// <summary>
        /// Ties every parameter to this component.
        /// </summary>
        public void RepairParamAssociations()
        {
            foreach (var param in Input.Concat(Output).OfType<GH_Param>())
            {
                param.Owner = _owner;
                param.Attributes = new GH_Attributes(param, _owner.Attributes);
            }
        }

        internal void OnSourcesChanged(IGH_Param param)
        {
            var side = Input.Contains(param) ? GH_ParameterSide.Input : GH_ParameterSide.Output;
            var index = side == GH_ParameterSide.Input ? Input.IndexOf(param) : Output.IndexOf(param);
            ParameterSourcesChanged?.Invoke(this, new GH_ParamServerEventArgs(side, index));
        }
    }

    /// <summary>
    /// A node on the canvas that computes outputs from inputs.
    /// </summary>
    public abstract class GH_Component : GH_ActiveObject
    {
        /// <summary>
        /// Names the component and registers its parameters.
        /// </summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
            Params.RepairParamAssociations();
        }

        /// <summary>The inputs and outputs.</summary>
        public GH_ComponentParamServer Params { get; }

        /// <summary>The id of the component type.</summary>
        public abstract Guid ComponentGuid { get; }

        /// <summary>The icon; none in this stand-in.</summary>
        protected virtual Bitmap Icon => null;

        /// <summary>Registers the inputs.</summary>
        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        /// <summary>Registers the outputs.</summary>
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        /// <summary>Computes the outputs of one solve.</summary>
        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <inheritdoc/>
        protected override void ExpireDownStreamObjects()
        {
            foreach (var recipient in Params.Output.SelectMany(o => o.Recipients).ToList())
            {
                recipient.ExpireSolution(false);
            }
        }

        /// <inheritdoc/>
        protected override void ClearData()
        {
            base.ClearData();
            foreach (var output in Params.Output)
            {
                output.VolatileData.Clear();
            }
        }

        internal override IEnumerable<IGH_Param> Upstream => Params.Input.SelectMany(i => i.Sources);

        /// <summary>
        /// Collects the inputs and solves once per item of the longest item input; a missing
        /// input stops it with a warning, an exception becomes an error.
        /// </summary>
        internal override void ComputeData()
        {
            foreach (var input in Params.Input.OfType<GH_Param>())
            {
                input.ComputeData();
            }
            var inputs = Params.Input.Select(p => p.VolatileData.AllData(true).ToList()).ToList();
            var missing = Params.Input.Where((p, i) => inputs[i].Count == 0).FirstOrDefault();
            if (missing != null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {missing.NickName} failed to collect data");
                return;
            }
            var iterations = Enumerable.Range(0, inputs.Count).Where(i => Params.Input[i].Access == GH_ParamAccess.item).Select(i => inputs[i].Count).DefaultIfEmpty(1).Max();
            for (int iteration = 0; iteration < iterations; iteration++)
            {
                try
                {
                    SolveInstance(new GH_DataAccess(this, inputs, iteration, iterations));
                }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                }
            }
        }

        /// <summary>
        /// Registers inputs.
        /// </summary>
        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<IGH_Param> parameters) : base(parameters)
            {
            }

            /// <summary>Adds an input of any data.</summary>
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, null, access);

            /// <summary>Adds a text input.</summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(string), access);

            /// <summary>Adds a text input with a default.</summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue) => Add(name, nickname, description, typeof(string), access, defaultValue);

            /// <summary>Adds a number input.</summary>
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(double), access);

            /// <summary>Adds a number input with a default.</summary>
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) => Add(name, nickname, description, typeof(double), access, defaultValue);

            /// <summary>Adds a number input with default values.</summary>
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<double> defaultValues) => Add(name, nickname, description, typeof(double), access, defaultValues.Cast<object>().ToArray());

            /// <summary>Adds an integer input.</summary>
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(int), access);

            /// <summary>Adds an integer input with a default.</summary>
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) => Add(name, nickname, description, typeof(int), access, defaultValue);

            /// <summary>Adds a boolean input.</summary>
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(bool), access);

            /// <summary>Adds a boolean input with a default.</summary>
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) => Add(name, nickname, description, typeof(bool), access, defaultValue);

            /// <summary>Adds a colour input.</summary>
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(Color), access);

            /// <summary>Adds a colour input with a default.</summary>
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color defaultValue) => Add(name, nickname, description, typeof(Color), access, defaultValue);

            /// <summary>Adds a plane input.</summary>
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(Plane), access);

            /// <summary>Adds a plane input with a default.</summary>
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane defaultValue) => Add(name, nickname, description, typeof(Plane), access, defaultValue);

            /// <summary>Adds a transform input.</summary>
            public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(Transform), access);
        }

        /// <summary>
        /// Registers outputs.
        /// </summary>
        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<IGH_Param> parameters) : base(parameters)
            {
            }

            /// <summary>Adds an output of any data.</summary>
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, null, access);

            /// <summary>Adds a geometry output.</summary>
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, null, access);

            /// <summary>Adds a text output.</summary>
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(string), access);

            /// <summary>Adds a number output.</summary>
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(double), access);

            /// <summary>Adds an integer output.</summary>
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(int), access);

            /// <summary>Adds a boolean output.</summary>
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(bool), access);

            /// <summary>Adds a colour output.</summary>
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(Color), access);

            /// <summary>Adds a plane output.</summary>
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(Plane), access);

            /// <summary>Adds a date and time output.</summary>
            public int AddTimeParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(DateTime), access);

            /// <summary>Adds a box output.</summary>
            public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(Box), access);

            /// <summary>Adds a mesh output.</summary>
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, typeof(Mesh), access);
        }
    }

    /// <summary>
    /// The common part of the input and output managers.
    /// </summary>
    public abstract class GH_ParamManager
    {
        private readonly List<IGH_Param> _parameters;

        internal GH_ParamManager(List<IGH_Param> parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Adds a parameter of a data type, with defaults as its persistent data.
        /// </summary>
        protected int Add(string name, string nickname, string description, Type dataType, GH_ParamAccess access, params object[] defaults)
        {
            var param = new GH_Param(name, nickname, description, dataType, access);
            param.SetPersistentData(defaults);
            _parameters.Add(param);
            return _parameters.Count - 1;
        }
    }

    /// <summary>
    /// The data access of one solve of a component.
    /// </summary>
    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;
        private readonly List<List<object>> _inputs;
        private readonly int _iteration;
        private readonly int _iterations;

        public GH_DataAccess(GH_Component component, List<List<object>> inputs, int iteration, int iterations)
        {
            _component = component;
            _inputs = inputs;
            _iteration = iteration;
            _iterations = iterations;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var items = _inputs[index];
            if (items.Count == 0 || !GH_Convert.TryCast(items[Math.Min(_iteration, items.Count - 1)], out T value))
            {
                return false;
            }
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            foreach (var item in _inputs[index])
            {
                if (GH_Convert.TryCast(item, out T value))
                {
                    list.Add(value);
                }
            }
            return _inputs[index].Count > 0;
        }

        public bool SetData(int index, object data)
        {
            Append(index, data, new GH_Path(0));
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            if (data == null)
            {
                return false;
            }
            var path = new GH_Path(_iterations > 1 ? _iteration : 0);
            foreach (var item in data)
            {
                Append(index, item, path);
            }
            return true;
        }

        public bool SetDataTree(int index, IGH_DataTree tree)
        {
            foreach (var path in tree.Paths)
            {
                foreach (var item in tree.get_Branch(path))
                {
                    Append(index, item, path);
                }
            }
            return true;
        }

        private void Append(int index, object data, GH_Path path)
        {
            var output = (GH_Param)_component.Params.Output[index];
            output.VolatileData.Append(GH_Convert.Cast(data, output.DataType), path);
        }
    }

    /// <summary>
    /// What Grasshopper reads about a plug-in assembly when it loads it.
    /// </summary>
    public abstract class GH_AssemblyInfo
    {
        /// <summary>The plug-in's name.</summary>
        public virtual string Name => GetType().Assembly.GetName().Name;

        /// <summary>The plug-in's icon.</summary>
        public virtual Bitmap Icon => null;

        /// <summary>The plug-in's description.</summary>
        public virtual string Description => string.Empty;

        /// <summary>The plug-in's id.</summary>
        public virtual Guid Id => Guid.Empty;

        /// <summary>The author's name.</summary>
        public virtual string AuthorName => string.Empty;

        /// <summary>The author's contact.</summary>
        public virtual string AuthorContact => string.Empty;

        /// <summary>The plug-in's version.</summary>
        public virtual string AssemblyVersion => GetType().Assembly.GetName().Version?.ToString();
    }
}
