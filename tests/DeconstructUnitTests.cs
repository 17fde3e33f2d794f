/*
 * Tests DeconstructUnit, whose outputs are built at run time from field descriptors on input 1,
 * each written as "Name;Type;IsList". UnitIntoDeconstruct wires a maker's unit into input 0. The
 * descriptors come either from a GH_ValueList, which the component fills with one item per Unit
 * property, or straight as strings. The tests wait with Until because the rebuilt outputs are not
 * in place when the solve call returns. An output whose field stays keeps its object identity, and
 * one whose field is dropped is removed.
 */
using System.Drawing;
using CollabFabGH;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Rhino.Geometry;
using Xunit;
using static CollabFab.Tests.Canvas;

namespace CollabFab.Tests
{
    public class DeconstructUnitTests
    {
        private static (Canvas Canvas, Unit Unit, DeconstructUnit Component) UnitIntoDeconstruct()
        {
            var canvas = new Canvas();
            var maker = canvas.Place<NewUnitFromPlane>();
            Set(maker, 0, "Ann");
            Set(maker, 1, Color.Red);
            Set(maker, 2, 4.0, 2.0, 6.0);
            Set(maker, 3, Plane.WorldXY);
            var deconstruct = canvas.Place<DeconstructUnit>();
            Wire(maker, 0, deconstruct, 0);
            canvas.Solve();
            return (canvas, One<Unit>(maker, 0), deconstruct);
        }

        /// <summary>
        /// Outputs are looked up by name because rebuilds can change their positions.
        /// </summary>
        private static IGH_Param Output(GH_Component component, string name) => component.Params.Output.Single(o => o.Name == name);

        [Fact]
        public void ValueListIsFilledAndItsFieldBecomesAnOutput()
        {
            var (canvas, unit, deconstruct) = UnitIntoDeconstruct();
            var list = canvas.Place<GH_ValueList>();
            Wire(list, deconstruct, 1);
            canvas.Solve();

            // Wiring a value list makes the component fill it. The list's default selection is the
            // first field, so exactly one output, Guid, appears.
            Assert.True(Until(() => deconstruct.Params.Output.Count == 1 && Out(deconstruct, 0).Count == 1));
            Assert.Equal(typeof(Unit).GetProperties().Length, list.ListItems.Count);
            // Each item is the field's name, its type name and whether it is a list. Tags shows
            // the generic type name List`1 with the list flag true.
            Assert.Equal("Guid;Guid;False", list.ListItems[0].Value);
            Assert.Contains(list.ListItems, item => item.Value.Equals("Plane;Geometry;False"));
            Assert.Contains(list.ListItems, item => item.Value.Equals("Tags;List`1;True"));
            Assert.Equal("Guid", deconstruct.Params.Output[0].Name);
            Assert.Equal(unit.Guid, One<Guid>(deconstruct, 0));

            // Wired again, a list that already holds the fields is left as the user set it.
            Ui(() =>
            {
                list.SelectItem(2);
                deconstruct.Params.Input[1].RemoveSource(list);
                deconstruct.Params.Input[1].AddSource(list);
            });
            // A fixed sleep is used here because the expected result is that nothing changes.
            Thread.Sleep(200);
            Assert.True(list.ListItems[2].Selected);
        }

        [Fact]
        public void FieldsRebuildOutputsOnceThenWriteValues()
        {
            var (canvas, unit, deconstruct) = UnitIntoDeconstruct();
            Set(deconstruct, 1, "Designer;String;False", "Dimensions;IEnumerable`1;True", "Plane;Geometry;False");
            Expire(deconstruct);

            // Three descriptors produce three outputs in the given order. An item field gets item
            // access and a list field gets list access.
            Assert.True(Until(() => deconstruct.Params.Output.Count == 3 && Out(deconstruct, 2).Count == 1));
            Assert.Equal(["Designer", "Dimensions", "Plane"], deconstruct.Params.Output.Select(o => o.NickName));
            Assert.Equal([GH_ParamAccess.item, GH_ParamAccess.list, GH_ParamAccess.item], deconstruct.Params.Output.Select(o => o.Access));
            Assert.Equal("Ann", One<string>(deconstruct, 0));
            Assert.Equal([4, 2, 6], Out(deconstruct, 1).Cast<double>());
            Assert.Equal(Plane.WorldXY, One<Plane>(deconstruct, 2));

            var designerOutput = Output(deconstruct, "Designer");
            // The unit is changed in place and re-solved. The Designer output keeps its identity
            // and only its value is rewritten.
            unit.Designer = "Bo";
            Expire(deconstruct);
            Assert.Same(designerOutput, Output(deconstruct, "Designer"));
            Assert.Equal("Bo", One<string>(deconstruct, 0));

            // The type "Tree" gives Dimensions tree access with one path for each of its three
            // values. Plane is dropped, so its output is removed while Designer's output stays the
            // same object.
            Set(deconstruct, 1, "Designer;String;False", "Dimensions;Tree;False");
            Expire(deconstruct);

            Assert.True(Until(() => deconstruct.Params.Output.Count == 2 && Out(deconstruct, 1).Count == 3));
            Assert.Same(designerOutput, deconstruct.Params.Output[0]);
            Assert.DoesNotContain(deconstruct.Params.Output, o => o.Name == "Plane");
            Assert.Equal(GH_ParamAccess.tree, deconstruct.Params.Output[1].Access);
            Assert.Equal(3, deconstruct.Params.Output[1].VolatileData.PathCount);
        }

        [Fact]
        public void NothingHappensWithoutAWiredUnit()
        {
            var canvas = new Canvas();
            var deconstruct = canvas.Place<DeconstructUnit>();
            // The unit is given as persistent data rather than through a wire.
            Set(deconstruct, 0, new Unit("Ann", [1, 1, 1], Plane.WorldXY, Color.Red));
            Set(deconstruct, 1, "Designer;String;False");
            canvas.Solve();
            // The second solve after the wait gives any deferred rebuild time to show. The output
            // list must still be empty.
            Thread.Sleep(200);
            canvas.Solve();

            Assert.Empty(deconstruct.Params.Output);
        }
    }
}
