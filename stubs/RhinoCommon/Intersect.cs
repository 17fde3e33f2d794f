// Stand-in for RhinoCommon (Rhino 8): Rhino.Geometry.Intersect.Intersection, only LineBox
// (infinite line against an oriented box, slab method in the box plane's coordinates).

namespace Rhino.Geometry.Intersect
{
    /// <summary>Intersections between geometry.</summary>
    public static class Intersection
    {
        /// <summary>Intersects an infinite line with a box; lineParameters are the normalized line parameters where it enters (T0) and leaves (T1).</summary>
        public static bool LineBox(Line line, Box box, double tolerance, out Interval lineParameters)
        {
            lineParameters = new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
            box.Plane.RemapToPlaneSpace(line.From, out var from);
            box.Plane.RemapToPlaneSpace(line.To, out var to);
            if (!((to - from).Length > RhinoMath.ZeroTolerance))
            {
                return false;
            }
            double[] start = { from.X, from.Y, from.Z };
            double[] delta = { to.X - from.X, to.Y - from.Y, to.Z - from.Z };
            Interval[] slabs = { box.X, box.Y, box.Z };

            double enter = double.NegativeInfinity, leave = double.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                var min = slabs[i].Min - tolerance;
                var max = slabs[i].Max + tolerance;
                if (Math.Abs(delta[i]) <= RhinoMath.ZeroTolerance)
                {
                    if (start[i] < min || start[i] > max)
                    {
                        return false;
                    }
                    continue;
                }
                var t0 = (min - start[i]) / delta[i];
                var t1 = (max - start[i]) / delta[i];
                enter = Math.Max(enter, Math.Min(t0, t1));
                leave = Math.Min(leave, Math.Max(t0, t1));
            }
            if (enter > leave)
            {
                return false;
            }
            lineParameters = new Interval(enter, leave);
            return true;
        }
    }
}
