// Stand-in for Grasshopper (Rhino 8): document objects, their attributes and runtime messages.
// A plain solver's objects, no more: only what the project and its host call.
using System.Drawing;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// How a parameter hands its data to a component.
    /// </summary>
    public enum GH_ParamAccess
    {
        /// <summary>One item per solve.</summary>
        item,
        /// <summary>One list per solve.</summary>
        list,
        /// <summary>The whole tree.</summary>
        tree
    }

    /// <summary>
    /// The level of a runtime message.
    /// </summary>
    public enum GH_RuntimeMessageLevel
    {
        /// <summary>No message.</summary>
        Blank,
        /// <summary>A remark.</summary>
        Remark,
        /// <summary>A warning.</summary>
        Warning,
        /// <summary>An error.</summary>
        Error
    }

    /// <summary>
    /// An object on the canvas.
    /// </summary>
    public interface IGH_DocumentObject
    {
        /// <summary>The id of this instance.</summary>
        Guid InstanceGuid { get; }

        /// <summary>The full name.</summary>
        string Name { get; set; }

        /// <summary>The name shown on the canvas.</summary>
        string NickName { get; set; }

        /// <summary>The description.</summary>
        string Description { get; set; }

        /// <summary>The canvas attributes.</summary>
        IGH_Attributes Attributes { get; set; }

        /// <summary>Creates new canvas attributes.</summary>
        void CreateAttributes();

        /// <summary>Marks the object expired; with recompute, the document solves again.</summary>
        void ExpireSolution(bool recompute);

        /// <summary>Redraws the preview; nothing to draw here.</summary>
        void ExpirePreview(bool redraw);

        /// <summary>The document that holds the object.</summary>
        GH_Document OnPingDocument();
    }

    /// <summary>
    /// The canvas attributes of an object.
    /// </summary>
    public interface IGH_Attributes
    {
        /// <summary>Whether the object is selected.</summary>
        bool Selected { get; set; }

        /// <summary>The canvas position.</summary>
        PointF Pivot { get; set; }

        /// <summary>The attributes of the owning component, null at the top level.</summary>
        IGH_Attributes Parent { get; }

        /// <summary>The object these attributes belong to.</summary>
        IGH_DocumentObject DocObject { get; }

        /// <summary>Lays the object out again; nothing to lay out here.</summary>
        void ExpireLayout();
    }

    /// <summary>
    /// Plain canvas attributes.
    /// </summary>
    public class GH_Attributes : IGH_Attributes
    {
        /// <summary>
        /// Attributes of an object, under a parent or at the top level.
        /// </summary>
        public GH_Attributes(IGH_DocumentObject owner, IGH_Attributes parent = null)
        {
            DocObject = owner;
            Parent = parent;
        }

        /// <inheritdoc/>
        public bool Selected { get; set; }

        /// <inheritdoc/>
        public PointF Pivot { get; set; }

        /// <inheritdoc/>
        public IGH_Attributes Parent { get; }

        /// <inheritdoc/>
        public IGH_DocumentObject DocObject { get; }

        /// <inheritdoc/>
        public void ExpireLayout()
        {
        }
    }

    /// <summary>
    /// The base of every object on the canvas.
    /// </summary>
    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        /// <summary>
        /// Names the object.
        /// </summary>
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            CreateAttributes();
        }

        internal GH_Document Document { get; set; }

        /// <inheritdoc/>
        public Guid InstanceGuid { get; } = Guid.NewGuid();

        /// <inheritdoc/>
        public string Name { get; set; }

        /// <inheritdoc/>
        public string NickName { get; set; }

        /// <inheritdoc/>
        public string Description { get; set; }

        /// <summary>The tab the object is listed under.</summary>
        public string Category { get; set; }

        /// <summary>The panel the object is listed under.</summary>
        public string SubCategory { get; set; }

        /// <inheritdoc/>
        public IGH_Attributes Attributes { get; set; }

        /// <inheritdoc/>
        public virtual void CreateAttributes()
        {
            Attributes = new GH_Attributes(this);
        }

        /// <inheritdoc/>
        public abstract void ExpireSolution(bool recompute);

        /// <inheritdoc/>
        public void ExpirePreview(bool redraw)
        {
        }

        /// <inheritdoc/>
        public virtual GH_Document OnPingDocument() => Document;
    }

    /// <summary>
    /// An object that takes part in solutions and carries runtime messages.
    /// </summary>
    public abstract class GH_ActiveObject : GH_DocumentObject
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();

        /// <summary>
        /// Names the object.
        /// </summary>
        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        /// <summary>Whether the object waits for the next solution.</summary>
        internal bool Expired { get; set; } = true;

        internal bool Computing { get; set; }

        /// <summary>
        /// The highest level among the runtime messages.
        /// </summary>
        public GH_RuntimeMessageLevel RuntimeMessageLevel
        {
            get
            {
                lock (_messages)
                {
                    return _messages.Select(m => m.Level).DefaultIfEmpty(GH_RuntimeMessageLevel.Blank).Max();
                }
            }
        }

        /// <summary>
        /// The runtime messages of one level.
        /// </summary>
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            lock (_messages)
            {
                return _messages.Where(m => m.Level == level).Select(m => m.Text).ToList();
            }
        }

        /// <summary>
        /// Adds a runtime message.
        /// </summary>
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            lock (_messages)
            {
                _messages.Add((level, text));
            }
        }

        /// <summary>
        /// Removes all runtime messages.
        /// </summary>
        public void ClearRuntimeMessages()
        {
            lock (_messages)
            {
                _messages.Clear();
            }
        }

        /// <summary>
        /// The objects whose data flows into this one.
        /// </summary>
        internal abstract IEnumerable<IGH_Param> Upstream { get; }

        /// <summary>
        /// Computes this object's data from its inputs.
        /// </summary>
        internal abstract void ComputeData();

        /// <summary>
        /// Expires the objects that read this one's data.
        /// </summary>
        protected virtual void ExpireDownStreamObjects()
        {
        }

        /// <summary>
        /// Marks this object and what reads it expired; with recompute, the document solves again.
        /// </summary>
        public override void ExpireSolution(bool recompute)
        {
            if (!Expired)
            {
                Expired = true;
                ClearData();
                ExpireDownStreamObjects();
            }
            if (recompute)
            {
                OnPingDocument()?.RequestSolution();
            }
        }

        /// <summary>
        /// Drops computed data and runtime messages.
        /// </summary>
        protected virtual void ClearData()
        {
            ClearRuntimeMessages();
        }
    }
}
