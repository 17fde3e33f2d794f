using System;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace CollabFabRH
{
    /// <summary>
    /// CollabFab's Rhino plug-in. Rhino creates it when it loads the plug-in; Grasshopper
    /// components then move Rhino objects through it.
    /// </summary>
    public class CollabFabTransformer : PlugIn
    {
        /// <summary>
        /// Called by Rhino when it loads the plug-in.
        /// </summary>
        public CollabFabTransformer()
        {
            Instance = this;
        }

        /// <summary>
        /// The loaded plug-in, null until Rhino has loaded it.
        /// </summary>
        public static CollabFabTransformer Instance { get; private set; }

        /// <summary>
        /// Transforms the object in its document and returns what the document's transform
        /// returns.
        /// </summary>
        public Guid TransformWithEvents(RhinoObject obj, Transform xform)
        {
            return obj.Document.Objects.Transform(obj, xform, true);
        }
    }
}
