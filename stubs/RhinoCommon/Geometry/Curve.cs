// Stand-in for RhinoCommon (Rhino's SDK, not served here): the curve base class.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    /// <summary>
    /// A parametric curve. Subclasses give the domain, evaluation, transform and copy;
    /// the measuring and editing members here work on any curve.
    /// </summary>
    public abstract class Curve : GeometryBase
    {
        public abstract Interval Domain { get; }

        public abstract Point3d PointAt(double t);

        public Point3d PointAtStart => PointAt(Domain.T0);

        public Point3d PointAtEnd => PointAt(Domain.T1);

        public virtual bool IsClosed => throw new NotImplementedException();

        public virtual Vector3d TangentAt(double t) => throw new NotImplementedException();

        public bool IsLinear() => throw new NotImplementedException();

        public bool IsLinear(double tolerance) => throw new NotImplementedException();

        public bool IsPlanar() => throw new NotImplementedException();

        public bool IsPlanar(double tolerance) => throw new NotImplementedException();

        public bool TryGetPlane(out Plane plane) => throw new NotImplementedException();

        public bool TryGetPlane(out Plane plane, double tolerance) => throw new NotImplementedException();

        public bool IsArc() => throw new NotImplementedException();

        public bool IsCircle() => throw new NotImplementedException();

        public bool TryGetArc(out Arc arc) => throw new NotImplementedException();

        public bool TryGetPolyline(out Polyline polyline) => throw new NotImplementedException();

        public Curve DuplicateCurve() => (Curve)Duplicate();

        public virtual bool Reverse() => throw new NotImplementedException();

        public Curve Trim(double t0, double t1) => throw new NotImplementedException();

        public Curve[] Split(IEnumerable<double> t) => throw new NotImplementedException();

        public double GetLength() => throw new NotImplementedException();

        public bool ClosestPoint(Point3d testPoint, out double t) => throw new NotImplementedException();

        public bool LengthParameter(double segmentLength, out double t) => throw new NotImplementedException();

        public Point3d PointAtNormalizedLength(double length) => throw new NotImplementedException();

        public double[] DivideByCount(int segmentCount, bool includeEnds) => throw new NotImplementedException();

        public bool IsShort(double tolerance) => throw new NotImplementedException();

        public PolylineCurve ToPolyline(double angleTolerance, double tolerance, double minimumLength, double maximumLength) => throw new NotImplementedException();

        public virtual Curve[] DuplicateSegments() => throw new NotImplementedException();

        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance) => throw new NotImplementedException();

        public override BoundingBox GetBoundingBox(bool accurate) => throw new NotImplementedException();

        public static NurbsCurve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => throw new NotImplementedException();

        public static NurbsCurve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots) => throw new NotImplementedException();

        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => throw new NotImplementedException();
    }
}
