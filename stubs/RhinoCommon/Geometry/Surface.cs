// Stand-in for RhinoCommon (Rhino's SDK, not served here): the surface base class and NURBS surfaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// A parametric surface. Subclasses give the domains, evaluation, transform and copy;
    /// the analysing and editing members here work on any surface (derivatives by central differences,
    /// editing on the NURBS form).
    /// </summary>
    public abstract class Surface : GeometryBase
    {
        public abstract Interval Domain(int direction);

        public abstract bool SetDomain(int direction, Interval domain);

        public abstract Point3d PointAt(double u, double v);

        /// <summary>
        /// The NURBS form the editing members work on: the surface itself or a face's underlying surface.
        /// </summary>
        internal abstract NurbsSurface AsNurbs();

        /// <summary>
        /// First partial derivatives by central differences (second-order one-sided ones at the domain's ends).
        /// </summary>
        internal void Derivatives(double u, double v, out Vector3d su, out Vector3d sv)
        {
            su = Difference(Domain(0), u, t => PointAt(t, v));
            sv = Difference(Domain(1), v, t => PointAt(u, t));
        }

        private static Vector3d Difference(Interval d, double t, Func<double, Point3d> f)
        {
            double h = 1e-6 * Math.Abs(d.Length);
            if (t - h < d.Min)
                return ((f(t + h) - f(t)) * 4 - (f(t + 2 * h) - f(t))) / (2 * h);
            if (t + h > d.Max)
                return ((f(t) - f(t - h)) * 4 - (f(t) - f(t - 2 * h))) / (2 * h);
            return (f(t + h) - f(t - h)) / (2 * h);
        }

        /// <summary>
        /// The unit normal Su x Sv; at a collapsed point (a pole) it is extrapolated from two points just inside the domain.
        /// </summary>
        public virtual Vector3d NormalAt(double u, double v)
        {
            Vector3d RawNormal(double step)
            {
                double uu = u + step * (Domain(0).Mid - u), vv = v + step * (Domain(1).Mid - v);
                Derivatives(uu, vv, out Vector3d su, out Vector3d sv);
                Vector3d n = Vector3d.CrossProduct(su, sv);
                return n.Length > 1e-12 * su.Length * sv.Length && n.Unitize() ? n : Vector3d.Zero;
            }
            Vector3d normal = RawNormal(0);
            for (double step = 1e-5; normal.IsZero && step < 0.1; step *= 10)
                normal = RawNormal(step) * 2 - RawNormal(2 * step);
            normal.Unitize();
            return normal;
        }

        /// <summary>
        /// Evaluates a grid of points over the domain, count by count.
        /// </summary>
        internal Point3d[,] SampleGrid(int uCount, int vCount)
        {
            Interval du = Domain(0), dv = Domain(1);
            var grid = new Point3d[uCount, vCount];
            for (int i = 0; i < uCount; i++)
                for (int j = 0; j < vCount; j++)
                    grid[i, j] = PointAt(du.ParameterAt(i / (uCount - 1.0)), dv.ParameterAt(j / (vCount - 1.0)));
            return grid;
        }

        public bool IsPlanar() => IsPlanar(1e-6);

        /// <summary>
        /// True when a grid of surface points lies within tolerance of the tangent plane at the domain's middle.
        /// </summary>
        public bool IsPlanar(double tolerance)
        {
            Plane plane = MidPlane();
            return plane.ZAxis.IsValid && !plane.ZAxis.IsZero && SampleGrid(9, 9).Cast<Point3d>().All(p => Math.Abs(plane.DistanceTo(p)) <= tolerance);
        }

        private Plane MidPlane()
        {
            double u = Domain(0).Mid, v = Domain(1).Mid;
            Derivatives(u, v, out Vector3d su, out _);
            Vector3d n = NormalAt(u, v);
            return new Plane(PointAt(u, v), su, Vector3d.CrossProduct(n, su));
        }

        /// <summary>
        /// The plane of a planar surface, at the middle of its domain with X along the u direction.
        /// </summary>
        public bool TryGetPlane(out Plane plane)
        {
            plane = MidPlane();
            if (IsPlanar())
                return true;
            plane = new Plane(Point3d.Unset, Vector3d.ZAxis);
            return false;
        }

        /// <summary>
        /// Principal curvatures from the two fundamental forms (second derivatives by central differences).
        /// </summary>
        public SurfaceCurvature CurvatureAt(double u, double v)
        {
            SecondDerivatives(u, v, out Vector3d su, out Vector3d sv, out Vector3d suu, out Vector3d suv, out Vector3d svv);
            Vector3d n = Vector3d.CrossProduct(su, sv);
            n.Unitize();
            double e = su * su, f = su * sv, g = sv * sv, l = suu * n, m = suv * n, nn = svv * n;
            double det = e * g - f * f;
            if (det <= 0)
                return new SurfaceCurvature(0, 0);
            double gauss = (l * nn - m * m) / det, mean = (e * nn - 2 * f * m + g * l) / (2 * det);
            double root = Math.Sqrt(Math.Max(0, mean * mean - gauss));
            return new SurfaceCurvature(mean + root, mean - root);
        }

        /// <summary>
        /// First and second partial derivatives by central differences, the stencil kept inside the domain.
        /// </summary>
        internal void SecondDerivatives(double u, double v, out Vector3d su, out Vector3d sv, out Vector3d suu, out Vector3d suv, out Vector3d svv)
        {
            Interval du = Domain(0), dv = Domain(1);
            double hu = 1e-4 * Math.Abs(du.Length), hv = 1e-4 * Math.Abs(dv.Length);
            u = Math.Max(du.Min + hu, Math.Min(du.Max - hu, u));
            v = Math.Max(dv.Min + hv, Math.Min(dv.Max - hv, v));
            Point3d p = PointAt(u, v);
            Point3d pu0 = PointAt(u - hu, v), pu1 = PointAt(u + hu, v), pv0 = PointAt(u, v - hv), pv1 = PointAt(u, v + hv);
            su = (pu1 - pu0) / (2 * hu);
            sv = (pv1 - pv0) / (2 * hv);
            suu = ((pu1 - p) + (pu0 - p)) / (hu * hu);
            svv = ((pv1 - p) + (pv0 - p)) / (hv * hv);
            suv = ((PointAt(u + hu, v + hv) - PointAt(u + hu, v - hv)) - (PointAt(u - hu, v + hv) - PointAt(u - hu, v - hv))) / (4 * hu * hv);
        }

        public int Degree(int direction) => AsNurbs().degrees[direction];

        /// <summary>
        /// True when the two sides of the domain across that direction coincide.
        /// </summary>
        public bool IsClosed(int direction)
        {
            Interval d = Domain(direction), other = Domain(1 - direction);
            double size = GetBoundingBox(false).Diagonal.Length;
            for (int k = 0; k <= 8; k++)
            {
                double c = other.ParameterAt(k / 8.0);
                Point3d a = direction == 0 ? PointAt(d.T0, c) : PointAt(c, d.T0);
                Point3d b = direction == 0 ? PointAt(d.T1, c) : PointAt(c, d.T1);
                if (a.DistanceTo(b) > 1e-9 * (1 + size))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Always false: every surface here has clamped knots.
        /// </summary>
        public bool IsPeriodic(int direction) => false;

        /// <summary>
        /// The iso curve, exact on the NURBS form: direction 0 runs along u at v = c, direction 1 along v at u = c.
        /// </summary>
        public Curve IsoCurve(int direction, double constantParameter) => AsNurbs().ExtractIsoCurve(direction, constantParameter);

        /// <summary>
        /// The part of the surface over the given intervals (clipped to the domain), cut out exactly by knot insertion.
        /// </summary>
        public Surface Trim(Interval u, Interval v)
        {
            var s = AsNurbs();
            Interval du = s.Domain(0), dv = s.Domain(1);
            double u0 = Math.Max(u.Min, du.Min), u1 = Math.Min(u.Max, du.Max), v0 = Math.Max(v.Min, dv.Min), v1 = Math.Min(v.Max, dv.Max);
            if (u1 - u0 <= 1e-12 * Math.Abs(du.Length) || v1 - v0 <= 1e-12 * Math.Abs(dv.Length))
                return null;
            return s.SubSurface(0, u0, u1).Transposed().SubSurface(0, v0, v1).Transposed();
        }

        /// <summary>
        /// The surface with u and v swapped (its normal reverses).
        /// </summary>
        public Surface Transpose() => AsNurbs().Transposed();

        public NurbsSurface ToNurbsSurface() => (NurbsSurface)AsNurbs().Duplicate();

        public Brep ToBrep() => Brep.CreateFromSurface(this);

        /// <summary>
        /// The nearest surface point: the best of a grid of samples (a few per control point), refined by Newton steps.
        /// </summary>
        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Interval du = Domain(0), dv = Domain(1);
            var s = AsNurbs();
            int nu = 2 * s.Points.CountU + 1, nv = 2 * s.Points.CountV + 1;
            var grid = SampleGrid(nu, nv);
            double best = double.MaxValue;
            u = du.T0;
            v = dv.T0;
            for (int i = 0; i < nu; i++)
            {
                for (int j = 0; j < nv; j++)
                {
                    double d = grid[i, j].DistanceTo(testPoint);
                    if (d < best)
                    {
                        best = d;
                        u = du.ParameterAt(i / (nu - 1.0));
                        v = dv.ParameterAt(j / (nv - 1.0));
                    }
                }
            }
            RefineClosestPoint(testPoint, ref u, ref v);
            // This stub always reports success, while RhinoCommon's ClosestPoint returns false
            // when it fails.
            return true;
        }

        /// <summary>
        /// Newton steps on the squared distance from a starting (u, v), each damped until the distance does not grow.
        /// </summary>
        internal void RefineClosestPoint(Point3d testPoint, ref double u, ref double v)
        {
            Interval du = Domain(0), dv = Domain(1);
            double best = PointAt(u, v).DistanceTo(testPoint);
            for (int iteration = 0; iteration < 50; iteration++)
            {
                // Newton on the squared distance; Gauss-Newton where the Hessian is not positive.
                SecondDerivatives(u, v, out _, out _, out Vector3d suu, out Vector3d suv, out Vector3d svv);
                Derivatives(u, v, out Vector3d su, out Vector3d sv);
                Vector3d r = testPoint - PointAt(u, v);
                double ru = r * su, rv = r * sv;
                double a = su * su - r * suu, b = su * sv - r * suv, c = sv * sv - r * svv;
                if (a <= 0 || a * c - b * b <= 1e-12 * a * c)
                {
                    a = su * su;
                    b = su * sv;
                    c = sv * sv;
                }
                double det = a * c - b * b, stepU, stepV;
                if (det > 1e-12 * a * c)
                {
                    stepU = (c * ru - b * rv) / det;
                    stepV = (a * rv - b * ru) / det;
                }
                else
                {
                    stepU = a > 1e-24 ? ru / a : 0;
                    stepV = c > 1e-24 ? rv / c : 0;
                }
                // Damped step: halved until the distance does not grow beyond rounding.
                bool moved = false;
                for (double scale = 1; scale > 1e-4 && !moved; scale /= 2)
                {
                    double nu2 = Math.Max(du.Min, Math.Min(du.Max, u + scale * stepU));
                    double nv2 = Math.Max(dv.Min, Math.Min(dv.Max, v + scale * stepV));
                    double d = PointAt(nu2, nv2).DistanceTo(testPoint);
                    if (d <= best * (1 + 1e-12) + 1e-15)
                    {
                        moved = Math.Abs(nu2 - u) > 1e-15 * Math.Abs(du.Length) || Math.Abs(nv2 - v) > 1e-15 * Math.Abs(dv.Length);
                        best = Math.Min(best, d);
                        u = nu2;
                        v = nv2;
                    }
                }
                if (!moved)
                    break;
            }
        }

        /// <summary>
        /// A NurbsSurface of exactly those degrees and control point counts interpolating a grid of this surface's points.
        /// </summary>
        public Surface Rebuild(int uDegree, int vDegree, int uPointCount, int vPointCount)
        {
            if (uDegree < 1 || vDegree < 1 || uPointCount <= uDegree || vPointCount <= vDegree)
                return null;
            return NurbsSurface.Fit(PointAt, Domain(0), Domain(1), uDegree, vDegree, uPointCount, vPointCount);
        }

        /// <summary>
        /// A 3D curve on the surface through the given (u, v) points: a cubic through them in the domain, mapped onto the
        /// surface at more and more samples until the mapped curve stays within tolerance of the surface.
        /// </summary>
        public NurbsCurve InterpolatedCurveOnSurfaceUV(IEnumerable<Point2d> points, double tolerance)
        {
            var uv = points.Select(p => new Point3d(p.X, p.Y, 0)).ToList();
            if (uv.Count < 2)
                return null;
            var uvCurve = Curve.CreateInterpolatedCurve(uv, 3);
            NurbsCurve curve = null;
            for (int count = 4 * uv.Count; count <= 1024; count *= 2)
            {
                var samples = new List<Point3d>();
                var sampleUV = new List<Point3d>();
                for (int k = 0; k <= count; k++)
                {
                    // Samples that fall together (a pole, or the domain's edge) are kept once.
                    Point3d q = uvCurve.PointAt(uvCurve.Domain.ParameterAt(k / (double)count));
                    Point3d p = PointAt(q.X, q.Y);
                    if (k == count && uv[0].DistanceTo(uv[uv.Count - 1]) < 1e-12)
                        p = samples[0];
                    if (samples.Count > 0 && p.DistanceTo(samples[samples.Count - 1]) <= 1e-3 * tolerance)
                        samples.RemoveAt(samples.Count - 1);
                    else
                        sampleUV.Add(q);
                    samples.Add(p);
                }
                curve = Curve.CreateInterpolatedCurve(samples, 3);
                // Each point half way between samples, refined from the surface parameters of its nearest sample.
                bool within = true;
                for (int k = 0; k < samples.Count - 1 && within; k++)
                {
                    Point3d m = curve.PointAt(curve.Domain.ParameterAt((k + 0.5) / (samples.Count - 1)));
                    int nearest = Enumerable.Range(0, samples.Count).OrderBy(i => samples[i].DistanceTo(m)).First();
                    double cu = sampleUV[nearest].X, cv = sampleUV[nearest].Y;
                    RefineClosestPoint(m, ref cu, ref cv);
                    within = PointAt(cu, cv).DistanceTo(m) <= tolerance;
                }
                if (within)
                    break;
            }
            return curve;
        }

        /// <summary>
        /// The surface made longer by that length across one side of its domain: smooth continues the side's last span,
        /// otherwise the surface goes on straight along its cross tangent. Refitted with three more rows across that side.
        /// </summary>
        public Surface Extend(IsoStatus edge, double extensionLength, bool smooth)
        {
            if (edge == IsoStatus.None || extensionLength <= 0)
                return null;
            var s = AsNurbs();
            int dir = edge == IsoStatus.West || edge == IsoStatus.East ? 0 : 1;
            bool atEnd = edge == IsoStatus.East || edge == IsoStatus.North;
            Interval d = s.Domain(dir), other = s.Domain(1 - dir);
            double side = atEnd ? d.T1 : d.T0;
            // Cross-tangent speed along the side, averaged, turns the length into a parameter step.
            double speed = 0;
            for (int k = 0; k <= 4; k++)
            {
                double c = other.ParameterAt(k / 4.0);
                s.Derivatives(dir == 0 ? side : c, dir == 0 ? c : side, out Vector3d su, out Vector3d sv);
                speed += (dir == 0 ? su : sv).Length / 5;
            }
            if (speed <= 0)
                return null;
            double step = extensionLength / speed;
            Interval extended = atEnd ? new Interval(d.T0, d.T1 + step) : new Interval(d.T0 - step, d.T1);
            Func<double, double, Point3d> f = (a, c) =>
            {
                if (d.IncludesParameter(a))
                    return dir == 0 ? s.PointAt(a, c) : s.PointAt(c, a);
                if (smooth)
                    return dir == 0 ? s.Evaluate(a, c, true) : s.Evaluate(c, a, true);
                Point3d p = dir == 0 ? s.PointAt(side, c) : s.PointAt(c, side);
                s.Derivatives(dir == 0 ? side : c, dir == 0 ? c : side, out Vector3d su, out Vector3d sv);
                Vector3d t = dir == 0 ? su : sv;
                t.Unitize();
                return p + t * ((a - side) * extensionLength / step);
            };
            int count = s.Points.Count(dir) + 3, otherCount = s.Points.Count(1 - dir);
            var fitted = NurbsSurface.Fit(f, extended, other, s.degrees[dir], s.degrees[1 - dir], count, otherCount);
            return dir == 0 ? fitted : fitted.Transposed();
        }

        /// <summary>
        /// The box around a grid of surface points, each extreme then pushed outward by a pattern search.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            Interval du = Domain(0), dv = Domain(1);
            int n = 17;
            var grid = SampleGrid(n, n);
            var box = new BoundingBox(grid.Cast<Point3d>());
            // Here the quick box only spans a 17 by 17 grid of surface points, so it can fall
            // short of the surface. RhinoCommon's estimated boxes are as large as the accurate box
            // or larger.
            if (!accurate)
                return box;
            for (int axis = 0; axis < 3; axis++)
            {
                foreach (int sign in new[] { -1, 1 })
                {
                    Func<Point3d, double> score = p => sign * (axis == 0 ? p.X : axis == 1 ? p.Y : p.Z);
                    int bi = 0, bj = 0;
                    for (int i = 0; i < n; i++)
                        for (int j = 0; j < n; j++)
                            if (score(grid[i, j]) > score(grid[bi, bj]))
                            {
                                bi = i;
                                bj = j;
                            }
                    double u = du.ParameterAt(bi / (n - 1.0)), v = dv.ParameterAt(bj / (n - 1.0)), hu = du.Length / n, hv = dv.Length / n;
                    Point3d best = grid[bi, bj];
                    for (int iteration = 0; iteration < 60 && Math.Abs(hu) + Math.Abs(hv) > 1e-12 * (Math.Abs(du.Length) + Math.Abs(dv.Length)); iteration++)
                    {
                        bool improved = false;
                        foreach (var (a, b) in new[] { (hu, 0.0), (-hu, 0.0), (0.0, hv), (0.0, -hv) })
                        {
                            double uu = Math.Max(du.Min, Math.Min(du.Max, u + a)), vv = Math.Max(dv.Min, Math.Min(dv.Max, v + b));
                            Point3d p = PointAt(uu, vv);
                            if (score(p) > score(best))
                            {
                                best = p;
                                u = uu;
                                v = vv;
                                improved = true;
                            }
                        }
                        if (!improved)
                        {
                            hu /= 2;
                            hv /= 2;
                        }
                    }
                    box.Union(new BoundingBox(best, best));
                }
            }
            return box;
        }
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
        internal static NurbsSurface CreateSphere(Point3d center, double radius)
        {
            double h = Math.Sqrt(0.5);
            // Unit circle in 9 quadratic control points, and the meridian half circle in 5 (radial, height).
            double[] cx = { 1, 1, 0, -1, -1, -1, 0, 1, 1 }, cy = { 0, 1, 1, 1, 0, -1, -1, -1, 0 };
            double[] cw = { 1, h, 1, h, 1, h, 1, h, 1 };
            double[] mr = { 0, 1, 1, 1, 0 }, mz = { -1, -1, 0, 1, 1 }, mw = { 1, h, 1, h, 1 };
            var points = new Point3d[9, 5];
            var weights = new double[9, 5];
            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    points[i, j] = center + new Vector3d(cx[i] * mr[j], cy[i] * mr[j], mz[j]) * radius;
                    weights[i, j] = cw[i] * mw[j];
                }
            }
            double q = Math.PI / 2;
            return new NurbsSurface(2, 2, new[] { 0, 0, q, q, 2 * q, 2 * q, 3 * q, 3 * q, 4 * q, 4 * q }, new[] { -q, -q, 0, 0, q, q }, points, weights);
        }

        /// <summary>
        /// A surface of those degrees and counts (knots by parameter averaging) through a count-by-count
        /// grid of f's points taken evenly over the two intervals.
        /// </summary>
        internal static NurbsSurface Fit(Func<double, double, Point3d> f, Interval uDomain, Interval vDomain, int uDegree, int vDegree, int uCount, int vCount)
        {
            uDegree = Math.Min(uDegree, uCount - 1);
            vDegree = Math.Min(vDegree, vCount - 1);
            var uParameters = Enumerable.Range(0, uCount).Select(i => uDomain.ParameterAt(i / (uCount - 1.0))).ToArray();
            var vParameters = Enumerable.Range(0, vCount).Select(j => vDomain.ParameterAt(j / (vCount - 1.0))).ToArray();
            var rows = new Point3d[uCount, vCount];
            for (int i = 0; i < uCount; i++)
                for (int j = 0; j < vCount; j++)
                    rows[i, j] = f(uParameters[i], vParameters[j]);
            var inU = NurbsCurve.InterpolateRows(uDegree, uParameters, rows, out double[] uKnots);
            var points = Swap(NurbsCurve.InterpolateRows(vDegree, vParameters, Swap(inU), out double[] vKnots));
            return new NurbsSurface(uDegree, vDegree, uKnots, vKnots, points);
        }

        private static T[,] Swap<T>(T[,] a)
        {
            if (a == null)
                return null;
            var t = new T[a.GetLength(1), a.GetLength(0)];
            for (int i = 0; i < a.GetLength(0); i++)
                for (int j = 0; j < a.GetLength(1); j++)
                    t[j, i] = a[i, j];
            return t;
        }

        public NurbsSurfacePointList Points => new NurbsSurfacePointList(this);

        public NurbsSurfaceKnotList KnotsU => new NurbsSurfaceKnotList(knots[0]);

        public NurbsSurfaceKnotList KnotsV => new NurbsSurfaceKnotList(knots[1]);

        internal override NurbsSurface AsNurbs() => this;

        public override Interval Domain(int direction) => new Interval(knots[direction][degrees[direction] - 1], knots[direction][knots[direction].Length - degrees[direction]]);

        /// <summary>
        /// Maps the knots of that direction linearly onto the new interval.
        /// </summary>
        public override bool SetDomain(int direction, Interval domain)
        {
            Interval old = Domain(direction);
            if (!domain.IsValid || domain.T1 <= domain.T0 || old.Length <= 0)
                return false;
            knots[direction] = knots[direction].Select(k => domain.ParameterAt(old.NormalizedParameterAt(k))).ToArray();
            return true;
        }

        public override Point3d PointAt(double u, double v) => Evaluate(u, v, false);

        /// <summary>
        /// Tensor-product evaluation in homogeneous coordinates; outside the domain either clamped or extrapolated.
        /// </summary>
        internal Point3d Evaluate(double u, double v, bool extrapolate)
        {
            int iu = NurbsCurve.Basis(degrees[0], knots[0], u, extrapolate, out double[] bu);
            int iv = NurbsCurve.Basis(degrees[1], knots[1], v, extrapolate, out double[] bv);
            double x = 0, y = 0, z = 0, w = 0;
            for (int a = 0; a < bu.Length; a++)
            {
                for (int b = 0; b < bv.Length; b++)
                {
                    double c = bu[a] * bv[b] * Weight(iu + a, iv + b);
                    Point3d p = controlPoints[iu + a, iv + b];
                    x += c * p.X;
                    y += c * p.Y;
                    z += c * p.Z;
                    w += c;
                }
            }
            return new Point3d(x / w, y / w, z / w);
        }

        private double Weight(int i, int j) => weights == null ? 1 : weights[i, j];

        internal NurbsCurve ExtractIsoCurve(int direction, double c)
        {
            var s = direction == 0 ? this : Transposed();
            int first = NurbsCurve.Basis(s.degrees[1], s.knots[1], c, false, out double[] b);
            int n = s.controlPoints.GetLength(0);
            var points = new Point3d[n];
            var w = new double[n];
            for (int i = 0; i < n; i++)
            {
                Vector3d sum = Vector3d.Zero;
                for (int k = 0; k < b.Length; k++)
                {
                    double f = b[k] * s.Weight(i, first + k);
                    sum += (Vector3d)s.controlPoints[i, first + k] * f;
                    w[i] += f;
                }
                points[i] = (Point3d)(sum / w[i]);
            }
            return new NurbsCurve(s.degrees[0], (double[])s.knots[0].Clone(), points, weights == null ? null : w);
        }

        internal NurbsSurface Transposed()
        {
            return new NurbsSurface(degrees[1], degrees[0], (double[])knots[1].Clone(), (double[])knots[0].Clone(), Swap(controlPoints), Swap(weights));
        }

        /// <summary>
        /// The part between a and b of the u direction: both are inserted (Boehm) up to full multiplicity, then the
        /// control rows and knots between them are kept.
        /// </summary>
        internal NurbsSurface SubSurface(int direction, double a, double b)
        {
            if (direction != 0)
                return Transposed().SubSurface(0, a, b).Transposed();
            int p = degrees[0], m = controlPoints.GetLength(1);
            var k = knots[0].ToList();
            // Homogeneous rows: each u index holds the weighted points of its row.
            var rows = new List<double[]>();
            for (int i = 0; i < controlPoints.GetLength(0); i++)
            {
                var row = new double[4 * m];
                for (int j = 0; j < m; j++)
                {
                    double w = Weight(i, j);
                    Point3d q = controlPoints[i, j];
                    row[4 * j] = q.X * w;
                    row[4 * j + 1] = q.Y * w;
                    row[4 * j + 2] = q.Z * w;
                    row[4 * j + 3] = w;
                }
                rows.Add(row);
            }
            NurbsCurve.Cut(p, k, rows, a, b);
            var points = new Point3d[rows.Count, m];
            var weights = new double[rows.Count, m];
            for (int i = 0; i < rows.Count; i++)
            {
                for (int j = 0; j < m; j++)
                {
                    double w = rows[i][4 * j + 3];
                    points[i, j] = new Point3d(rows[i][4 * j] / w, rows[i][4 * j + 1] / w, rows[i][4 * j + 2] / w);
                    weights[i, j] = w;
                }
            }
            return new NurbsSurface(p, degrees[1], k.ToArray(), (double[])knots[1].Clone(), points, this.weights == null ? null : weights);
        }

        public override GeometryBase Duplicate()
        {
            return new NurbsSurface(degrees[0], degrees[1], (double[])knots[0].Clone(), (double[])knots[1].Clone(),
                (Point3d[,])controlPoints.Clone(), (double[,])weights?.Clone());
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < controlPoints.GetLength(0); i++)
                for (int j = 0; j < controlPoints.GetLength(1); j++)
                    controlPoints[i, j].Transform(xform);
            return true;
        }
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

        internal int Count(int direction) => surface.controlPoints.GetLength(direction);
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
