// Stand-in for Grasshopper (Rhino 8): parameters, their wires and the data they hold. Persistent
// data and registration defaults feed unwired parameters; wired ones read their sources.
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Which side of a component a parameter is on.
    /// </summary>
    public enum GH_ParameterSide
    {
        /// <summary>An input.</summary>
        Input,
        /// <summary>An output.</summary>
        Output
    }

    /// <summary>
    /// A parameter: data that flows along wires.
    /// </summary>
    public interface IGH_Param : IGH_DocumentObject
    {
        /// <summary>The parameters wired into this one.</summary>
        IList<IGH_Param> Sources { get; }

        /// <summary>The number of sources.</summary>
        int SourceCount { get; }

        /// <summary>The parameters this one is wired into.</summary>
        IList<IGH_Param> Recipients { get; }

        /// <summary>How the owning component reads or writes the data.</summary>
        GH_ParamAccess Access { get; set; }

        /// <summary>The data of the last solution.</summary>
        GH_Structure<object> VolatileData { get; }

        /// <summary>Wires a source into this parameter.</summary>
        void AddSource(IGH_Param source);

        /// <summary>Removes the wire from a source.</summary>
        void RemoveSource(IGH_Param source);
    }

    /// <summary>
    /// A parameter that holds values of one type, or any value when the type is null.
    /// </summary>
    public class GH_Param : GH_ActiveObject, IGH_Param
    {
        private readonly List<IGH_Param> _sources = new List<IGH_Param>();
        private readonly List<IGH_Param> _recipients = new List<IGH_Param>();

        /// <summary>
        /// Names the parameter and the type of its values.
        /// </summary>
        public GH_Param(string name, string nickname, string description, Type dataType, GH_ParamAccess access = GH_ParamAccess.item)
            : base(name, nickname, description, "Params", "Primitive")
        {
            DataType = dataType;
            Access = access;
        }

        internal Type DataType { get; }

        internal GH_Component Owner { get; set; }

        /// <inheritdoc/>
        public IList<IGH_Param> Sources => _sources;

        /// <inheritdoc/>
        public int SourceCount => _sources.Count;

        /// <inheritdoc/>
        public IList<IGH_Param> Recipients => _recipients;

        /// <inheritdoc/>
        public GH_ParamAccess Access { get; set; }

        /// <inheritdoc/>
        public GH_Structure<object> VolatileData { get; } = new GH_Structure<object>();

        /// <summary>
        /// The data the parameter gives when nothing is wired into it.
        /// </summary>
        public GH_Structure<object> PersistentData { get; } = new GH_Structure<object>();

        /// <summary>
        /// Replaces the persistent data with the values.
        /// </summary>
        public void SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            foreach (var value in values)
            {
                PersistentData.Append(GH_Convert.Cast(value, DataType), new GH_Path(0));
            }
        }

        /// <inheritdoc/>
        public void AddSource(IGH_Param source)
        {
            _sources.Add(source);
            source.Recipients.Add(this);
            SourcesChanged();
        }

        /// <inheritdoc/>
        public void RemoveSource(IGH_Param source)
        {
            _sources.Remove(source);
            source.Recipients.Remove(this);
            SourcesChanged();
        }

        private void SourcesChanged()
        {
            Owner?.Params.OnSourcesChanged(this);
            ExpireSolution(false);
        }

        /// <inheritdoc/>
        public override GH_Document OnPingDocument() => Owner?.OnPingDocument() ?? base.OnPingDocument();

        /// <summary>
        /// A parameter of a component expires its component; a free one expires itself.
        /// </summary>
        public override void ExpireSolution(bool recompute)
        {
            if (Owner != null)
            {
                Owner.ExpireSolution(recompute);
                return;
            }
            base.ExpireSolution(recompute);
        }

        /// <inheritdoc/>
        protected override void ExpireDownStreamObjects()
        {
            foreach (var recipient in _recipients.ToList())
            {
                recipient.ExpireSolution(false);
            }
        }

        /// <inheritdoc/>
        protected override void ClearData()
        {
            base.ClearData();
            VolatileData.Clear();
        }

        internal override IEnumerable<IGH_Param> Upstream => _sources;

        /// <summary>
        /// Collects the sources' data, or the persistent data when nothing is wired.
        /// </summary>
        internal override void ComputeData()
        {
            VolatileData.Clear();
            foreach (var (path, item) in CollectedData())
            {
                VolatileData.Append(GH_Convert.Cast(item, DataType), path);
            }
        }

        /// <summary>
        /// The items this parameter takes in, with their paths.
        /// </summary>
        internal virtual IEnumerable<(GH_Path, object)> CollectedData()
        {
            var structures = _sources.Count > 0 ? _sources.Select(s => s.VolatileData).ToList() : new List<GH_Structure<object>> { PersistentData };
            return structures.SelectMany(s => s.Paths.SelectMany(p => s.get_Branch(p).Cast<object>().Select(item => (p, item)))).ToList();
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>
    /// A parameter of any data.
    /// </summary>
    public class Param_GenericObject : GH_Param
    {
        /// <summary>
        /// Creates a generic parameter.
        /// </summary>
        public Param_GenericObject() : base("Generic Data", "Generic", "Contains a collection of generic data", null)
        {
        }
    }

    /// <summary>
    /// A parameter of planes.
    /// </summary>
    public class Param_Plane : GH_Param
    {
        /// <summary>
        /// Creates a plane parameter.
        /// </summary>
        public Param_Plane() : base("Plane", "Pln", "Contains a collection of planes", typeof(Plane))
        {
        }
    }

    /// <summary>
    /// A parameter of points.
    /// </summary>
    public class Param_Point : GH_Param
    {
        /// <summary>
        /// Creates a point parameter.
        /// </summary>
        public Param_Point() : base("Point", "Pt", "Contains a collection of points", typeof(Point3d))
        {
        }
    }
}
