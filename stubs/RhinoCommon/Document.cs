// Stand-in for RhinoCommon (Rhino 8): the document side, i.e. RhinoDoc with its object and
// view tables, RhinoObject, and RhinoApp (console output and one background "UI thread").

using System.Collections.Concurrent;
using System.Reflection;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>A Rhino document.</summary>
    public class RhinoDoc
    {
        /// <summary>The active document; starts as a new document.</summary>
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        /// <summary>The model's absolute tolerance (default 0.001).</summary>
        public double ModelAbsoluteTolerance { get; set; } = 0.001;

        /// <summary>The document's views.</summary>
        public ViewTable Views { get; } = new ViewTable();

        /// <summary>The document's objects.</summary>
        public ObjectTable Objects { get; }

        /// <summary>Creates an empty document with one view.</summary>
        public RhinoDoc()
        {
            Objects = new ObjectTable(this);
        }
    }

    /// <summary>The Rhino application.</summary>
    public static class RhinoApp
    {
        private static readonly Lazy<BlockingCollection<Action>> uiQueue = new Lazy<BlockingCollection<Action>>(StartUiThread);

        /// <summary>Writes a line to the command line (here: Console.Out).</summary>
        public static void WriteLine(string message)
        {
            Console.Out.WriteLine(message);
        }

        /// <summary>Queues a call of the delegate on the UI thread and returns at once.</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args)
        {
            uiQueue.Value.Add(() => method.DynamicInvoke(args));
        }

        private static BlockingCollection<Action> StartUiThread()
        {
            var queue = new BlockingCollection<Action>();
            var thread = new Thread(() => RunUiLoop(queue)) { IsBackground = true, Name = "Rhino UI (stand-in)" };
            thread.Start();
            return queue;
        }

        private static void RunUiLoop(BlockingCollection<Action> queue)
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    WriteLine("InvokeOnUiThread: " + error);
                }
            }
        }
    }
}

namespace Rhino.DocObjects
{
    /// <summary>An object in a document.</summary>
    public class RhinoObject
    {
        /// <summary>The object's id in its document.</summary>
        public Guid Id { get; internal set; }

        /// <summary>The object's geometry.</summary>
        public GeometryBase Geometry { get; internal set; }

        /// <summary>The document that holds the object.</summary>
        public RhinoDoc Document { get; internal set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The objects of a document.</summary>
    public class ObjectTable
    {
        private readonly Dictionary<Guid, RhinoObject> objects = new Dictionary<Guid, RhinoObject>();
        private readonly RhinoDoc document;

        internal ObjectTable(RhinoDoc document)
        {
            this.document = document;
        }

        /// <summary>Adds geometry as a new object and returns its id.</summary>
        public Guid Add(GeometryBase geometry)
        {
            var obj = new RhinoObject { Id = Guid.NewGuid(), Geometry = geometry, Document = document };
            lock (objects)
            {
                objects.Add(obj.Id, obj);
            }
            return obj.Id;
        }

        /// <summary>The object with the given id, or null.</summary>
        public RhinoObject FindId(Guid id)
        {
            lock (objects)
            {
                return objects.TryGetValue(id, out var obj) ? obj : null;
            }
        }

        /// <summary>Transforms the object's geometry in place; returns its id, or Guid.Empty when it is not in this table.</summary>
        public Guid Transform(RhinoObject obj, Transform xform, bool deleteOriginal)
        {
            lock (objects)
            {
                if (obj == null || !objects.ContainsKey(obj.Id))
                {
                    return Guid.Empty;
                }
                obj.Geometry.Transform(xform);
                return obj.Id;
            }
        }
    }
}
