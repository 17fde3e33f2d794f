// Stand-in for Grasshopper (Rhino 8): the document, its plain solver and scheduled solutions, the
// canvas and the Instances that plug-ins read. A solution solves every expired object after its
// sources. Scheduled callbacks run on Rhino's UI thread after the current solution, then the
// document solves again. The host creates documents, adds objects, wires them and solves.
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// A Grasshopper definition: its objects and its solutions.
    /// </summary>
    public class GH_Document
    {
        private readonly object _solveLock = new object();
        private readonly List<IGH_DocumentObject> _objects = new List<IGH_DocumentObject>();
        private List<GH_ScheduleDelegate> _scheduled = new List<GH_ScheduleDelegate>();
        private bool _scheduleRunning;
        private bool _solving;
        private bool _again;

        /// <summary>
        /// A callback run before a scheduled solution.
        /// </summary>
        public delegate void GH_ScheduleDelegate(GH_Document doc);

        /// <summary>
        /// The top-level objects, as a copy.
        /// </summary>
        public IList<IGH_DocumentObject> Objects
        {
            get
            {
                lock (_objects)
                {
                    return _objects.ToList();
                }
            }
        }

        /// <summary>
        /// Adds an object, at the end or at an index.
        /// </summary>
        public bool AddObject(IGH_DocumentObject obj, bool update, int index = int.MaxValue)
        {
            lock (_objects)
            {
                _objects.Insert(Math.Clamp(index, 0, _objects.Count), obj);
            }
            if (obj is GH_DocumentObject documentObject)
            {
                documentObject.Document = this;
            }
            return true;
        }

        /// <summary>
        /// Removes an object and its wires.
        /// </summary>
        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            var parameters = obj is GH_Component component ? component.Params.Input.Concat(component.Params.Output) : new[] { obj }.OfType<IGH_Param>();
            foreach (var param in parameters.ToList())
            {
                foreach (var source in param.Sources.ToList())
                {
                    param.RemoveSource(source);
                }
                foreach (var recipient in param.Recipients.ToList())
                {
                    recipient.RemoveSource(param);
                }
            }
            lock (_objects)
            {
                return _objects.Remove(obj);
            }
        }

        /// <summary>
        /// Moves the objects of another document into this one.
        /// </summary>
        public bool MergeDocument(GH_Document document, bool updateDocument, bool selectNewObjects)
        {
            foreach (var obj in document.Objects)
            {
                document.RemoveObject(obj, false);
                AddObject(obj, false);
            }
            return true;
        }

        /// <summary>
        /// The object with an id, also among component parameters unless top-level only.
        /// </summary>
        public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
        {
            var objects = Objects.AsEnumerable();
            if (!topLevelOnly)
            {
                objects = objects.Concat(objects.OfType<GH_Component>().SelectMany(c => c.Params.Input.Concat(c.Params.Output)));
            }
            return objects.FirstOrDefault(o => o.InstanceGuid == id);
        }

        /// <summary>
        /// The top-level objects whose nickname is in the list, at most limit of them.
        /// </summary>
        public List<IGH_DocumentObject> FindObjects(List<string> nicknames, int limit)
        {
            return Objects.Where(o => nicknames.Contains(o.NickName)).Take(limit).ToList();
        }

        /// <summary>
        /// The selected top-level objects.
        /// </summary>
        public List<IGH_DocumentObject> SelectedObjects() => Objects.Where(o => o.Attributes.Selected).ToList();

        /// <summary>
        /// The top-level objects that are not selected.
        /// </summary>
        public List<IGH_DocumentObject> UnselectedObjects() => Objects.Where(o => !o.Attributes.Selected).ToList();

        /// <summary>
        /// Runs the callback after the current solution and the delay, then solves again. May be
        /// called from any thread.
        /// </summary>
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
        {
            lock (_scheduled)
            {
                _scheduled.Add(callback);
                if (_scheduleRunning)
                {
                    return;
                }
                _scheduleRunning = true;
            }
            Task.Delay(Math.Max(delay, 0)).ContinueWith(_ => RhinoApp.InvokeOnUiThread((Action)RunScheduled));
        }

        private void RunScheduled()
        {
            lock (_solveLock)
            {
                List<GH_ScheduleDelegate> callbacks;
                lock (_scheduled)
                {
                    callbacks = _scheduled;
                    _scheduled = new List<GH_ScheduleDelegate>();
                    _scheduleRunning = false;
                }
                foreach (var callback in callbacks)
                {
                    try
                    {
                        callback(this);
                    }
                    catch (Exception ex)
                    {
                        RhinoApp.WriteLine($"Scheduled solution callback failed: {ex.Message}");
                    }
                }
                NewSolution(false);
            }
        }

        /// <summary>
        /// Solves every expired object after its sources; with expireAllObjects, every object.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            lock (_solveLock)
            {
                if (expireAllObjects)
                {
                    foreach (var obj in Objects)
                    {
                        obj.ExpireSolution(false);
                    }
                }
                if (_solving)
                {
                    _again = true;
                    return;
                }
                _solving = true;
                try
                {
                    do
                    {
                        _again = false;
                        foreach (var obj in Objects.OfType<GH_ActiveObject>())
                        {
                            Solve(obj);
                        }
                    }
                    while (_again);
                }
                finally
                {
                    _solving = false;
                }
            }
        }

        /// <summary>
        /// Solves now, or once more after the solution or callbacks this thread is running.
        /// </summary>
        internal void RequestSolution()
        {
            if (Monitor.IsEntered(_solveLock))
            {
                _again = true;
                return;
            }
            NewSolution(false);
        }

        private static void Solve(GH_ActiveObject obj)
        {
            if (!obj.Expired || obj.Computing)
            {
                return;
            }
            obj.Computing = true;
            try
            {
                foreach (var source in obj.Upstream.OfType<GH_Param>().ToList())
                {
                    Solve((GH_ActiveObject)source.Owner ?? source);
                }
                obj.Expired = false;
                obj.ComputeData();
            }
            finally
            {
                obj.Computing = false;
            }
        }
    }
}

namespace Grasshopper.GUI.Canvas
{
    /// <summary>
    /// The canvas that shows a document.
    /// </summary>
    public class GH_Canvas
    {
        /// <summary>The document on the canvas.</summary>
        public GH_Document Document { get; set; }

        /// <summary>The interaction under way; none without a mouse on the canvas.</summary>
        public object ActiveInteraction => null;
    }
}

namespace Grasshopper
{
    /// <summary>
    /// The running Grasshopper's canvas and document.
    /// </summary>
    public static class Instances
    {
        /// <summary>The canvas.</summary>
        public static GH_Canvas ActiveCanvas { get; } = new GH_Canvas();

        /// <summary>The document on the canvas.</summary>
        public static GH_Document ActiveDocument => ActiveCanvas.Document;
    }
}
