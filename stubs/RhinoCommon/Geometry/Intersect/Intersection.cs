// Stand-in for RhinoCommon (Rhino's SDK, not served here): plane and curve intersections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Intersect
{
    /// <summary>
    /// Intersections are found numerically. Sampled chords of both curves that come within reach
    /// seed a Gauss-Newton refinement on the curves themselves. Collinear straight pieces become
    /// overlap events, and any point event inside one of those overlaps is dropped. Results are
    /// sorted by their parameter on curve A.
    /// </summary>
    public static class Intersection
    {
        /// <summary>
        /// The line where two planes meet; false for parallel planes.
        /// </summary>
        public static bool PlanePlane(Plane planeA, Plane planeB, out Line intersectionLine)
        {
            intersectionLine = default;
            Vector3d direction = Vector3d.CrossProduct(planeA.Normal, planeB.Normal);
            double d2 = direction * direction;
            if (d2 < 1e-20)
                return false;
            double da = planeA.Normal * (Vector3d)planeA.Origin, db = planeB.Normal * (Vector3d)planeB.Origin;
            // The point on both planes nearest the world origin.
            Vector3d p = (Vector3d.CrossProduct(planeB.Normal, direction) * da + Vector3d.CrossProduct(direction, planeA.Normal) * db) / d2;
            direction.Unitize();
            var start = (Point3d)p;
            intersectionLine = new Line(start, start + direction);
            return true;
        }

        /// <summary>
        /// Where two curves meet. Both are cut into chords between their sample points; chords that come within
        /// reach give a start for Gauss-Newton on the curves themselves, kept when the points end up within
        /// tolerance. Collinear straight pieces (within overlapTolerance of each other, sharing more than
        /// tolerance of length) give overlap events with both parameter intervals.
        /// </summary>
        public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
        {
            double lineTolerance = overlapTolerance > 0 ? overlapTolerance : tolerance;
            bool straightA = curveA.TryGetPolyline(out _) || curveA.IsLinear(), straightB = curveB.TryGetPolyline(out _) || curveB.IsLinear();
            var ta = curveA.SampleParameters();
            var tb = curveB.SampleParameters();
            var pa = ta.Select(curveA.PointAt).ToArray();
            var pb = tb.Select(curveB.PointAt).ToArray();
            var overlaps = new List<IntersectionEvent>();
            var points = new List<IntersectionEvent>();
            for (int i = 0; i + 1 < pa.Length; i++)
            {
                var chordA = new Line(pa[i], pa[i + 1]);
                for (int j = 0; j + 1 < pb.Length; j++)
                {
                    var chordB = new Line(pb[j], pb[j + 1]);
                    double reach = straightA && straightB ? tolerance : tolerance + 0.25 * (chordA.Length + chordB.Length);
                    if (!BoxesMeet(chordA, chordB, reach))
                        continue;
                    if (straightA && straightB && IsParallel(chordA, chordB))
                    {
                        if (chordA.DistanceTo(chordB.From, false) <= lineTolerance && chordA.DistanceTo(chordB.To, false) <= lineTolerance)
                            AddCollinear(curveA, curveB, ta[i], ta[i + 1], tb[j], tb[j + 1], chordA, chordB, tolerance, overlaps, points);
                        continue;
                    }
                    ChordClosest(chordA, chordB, out double u, out double v);
                    if (chordA.PointAt(u).DistanceTo(chordB.PointAt(v)) > reach)
                        continue;
                    double s = ta[i] + u * (ta[i + 1] - ta[i]), t = tb[j] + v * (tb[j + 1] - tb[j]);
                    if (Refine(curveA, curveB, ref s, ref t, tolerance))
                        AddPoint(curveA, curveB, s, t, tolerance, points);
                }
            }
            var events = overlaps.Concat(points.Where(e => !overlaps.Any(o => o.OverlapA.IncludesParameter(e.ParameterA))))
                .OrderBy(e => e.IsPoint ? e.ParameterA : e.OverlapA.Min).ToList();
            return new CurveIntersections(events);
        }

        private static bool BoxesMeet(Line a, Line b, double reach)
        {
            return Math.Max(a.From.X, a.To.X) + reach >= Math.Min(b.From.X, b.To.X) && Math.Max(b.From.X, b.To.X) + reach >= Math.Min(a.From.X, a.To.X)
                && Math.Max(a.From.Y, a.To.Y) + reach >= Math.Min(b.From.Y, b.To.Y) && Math.Max(b.From.Y, b.To.Y) + reach >= Math.Min(a.From.Y, a.To.Y)
                && Math.Max(a.From.Z, a.To.Z) + reach >= Math.Min(b.From.Z, b.To.Z) && Math.Max(b.From.Z, b.To.Z) + reach >= Math.Min(a.From.Z, a.To.Z);
        }

        private static bool IsParallel(Line a, Line b)
        {
            return Vector3d.CrossProduct(a.Direction, b.Direction).Length <= 1e-9 * a.Length * b.Length;
        }

        /// <summary>
        /// Two collinear straight pieces: the stretch they share is an overlap when longer than tolerance,
        /// else a touching point when their ends are within tolerance.
        /// </summary>
        private static void AddCollinear(Curve curveA, Curve curveB, double a0, double a1, double b0, double b1, Line chordA, Line chordB,
            double tolerance, List<IntersectionEvent> overlaps, List<IntersectionEvent> points)
        {
            double u0 = chordA.ClosestParameter(chordB.From, false), u1 = chordA.ClosestParameter(chordB.To, false);
            double lo = Math.Max(0, Math.Min(u0, u1)), hi = Math.Min(1, Math.Max(u0, u1));
            double shared = (hi - lo) * chordA.Length;
            if (shared < -tolerance)
                return;
            Point3d start = chordA.PointAt(Math.Min(lo, hi)), end = chordA.PointAt(Math.Max(lo, hi));
            if (shared <= tolerance)
            {
                double s = curveA.ClosestParameter(start, a0, a1), t = curveB.ClosestParameter(start, b0, b1);
                AddPoint(curveA, curveB, s, t, tolerance, points);
                return;
            }
            overlaps.Add(new IntersectionEvent
            {
                IsPoint = false,
                OverlapA = new Interval(curveA.ClosestParameter(start, a0, a1), curveA.ClosestParameter(end, a0, a1)),
                OverlapB = new Interval(curveB.ClosestParameter(start, b0, b1), curveB.ClosestParameter(end, b0, b1))
            });
        }

        private static void AddPoint(Curve curveA, Curve curveB, double s, double t, double tolerance, List<IntersectionEvent> points)
        {
            Point3d a = curveA.PointAt(s), b = curveB.PointAt(t);
            if (points.Any(e => curveA.PointAt(e.ParameterA).DistanceTo(a) <= tolerance && curveB.PointAt(e.ParameterB).DistanceTo(b) <= tolerance))
                return;
            points.Add(new IntersectionEvent { IsPoint = true, ParameterA = s, ParameterB = t });
        }

        /// <summary>
        /// The parameters (0 to 1 on each) of the closest points of two segments.
        /// </summary>
        private static void ChordClosest(Line p, Line q, out double s, out double t)
        {
            Vector3d d1 = p.Direction, d2 = q.Direction, r = p.From - q.From;
            double a = d1 * d1, e = d2 * d2, f = d2 * r, c = d1 * r, b = d1 * d2;
            double Clamp(double x) => Math.Max(0, Math.Min(1, x));
            if (a <= 0 || e <= 0)
            {
                s = a <= 0 ? 0 : Clamp(-c / a);
                t = e <= 0 ? 0 : Clamp((b * s + f) / e);
                return;
            }
            double denominator = a * e - b * b;
            s = denominator > 1e-14 * a * e ? Clamp((b * f - c * e) / denominator) : 0;
            t = (b * s + f) / e;
            if (t < 0)
            {
                t = 0;
                s = Clamp(-c / a);
            }
            else if (t > 1)
            {
                t = 1;
                s = Clamp((b - c) / a);
            }
        }

        /// <summary>
        /// Gauss-Newton on |A(s) - B(t)|, both parameters kept in their domains; true when the points end within tolerance.
        /// </summary>
        private static bool Refine(Curve curveA, Curve curveB, ref double s, ref double t, double tolerance)
        {
            Interval da = curveA.Domain, db = curveB.Domain;
            for (int i = 0; i < 50; i++)
            {
                Vector3d f = curveA.PointAt(s) - curveB.PointAt(t);
                if (f.Length <= 1e-12)
                    break;
                Vector3d ja = curveA.Derivative(s, 1e-7 * da.Length), jb = -curveB.Derivative(t, 1e-7 * db.Length);
                double a11 = ja * ja, a12 = ja * jb, a22 = jb * jb, r1 = -(ja * f), r2 = -(jb * f);
                double det = a11 * a22 - a12 * a12, ds, dt;
                if (det > 1e-10 * a11 * a22)
                {
                    ds = (r1 * a22 - r2 * a12) / det;
                    dt = (a11 * r2 - a12 * r1) / det;
                }
                else
                {
                    ds = a11 > 0 ? r1 / a11 : 0;
                    dt = a22 > 0 ? r2 / a22 : 0;
                }
                double s1 = Math.Max(da.T0, Math.Min(da.T1, s + ds)), t1 = Math.Max(db.T0, Math.Min(db.T1, t + dt));
                if (Math.Abs(s1 - s) <= 1e-15 * (1 + Math.Abs(s)) && Math.Abs(t1 - t) <= 1e-15 * (1 + Math.Abs(t)))
                    break;
                s = s1;
                t = t1;
            }
            return curveA.PointAt(s).DistanceTo(curveB.PointAt(t)) <= tolerance;
        }
    }

    /// <summary>
    /// Unlike RhinoCommon's IntersectionEvent, this stub has no PointA or PointB, so intersection
    /// points must come from evaluating the curves at ParameterA and ParameterB.
    /// </summary>
    public class IntersectionEvent
    {
        public bool IsPoint { get; internal set; }
        public bool IsOverlap => !IsPoint;
        public double ParameterA { get; internal set; }
        public double ParameterB { get; internal set; }
        public Interval OverlapA { get; internal set; }
        public Interval OverlapB { get; internal set; }
    }

    /// <summary>
    /// Unlike RhinoCommon's CurveIntersections, this stub has no indexer, so events are reached
    /// only by enumeration or LINQ.
    /// </summary>
    public class CurveIntersections : IEnumerable<IntersectionEvent>
    {
        private readonly List<IntersectionEvent> events;

        internal CurveIntersections(List<IntersectionEvent> events)
        {
            this.events = events;
        }

        public int Count => events.Count;

        public IEnumerator<IntersectionEvent> GetEnumerator() => events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
