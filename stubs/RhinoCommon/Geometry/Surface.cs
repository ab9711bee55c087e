// Stand-in for RhinoCommon (Rhino's SDK, not served here): the surface base class and NURBS surfaces.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>
    /// A parametric surface. Subclasses give the domains, evaluation, transform and copy;
    /// the analysing and editing members here work on any surface.
    /// </summary>
    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);

        public abstract bool SetDomain(int direction, Interval domain);

        public abstract Point3d PointAt(double u, double v);

        public virtual Vector3d NormalAt(double u, double v) => throw new NotImplementedException();

        public bool IsPlanar() => throw new NotImplementedException();

        public bool IsPlanar(double tolerance) => throw new NotImplementedException();

        public bool TryGetPlane(out Plane plane) => throw new NotImplementedException();

        public SurfaceCurvature CurvatureAt(double u, double v) => throw new NotImplementedException();

        public virtual int Degree(int direction) => throw new NotImplementedException();

        public virtual bool IsClosed(int direction) => throw new NotImplementedException();

        public virtual bool IsPeriodic(int direction) => throw new NotImplementedException();

        public Curve IsoCurve(int direction, double constantParameter) => throw new NotImplementedException();

        public Surface Trim(Interval u, Interval v) => throw new NotImplementedException();

        public Surface Transpose() => throw new NotImplementedException();

        public virtual NurbsSurface ToNurbsSurface() => throw new NotImplementedException();

        public Brep ToBrep() => throw new NotImplementedException();

        public bool ClosestPoint(Point3d testPoint, out double u, out double v) => throw new NotImplementedException();

        public Surface Rebuild(int uDegree, int vDegree, int uPointCount, int vPointCount) => throw new NotImplementedException();

        public NurbsCurve InterpolatedCurveOnSurfaceUV(IEnumerable<Point2d> points, double tolerance) => throw new NotImplementedException();

        public Surface Extend(IsoStatus edge, double extensionLength, bool smooth) => throw new NotImplementedException();

        public override BoundingBox GetBoundingBox(bool accurate) => throw new NotImplementedException();
    }

    /// <summary>
    /// The principal curvatures of a surface at one point.
    /// </summary>
    public class SurfaceCurvature
    {
        private readonly double[] kappa;

        internal SurfaceCurvature(double kappa0, double kappa1)
        {
            kappa = new[] { kappa0, kappa1 };
        }

        public double Kappa(int direction) => kappa[direction];
    }

    /// <summary>
    /// A rational tensor-product B-spline surface. Knots in Rhino's form (no end duplicates):
    /// count + degree - 1 in each direction; control points indexed [u, v].
    /// </summary>
    public class NurbsSurface : Surface
    {
        internal int[] degrees;
        internal double[][] knots;
        internal Point3d[,] controlPoints;
        internal double[,] weights;

        internal NurbsSurface(int uDegree, int vDegree, double[] uKnots, double[] vKnots, Point3d[,] controlPoints, double[,] weights = null)
        {
            degrees = new[] { uDegree, vDegree };
            knots = new[] { uKnots, vKnots };
            this.controlPoints = controlPoints;
            this.weights = weights;
        }

        /// <summary>
        /// A rational sphere of that centre and radius (u around the axis, v from pole to pole).
        /// </summary>
        internal static NurbsSurface CreateSphere(Point3d center, double radius) => throw new NotImplementedException();

        public NurbsSurfacePointList Points => new NurbsSurfacePointList(this);

        public NurbsSurfaceKnotList KnotsU => new NurbsSurfaceKnotList(knots[0]);

        public NurbsSurfaceKnotList KnotsV => new NurbsSurfaceKnotList(knots[1]);

        public override Interval Domain(int direction) => new Interval(knots[direction][degrees[direction] - 1], knots[direction][knots[direction].Length - degrees[direction]]);

        public override bool SetDomain(int direction, Interval domain) => throw new NotImplementedException();

        public override Point3d PointAt(double u, double v) => throw new NotImplementedException();

        public override GeometryBase Duplicate() => throw new NotImplementedException();

        public override bool Transform(Transform xform) => throw new NotImplementedException();
    }

    public class NurbsSurfacePointList
    {
        private readonly NurbsSurface surface;

        internal NurbsSurfacePointList(NurbsSurface surface)
        {
            this.surface = surface;
        }

        public int CountU => surface.controlPoints.GetLength(0);

        public int CountV => surface.controlPoints.GetLength(1);
    }

    public class NurbsSurfaceKnotList
    {
        private readonly double[] knots;

        internal NurbsSurfaceKnotList(double[] knots)
        {
            this.knots = knots;
        }

        public int Count => knots.Length;
    }
}
