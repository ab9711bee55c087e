// Stand-in for RhinoCommon (Rhino's SDK, not served here): the concrete curve types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class LineCurve : Curve
    {
        public LineCurve(Line line)
        {
            Line = line;
        }

        public LineCurve(Point3d from, Point3d to) : this(new Line(from, to))
        {
        }

        public Line Line { get; set; }

        public override Interval Domain => new Interval(0, Line.Length);

        public override Point3d PointAt(double t) => Line.PointAt(Domain.NormalizedParameterAt(t));

        public override GeometryBase Duplicate() => new LineCurve(Line);

        public override bool Transform(Transform xform)
        {
            Point3d a = Line.From, b = Line.To;
            a.Transform(xform);
            b.Transform(xform);
            Line = new Line(a, b);
            return true;
        }
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points)
        {
            throw new NotImplementedException();
        }

        public override Interval Domain => throw new NotImplementedException();

        public override Point3d PointAt(double t) => throw new NotImplementedException();

        public override GeometryBase Duplicate() => throw new NotImplementedException();

        public override bool Transform(Transform xform) => throw new NotImplementedException();
    }

    public class ArcCurve : Curve
    {
        public ArcCurve(Arc arc)
        {
            Arc = arc;
        }

        public Arc Arc { get; private set; }

        public bool IsCompleteCircle => Arc.IsCircle;

        public override Interval Domain => throw new NotImplementedException();

        public override Point3d PointAt(double t) => throw new NotImplementedException();

        public override GeometryBase Duplicate() => throw new NotImplementedException();

        public override bool Transform(Transform xform) => throw new NotImplementedException();
    }

    /// <summary>
    /// A rational B-spline curve: degree, clamped knot vector (Rhino's form: no end duplicates,
    /// control point count + degree - 1 knots) and weighted control points (weights null: all 1).
    /// </summary>
    public class NurbsCurve : Curve
    {
        internal int degree;
        internal double[] knots;
        internal Point3d[] controlPoints;
        internal double[] weights;

        internal NurbsCurve(int degree, double[] knots, Point3d[] controlPoints, double[] weights = null)
        {
            this.degree = degree;
            this.knots = knots;
            this.controlPoints = controlPoints;
            this.weights = weights;
        }

        /// <summary>
        /// A clamped curve with uniform knots 0, 1, 2, ... on the given control points (not through them).
        /// </summary>
        internal static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
        {
            var cvs = points.ToArray();
            degree = Math.Max(1, Math.Min(degree, cvs.Length - 1));
            var knots = new double[cvs.Length + degree - 1];
            for (int i = 0; i < knots.Length; i++)
                knots[i] = Math.Max(0, Math.Min(i - degree + 1, cvs.Length - degree));
            return new NurbsCurve(degree, knots, cvs);
        }

        public NurbsCurvePointList Points => new NurbsCurvePointList(this);

        public int Degree => degree;

        public override Interval Domain => new Interval(knots[degree - 1], knots[knots.Length - degree]);

        /// <summary>
        /// de Boor's algorithm in homogeneous coordinates.
        /// </summary>
        public override Point3d PointAt(double t)
        {
            int n = controlPoints.Length;
            var domain = Domain;
            t = Math.Max(domain.T0, Math.Min(domain.T1, t));
            // Span: knots index k with full-vector knots u[k] <= t < u[k+1]; full vector u[i] = knots[i-1] clamped.
            int span = degree;
            while (span < n - 1 && Knot(span + 1) <= t)
                span++;
            var x = new double[degree + 1];
            var y = new double[degree + 1];
            var z = new double[degree + 1];
            var w = new double[degree + 1];
            for (int j = 0; j <= degree; j++)
            {
                int i = span - degree + j;
                double wi = weights == null ? 1 : weights[i];
                x[j] = controlPoints[i].X * wi;
                y[j] = controlPoints[i].Y * wi;
                z[j] = controlPoints[i].Z * wi;
                w[j] = wi;
            }
            for (int r = 1; r <= degree; r++)
            {
                for (int j = degree; j >= r; j--)
                {
                    int i = span - degree + j;
                    double denominator = Knot(i + degree - r + 1) - Knot(i);
                    double a = denominator == 0 ? 0 : (t - Knot(i)) / denominator;
                    x[j] = (1 - a) * x[j - 1] + a * x[j];
                    y[j] = (1 - a) * y[j - 1] + a * y[j];
                    z[j] = (1 - a) * z[j - 1] + a * z[j];
                    w[j] = (1 - a) * w[j - 1] + a * w[j];
                }
            }
            return new Point3d(x[degree] / w[degree], y[degree] / w[degree], z[degree] / w[degree]);
        }

        /// <summary>
        /// The full (textbook) knot vector's i-th knot: Rhino's knots with the end knots repeated once more.
        /// </summary>
        private double Knot(int i) => knots[Math.Max(0, Math.Min(knots.Length - 1, i - 1))];

        public override GeometryBase Duplicate()
        {
            return new NurbsCurve(degree, (double[])knots.Clone(), (Point3d[])controlPoints.Clone(), (double[])weights?.Clone());
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < controlPoints.Length; i++)
                controlPoints[i].Transform(xform);
            return true;
        }
    }

    public class NurbsCurvePointList
    {
        private readonly NurbsCurve curve;

        internal NurbsCurvePointList(NurbsCurve curve)
        {
            this.curve = curve;
        }

        public int Count => curve.controlPoints.Length;

        public ControlPoint this[int index] => new ControlPoint(curve.controlPoints[index], curve.weights == null ? 1 : curve.weights[index]);
    }

    public struct ControlPoint
    {
        public ControlPoint(Point3d location, double weight)
        {
            Location = location;
            Weight = weight;
        }

        public Point3d Location { get; set; }
        public double Weight { get; set; }
    }

    public class PolyCurve : Curve
    {
        internal readonly List<Curve> segments = new List<Curve>();

        public PolyCurve()
        {
        }

        public int SegmentCount => segments.Count;

        public bool Append(Curve curve) => throw new NotImplementedException();

        public bool Append(Arc arc) => throw new NotImplementedException();

        public PolyCurve DuplicatePolyCurve() => throw new NotImplementedException();

        public bool RemoveNesting() => throw new NotImplementedException();

        public bool MakeClosed(double tolerance) => throw new NotImplementedException();

        public override Interval Domain => throw new NotImplementedException();

        public override Point3d PointAt(double t) => throw new NotImplementedException();

        public override GeometryBase Duplicate() => throw new NotImplementedException();

        public override bool Transform(Transform xform) => throw new NotImplementedException();
    }
}
