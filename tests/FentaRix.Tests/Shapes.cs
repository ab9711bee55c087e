using Rhino.Geometry;

namespace FentaRix.Tests
{
    /// <summary>
    /// Input shapes and measures shared by the geometry tests.
    /// </summary>
    internal static class Shapes
    {
        /// <summary>
        /// z defaults to 0, so two-argument points lie on the XY plane.
        /// </summary>
        public static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

        /// <summary>
        /// A ruled face from the line a-b to the line c-d (domain [0, 1] x [0, 1]), as a component would get it from an edge surface.
        /// </summary>
        public static Brep Ruled(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            return Brep.CreateEdgeSurface(new Curve[] { new LineCurve(a, b), new LineCurve(c, d) });
        }

        /// <summary>
        /// The middle of the parameter domain, which need not be the geometric centre.
        /// </summary>
        public static Point3d Mid(Surface s) => s.PointAt(s.Domain(0).Mid, s.Domain(1).Mid);

        /// <summary>
        /// The distance from a point to the curve.
        /// </summary>
        public static double Distance(Curve curve, Point3d point)
        {
            curve.ClosestPoint(point, out double t);
            return curve.PointAt(t).DistanceTo(point);
        }
    }
}
