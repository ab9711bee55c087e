// Stand-in for RhinoCommon (Rhino's SDK, not served here): a plane with an orthonormal frame.
using System;

namespace Rhino.Geometry
{
    public struct Plane
    {
        /// <summary>
        /// A plane through origin with that normal; the X axis is chosen perpendicular to it.
        /// </summary>
        public Plane(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            Vector3d x = Vector3d.CrossProduct(Math.Abs(normal.Z) >= 0.9 ? Vector3d.YAxis : Vector3d.ZAxis, normal);
            x.Unitize();
            Origin = origin;
            ZAxis = normal;
            XAxis = x;
            YAxis = Vector3d.CrossProduct(normal, x);
        }

        /// <summary>
        /// A plane from an origin and two axis directions; the Y axis is made perpendicular to the X axis.
        /// </summary>
        internal Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            xDirection.Unitize();
            Vector3d z = Vector3d.CrossProduct(xDirection, yDirection);
            z.Unitize();
            Origin = origin;
            XAxis = xDirection;
            ZAxis = z;
            YAxis = Vector3d.CrossProduct(z, xDirection);
        }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;

        internal bool IsValid => Origin.IsValid && ZAxis.IsValid && !ZAxis.IsZero;

        internal Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        public Point3d ClosestPoint(Point3d point)
        {
            return point - ZAxis * ((point - Origin) * ZAxis);
        }

        /// <summary>
        /// The signed distance of a point above (along the normal) the plane.
        /// </summary>
        internal double DistanceTo(Point3d point) => (point - Origin) * ZAxis;

        /// <summary>
        /// The point's coordinates in this plane's frame.
        /// </summary>
        internal Point3d RemapToPlaneSpace(Point3d point)
        {
            Vector3d d = point - Origin;
            return new Point3d(d * XAxis, d * YAxis, d * ZAxis);
        }

        public static bool operator ==(Plane a, Plane b) => a.Origin == b.Origin && a.XAxis == b.XAxis && a.YAxis == b.YAxis && a.ZAxis == b.ZAxis;
        public static bool operator !=(Plane a, Plane b) => !(a == b);
        public override bool Equals(object obj) => obj is Plane p && p == this;
        public override int GetHashCode() => HashCode.Combine(Origin, ZAxis);
    }
}
