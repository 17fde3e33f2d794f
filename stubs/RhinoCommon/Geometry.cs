// Stand-in for RhinoCommon (Rhino 8): RhinoMath and the Rhino.Geometry value types
// (Point3d, Vector3d, Interval, Line, Plane, Transform, Quaternion, Box) and GeometryBase,
// with real math.

using Rhino.Runtime;

namespace Rhino
{
    /// <summary>Numeric constants used across RhinoCommon.</summary>
    public static class RhinoMath
    {
        /// <summary>The value Rhino uses for unset doubles.</summary>
        public const double UnsetValue = -1.23432101234321e+308;

        /// <summary>Tolerance below which a number is treated as zero.</summary>
        public const double ZeroTolerance = 1.0e-12;
    }
}

namespace Rhino.Geometry
{
    /// <summary>A point in 3D space.</summary>
    public struct Point3d
    {
        /// <summary>Creates a point from its coordinates.</summary>
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>The X coordinate.</summary>
        public double X { get; set; }

        /// <summary>The Y coordinate.</summary>
        public double Y { get; set; }

        /// <summary>The Z coordinate.</summary>
        public double Z { get; set; }

        /// <summary>The point (0, 0, 0).</summary>
        public static Point3d Origin => new Point3d(0, 0, 0);

        /// <summary>A point with all coordinates unset.</summary>
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        /// <summary>The distance from this point to another.</summary>
        public double DistanceTo(Point3d other)
        {
            return (other - this).Length;
        }

        /// <summary>Moves a point by a vector.</summary>
        public static Point3d operator +(Point3d p, Vector3d v)
        {
            return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        }

        /// <summary>Moves a point by the opposite of a vector.</summary>
        public static Point3d operator -(Point3d p, Vector3d v)
        {
            return new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        }

        /// <summary>The vector from b to a.</summary>
        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>Adds two points coordinate by coordinate.</summary>
        public static Point3d operator +(Point3d a, Point3d b)
        {
            return new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>Scales a point's coordinates.</summary>
        public static Point3d operator *(Point3d p, double t)
        {
            return new Point3d(p.X * t, p.Y * t, p.Z * t);
        }

        /// <summary>Scales a point's coordinates.</summary>
        public static Point3d operator *(double t, Point3d p)
        {
            return p * t;
        }
    }

    /// <summary>A vector in 3D space.</summary>
    public struct Vector3d
    {
        /// <summary>Creates a vector from its components.</summary>
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>The X component.</summary>
        public double X { get; set; }

        /// <summary>The Y component.</summary>
        public double Y { get; set; }

        /// <summary>The Z component.</summary>
        public double Z { get; set; }

        /// <summary>The vector (1, 0, 0).</summary>
        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        /// <summary>The vector (0, 1, 0).</summary>
        public static Vector3d YAxis => new Vector3d(0, 1, 0);

        /// <summary>The vector (0, 0, 1).</summary>
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        /// <summary>The length of the vector.</summary>
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Scales the vector to length 1; false (unchanged) when it is too short.</summary>
        public bool Unitize()
        {
            var length = Length;
            if (!(length > RhinoMath.ZeroTolerance))
            {
                return false;
            }
            X /= length;
            Y /= length;
            Z /= length;
            return true;
        }

