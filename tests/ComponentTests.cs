/*
 * Checks the Grasshopper components and model helpers that need no server. Each test places
 * components on a fresh Canvas, sets inputs as a user would, solves, and reads outputs through the
 * Canvas helpers. UnitOnCanvas supplies a NewUnitFromPlane with a fixed designer, a translucent
 * color, dimensions and a raised plane, and the deconstruct tests reuse it. Other tests cover pose
 * length checks, environment units, coordinate conversion, enum listing, plugin info and Euler
 * angle conventions.
 */
using System.Drawing;
using CollabFabGH;
using CollabFabGH.EnumComponents;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using static CollabFab.Tests.Canvas;

namespace CollabFab.Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// The origin is (1, 2, 3), with X along world Y and Y along -X: a quarter turn about Z.
        /// The Euler test uses the same axes at the origin.
        /// </summary>
        private static readonly Plane Raised = new Plane(new Point3d(1, 2, 3), Vector3d.YAxis, -Vector3d.XAxis);

        private static (Canvas Canvas, NewUnitFromPlane Maker) UnitOnCanvas()
        {
            var canvas = new Canvas();
            var maker = canvas.Place<NewUnitFromPlane>();
            Set(maker, 0, "Ann");
            // An alpha of 200 lets DeconstructToBox show that it replaces the unit's alpha.
            Set(maker, 1, Color.FromArgb(200, 10, 20, 30));
            Set(maker, 2, 4.0, 2.0, 6.0);
            Set(maker, 3, Raised);
            return (canvas, maker);
        }

        [Fact]
        public void NewUnitFromPlaneMakesAUnitOnlyWithAPlane()
        {
            var (canvas, maker) = UnitOnCanvas();
            canvas.Solve();

            var unit = One<Unit>(maker, 0);
            Assert.Equal("Ann", unit.Designer);
            Assert.Equal(Color.FromArgb(200, 10, 20, 30), unit.Color);
            Assert.Equal([4, 2, 6], unit.Dimensions);
            Assert.Equal(Raised.Origin, unit.Plane.Value.Origin);

            // Set with no values clears the plane input, and the unit output must then be empty.
            Set(maker, 3);
            Expire(maker);
            Assert.Empty(Out(maker, 0));
        }

        [Fact]
        public void NewUnitFromPoseReportsAShortPose()
        {
            var canvas = new Canvas();
            var maker = canvas.Place<NewUnitFromPose>();
            Set(maker, 0, "Ann");
            Set(maker, 1, Color.Red);
            Set(maker, 2, 1.0, 1.0, 1.0);
            // A pose is three position numbers followed by four quaternion numbers.
            Set(maker, 3, 5.0, 6.0, 7.0, 1.0, 0.0, 0.0, 0.0);
            canvas.Solve();

            Assert.Equal([5, 6, 7, 1, 0, 0, 0], One<Unit>(maker, 0).Pose);

            // A three-number pose gives no unit and exactly one error.
            Set(maker, 3, 5.0, 6.0, 7.0);
            Expire(maker);
            Assert.Empty(Out(maker, 0));
            Assert.Single(Errors(maker));
        }

        [Fact]
        public void EnvUnitsFromPlaneMakesATanBaseUnitWithItsBox()
        {
            var canvas = new Canvas();
            var env = canvas.Place<EnvUnitsFromPlane>();
            Set(env, 0, "Site");
            // The color input is left unset, yet the unit comes out tan.
            Set(env, 2, 10.0, 20.0, 2.0);
            Set(env, 3, Raised);
            canvas.Solve();

            var unit = One<Unit>(env, 0);
            var box = One<Box>(env, 1);
            Assert.Equal(InstanceType.BaseUnit, unit.InstanceType);
            Assert.Equal(Color.Tan, unit.Color);
            Assert.Equal(Raised.Origin, box.Center);
            // The box's Y extent is the second dimension, 20.
            Assert.Equal(20, box.Y.Length);
        }

        [Fact]
        public void CoordinateConvertorConvertsBothWaysAtOnce()
        {
            var canvas = new Canvas();
            var convertor = canvas.Place<CoordinateConvertor>();
            // The pose numbers are cast to objects so Set passes seven separate items instead of
            // one array.
            Set(convertor, 0, Unit.PlaneToPose(Raised).Cast<object>().ToArray());
            Set(convertor, 1, Plane.WorldXY);
            canvas.Solve();

            Assert.Equal(Raised.XAxis.X, One<Plane>(convertor, 0).XAxis.X, 9);
            // World XY converts to the identity pose. Its quaternion reads 1, 0, 0, 0, so the
            // scalar part comes first.
            Assert.Equal([0, 0, 0, 1, 0, 0, 0], Out(convertor, 1).Cast<double>());

            // Clearing only the pose input empties both outputs, so the plane input alone yields
            // no pose.
            Set(convertor, 0);
            Expire(convertor);
            Assert.Empty(Out(convertor, 0));
            Assert.Empty(Out(convertor, 1));
        }

        [Fact]
        public void DeconstructComponentsReadTheUnit()
        {
            var (canvas, maker) = UnitOnCanvas();
            var preview = canvas.Place<DeconstructForPreview>();
            var names = canvas.Place<DeconstructNames>();
            var state = canvas.Place<DeconstructState>();
            var times = canvas.Place<DeconstructTimeStamps>();
            var fabricability = canvas.Place<DeconstructFabricability>();
            foreach (var component in new GH_Component[] { preview, names, state, times, fabricability })
            {
                Wire(maker, 0, component, 0);
            }
            canvas.Solve();
            // Before the instance type changes, output 1 reads -1.
            Assert.Equal(-1, One<double>(fabricability, 1));
            var unit = One<Unit>(maker, 0);
            // The same Unit object is changed in place. Re-solving only DeconstructFabricability
            // then reads the new instance type, and output 1 becomes 2.
            unit.InstanceType = InstanceType.Production;
            Expire(fabricability);

            Assert.Equal(unit.Guid.ToString(), One<string>(preview, 0));
            // DeconstructForPreview gives dimensions on output 4, the pose on output 6 and a false
            // flag on output 8.
            Assert.Equal([4, 2, 6], Out(preview, 4).Cast<double>());
            Assert.Equal(unit.Pose, Out(preview, 6).Cast<double>());
            Assert.False(One<bool>(preview, 8));
            Assert.Equal("Ann", One<string>(names, 1));
            Assert.Equal("Unset", One<string>(state, 0));
            Assert.Equal(0, One<double>(state, 2));
            // An unset creation time comes out as the DateTime of DateTimeOffset.MinValue. Output
            // 5 is empty rather than holding a default value.
            Assert.Equal(DateTimeOffset.MinValue.DateTime, One<DateTime>(times, 2));
            Assert.Empty(Out(times, 5));
            Assert.Equal(-1, One<double>(fabricability, 0));
            Assert.Equal(2, One<double>(fabricability, 1));
        }

        [Fact]
        public void DeconstructToBoxClampsTransparencyIntoTheAlpha()
        {
            var (canvas, maker) = UnitOnCanvas();
            var box = canvas.Place<DeconstructToBox>();
            Wire(maker, 0, box, 0);
            canvas.Solve();

            // With no transparency given, the alpha is 255 even though the unit's color has 200.
            Assert.Equal(Color.FromArgb(255, 10, 20, 30), One<Color>(box, 1));
            Assert.Equal(6, One<Box>(box, 0).Z.Length);
            Assert.Equal(One<Unit>(maker, 0).Guid.ToString(), One<string>(box, 2));

            // Input 1 is clamped into 0 to 255 before becoming the alpha: -5 becomes 0 and 300
            // becomes 255.
            Set(box, 1, -5);
            Expire(box);
            Assert.Equal(0, One<Color>(box, 1).A);
            Set(box, 1, 300);
            Expire(box);
            Assert.Equal(255, One<Color>(box, 1).A);
        }

        [Fact]
        public void EnumComponentsListNamesWithTheirNumbers()
        {
            var canvas = new Canvas();
            var enums = new GH_Component[]
            {
                canvas.Place<CurrencyEnum>(), canvas.Place<InstanceTypeEnum>(), canvas.Place<MessageTypeEnum>(),
                canvas.Place<PriorityEnum>(), canvas.Place<ReachabilityEnum>(), canvas.Place<StatusEnum>(),
            };
            canvas.Solve();

            var types = new[] { typeof(Currency), typeof(InstanceType), typeof(MessageType), typeof(Priority), typeof(Reachability), typeof(Status) };
            // Names on output 0 and numbers on output 1 are paired by position. Each name is
            // parsed back to its enum member, and its number must equal that member's value.
            for (int i = 0; i < enums.Length; i++)
            {
                var pairs = Out(enums[i], 0).Zip(Out(enums[i], 1), (name, value) => (Enum.Parse(types[i], (string)name), (int)value));
                Assert.All(pairs, pair => Assert.Equal(Convert.ToInt32(pair.Item1), pair.Item2));
                Assert.Equal(Enum.GetValues(types[i]).Length, Out(enums[i], 1).Count);
            }
            // Gripper's number is found through the index of its name.
            Assert.Equal(12, Out(enums[2], 1)[Out(enums[2], 0).IndexOf("Gripper")]);
        }

        [Fact]
        public void PluginInfoIsWhatTheHostReadsOnLoad()
        {
            var info = new CollabFabGHInfo();

            Assert.Equal("CollabFabGH", info.Name);
            // These fixed values identify the plugin to the host.
            Assert.Equal(new Guid("15cbd8f2-1faf-4d6e-9667-5569f364feee"), info.Id);
            Assert.Equal("1.0.0.0", info.AssemblyVersion);
        }

        [Fact]
        public void EulerAnglesFollowEachConvention()
        {
            var quarterTurn = new Plane(Point3d.Origin, Vector3d.YAxis, -Vector3d.XAxis);
            var pitchedUp = new Plane(Point3d.Origin, -Vector3d.ZAxis, Vector3d.YAxis);

            // Both results are rounded to 9 places so floating-point error does not break the
            // comparison with whole degrees. PlaneToEuler gives a quarter turn about Z as its
            // first angle and a pitch about Y as its middle one.
            Assert.Equal([90, 0, 0], Utilities.PlaneToEuler(quarterTurn).Select(a => Math.Round(a, 9)));
            Assert.Equal([0, 90, 0], Utilities.PlaneToEuler(pitchedUp).Select(a => Math.Round(a, 9)));
            // PoseToEuler gives the same quarter turn about Z as its last angle, so the two
            // helpers order their angles differently.
            Assert.Equal([0, 0, 90], Utilities.PoseToEuler(Unit.PlaneToPose(quarterTurn).Skip(3)).Select(a => Math.Round(a, 9)));
            // The unnormalized quaternion (2, 0, 0, 2) gives the same 90 degrees as its unit form.
            Assert.Equal([0, 0, 90], Utilities.PoseToEuler([2, 0, 0, 2]).Select(a => Math.Round(a, 9)));
            // A quarter turn about X, then a quarter pitch: gimbal lock keeps the turn about X.
            Assert.Equal([90, 90, 0], Utilities.PoseToEuler([1, 1, 1, 1]).Select(a => Math.Round(a, 9)));
        }
    }
}
