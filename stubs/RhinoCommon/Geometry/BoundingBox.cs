// Stand-in for RhinoCommon (Rhino's SDK, not served here): an axis-aligned box.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct BoundingBox
    {
        internal BoundingBox(Point3d min, Point3d max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// The box around the given points; Empty when there are none.
        /// </summary>
        internal BoundingBox(IEnumerable<Point3d> points) : this(Point3d.Unset, Point3d.Unset)
        {
            foreach (var p in points)
                Union(new BoundingBox(p, p));
        }

        public static BoundingBox Empty => new BoundingBox(Point3d.Unset, Point3d.Unset);

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        public Point3d Center => (Min + Max) / 2;

        public Vector3d Diagonal => Max - Min;

        public void Union(BoundingBox other)
        {
            if (!other.IsValid)
                return;
            if (!IsValid)
            {
                this = other;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
            Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
        }

        /// <summary>
        /// One of the eight corners: each flag picks the minimum (true) or the maximum (false) of its axis.
        /// </summary>
        public Point3d Corner(bool minX, bool minY, bool minZ)
        {
            return new Point3d(minX ? Min.X : Max.X, minY ? Min.Y : Max.Y, minZ ? Min.Z : Max.Z);
        }
    }
}
