using System.Runtime.ExceptionServices;
using Grasshopper.Kernel;
using Rhino;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CollabFab.Tests
{
    /// <summary>
    /// The host's part in a test: a stand-in Grasshopper document on the active canvas, where
    /// objects are placed, given values, wired and solved as a user does, on Rhino's UI thread
    /// like the document's scheduled solutions.
    /// </summary>
    internal sealed class Canvas
    {
        public Canvas()
        {
            Grasshopper.Instances.ActiveCanvas.Document = Doc;
        }

        public GH_Document Doc { get; } = new GH_Document();

        public T Place<T>() where T : IGH_DocumentObject, new()
        {
            var obj = new T();
            Ui(() => Doc.AddObject(obj, false));
            return obj;
        }

        public void Solve() => Ui(() => Doc.NewSolution(false));

        public static void Expire(IGH_DocumentObject obj) => Ui(() => obj.ExpireSolution(true));

        /// <summary>
        /// Runs the work on Rhino's UI thread and waits for it.
        /// </summary>
        public static T Ui<T>(Func<T> work)
        {
            T result = default;
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            RhinoApp.InvokeOnUiThread((Action)(() =>
            {
                try
                {
                    result = work();
                }
                catch (Exception ex)
                {
                    error = ExceptionDispatchInfo.Capture(ex);
                }
                done.Set();
            }));
            done.Wait();
            error?.Throw();
            return result;
        }

        public static void Ui(Action work) => Ui(() =>
        {
            work();
            return true;
        });

        /// <summary>
        /// Gives an input values as a user does, which expires it for the next solution.
        /// </summary>
        public static void Set(GH_Component component, int input, params object[] values) => Ui(() =>
        {
            ((GH_Param)component.Params.Input[input]).SetPersistentData(values);
            component.ExpireSolution(false);
        });

        public static void Wire(IGH_Param source, GH_Component target, int input) => Ui(() => target.Params.Input[input].AddSource(source));

        public static void Wire(GH_Component source, int output, GH_Component target, int input) =>
            Wire(source.Params.Output[output], target, input);

        public static List<object> Out(GH_Component component, int output) =>
            Ui(() => component.Params.Output[output].VolatileData.AllData(true).ToList());

        public static T One<T>(GH_Component component, int output) => (T)Out(component, output).Single();

        public static IList<string> Errors(GH_Component component) => component.RuntimeMessages(GH_RuntimeMessageLevel.Error);

        /// <summary>
        /// Waits until the condition holds, as a user waits for the canvas to settle.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 8000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