        /// <summary>The cross product a x b.</summary>
        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>Adds two vectors.</summary>
        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>Subtracts two vectors.</summary>
        public static Vector3d operator -(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>Reverses a vector.</summary>
        public static Vector3d operator -(Vector3d v)
        {
            return new Vector3d(-v.X, -v.Y, -v.Z);
        }

        /// <summary>Scales a vector.</summary>
        public static Vector3d operator *(Vector3d v, double t)
        {
            return new Vector3d(v.X * t, v.Y * t, v.Z * t);
        }

        /// <summary>Scales a vector.</summary>
        public static Vector3d operator *(double t, Vector3d v)
        {
            return v * t;
        }

        /// <summary>The dot product of two vectors.</summary>
        public static double operator *(Vector3d a, Vector3d b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
    }

    /// <summary>A range of numbers from T0 to T1.</summary>
    public struct Interval
    {
        /// <summary>Creates an interval from its two ends.</summary>
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        /// <summary>The start of the interval.</summary>
        public double T0 { get; set; }

        /// <summary>The end of the interval.</summary>
        public double T1 { get; set; }

        /// <summary>The smaller end.</summary>
        public double Min => Math.Min(T0, T1);

        /// <summary>The larger end.</summary>
        public double Max => Math.Max(T0, T1);

        /// <summary>T1 - T0 (negative for a decreasing interval).</summary>
        public double Length => T1 - T0;
    }

    /// <summary>A line segment from one point to another.</summary>
    public struct Line
    {
        /// <summary>Creates a line between two points.</summary>
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        /// <summary>The start point.</summary>
        public Point3d From { get; set; }

        /// <summary>The end point.</summary>
        public Point3d To { get; set; }

        /// <summary>The vector To - From.</summary>
        public Vector3d Direction => To - From;

        /// <summary>The point at normalized parameter t (0 = From, 1 = To; extrapolates outside).</summary>
        public Point3d PointAt(double t)
        {
            return From + Direction * t;
        }
    }

    /// <summary>An oriented frame: an origin and three orthonormal axes.</summary>
    public struct Plane
    {
        /// <summary>Copies another plane.</summary>
        public Plane(Plane other)
        {
            Origin = other.Origin;
            XAxis = other.XAxis;
            YAxis = other.YAxis;
            ZAxis = other.ZAxis;
        }

        /// <summary>Creates a plane from an origin and two in-plane directions (X wins, Y is made orthogonal).</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            xDirection.Unitize();
            var y = yDirection - xDirection * (yDirection * xDirection);
            y.Unitize();
            Origin = origin;
            XAxis = xDirection;
            YAxis = y;
            ZAxis = Vector3d.CrossProduct(xDirection, y);
        }

        /// <summary>The origin of the plane.</summary>
        public Point3d Origin { get; set; }

        /// <summary>The X axis of the plane.</summary>
        public Vector3d XAxis { get; set; }

        /// <summary>The Y axis of the plane.</summary>
        public Vector3d YAxis { get; set; }

        /// <summary>The Z axis (normal) of the plane.</summary>
        public Vector3d ZAxis { get; set; }

        /// <summary>The world XY plane.</summary>
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        /// <summary>A plane with every value unset.</summary>
        public static Plane Unset
        {
            get
            {
                var unset = new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
                return new Plane { Origin = Point3d.Unset, XAxis = unset, YAxis = unset, ZAxis = unset };
            }
        }

        /// <summary>Origin + u * XAxis + v * YAxis.</summary>
        public Point3d PointAt(double u, double v)
        {
            return Origin + XAxis * u + YAxis * v;
        }

        /// <summary>Origin + u * XAxis + v * YAxis + w * ZAxis.</summary>
        public Point3d PointAt(double u, double v, double w)
        {
            return Origin + XAxis * u + YAxis * v + ZAxis * w;
        }

        /// <summary>Transforms the origin as a point and the axes as vectors, then re-orthonormalizes.</summary>
        public bool Transform(Transform xform)
        {
            var x = xform.ApplyToVector(XAxis);
            var y = xform.ApplyToVector(YAxis);
            var origin = xform.ApplyToPoint(Origin);
            if (!x.Unitize() || !y.Unitize())
            {
                return false;
            }
            this = new Plane(origin, x, y);
            return true;
        }

        /// <summary>Gets the coordinates of a point in this plane's frame.</summary>
        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            var v = ptSample - Origin;
            ptPlane = new Point3d(v * XAxis, v * YAxis, v * ZAxis);
            return true;
        }
    }

    /// <summary>A 4x4 matrix acting on column vectors (a point p maps to M * p).</summary>
    public struct Transform
    {
        /// <summary>Row 0, column 0.</summary>
        public double M00 { get; set; }

        /// <summary>Row 0, column 1.</summary>
        public double M01 { get; set; }

        /// <summary>Row 0, column 2.</summary>
        public double M02 { get; set; }

        /// <summary>Row 0, column 3.</summary>
        public double M03 { get; set; }

        /// <summary>Row 1, column 0.</summary>
        public double M10 { get; set; }

        /// <summary>Row 1, column 1.</summary>
        public double M11 { get; set; }

        /// <summary>Row 1, column 2.</summary>
        public double M12 { get; set; }

        /// <summary>Row 1, column 3.</summary>
        public double M13 { get; set; }

        /// <summary>Row 2, column 0.</summary>
        public double M20 { get; set; }

        /// <summary>Row 2, column 1.</summary>
        public double M21 { get; set; }

