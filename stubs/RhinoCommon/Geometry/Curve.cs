// Stand-in for RhinoCommon (Rhino's SDK, not served here): the curve base class.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// A parametric curve. Subclasses give the domain, evaluation, transform and copy;
    /// the measuring and editing members here work on any curve through Domain and PointAt,
    /// starting from the curve's sample parameters and refining from there.
    /// </summary>
    public abstract class Curve : GeometryBase
    {
        /// <summary>
        /// The tolerance of the members that take none (closed, linear, planar, arc tests).
        /// </summary>
        internal const double ZeroTolerance = 1e-8;

        /// <summary>
        /// The largest gap between curve ends that JoinCurves bridges.
        /// </summary>
        private const double JoinTolerance = 1e-6;

        private static readonly double[] GaussNodes = { -0.9061798459386640, -0.5384693101056831, 0, 0.5384693101056831, 0.9061798459386640 };
        private static readonly double[] GaussWeights = { 0.2369268850561891, 0.4786286704993665, 0.5688888888888889, 0.4786286704993665, 0.2369268850561891 };

        public abstract Interval Domain { get; }

        public abstract Point3d PointAt(double t);

        public Point3d PointAtStart => PointAt(Domain.T0);

        public Point3d PointAtEnd => PointAt(Domain.T1);

        /// <summary>
        /// Ascending parameters from the start to the end of the domain, dense enough that the polyline through
        /// their points follows the curve, with every kink on one of them.
        /// </summary>
        internal virtual double[] SampleParameters()
        {
            var domain = Domain;
            return Enumerable.Range(0, 129).Select(i => domain.ParameterAt(i / 128.0)).ToArray();
        }

        /// <summary>
        /// The first derivative by differences of step h: five-point central inside the domain, one-sided at its ends.
        /// </summary>
        internal Vector3d Derivative(double t, double h)
        {
            var domain = Domain;
            if (t - 2 * h >= domain.T0 && t + 2 * h <= domain.T1)
                return ((PointAt(t - 2 * h) - PointAt(t + 2 * h)) + (PointAt(t + h) - PointAt(t - h)) * 8) / (12 * h);
            double a = Math.Max(domain.T0, t - h), b = Math.Min(domain.T1, t + h);
            return b > a ? (PointAt(b) - PointAt(a)) / (b - a) : Vector3d.Zero;
        }

        private Point3d[] PointsAt(IEnumerable<double> parameters) => parameters.Select(PointAt).ToArray();

        /// <summary>
        /// The sample parameters with each interval cut into equal parts.
        /// </summary>
        private double[] DenseParameters(int parts)
        {
            var t = SampleParameters();
            var result = new List<double> { t[0] };
            for (int i = 0; i + 1 < t.Length; i++)
                for (int j = 1; j <= parts; j++)
                    result.Add(t[i] + (t[i + 1] - t[i]) * j / parts);
            return result.ToArray();
        }

        public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= ZeroTolerance;

        public virtual Vector3d TangentAt(double t)
        {
            Vector3d tangent = Derivative(t, 1e-6 * Math.Abs(Domain.Length));
            tangent.Unitize();
            return tangent;
        }

        public bool IsLinear() => IsLinear(ZeroTolerance);

        /// <summary>
        /// True when the curve runs straight from its start to its end within tolerance.
        /// </summary>
        public bool IsLinear(double tolerance)
        {
            var line = new Line(PointAtStart, PointAtEnd);
            if (line.Length <= tolerance)
                return false;
            return PointsAt(SampleParameters()).All(p => line.DistanceTo(p, true) <= tolerance)
                && GetLength() - line.Length <= tolerance;
        }

        public bool IsPlanar() => IsPlanar(ZeroTolerance);

        public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);

        public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, ZeroTolerance);

        /// <summary>
        /// The plane holding the curve within tolerance. A curve parallel to world XY (lines included) gets a
        /// plane parallel to world XY with normal +Z; any other line a plane through it; any other curve the
        /// plane through three far-apart points of it, its normal turned upward (or toward +Y, +X).
        /// </summary>
        public bool TryGetPlane(out Plane plane, double tolerance)
        {
            var points = PointsAt(SampleParameters());
            Point3d start = points[0];
            plane = new Plane(start, Vector3d.ZAxis);
            if (points.All(p => Math.Abs(p.Z - start.Z) <= tolerance))
                return true;
            Point3d far = points.MaxBy(p => p.DistanceTo(start));
            var chord = new Line(start, far);
            Point3d off = points.MaxBy(p => chord.DistanceTo(p, false));
            Vector3d normal;
            if (chord.DistanceTo(off, false) <= tolerance)
            {
                // A line: the plane through it with the normal nearest world Z.
                Vector3d d = far - start;
                normal = Vector3d.CrossProduct(d, Vector3d.CrossProduct(Vector3d.ZAxis, d));
                if (normal.Length <= 1e-12 * (d * d))
                    normal = Vector3d.XAxis;
            }
            else
            {
                normal = Vector3d.CrossProduct(far - start, off - start);
            }
            normal.Unitize();
            if (normal.Z < -1e-12 || (Math.Abs(normal.Z) <= 1e-12 && (normal.Y < -1e-12 || (Math.Abs(normal.Y) <= 1e-12 && normal.X < 0))))
                normal = -normal;
            plane = new Plane(start, normal);
            var fitted = plane;
            return points.All(p => Math.Abs(fitted.DistanceTo(p)) <= tolerance);
        }

        public bool IsArc() => TryGetArc(out _, ZeroTolerance);

        public bool IsCircle() => TryGetArc(out Arc arc, ZeroTolerance) && arc.IsCircle;

        public bool TryGetArc(out Arc arc) => TryGetArc(out arc, ZeroTolerance);

        /// <summary>
        /// The arc through the curve's start, middle and end (a full circle for a closed curve) when every sample
        /// of the curve lies on it within tolerance and the lengths agree.
        /// </summary>
        internal virtual bool TryGetArc(out Arc arc, double tolerance)
        {
            var domain = Domain;
            bool closed = IsClosed;
            arc = new Arc(PointAt(domain.T0), PointAt(domain.ParameterAt(closed ? 1 / 3.0 : 0.5)), PointAt(domain.ParameterAt(closed ? 2 / 3.0 : 1)));
            if (!arc.IsValid)
                return false;
            if (closed)
                arc.EndAngle = 2 * Math.PI;
            var fit = arc;
            bool onArc = PointsAt(DenseParameters(2)).All(p => Math.Abs(fit.Plane.DistanceTo(p)) <= tolerance
                && Math.Abs(p.DistanceTo(fit.Center) - fit.Radius) <= tolerance);
            return onArc && Math.Abs(GetLength() - arc.Length) <= tolerance + 1e-6 * arc.Length;
        }

        /// <summary>
        /// The vertices when the curve is made of straight pieces (lines, polylines, degree-1 NURBS, polycurves
        /// of those without gaps); otherwise null.
        /// </summary>
        internal virtual Polyline PolylinePoints() => null;

        public bool TryGetPolyline(out Polyline polyline)
        {
            polyline = PolylinePoints();
            return polyline != null;
        }

        public Curve DuplicateCurve() => (Curve)Duplicate();

        /// <summary>
        /// Reverses the direction in place; false for curve kinds that cannot.
        /// </summary>
        public virtual bool Reverse() => false;

        /// <summary>
        /// The piece of the curve between two parameters (clamped to the domain); null when nothing is left.
        /// </summary>
        public Curve Trim(double t0, double t1)
        {
            var domain = Domain;
            t0 = Math.Max(domain.T0, t0);
            t1 = Math.Min(domain.T1, t1);
            return t1 - t0 > 1e-12 * Math.Abs(domain.Length) ? TrimCore(t0, t1) : null;
        }

        /// <summary>
        /// The piece between two parameters inside the domain, t0 &lt; t1. This fallback interpolates samples of it.
        /// </summary>
        internal virtual Curve TrimCore(double t0, double t1)
        {
            return CreateInterpolatedCurve(Enumerable.Range(0, 33).Select(i => PointAt(t0 + (t1 - t0) * i / 32)), 3);
        }

        /// <summary>
        /// The pieces between the split parameters; parameters at or beyond the domain ends are ignored.
        /// </summary>
        public Curve[] Split(IEnumerable<double> t)
        {
            var domain = Domain;
            double eps = 1e-9 * Math.Abs(domain.Length);
            var cuts = t.Where(x => x > domain.T0 + eps && x < domain.T1 - eps).OrderBy(x => x).ToList();
            cuts.Insert(0, domain.T0);
            cuts.Add(domain.T1);
            var pieces = new List<Curve>();
            for (int i = 0; i + 1 < cuts.Count; i++)
            {
                if (cuts[i + 1] - cuts[i] > eps)
                    pieces.Add(TrimCore(cuts[i], cuts[i + 1]));
            }
            return pieces.Where(c => c != null).ToArray();
        }

        /// <summary>
        /// The length between two parameters: Gauss-Legendre quadrature of the speed, halving the interval
        /// until the halves agree with the whole.
        /// </summary>
        private double LengthBetween(double a, double b) => AdaptiveLength(a, b, GaussLength(a, b), 0);

        private double AdaptiveLength(double a, double b, double whole, int depth)
        {
            double m = (a + b) / 2, left = GaussLength(a, m), right = GaussLength(m, b);
            if (depth >= 8 || Math.Abs(left + right - whole) <= 1e-10 * (left + right) + 1e-14)
                return left + right;
            return AdaptiveLength(a, m, left, depth + 1) + AdaptiveLength(m, b, right, depth + 1);
        }

        private double GaussLength(double a, double b)
        {
            double half = (b - a) / 2, mid = (a + b) / 2, sum = 0;
            for (int i = 0; i < GaussNodes.Length; i++)
                sum += GaussWeights[i] * Derivative(mid + half * GaussNodes[i], 1e-2 * half).Length;
            return sum * half;
        }

        private double[] lengthParameters;
        private Point3d[] lengthPoints;
        private double[] lengthSums;

        /// <summary>
        /// The sample parameters and the arc length from the start to each. The sums are kept while the curve's
        /// points at those parameters stay the same, so that measuring a curve again does not integrate it again.
        /// </summary>
        private double[] CumulativeLengths(out double[] t)
        {
            t = SampleParameters();
            var points = PointsAt(t);
            if (lengthSums == null || !t.SequenceEqual(lengthParameters) || !points.SequenceEqual(lengthPoints))
            {
                var sums = new double[t.Length];
                for (int i = 0; i + 1 < t.Length; i++)
                    sums[i + 1] = sums[i] + LengthBetween(t[i], t[i + 1]);
                (lengthParameters, lengthPoints, lengthSums) = (t, points, sums);
            }
            return lengthSums;
        }

        public double GetLength()
        {
            var sums = CumulativeLengths(out _);
            return sums[sums.Length - 1];
        }

        /// <summary>
        /// The parameters at ascending arc lengths from the start, clamped to the curve.
        /// </summary>
        private double[] LengthParameters(IList<double> lengths)
        {
            var sums = CumulativeLengths(out double[] t);
            var result = new double[lengths.Count];
            int i = 0;
            for (int k = 0; k < lengths.Count; k++)
            {
                while (i + 2 < t.Length && lengths[k] > sums[i + 1])
                    i++;
                result[k] = SolveLength(t[i], t[i + 1], lengths[k] - sums[i], sums[i + 1] - sums[i]);
            }
            return result;
        }

        /// <summary>
        /// The parameter in [a, b] at a length from a (Newton's method on the quadrature length; [a, b] is one
        /// sample interval, which a single Gauss rule measures well).
        /// </summary>
        private double SolveLength(double a, double b, double target, double total)
        {
            if (target <= 0 || total <= 0)
                return a;
            if (target >= total)
                return b;
            double t = a + (b - a) * target / total;
            for (int i = 0; i < 10; i++)
            {
                double error = GaussLength(a, t) - target;
                if (Math.Abs(error) <= 1e-13 * total)
                    break;
                double speed = Derivative(t, 1e-6 * (b - a)).Length;
                if (speed <= 0)
                    break;
                t = Math.Max(a, Math.Min(b, t - error / speed));
            }
            return t;
        }

        /// <summary>
        /// The parameter nearest a point within [a, b], by golden-section search of the squared distance.
        /// </summary>
        internal double ClosestParameter(Point3d testPoint, double a, double b)
        {
            double DistanceSquared(double t)
            {
                Vector3d d = PointAt(t) - testPoint;
                return d * d;
            }
            const double ratio = 0.6180339887498949;
            double start = a, end = b, width = b - a;
            double c = b - ratio * (b - a), d = a + ratio * (b - a), fc = DistanceSquared(c), fd = DistanceSquared(d);
            while (d - c > 1e-10 * width)
            {
                if (fc < fd)
                {
                    b = d;
                    d = c;
                    fd = fc;
                    c = b - ratio * (b - a);
                    fc = DistanceSquared(c);
                }
                else
                {
                    a = c;
                    c = d;
                    fc = fd;
                    d = a + ratio * (b - a);
                    fd = DistanceSquared(d);
                }
            }
            double best = (c + d) / 2;
            // The ends themselves, which the search only approaches.
            foreach (double t in new[] { start, end })
            {
                if (DistanceSquared(t) < DistanceSquared(best))
                    best = t;
            }
            return best;
        }

        /// <summary>
        /// The parameter of the curve point nearest a point: the nearest sample chord and its neighbours searched,
        /// the best finished on the sign change of (C(t) - P) . C'(t), as the squared distance is flat there.
        /// </summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            var samples = SampleParameters();
            var points = PointsAt(samples);
            int nearest = 0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                double distance = new Line(points[i], points[i + 1]).DistanceTo(testPoint, true);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    nearest = i;
                }
            }
            t = samples[0];
            bestDistance = double.MaxValue;
            double width = 0;
            for (int i = Math.Max(0, nearest - 1); i <= Math.Min(samples.Length - 2, nearest + 1); i++)
            {
                double candidate = ClosestParameter(testPoint, samples[i], samples[i + 1]);
                double distance = PointAt(candidate).DistanceTo(testPoint);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    t = candidate;
                    width = samples[i + 1] - samples[i];
                }
            }
            double G(double x) => (PointAt(x) - testPoint) * Derivative(x, 1e-4 * width);
            var domain = Domain;
            double lo = Math.Max(domain.T0, t - 1e-5 * width), hi = Math.Min(domain.T1, t + 1e-5 * width);
            if (G(lo) < 0 && G(hi) > 0)
            {
                for (int i = 0; i < 40; i++)
                {
                    double mid = (lo + hi) / 2;
                    if (G(mid) < 0)
                        lo = mid;
                    else
                        hi = mid;
                }
                t = (lo + hi) / 2;
            }
            return true;
        }

        public bool LengthParameter(double segmentLength, out double t)
        {
            t = LengthParameters(new[] { segmentLength })[0];
            return true;
        }

        public Point3d PointAtNormalizedLength(double length)
        {
            return PointAt(LengthParameters(new[] { length * GetLength() })[0]);
        }

        /// <summary>
        /// The parameters that cut the curve into pieces of equal length, with the two ends when asked.
        /// </summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1)
                return null;
            double length = GetLength();
            var t = LengthParameters(Enumerable.Range(1, segmentCount - 1).Select(i => length * i / segmentCount).ToList()).ToList();
            if (includeEnds)
            {
                t.Insert(0, Domain.T0);
                t.Add(Domain.T1);
            }
            return t.ToArray();
        }

        public bool IsShort(double tolerance) => GetLength() <= tolerance;

        /// <summary>
        /// A polyline through curve points: each sample interval is halved until its chord stays within tolerance
        /// of the curve, the tangent turns less than the angle tolerance and the chord is no longer than the
        /// maximum length, unless the chord is already shorter than the minimum length.
        /// </summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
        {
            var t = SampleParameters();
            var points = new List<Point3d> { PointAt(t[0]) };
            for (int i = 0; i + 1 < t.Length; i++)
                AddChords(t[i], t[i + 1], points[points.Count - 1], PointAt(t[i + 1]), angleTolerance, tolerance, minimumLength, maximumLength, 0, points);
            return new PolylineCurve(points);
        }

        private void AddChords(double a, double b, Point3d pa, Point3d pb, double angleTolerance, double tolerance,
            double minimumLength, double maximumLength, int depth, List<Point3d> points)
        {
            double m = (a + b) / 2, h = 1e-4 * (b - a);
            Point3d pm = PointAt(m);
            double chord = pa.DistanceTo(pb);
            bool split = depth < 10 && chord > minimumLength
                && ((maximumLength > 0 && chord > maximumLength)
                    || new Line(pa, pb).DistanceTo(pm, true) > tolerance
                    || (angleTolerance > 0 && Vector3d.VectorAngle(PointAt(a + h) - pa, pb - PointAt(b - h)) > angleTolerance));
            if (!split)
            {
                points.Add(pb);
                return;
            }
            AddChords(a, m, pa, pm, angleTolerance, tolerance, minimumLength, maximumLength, depth + 1, points);
            AddChords(m, b, pm, pb, angleTolerance, tolerance, minimumLength, maximumLength, depth + 1, points);
        }

        /// <summary>
        /// The curve's segments as separate curves; a curve of one piece gives one copy.
        /// </summary>
        public virtual Curve[] DuplicateSegments() => new[] { DuplicateCurve() };

        /// <summary>
        /// Where a point lies against a closed planar curve, both seen in the given plane: Coincident within
        /// tolerance of the curve, else Inside or Outside by the crossing count; Unset for an open curve.
        /// </summary>
        public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
        {
            if (!IsClosed)
                return PointContainment.Unset;
            ClosestPoint(testPoint, out double t);
            if (PointAt(t).DistanceTo(testPoint) <= tolerance)
                return PointContainment.Coincident;
            var p = plane.RemapToPlaneSpace(testPoint);
            var polygon = PointsAt(DenseParameters(4)).Select(plane.RemapToPlaneSpace).ToArray();
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                if ((polygon[i].Y > p.Y) != (polygon[j].Y > p.Y)
                    && p.X < polygon[j].X + (p.Y - polygon[j].Y) * (polygon[i].X - polygon[j].X) / (polygon[i].Y - polygon[j].Y))
                    inside = !inside;
            }
            return inside ? PointContainment.Inside : PointContainment.Outside;
        }

        /// <summary>
        /// The box around the sample points, each extreme refined between its neighbouring samples.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            // The accurate flag is ignored here, so both values give this refined box. RhinoCommon
            // gives a quicker estimate for false, which may be larger than the curve.
            var t = DenseParameters(2);
            var points = PointsAt(t);
            var box = new BoundingBox(points);
            Func<Point3d, double>[] coordinates = { p => p.X, p => p.Y, p => p.Z };
            foreach (var coordinate in coordinates)
            {
                foreach (int sign in new[] { -1, 1 })
                {
                    int best = 0;
                    for (int i = 1; i < points.Length; i++)
                    {
                        if (sign * coordinate(points[i]) > sign * coordinate(points[best]))
                            best = i;
                    }
                    double a = t[Math.Max(0, best - 1)], b = t[Math.Min(t.Length - 1, best + 1)];
                    Point3d extreme = PointAt(ExtremeParameter(coordinate, sign, a, b));
                    box.Union(new BoundingBox(extreme, extreme));
                }
            }
            return box;
        }

        /// <summary>
        /// The parameter in [a, b] where a coordinate (times sign) is largest, by golden-section search.
        /// </summary>
        private double ExtremeParameter(Func<Point3d, double> coordinate, int sign, double a, double b)
        {
            const double ratio = 0.6180339887498949;
            double c = b - ratio * (b - a), d = a + ratio * (b - a);
            double fc = -sign * coordinate(PointAt(c)), fd = -sign * coordinate(PointAt(d));
            for (int i = 0; i < 64 && d - c > 1e-15 * (Math.Abs(a) + Math.Abs(b) + 1); i++)
            {
                if (fc < fd)
                {
                    b = d;
                    d = c;
                    fd = fc;
                    c = b - ratio * (b - a);
                    fc = -sign * coordinate(PointAt(c));
                }
                else
                {
                    a = c;
                    c = d;
                    fc = fd;
                    d = a + ratio * (b - a);
                    fd = -sign * coordinate(PointAt(d));
                }
            }
            return (c + d) / 2;
        }

        /// <summary>
        /// A NurbsCurve through every point (consecutive duplicates dropped) with chord-length parameters.
        /// </summary>
        public static NurbsCurve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree)
        {
            return CreateInterpolatedCurve(points, degree, CurveKnotStyle.Chord);
        }

        /// <summary>
        /// A NurbsCurve through every point (consecutive duplicates dropped): global interpolation with chord-length
        /// (Chord) or equally spaced (Uniform) parameters; fewer points than degree + 1 lower the degree. Null for
        /// fewer than two distinct points.
        /// </summary>
        public static NurbsCurve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots)
        {
            var distinct = new List<Point3d>();
            foreach (var p in points)
            {
                if (distinct.Count == 0 || distinct[distinct.Count - 1].DistanceTo(p) > 1e-12)
                    distinct.Add(p);
            }
            return distinct.Count < 2 ? null : NurbsCurve.Interpolate(distinct, degree, knots == CurveKnotStyle.Chord);
        }

        /// <summary>
        /// Chains curves whose ends meet (within 1e-6) into polycurves, reversing copies as needed; a curve that
        /// meets no other comes back as a copy.
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
        {
            var pool = inputCurves.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var chain = new List<Curve> { pool[0] };
                pool.RemoveAt(0);
                bool grown = true;
                while (grown && pool.Count > 0 && chain[0].PointAtStart.DistanceTo(chain[chain.Count - 1].PointAtEnd) > JoinTolerance)
                {
                    grown = false;
                    Point3d start = chain[0].PointAtStart, end = chain[chain.Count - 1].PointAtEnd;
                    for (int i = 0; i < pool.Count && !grown; i++)
                    {
                        var c = pool[i];
                        if (c.PointAtStart.DistanceTo(end) <= JoinTolerance || (c.PointAtEnd.DistanceTo(end) <= JoinTolerance && c.Reverse()))
                        {
                            chain.Add(c);
                            grown = true;
                        }
                        else if (c.PointAtEnd.DistanceTo(start) <= JoinTolerance || (c.PointAtStart.DistanceTo(start) <= JoinTolerance && c.Reverse()))
                        {
                            chain.Insert(0, c);
                            grown = true;
                        }
                        if (grown)
                            pool.RemoveAt(i);
                    }
                }
                if (chain.Count == 1)
                {
                    result.Add(chain[0]);
                    continue;
                }
                var joined = new PolyCurve();
                foreach (var c in chain)
                    joined.segments.Add(c);
                result.Add(joined);
            }
            return result.ToArray();
        }
    }
}
