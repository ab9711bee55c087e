// Stand-in for RhinoCommon (Rhino's SDK, not served here): a 4x4 transformation.
using System;

namespace Rhino.Geometry
{
    public struct Transform
    {
        /// <summary>
        /// Copies of this struct share one array, so setting an element through the indexer on one
        /// copy also changes the others; RhinoCommon's Transform holds sixteen separate values,
        /// which are copied with it.
        /// </summary>
        private double[,] m;

        private static Transform Identity()
        {
            var t = new Transform { m = new double[4, 4] };
            for (int i = 0; i < 4; i++)
                t.m[i, i] = 1;
            return t;
        }

        internal double this[int row, int column]
        {
            // A default Transform, whose array is null, reads as the identity here. RhinoCommon's
            // default Transform has every element 0.
            get => m == null ? (row == column ? 1 : 0) : m[row, column];
            set
            {
                if (m == null)
                    this = Identity();
                m[row, column] = value;
            }
        }

        /// <summary>
        /// Maps the frame of one plane onto the frame of another.
        /// </summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            var t = Identity();
            Vector3d[] a = { plane0.XAxis, plane0.YAxis, plane0.ZAxis };
            Vector3d[] b = { plane1.XAxis, plane1.YAxis, plane1.ZAxis };
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    double sum = 0;
                    for (int k = 0; k < 3; k++)
                        sum += Component(b[k], r) * Component(a[k], c);
                    t.m[r, c] = sum;
                }
            }
            var moved = Translation(plane1.Origin - Point3d.Origin);
            var back = Translation(Point3d.Origin - plane0.Origin);
            return moved * t * back;
        }

        /// <summary>
        /// A rotation by an angle in radians about an axis through a centre (right-hand rule).
        /// </summary>
        public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
        {
            rotationAxis.Unitize();
            double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), k = 1 - c;
            double x = rotationAxis.X, y = rotationAxis.Y, z = rotationAxis.Z;
            var r = Identity();
            r.m[0, 0] = c + x * x * k; r.m[0, 1] = x * y * k - z * s; r.m[0, 2] = x * z * k + y * s;
            r.m[1, 0] = y * x * k + z * s; r.m[1, 1] = c + y * y * k; r.m[1, 2] = y * z * k - x * s;
            r.m[2, 0] = z * x * k - y * s; r.m[2, 1] = z * y * k + x * s; r.m[2, 2] = c + z * z * k;
            return Translation(rotationCenter - Point3d.Origin) * r * Translation(Point3d.Origin - rotationCenter);
        }

        public static Transform Translation(Vector3d motion)
        {
            var t = Identity();
            t.m[0, 3] = motion.X;
            t.m[1, 3] = motion.Y;
            t.m[2, 3] = motion.Z;
            return t;
        }

        /// <summary>
        /// The composition: b is applied first, then a.
        /// </summary>
        public static Transform operator *(Transform a, Transform b)
        {
            var t = Identity();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                        sum += a[r, k] * b[k, c];
                    t.m[r, c] = sum;
                }
            }
            return t;
        }

        private static double Component(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;
    }
}