        /// <summary>Row 2, column 2.</summary>
        public double M22 { get; set; }

        /// <summary>Row 2, column 3.</summary>
        public double M23 { get; set; }

        /// <summary>Row 3, column 0.</summary>
        public double M30 { get; set; }

        /// <summary>Row 3, column 1.</summary>
        public double M31 { get; set; }

        /// <summary>Row 3, column 2.</summary>
        public double M32 { get; set; }

        /// <summary>Row 3, column 3.</summary>
        public double M33 { get; set; }

        /// <summary>The matrix entry at the given row and column (0 to 3).</summary>
        public double this[int row, int col]
        {
            get
            {
                return (row * 4 + col) switch
                {
                    0 => M00, 1 => M01, 2 => M02, 3 => M03,
                    4 => M10, 5 => M11, 6 => M12, 7 => M13,
                    8 => M20, 9 => M21, 10 => M22, 11 => M23,
                    12 => M30, 13 => M31, 14 => M32, 15 => M33,
                    _ => throw new IndexOutOfRangeException(),
                };
            }
            set
            {
                switch (row * 4 + col)
                {
                    case 0: M00 = value; break;
                    case 1: M01 = value; break;
                    case 2: M02 = value; break;
                    case 3: M03 = value; break;
                    case 4: M10 = value; break;
                    case 5: M11 = value; break;
                    case 6: M12 = value; break;
                    case 7: M13 = value; break;
                    case 8: M20 = value; break;
                    case 9: M21 = value; break;
                    case 10: M22 = value; break;
                    case 11: M23 = value; break;
                    case 12: M30 = value; break;
                    case 13: M31 = value; break;
                    case 14: M32 = value; break;
                    case 15: M33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>The identity transform.</summary>
        public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };

        /// <summary>A translation by the given vector.</summary>
        public static Transform Translation(Vector3d motion)
        {
            var xform = Identity;
            xform.M03 = motion.X;
            xform.M13 = motion.Y;
            xform.M23 = motion.Z;
            return xform;
        }

        /// <summary>The matrix product a * b (b applies first, then a).</summary>
        public static Transform operator *(Transform a, Transform b)
        {
            var product = new Transform();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    product[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
                }
            }
            return product;
        }

        internal Point3d ApplyToPoint(Point3d p)
        {
            var x = M00 * p.X + M01 * p.Y + M02 * p.Z + M03;
            var y = M10 * p.X + M11 * p.Y + M12 * p.Z + M13;
            var z = M20 * p.X + M21 * p.Y + M22 * p.Z + M23;
            var w = M30 * p.X + M31 * p.Y + M32 * p.Z + M33;
            if (w != 0 && w != 1)
            {
                return new Point3d(x / w, y / w, z / w);
            }
            return new Point3d(x, y, z);
        }

        internal Vector3d ApplyToVector(Vector3d v)
        {
            return new Vector3d(
                M00 * v.X + M01 * v.Y + M02 * v.Z,
                M10 * v.X + M11 * v.Y + M12 * v.Z,
                M20 * v.X + M21 * v.Y + M22 * v.Z);
        }
    }

    /// <summary>A quaternion A + B i + C j + D k (A is the scalar part).</summary>
    public struct Quaternion
    {
        /// <summary>Creates a quaternion from its scalar part a and vector part (b, c, d).</summary>
        public Quaternion(double a, double b, double c, double d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        /// <summary>The scalar part.</summary>
        public double A { get; set; }

        /// <summary>The i component.</summary>
        public double B { get; set; }

        /// <summary>The j component.</summary>
        public double C { get; set; }

        /// <summary>The k component.</summary>
        public double D { get; set; }

        /// <summary>Builds the rotation matrix of the normalized quaternion; false (identity) for a zero quaternion.</summary>
        public bool GetRotation(out Transform xform)
        {
            xform = Rhino.Geometry.Transform.Identity;
            var length = Math.Sqrt(A * A + B * B + C * C + D * D);
            if (!(length > RhinoMath.ZeroTolerance))
            {
                return false;
            }
            double w = A / length, x = B / length, y = C / length, z = D / length;
            xform.M00 = 1 - 2 * (y * y + z * z);
            xform.M01 = 2 * (x * y - w * z);
            xform.M02 = 2 * (x * z + w * y);
            xform.M10 = 2 * (x * y + w * z);
            xform.M11 = 1 - 2 * (x * x + z * z);
            xform.M12 = 2 * (y * z - w * x);
            xform.M20 = 2 * (x * z - w * y);
            xform.M21 = 2 * (y * z + w * x);
            xform.M22 = 1 - 2 * (x * x + y * y);
            return true;
        }

        /// <summary>The unit quaternion (A &gt;= 0) that rotates plane0's axes onto plane1's axes.</summary>
        public static Quaternion Rotation(Plane plane0, Plane plane1)
        {
            // R = [X1 Y1 Z1] * [X0 Y0 Z0]^T.
            Vector3d x0 = plane0.XAxis, y0 = plane0.YAxis, z0 = plane0.ZAxis;
            Vector3d x1 = plane1.XAxis, y1 = plane1.YAxis, z1 = plane1.ZAxis;
            double[] a0 = { x0.X, x0.Y, x0.Z }, b0 = { y0.X, y0.Y, y0.Z }, c0 = { z0.X, z0.Y, z0.Z };
            double[] a1 = { x1.X, x1.Y, x1.Z }, b1 = { y1.X, y1.Y, y1.Z }, c1 = { z1.X, z1.Y, z1.Z };
            var r = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    r[i, j] = a1[i] * a0[j] + b1[i] * b0[j] + c1[i] * c0[j];
                }
            }

