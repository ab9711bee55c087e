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

        /// <summary>
        /// Internal in this stub, while RhinoCommon's LineCurve.Line is a public property with get
        /// and set.
        /// </summary>
        internal Line Line { get; set; }

        public override Interval Domain => new Interval(0, Line.Length);

        public override Point3d PointAt(double t) => Line.PointAt(Domain.NormalizedParameterAt(t));

        public override bool IsValid => Line.From.IsValid && Line.To.IsValid && Line.Length > 0;

        internal override double[] SampleParameters() => new[] { Domain.T0, Domain.T1 };

        internal override Polyline PolylinePoints() => new Polyline { Line.From, Line.To };

        internal override Curve TrimCore(double t0, double t1) => new LineCurve(PointAt(t0), PointAt(t1));

        /// <summary>
        /// The domain stays [0, length] after reversing, because it is recomputed from the line
        /// each time; in Rhino, reversing a curve turns its domain [a, b] into [-b, -a].
        /// </summary>
        public override bool Reverse()
        {
            Line = new Line(Line.To, Line.From);
            return true;
        }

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

    /// <summary>
    /// A polyline as a curve: parameter i at vertex i.
    /// </summary>
    public class PolylineCurve : Curve
    {
        internal readonly List<Point3d> points;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            this.points = new List<Point3d>(points);
        }

        public override bool IsValid => points.Count >= 2;

        public override Interval Domain => new Interval(0, points.Count - 1);

        public override Point3d PointAt(double t)
        {
            int i = Math.Max(0, Math.Min(points.Count - 2, (int)Math.Floor(t)));
            return new Line(points[i], points[i + 1]).PointAt(t - i);
        }

        internal override double[] SampleParameters() => Enumerable.Range(0, points.Count).Select(i => (double)i).ToArray();

        internal override Polyline PolylinePoints() => new Polyline(points);

        internal override Curve TrimCore(double t0, double t1)
        {
            var piece = new List<Point3d> { PointAt(t0) };
            for (int i = (int)Math.Floor(t0) + 1; i < t1; i++)
                piece.Add(points[i]);
            piece.Add(PointAt(t1));
            return new PolylineCurve(piece);
        }

        public override Curve[] DuplicateSegments()
        {
            return Enumerable.Range(0, points.Count - 1).Select(i => (Curve)new LineCurve(points[i], points[i + 1])).ToArray();
        }

        public override bool Reverse()
        {
            // The domain stays [0, n - 1], because it depends only on the point count; Rhino's
            // Reverse would give [-(n - 1), 0].
            points.Reverse();
            return true;
        }

        public override GeometryBase Duplicate() => new PolylineCurve(points);

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                p.Transform(xform);
                points[i] = p;
            }
            return true;
        }
    }

    /// <summary>
    /// An arc or circle as a curve: the parameter is the angle in the arc's plane.
    /// </summary>
    public class ArcCurve : Curve
    {
        public ArcCurve(Arc arc)
        {
            Arc = arc;
        }

        internal Arc Arc { get; private set; }

        public override bool IsValid => Arc.IsValid;

        public override Interval Domain => new Interval(Arc.StartAngle, Arc.EndAngle);

        public override Point3d PointAt(double t) => Arc.PointAt(t);

        public override bool IsClosed => Arc.IsCircle;

        internal override double[] SampleParameters()
        {
            int n = Math.Max(4, (int)Math.Ceiling(Arc.Angle / (Math.PI / 32)));
            return Enumerable.Range(0, n + 1).Select(i => Domain.ParameterAt((double)i / n)).ToArray();
        }

        internal override bool TryGetArc(out Arc arc, double tolerance)
        {
            arc = Arc;
            return Arc.IsValid;
        }

        internal override Curve TrimCore(double t0, double t1)
        {
            return new ArcCurve(new Arc(Arc.Plane, Arc.Radius, 0) { StartAngle = t0, EndAngle = t1 });
        }

        /// <summary>
        /// Mirrors the plane's Y axis, so that angle a becomes -a and the arc runs the other way.
        /// </summary>
        public override bool Reverse()
        {
            var plane = new Plane(Arc.Center, Arc.Plane.XAxis, -Arc.Plane.YAxis);
            Arc = new Arc(plane, Arc.Radius, 0) { StartAngle = -Arc.EndAngle, EndAngle = -Arc.StartAngle };
            return true;
        }

        public override GeometryBase Duplicate() => new ArcCurve(Arc);

        public override bool Transform(Transform xform)
        {
            Point3d o = Arc.Center, x = o + Arc.Plane.XAxis * Arc.Radius, y = o + Arc.Plane.YAxis * Arc.Radius;
            o.Transform(xform);
            x.Transform(xform);
            y.Transform(xform);
            Arc = new Arc(new Plane(o, x - o, y - o), o.DistanceTo(x), 0) { StartAngle = Arc.StartAngle, EndAngle = Arc.EndAngle };
            return true;
        }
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
            // The periodic argument is ignored here, so the result is always clamped and open;
            // Rhino builds a closed periodic curve when periodic is true.
            var cvs = points.ToArray();
            degree = Math.Max(1, Math.Min(degree, cvs.Length - 1));
            var knots = new double[cvs.Length + degree - 1];
            for (int i = 0; i < knots.Length; i++)
                knots[i] = Math.Max(0, Math.Min(i - degree + 1, cvs.Length - degree));
            return new NurbsCurve(degree, knots, cvs);
        }

        public NurbsCurvePointList Points => new NurbsCurvePointList(this);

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
            int span = degree, high = n - 1;
            while (span < high)
            {
                int mid = (span + high + 1) / 2;
                if (Knot(mid) <= t)
                    span = mid;
                else
                    high = mid - 1;
            }
            Span<double> x = stackalloc double[degree + 1];
            Span<double> y = stackalloc double[degree + 1];
            Span<double> z = stackalloc double[degree + 1];
            Span<double> w = stackalloc double[degree + 1];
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


        internal override double[] SampleParameters()
        {
            var domain = Domain;
            var breaks = knots.Where(domain.IncludesParameter).Distinct().ToArray();
            int parts = degree == 1 ? 1 : 4;
            var result = new List<double> { breaks[0] };
            for (int i = 0; i + 1 < breaks.Length; i++)
                for (int j = 1; j <= parts; j++)
                    result.Add(breaks[i] + (breaks[i + 1] - breaks[i]) * j / parts);
            return result.ToArray();
        }

        internal override Polyline PolylinePoints() => degree == 1 ? new Polyline(controlPoints) : null;

        /// <summary>
        /// The piece between t0 and t1, cut out by knot insertion.
        /// </summary>
        internal override Curve TrimCore(double t0, double t1)
        {
            var k = knots.ToList();
            var rows = controlPoints.Select((c, i) =>
            {
                double w = weights == null ? 1 : weights[i];
                return new[] { c.X * w, c.Y * w, c.Z * w, w };
            }).ToList();
            Cut(degree, k, rows, t0, t1);
            return new NurbsCurve(degree, k.ToArray(), rows.Select(c => new Point3d(c[0] / c[3], c[1] / c[3], c[2] / c[3])).ToArray(),
                weights == null ? null : rows.Select(c => c[3]).ToArray());
        }

        /// <summary>
        /// Keeps the part between a and b of a spline given by its knots (Rhino's form) and control rows (homogeneous
        /// coordinates, any number per row): both are inserted (Boehm) up to full multiplicity, then the rows and knots
        /// between them are kept. Cuts within rounding of a knot are taken at that knot.
        /// </summary>
        internal static void Cut(int degree, List<double> knots, List<double[]> rows, double a, double b)
        {
            double first = knots[0], last = knots[knots.Count - 1];
            double Snap(double t) => knots.Where(x => Math.Abs(x - t) <= 1e-10 * (last - first)).DefaultIfEmpty(Math.Max(first, Math.Min(last, t))).First();
            a = Snap(a);
            b = Snap(b);
            foreach (double t in new[] { a, b })
            {
                while (knots.Count(x => x == t) < degree)
                {
                    double Knot(int i) => knots[Math.Max(0, Math.Min(knots.Count - 1, i - 1))];
                    int count = rows.Count, span = degree;
                    while (span < count - 1 && Knot(span + 1) <= t)
                        span++;
                    var inserted = new List<double[]>();
                    for (int i = 0; i <= count; i++)
                    {
                        if (i <= span - degree)
                            inserted.Add(rows[i]);
                        else if (i > span)
                            inserted.Add(rows[i - 1]);
                        else
                        {
                            double alpha = (t - Knot(i)) / (Knot(i + degree) - Knot(i));
                            inserted.Add(rows[i].Select((x, c) => (1 - alpha) * rows[i - 1][c] + alpha * x).ToArray());
                        }
                    }
                    rows.Clear();
                    rows.AddRange(inserted);
                    // Full knot u[span + 1] gets t: Rhino index span.
                    knots.Insert(span, t);
                }
            }
            int ia = knots.IndexOf(a), ib = knots.IndexOf(b);
            rows.RemoveRange(ib + 1, rows.Count - ib - 1);
            rows.RemoveRange(0, ia);
            knots.RemoveRange(ib + degree, knots.Count - ib - degree);
            knots.RemoveRange(0, ia);
        }

        /// <summary>
        /// Global interpolation (Piegl and Tiller) with chord-length or uniform parameters.
        /// </summary>
        internal static NurbsCurve Interpolate(IList<Point3d> points, int degree, bool chordLength)
        {
            int n = points.Count;
            var u = new double[n];
            for (int i = 1; i < n; i++)
                u[i] = u[i - 1] + (chordLength ? points[i].DistanceTo(points[i - 1]) : 1);
            var samples = new Point3d[n, 1];
            for (int i = 0; i < n; i++)
                samples[i, 0] = points[i];
            degree = Math.Max(1, Math.Min(degree, n - 1));
            var cvs = InterpolateRows(degree, u, samples, out double[] knots);
            return new NurbsCurve(degree, knots, Enumerable.Range(0, n).Select(i => cvs[i, 0]).ToArray());
        }

        /// <summary>
        /// Control points whose spline of that degree, on knots averaged from the parameters, passes through each
        /// column of samples at the parameters (one sample row per parameter).
        /// </summary>
        internal static Point3d[,] InterpolateRows(int degree, IList<double> parameters, Point3d[,] samples, out double[] knots)
        {
            int n = samples.GetLength(0), m = samples.GetLength(1);
            knots = new double[n + degree - 1];
            for (int i = 0; i < knots.Length; i++)
            {
                // Full knot index i + 1; interior knots average degree consecutive parameters.
                int j = i + 1 - degree;
                knots[i] = j <= 0 ? parameters[0] : j >= n - degree ? parameters[n - 1] : parameters.Skip(j).Take(degree).Average();
            }
            var matrix = new double[n, n];
            var rhs = new double[n, 3 * m];
            for (int i = 0; i < n; i++)
            {
                int first = Basis(degree, knots, parameters[i], false, out double[] values);
                for (int j = 0; j <= degree; j++)
                    matrix[i, first + j] = values[j];
                for (int j = 0; j < m; j++)
                {
                    rhs[i, 3 * j] = samples[i, j].X;
                    rhs[i, 3 * j + 1] = samples[i, j].Y;
                    rhs[i, 3 * j + 2] = samples[i, j].Z;
                }
            }
            Solve(matrix, rhs);
            var result = new Point3d[n, m];
            for (int i = 0; i < n; i++)
                for (int j = 0; j < m; j++)
                    result[i, j] = new Point3d(rhs[i, 3 * j], rhs[i, 3 * j + 1], rhs[i, 3 * j + 2]);
            return result;
        }

        /// <summary>
        /// The degree + 1 basis functions that do not vanish at t (Cox-de Boor) for knots in Rhino's form; returns the
        /// index of the first. Outside the domain the end span's polynomials are continued when extrapolate is set, else t is clamped.
        /// </summary>
        internal static int Basis(int degree, double[] knots, double t, bool extrapolate, out double[] values)
        {
            int count = knots.Length - degree + 1;
            double Knot(int i) => knots[Math.Max(0, Math.Min(knots.Length - 1, i - 1))];
            if (!extrapolate)
                t = Math.Max(Knot(degree), Math.Min(Knot(count), t));
            int span = degree;
            while (span < count - 1 && Knot(span + 1) <= t)
                span++;
            values = new double[degree + 1];
            var left = new double[degree + 1];
            var right = new double[degree + 1];
            values[0] = 1;
            for (int j = 1; j <= degree; j++)
            {
                left[j] = t - Knot(span + 1 - j);
                right[j] = Knot(span + j) - t;
                double saved = 0;
                for (int r = 0; r < j; r++)
                {
                    double temp = values[r] / (right[r + 1] + left[j - r]);
                    values[r] = saved + right[r + 1] * temp;
                    saved = left[j - r] * temp;
                }
                values[j] = saved;
            }
            return span - degree;
        }

        /// <summary>
        /// Gaussian elimination with partial pivoting; the solution replaces the right-hand sides.
        /// </summary>
        internal static void Solve(double[,] a, double[,] b)
        {
            int n = a.GetLength(0), m = b.GetLength(1);
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++)
                {
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
                        pivot = r;
                }
                for (int c = 0; c < n; c++)
                    (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                for (int c = 0; c < m; c++)
                    (b[col, c], b[pivot, c]) = (b[pivot, c], b[col, c]);
                for (int r = col + 1; r < n; r++)
                {
                    double f = a[r, col] / a[col, col];
                    if (f == 0)
                        continue;
                    for (int c = col; c < n; c++)
                        a[r, c] -= f * a[col, c];
                    for (int c = 0; c < m; c++)
                        b[r, c] -= f * b[col, c];
                }
            }
            for (int row = n - 1; row >= 0; row--)
            {
                for (int c = 0; c < m; c++)
                {
                    double sum = b[row, c];
                    for (int k = row + 1; k < n; k++)
                        sum -= a[row, k] * b[k, c];
                    b[row, c] = sum / a[row, row];
                }
            }
        }

        public override bool Reverse()
        {
            Array.Reverse(controlPoints);
            if (weights != null)
                Array.Reverse(weights);
            // Knots are mirrored with a + b - k, so the domain stays [a, b]: for example, knots 0,
            // 1, 3 become 0, 2, 3. Rhino instead changes the domain to [-b, -a].
            double a = knots[0], b = knots[knots.Length - 1];
            knots = knots.Reverse().Select(k => a + b - k).ToArray();
            return true;
        }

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
        internal ControlPoint(Point3d location, double weight)
        {
            Location = location;
            Weight = weight;
        }

        public Point3d Location { get; set; }
        internal double Weight { get; set; }
    }

    /// <summary>
    /// A chain of curve segments (gaps allowed). The domain starts at the first segment's start and gives each
    /// segment a stretch as long as its own domain.
    /// </summary>
    public class PolyCurve : Curve
    {
        internal readonly List<Curve> segments = new List<Curve>();

        public PolyCurve()
        {
        }

        public int SegmentCount => segments.Count;

        /// <summary>
        /// Appends a copy of the curve as the next segment (a polycurve stays nested); false for an invalid curve.
        /// </summary>
        public bool Append(Curve curve)
        {
            // The copy is added where it lies, so any gap is kept, and a closed polycurve is not
            // refused; RhinoCommon's Append moves the new curve's start onto the polycurve's end
            // and fails when the polycurve is closed.
            if (curve == null || !curve.IsValid)
                return false;
            segments.Add(curve.DuplicateCurve());
            return true;
        }

        public bool Append(Arc arc) => arc.IsValid && Append(new ArcCurve(arc));

        public PolyCurve DuplicatePolyCurve()
        {
            var copy = new PolyCurve();
            copy.segments.AddRange(segments.Select(s => s.DuplicateCurve()));
            return copy;
        }

        /// <summary>
        /// The segments with nested polycurves replaced by their own segments, all the way down.
        /// </summary>
        internal IEnumerable<Curve> Explode() => segments.SelectMany(s => s is PolyCurve nested ? nested.Explode() : new[] { s });

        /// <summary>
        /// Replaces nested polycurves by their segments; false when there were none.
        /// </summary>
        public bool RemoveNesting()
        {
            if (!segments.Any(s => s is PolyCurve))
                return false;
            var flat = Explode().ToList();
            segments.Clear();
            segments.AddRange(flat);
            return true;
        }

        /// <summary>
        /// Closes a gap between end and start no wider than tolerance (any gap when tolerance is 0) with a line segment.
        /// </summary>
        public bool MakeClosed(double tolerance)
        {
            if (segments.Count == 0)
                return false;
            if (IsClosed)
                return true;
            if (tolerance > 0 && PointAtEnd.DistanceTo(PointAtStart) > tolerance)
                return false;
            segments.Add(new LineCurve(PointAtEnd, PointAtStart));
            return true;
        }

        public override bool IsValid => segments.Count > 0 && segments.All(s => s.IsValid);

        public override Interval Domain
        {
            get
            {
                if (segments.Count == 0)
                    return new Interval(0, 0);
                double t0 = segments[0].Domain.T0;
                return new Interval(t0, t0 + segments.Sum(s => s.Domain.Length));
            }
        }

        /// <summary>
        /// Where each segment's stretch of the polycurve domain starts.
        /// </summary>
        private double[] SegmentStarts()
        {
            var starts = new double[segments.Count];
            double start = segments[0].Domain.T0;
            for (int i = 0; i < segments.Count; i++)
            {
                starts[i] = start;
                start += segments[i].Domain.Length;
            }
            return starts;
        }

        public override Point3d PointAt(double t)
        {
            var starts = SegmentStarts();
            int i = segments.Count - 1;
            while (i > 0 && t < starts[i])
                i--;
            var domain = segments[i].Domain;
            return segments[i].PointAt(domain.T0 + Math.Max(0, Math.Min(domain.Length, t - starts[i])));
        }

        internal override double[] SampleParameters()
        {
            var starts = SegmentStarts();
            var result = new List<double>();
            for (int i = 0; i < segments.Count; i++)
            {
                double t0 = segments[i].Domain.T0;
                foreach (double t in segments[i].SampleParameters())
                {
                    double u = starts[i] + t - t0;
                    if (result.Count == 0 || u > result[result.Count - 1])
                        result.Add(u);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The vertices of a gapless chain of straight segments; otherwise null.
        /// </summary>
        internal override Polyline PolylinePoints()
        {
            var result = new Polyline();
            foreach (var segment in Explode())
            {
                var part = segment.PolylinePoints();
                if (part == null)
                    return null;
                if (result.Count > 0)
                {
                    if (result[result.Count - 1].DistanceTo(part[0]) > ZeroTolerance)
                        return null;
                    part.RemoveAt(0);
                }
                result.AddRange(part);
            }
            return result.Count >= 2 ? result : null;
        }

        internal override Curve TrimCore(double t0, double t1)
        {
            var starts = SegmentStarts();
            var piece = new PolyCurve();
            double eps = 1e-12 * Math.Abs(Domain.Length);
            for (int i = 0; i < segments.Count; i++)
            {
                var domain = segments[i].Domain;
                double start = starts[i], end = start + domain.Length;
                double a = Math.Max(t0, start), b = Math.Min(t1, end);
                if (b - a <= eps)
                    continue;
                var part = a <= start && b >= end ? segments[i].DuplicateCurve() : segments[i].TrimCore(domain.T0 + a - start, domain.T0 + b - start);
                if (part != null)
                    piece.segments.Add(part);
            }
            return piece.segments.Count > 0 ? piece : null;
        }

        public override Curve[] DuplicateSegments() => Explode().SelectMany(s => s.DuplicateSegments()).ToArray();

        public override bool Reverse()
        {
            segments.Reverse();
            return segments.Select(s => s.Reverse()).ToList().All(ok => ok);
        }

        public override GeometryBase Duplicate() => DuplicatePolyCurve();

        public override bool Transform(Transform xform)
        {
            foreach (var s in segments)
                s.Transform(xform);
            return true;
        }
    }
}
