// The start: does Grasshopper's part and no more. Loads the CollabFabGH plug-in assembly as
// Grasshopper does (its GH_AssemblyInfo, then one instance of every GH_Component in it), then
// solves one small definition in the Grasshopper stand-in against the servers at the components'
// default URLs (start them with `dotnet run --project stubs/Servers`).
using System.Drawing;
using System.Reflection;
using CollabFabRH;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

namespace CollabFabExample
{
    /// <summary>
    /// Loads the plug-in and solves a definition.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Holds the loaded CollabFabGH assembly. Place resolves component types from it, so it has
        /// to be set before Place is first called.
        /// </summary>
        private static Assembly plugin;

        /// <summary>
        /// Entry point.
        /// </summary>
        public static void Main()
        {
            plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "CollabFabGH.dll"));
            // Single throws unless exactly one type in the assembly derives from GH_AssemblyInfo.
            var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => t.IsSubclassOf(typeof(GH_AssemblyInfo))));
            Console.WriteLine($"Loaded {info.Name} {info.AssemblyVersion} ({info.Id})");
            // Abstract types are skipped because Activator cannot create them. Creating each
            // component runs its constructor, which registers its inputs and outputs before they
            // are listed.
            foreach (var type in plugin.GetTypes().Where(t => t.IsSubclassOf(typeof(GH_Component)) && !t.IsAbstract))
            {
                var component = (GH_Component)Activator.CreateInstance(type);
                Console.WriteLine($"  {component.Category}/{component.SubCategory}: {component.Name} ({component.NickName})");
            }

            // Rhino loads the CollabFabRH plug-in before any definition runs.
            _ = new CollabFabTransformer();

            var doc = new GH_Document();
            // Putting the document on the canvas makes Instances.ActiveDocument return it.
            Grasshopper.Instances.ActiveCanvas.Document = doc;

            var unit = Place(doc, "NewUnitFromPlane");
            Set(unit.Params.Input[0], "Alice");
            Set(unit.Params.Input[1], Color.SteelBlue);
            // The three numbers become three items of one input, held in its persistent data.
            Set(unit.Params.Input[2], 200.0, 100.0, 50.0);
            Set(unit.Params.Input[3], new Plane(new Point3d(0, 0, 25), Vector3d.XAxis, Vector3d.YAxis));
            var box = Place(doc, "DeconstructToBox");
            box.Params.Input[0].AddSource(unit.Params.Output[0]);
            // Only expired objects are solved, each after its sources, so DeconstructToBox reads
            // the unit's fresh output.
            doc.NewSolution(false);
            PrintBoxes("NewUnitFromPlane -> DeconstructToBox", box);

            // From here on the Connector's messages schedule solutions on Rhino's UI thread, so the
            // definition is built, read and changed there too, as Grasshopper does.
            GH_Component connector = null, assembly = null, sharedBoxes = null;
            OnUi(() =>
            {
                connector = Place(doc, "WebSocketClientGH");
                Set(connector.Params.Input[1], true);
                var submit = Place(doc, "SubmitUnit");
                submit.Params.Input[0].AddSource(connector.Params.Output[0]);
                Set(submit.Params.Input[1], true);
                submit.Params.Input[2].AddSource(unit.Params.Output[0]);
                assembly = Place(doc, "Assembly");
                assembly.Params.Input[0].AddSource(connector.Params.Output[0]);
                sharedBoxes = Place(doc, "DeconstructToBox");
                sharedBoxes.Params.Input[0].AddSource(assembly.Params.Output[0]);
                doc.NewSolution(false);
            });

            bool empty = true;
            // Polls up to 50 times at 100 ms, about five seconds in all, stopping as soon as the
            // shared boxes output holds data. If nothing arrives, the results are printed anyway.
            for (int i = 0; i < 50 && empty; i++)
            {
                Thread.Sleep(100);
                // The output is read on the UI thread so the read never overlaps a solution
                // running there.
                OnUi(() => empty = sharedBoxes.Params.Output[0].VolatileData.IsEmpty);
            }
            OnUi(() =>
            {
                Console.WriteLine($"Assembly: {assembly.Params.Output[0].VolatileData.DataCount} unit(s) on the server");
                PrintBoxes("Assembly -> DeconstructToBox", sharedBoxes);
                // Turns the connector's second input back to false, then expires the connector so
                // it solves with that value.
                Set(connector.Params.Input[1], false);
                connector.ExpireSolution(true);
            });
        }

        /// <summary>
        /// Blocks the calling thread until the work has run on Rhino's UI thread. Because done is
        /// set in finally, Wait returns even when the work throws.
        /// </summary>
        private static void OnUi(Action work)
        {
            using var done = new ManualResetEventSlim();
            RhinoApp.InvokeOnUiThread((Action)(() =>
            {
                try
                {
                    work();
                }
                finally
                {
                    done.Set();
                }
            }));
            done.Wait();
        }

        private static GH_Component Place(GH_Document doc, string typeName)
        {
            // If no type named "CollabFabGH." plus the name exists, GetType returns null and
            // CreateInstance throws.
            var component = (GH_Component)Activator.CreateInstance(plugin.GetType("CollabFabGH." + typeName));
            // With no index given, AddObject puts the component at the end of the document's
            // objects.
            doc.AddObject(component, false);
            return component;
        }

        /// <summary>
        /// The input must be a GH_Param, or the cast throws. The values replace its persistent
        /// data, and expiring the input makes the next solution read them.
        /// </summary>
        private static void Set(IGH_Param input, params object[] values)
        {
            ((GH_Param)input).SetPersistentData(values);
            input.ExpireSolution(false);
        }

        private static void PrintBoxes(string title, GH_Component deconstructToBox)
        {
            Console.WriteLine(title + ":");
            // Outputs 0, 1 and 2 are read as boxes, colours and ids, with nulls skipped. Each list
            // is flattened branch by branch, and the colour and id lists must be at least as long
            // as the box list.
            var boxes = deconstructToBox.Params.Output[0].VolatileData.AllData(true).Cast<Box>().ToList();
            var colors = deconstructToBox.Params.Output[1].VolatileData.AllData(true).Cast<Color>().ToList();
            var guids = deconstructToBox.Params.Output[2].VolatileData.AllData(true).ToList();
            for (int i = 0; i < boxes.Count; i++)
            {
                var b = boxes[i];
                Console.WriteLine($"  box {guids[i]} at {Format(b.Center)}, size {b.X.Length} x {b.Y.Length} x {b.Z.Length}, colour ARGB({colors[i].A}, {colors[i].R}, {colors[i].G}, {colors[i].B})");
            }
            // Warnings are printed before errors.
            foreach (var message in deconstructToBox.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Concat(deconstructToBox.RuntimeMessages(GH_RuntimeMessageLevel.Error)))
            {
                Console.WriteLine("  " + message);
            }
        }

        /// <summary>
        /// Prints up to three decimals and drops trailing zeros, so 25.0 prints as "25" and 12.3456
        /// as "12.346".
        /// </summary>
        private static string Format(Point3d p) => $"({p.X:0.###}, {p.Y:0.###}, {p.Z:0.###})";
    }
}