            // Shepperd's method: pivot on the largest of the trace and the diagonal entries.
            double w, x, y, z;
            var trace = r[0, 0] + r[1, 1] + r[2, 2];
            if (trace >= r[0, 0] && trace >= r[1, 1] && trace >= r[2, 2])
            {
                var s = 2 * Math.Sqrt(1 + trace);
                w = s / 4;
                x = (r[2, 1] - r[1, 2]) / s;
                y = (r[0, 2] - r[2, 0]) / s;
                z = (r[1, 0] - r[0, 1]) / s;
            }
            else if (r[0, 0] >= r[1, 1] && r[0, 0] >= r[2, 2])
            {
                var s = 2 * Math.Sqrt(1 + r[0, 0] - r[1, 1] - r[2, 2]);
                w = (r[2, 1] - r[1, 2]) / s;
                x = s / 4;
                y = (r[0, 1] + r[1, 0]) / s;
                z = (r[0, 2] + r[2, 0]) / s;
            }
            else if (r[1, 1] >= r[2, 2])
            {
                var s = 2 * Math.Sqrt(1 + r[1, 1] - r[0, 0] - r[2, 2]);
                w = (r[0, 2] - r[2, 0]) / s;
                x = (r[0, 1] + r[1, 0]) / s;
                y = s / 4;
                z = (r[1, 2] + r[2, 1]) / s;
            }
            else
            {
                var s = 2 * Math.Sqrt(1 + r[2, 2] - r[0, 0] - r[1, 1]);
                w = (r[1, 0] - r[0, 1]) / s;
                x = (r[0, 2] + r[2, 0]) / s;
                y = (r[1, 2] + r[2, 1]) / s;
                z = s / 4;
            }

            var length = Math.Sqrt(w * w + x * x + y * y + z * z);
            if (w < 0)
            {
                length = -length;
            }
            return new Quaternion(w / length, x / length, y / length, z / length);
        }
    }

    /// <summary>An oriented box: a base plane and three intervals along its axes.</summary>
    public struct Box
    {
        /// <summary>Creates a box from a base plane and its extents along the plane's axes.</summary>
        public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
        {
            Plane = basePlane;
            X = xSize;
            Y = ySize;
            Z = zSize;
        }

        /// <summary>The base plane of the box.</summary>
        public Plane Plane { get; set; }

        /// <summary>The extent along the plane's X axis.</summary>
        public Interval X { get; set; }

        /// <summary>The extent along the plane's Y axis.</summary>
        public Interval Y { get; set; }

        /// <summary>The extent along the plane's Z axis.</summary>
        public Interval Z { get; set; }

        /// <summary>The plane point at the middle of the three intervals.</summary>
        public Point3d Center => Plane.PointAt((X.T0 + X.T1) / 2, (Y.T0 + Y.T1) / 2, (Z.T0 + Z.T1) / 2);
    }

    /// <summary>Base class of geometry objects that can live in a document.</summary>
    public abstract class GeometryBase : CommonObject
    {
        /// <summary>Transforms the geometry in place.</summary>
        public abstract bool Transform(Transform xform);
    }
}
