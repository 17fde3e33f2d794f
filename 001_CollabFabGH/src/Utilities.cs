/*
 * Static helpers that build Rhino boxes from unit data, turn orientations into Euler angles in
 * degrees, and write numbers as culture-independent comma-separated text. The three UnitToBox
 * overloads share one rule: the box is centred on the plane origin with each dimension split
 * evenly either side. The plane is taken from the unit, given directly, or built from a pose.
 * PlaneToEuler and PoseToEuler both return yaw, pitch and roll, read from a plane's axes and from
 * a w, x, y, z quaternion respectively.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CollabFab;
using Rhino.Geometry;

namespace CollabFabGH
{
    public static class Utilities
    {
        public static Box UnitToBox(Unit unit)
        {

            // Dimensions map to the plane's X, Y and Z in that order, and fewer than three values
            // throw on indexing. For example, 100, 40, 20 give intervals -50..50, -20..20 and
            // -10..10.
            var unitDims = unit.Dimensions.ToArray();

            //Intervals
            Interval xInt = new Interval(-unitDims[0] / 2, unitDims[0] / 2);
            Interval yInt = new Interval(-unitDims[1] / 2, unitDims[1] / 2);
            Interval zInt = new Interval(-unitDims[2] / 2, unitDims[2] / 2);

            return new Box(
                (Plane)unit.Plane,
                xInt,
                yInt,
                zInt
                );
        }

        /// <summary>
        /// Create a Rhino Box given a plane and a list of dimensions
        /// </summary>
        public static Box UnitToBox(Plane plane, IEnumerable<double> dimensions)
        {
            var unitDims = dimensions.ToArray();

            //Intervals
            Interval xInt = new Interval(-unitDims[0] / 2, unitDims[0] / 2);
            Interval yInt = new Interval(-unitDims[1] / 2, unitDims[1] / 2);
            Interval zInt = new Interval(-unitDims[2] / 2, unitDims[2] / 2);

            return new Box(
                plane,
                xInt,
                yInt,
                zInt
                );
        }

        /// <summary>
        /// Create a Rhino Box given a pose and a list of dimensions
        /// </summary>
        public static Box UnitToBox(IEnumerable<double> pose, IEnumerable<double> dimensions)
        {
            var unitDims = dimensions.ToArray();

            //Intervals
            Interval xInt = new Interval(-unitDims[0] / 2, unitDims[0] / 2);
            Interval yInt = new Interval(-unitDims[1] / 2, unitDims[1] / 2);
            Interval zInt = new Interval(-unitDims[2] / 2, unitDims[2] / 2);

            // The pose is turned into a plane by Unit.PoseToPlane, so it must be in the format
            // Unit uses.
            Plane plane = (Plane)Unit.PoseToPlane(pose);

            return new Box(
                plane,
                xInt,
                yInt,
                zInt
                );
        }

        

        public static double[] PlaneToEuler(Plane plane)
        {
            var x = plane.XAxis;
            var y = plane.YAxis;
            var z = plane.ZAxis;

            // The plane's axes are the columns of the rotation matrix: r11, r21 and r31 form the X
            // axis, so r31 is its Z component.
            double r11 = x.X, r12 = y.X, r13 = z.X;
            double r21 = x.Y, r22 = y.Y, r23 = z.Y;
            double r31 = x.Z, r32 = y.Z, r33 = z.Z;

            // Clamping keeps Asin defined when rounding pushes -r31 just past ±1. For example, an
            // X axis of (0, 0, -1) gives pitch +90 degrees and falls into the gimbal-lock branch.
            double pitch = Math.Asin(Math.Clamp(-r31, -1.0, 1.0));
            double cosPitch = Math.Cos(pitch);

            double roll, yaw;

            if(Math.Abs(cosPitch) > 1e-12)
            {
                yaw = Math.Atan2(r21, r11);
                roll = Math.Atan2(r32, r33);
            }
            else
            {
                // At ±90 degrees pitch, yaw and roll turn about the same axis, so roll is fixed at
                // 0 and the whole turn is read as yaw from the Y axis.
                roll = 0;
                yaw = Math.Atan2(-r12, r22);
            }


            return new double [] {RadiansToDegrees(yaw), RadiansToDegrees(pitch), RadiansToDegrees(roll)};
        }

        public static double[] PoseToEuler(IEnumerable<double> quaternion)
        {

            var quat = quaternion.ToArray();

            // Components are read in w, x, y, z order, and fewer than four values throw on
            // indexing.
            double qw = quat[0];
            double qx = quat[1];
            double qy = quat[2];
            double qz = quat[3];

            // Normalize (just in case)
            double n = Math.Sqrt(qw * qw + qx * qx + qy * qy + qz * qz);
            // A zero quaternion gives n = 0, and the 0/0 divisions make every angle NaN.
            qw /= n; qx /= n; qy /= n; qz /= n;

            // Rotation matrix elements
            double m00 = 1 - 2 * (qy * qy + qz * qz);
            double m01 = 2 * (qx * qy - qz * qw);
            double m02 = 2 * (qx * qz + qy * qw);

            double m11 = 1 - 2 * (qx * qx + qz * qz);
            double m12 = 2 * (qy * qz - qx * qw);

            double m21 = 2 * (qy * qz + qx * qw);

            double m22 = 1 - 2 * (qx * qx + qy * qy);

            // This decomposes the rotation as X then Y then Z, so yaw here is the angle about X
            // and roll the angle about Z, unlike PlaneToEuler. The identity quaternion 1, 0, 0, 0
            // gives 0, 0, 0 in both.
            double pitch = Math.Asin(Clamp(m02, -1.0, 1.0));

            double yaw, roll;
            if (Math.Abs(Math.Cos(pitch)) > 1e-8)
            {
                yaw = Math.Atan2(-m12, m22);
                roll = Math.Atan2(-m01, m00);
            }
            else
            {
                // Gimbal lock: m00 and m01 are zero, so the whole rotation about X is read from
                // the second column and roll is fixed at 0.
                yaw = Math.Atan2(m21, m11);
                roll = 0;
            }

            return new double[] {ToDeg(yaw), ToDeg(pitch), ToDeg(roll)};

            // The local clamp keeps Asin defined when rounding pushes m02 just outside [-1, 1].
            double Clamp(double v, double min, double max) =>
                 v < min ? min : v > max ? max : v;

            double ToDeg(double r) => r * 180 / Math.PI;
        }

        /// <summary>
        /// Used by PlaneToEuler, while PoseToEuler uses its own local ToDeg with the same formula.
        /// </summary>
        static double RadiansToDegrees(double rad) => rad * 180.0 / Math.PI;

        /// <summary>
        /// Joins the values with commas and invariant decimals, so 1, 2.5, 3 become "1,2.5,3" in
        /// any locale.
        /// </summary>
        public static string ToCsvLine(IEnumerable<double> values)
        {
            // An empty sequence gives an empty string.
            return string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
