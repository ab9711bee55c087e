// Stand-in for RhinoCommon (Rhino's SDK, not served here): trimmed planar faces, areas and the kernel
// operations (shell, merge, blend, refit trim). Rhino's kernel is not rebuilt; each result is computed from its input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        /// <summary>
        /// Merges pairs of adjacent untrimmed faces that lie in one plane and share a whole side into one
        /// planar face trimmed by their joined outline. Returns whether any merged.
        /// </summary>
        public bool MergeCoplanarFaces(double tolerance)
        {
            bool merged = false;
            bool found = true;
            while (found)
            {
                found = false;
                foreach (var edge in edges)
                {
                    var pair = edge.trimIndices.Select(t => trims[t].FaceIndex).Distinct().ToArray();
                    if (pair.Length != 2 || !faces[pair[0]].IsSurface || !faces[pair[1]].IsSurface)
                        continue;
                    BrepFace a = faces[pair[0]], b = faces[pair[1]];
                    if (!a.TryGetPlane(out Plane plane) || !b.TryGetPlane(out Plane other)
                        || Math.Abs(Math.Abs(plane.Normal * other.Normal) - 1) > 1e-9 || Math.Abs(plane.DistanceTo(other.Origin)) > tolerance)
                        continue;
                    var outline = Curve.JoinCurves(trims.Where(t => (t.FaceIndex == a.index || t.FaceIndex == b.index) && t.EdgeIndex != edge.index)
                        .Select(t => edges[t.EdgeIndex].DuplicateCurve()));
                    if (outline.Length != 1 || !outline[0].IsClosed)
                        continue;
                    var domain0 = a.Domain(0);
                    var domain1 = a.Domain(1);
                    var merge = new Brep();
                    foreach (var face in faces.Where(f => f != a && f != b))
                        merge.faces[merge.AddFace(face.surface, face.trimLoop, tolerance)].orientationIsReversed = face.orientationIsReversed;
                    merge.AddPlanarFace(outline[0], new Plane(plane.Origin, a.NormalAt(domain0.Mid, domain1.Mid)), tolerance);
                    ReplaceTopology(merge);
                    merged = found = true;
                    break;
                }
            }
            return merged;
        }

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance)
        {
            if (!inputLoop.IsClosed || !inputLoop.TryGetPlane(out Plane plane, tolerance))
                return null;
            if (BrepFace.VectorArea(BrepFace.LoopPolygon(inputLoop)).Length <= tolerance * tolerance)
                return null;
            var brep = new Brep();
            brep.AddPlanarFace(inputLoop.DuplicateCurve(), plane, tolerance);
            return new[] { brep };
        }

        /// <summary>
        /// The kept faces, their copies moved the distance toward the inside, and ruled strips joining each
        /// opening edge (naked, or used by a removed face) to its moved copy, joined into one brep. A copy's control
        /// points move along the normal plus a bilinear blend of corrections found at the surface's corners, where the
        /// copy keeps the distance from every kept face and stays on every removed face that meets there (trimmed
        /// copies move their loop along the normal at the middle of the domain).
        /// </summary>
        public static Brep[] CreateShell(Brep brep, IEnumerable<int> facesToRemove, double distance, double tolerance)
        {
            var removed = new HashSet<int>(facesToRemove);
            double step = 1e-3 * brep.GetBoundingBox(true).Diagonal.Length;
            var inward = new double[brep.faces.Count];
            foreach (var face in brep.faces)
            {
                double u = face.Domain(0).Mid, v = face.Domain(1).Mid;
                inward[face.index] = brep.IsPointInside(face.PointAt(u, v) + face.surface.NormalAt(u, v) * step, tolerance, false) ? 1 : -1;
            }
            var kept = brep.faces.Where(f => !removed.Contains(f.index)).ToList();
            var shell = new Brep();
            foreach (var face in kept)
                shell.faces[shell.AddFace((Surface)face.surface.Duplicate(), face.trimLoop?.DuplicateCurve(), tolerance)].orientationIsReversed = face.orientationIsReversed;
            var strips = new List<Surface>();
            foreach (var face in kept)
            {
                var outer = face.surface.ToNurbsSurface();
                var inner = (NurbsSurface)outer.Duplicate();
                Interval du = outer.Domain(0), dv = outer.Domain(1);
                Vector3d Offset(double u, double v) => outer.NormalAt(u, v) * (inward[face.index] * distance);
                // At each corner, the move that keeps the distance from every kept face there and stays on every removed one.
                var correction = new Vector3d[2, 2];
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        double u = i == 0 ? du.T0 : du.T1, v = j == 0 ? dv.T0 : dv.T1;
                        var p = outer.PointAt(u, v);
                        var normals = new List<Vector3d> { Offset(u, v) };
                        var offsets = new List<double> { distance };
                        foreach (var other in brep.faces.Where(f => f != face))
                        {
                            if (!other.surface.ClosestPoint(p, out double a, out double b) || other.PointAt(a, b).DistanceTo(p) > tolerance
                                || (!other.IsSurface && other.LoopRelation(a, b) == PointFaceRelation.Exterior))
                                continue;
                            normals.Add(other.surface.NormalAt(a, b) * inward[other.index]);
                            offsets.Add(removed.Contains(other.index) ? 0 : distance);
                        }
                        correction[i, j] = OffsetMeeting(normals, offsets) - Offset(u, v);
                    }
                }
                // Each control point moves along the normal at its Greville point plus the corners' corrections, blended bilinearly.
                for (int i = 0; i < inner.controlPoints.GetLength(0); i++)
                {
                    for (int j = 0; j < inner.controlPoints.GetLength(1); j++)
                    {
                        double u = Greville(outer, 0, i), v = Greville(outer, 1, j);
                        double s = du.NormalizedParameterAt(u), t = dv.NormalizedParameterAt(v);
                        inner.controlPoints[i, j] = inner.controlPoints[i, j] + Offset(u, v)
                            + correction[0, 0] * ((1 - s) * (1 - t)) + correction[1, 0] * (s * (1 - t)) + correction[0, 1] * ((1 - s) * t) + correction[1, 1] * (s * t);
                    }
                }
                Curve innerLoop = null;
                if (face.trimLoop != null)
                {
                    double u = du.Mid, v = dv.Mid;
                    innerLoop = face.trimLoop.DuplicateCurve();
                    innerLoop.Transform(Geometry.Transform.Translation(Offset(u, v)));
                }
                shell.faces[shell.AddFace(inner, innerLoop, tolerance)].orientationIsReversed = !face.orientationIsReversed;
                foreach (var trim in brep.trims.Where(t => t.FaceIndex == face.index))
                {
                    var edge = brep.edges[trim.EdgeIndex];
                    if (edge.trimIndices.Count > 1 && !edge.trimIndices.Any(t => removed.Contains(brep.trims[t].FaceIndex)))
                        continue;
                    if (trim.IsoStatus != IsoStatus.None)
                    {
                        strips.Add(RuledSide(outer, inner, trim.IsoStatus));
                    }
                    else
                    {
                        var moved = edge.DuplicateCurve();
                        moved.Transform(Geometry.Transform.Translation(innerLoop.PointAtStart - face.trimLoop.PointAtStart));
                        strips.Add(Loft(new[] { Samples(edge, edge.Domain, false), Samples(moved, moved.Domain, false) }));
                    }
                }
            }
            foreach (var strip in strips)
                shell.AddFace(strip, null, tolerance);
            return new[] { shell };
        }

        /// <summary>
        /// A surface from edge0 to edge1 (sampled over the given domains, each reversed when asked). Position
        /// gives a ruled surface; Tangency adds one and Curvature two control rows along each face's tangent
        /// directed away from its edge, so the blend leaves each face tangent to it.
        /// </summary>
        public static Brep[] CreateBlendSurface(BrepFace face0, BrepEdge edge0, Interval domain0, bool rev0, BlendContinuity continuity0,
            BrepFace face1, BrepEdge edge1, Interval domain1, bool rev1, BlendContinuity continuity1)
        {
            bool straight = edge0.IsLinear() && edge1.IsLinear();
            var start = Samples(edge0, domain0, rev0, straight ? 2 : 17);
            var end = Samples(edge1, domain1, rev1, straight ? 2 : 17);
            var away0 = start.Select(p => AwayFromFace(face0, edge0, p)).ToArray();
            var away1 = end.Select(p => AwayFromFace(face1, edge1, p)).ToArray();
            int c0 = (int)continuity0, c1 = (int)continuity1;
            int rowCount = 2 + c0 + c1;
            var rows = new Point3d[rowCount][];
            for (int r = 0; r < rowCount; r++)
                rows[r] = new Point3d[start.Length];
            for (int k = 0; k < start.Length; k++)
            {
                double h = start[k].DistanceTo(end[k]) / (rowCount - 1);
                rows[0][k] = start[k];
                rows[rowCount - 1][k] = end[k];
                for (int r = 1; r <= c0; r++)
                    rows[r][k] = start[k] + away0[k] * (h * r);
                for (int r = 1; r <= c1; r++)
                    rows[rowCount - 1 - r][k] = end[k] + away1[k] * (h * r);
            }
            var blend = new Brep();
            blend.AddFace(Loft(rows), null, 1e-6);
            return new[] { blend };
        }

        /// <summary>
        /// Adds a face trimmed by a closed planar loop, on a plane surface a little larger than the loop (the
        /// loop's rectangle in the plane's frame grown by a twentieth of its larger side on every side).
        /// </summary>
        private void AddPlanarFace(Curve loop, Plane plane, double tolerance)
        {
            var box = new BoundingBox(BrepFace.LoopPolygon(loop).Select(plane.RemapToPlaneSpace));
            double margin = 0.05 * Math.Max(box.Diagonal.X, box.Diagonal.Y);
            double x0 = box.Min.X - margin, x1 = box.Max.X + margin, y0 = box.Min.Y - margin, y1 = box.Max.Y + margin;
            var corners = new Point3d[2, 2];
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 2; j++)
                    corners[i, j] = plane.PointAt(i == 0 ? x0 : x1, j == 0 ? y0 : y1);
            }
            AddFace(new NurbsSurface(1, 1, new[] { 0, x1 - x0 }, new[] { 0, y1 - y0 }, corners), loop, tolerance);
        }

        /// <summary>
        /// Takes over another brep's faces, edges, trims and vertices.
        /// </summary>
        private void ReplaceTopology(Brep other)
        {
            faces.Clear();
            faces.AddRange(other.faces);
            faces.ForEach(f => f.brep = this);
            edges.Clear();
            edges.AddRange(other.edges);
            edges.ForEach(e => e.brep = this);
            trims.Clear();
            trims.AddRange(other.trims);
            vertices.Clear();
            vertices.AddRange(other.vertices);
        }

        /// <summary>
        /// The shortest move whose component along each unit normal is its offset (normals nearly parallel to
        /// an earlier one are left out).
        /// </summary>
        private static Vector3d OffsetMeeting(List<Vector3d> normals, List<double> offsets)
        {
            var n = new List<Vector3d>();
            var d = new List<double>();
            for (int i = 0; i < normals.Count && n.Count < 3; i++)
            {
                var normal = normals[i];
                normal.Unitize();
                if (n.Any(m => Math.Abs(m * normal) > 0.999))
                    continue;
                if (n.Count == 2 && Math.Abs(Vector3d.CrossProduct(n[0], n[1]) * normal) < 1e-3)
                    continue;
                n.Add(normal);
                d.Add(offsets[i]);
            }
            // Gram system G a = d for move = sum a_i n_i, by Gaussian elimination.
            int size = n.Count;
            var g = new double[size, size + 1];
            for (int r = 0; r < size; r++)
            {
                for (int c = 0; c < size; c++)
                    g[r, c] = n[r] * n[c];
                g[r, size] = d[r];
            }
            for (int c = 0; c < size; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < size; r++)
                {
                    if (Math.Abs(g[r, c]) > Math.Abs(g[pivot, c]))
                        pivot = r;
                }
                for (int k = 0; k <= size; k++)
                    (g[c, k], g[pivot, k]) = (g[pivot, k], g[c, k]);
                for (int r = 0; r < size; r++)
                {
                    if (r == c)
                        continue;
                    double f = g[r, c] / g[c, c];
                    for (int k = c; k <= size; k++)
                        g[r, k] -= f * g[c, k];
                }
            }
            var move = Vector3d.Zero;
            for (int i = 0; i < size; i++)
                move = move + n[i] * (g[i, size] / g[i, i]);
            return move;
        }

        /// <summary>
        /// The Greville parameter of a control point: the average of the degree knots it spans.
        /// </summary>
        private static double Greville(NurbsSurface surface, int direction, int index)
        {
            int degree = surface.degrees[direction];
            return surface.knots[direction].Skip(index).Take(degree).Average();
        }

        /// <summary>
        /// The ruled surface between the same side of two surfaces with equal knots (a face and its offset copy).
        /// </summary>
        private static NurbsSurface RuledSide(NurbsSurface a, NurbsSurface b, IsoStatus side)
        {
            int direction = side == IsoStatus.West || side == IsoStatus.East ? 1 : 0;
            int count = a.controlPoints.GetLength(direction);
            int fixedIndex = side == IsoStatus.West || side == IsoStatus.South ? 0 : a.controlPoints.GetLength(1 - direction) - 1;
            var points = new Point3d[count, 2];
            var weights = a.weights == null ? null : new double[count, 2];
            for (int k = 0; k < count; k++)
            {
                int i = direction == 0 ? k : fixedIndex, j = direction == 0 ? fixedIndex : k;
                points[k, 0] = a.controlPoints[i, j];
                points[k, 1] = b.controlPoints[i, j];
                if (weights != null)
                    weights[k, 0] = weights[k, 1] = a.weights[i, j];
            }
            return new NurbsSurface(a.degrees[direction], 1, (double[])a.knots[direction].Clone(), new double[] { 0, 1 }, points, weights);
        }

        /// <summary>
        /// Points of a curve at equal parameter steps over a domain, last to first when reversed.
        /// </summary>
        internal static Point3d[] Samples(Curve curve, Interval domain, bool reversed, int count = 17)
        {
            var points = new Point3d[count];
            for (int k = 0; k < count; k++)
                points[k] = curve.PointAt(domain.ParameterAt(reversed ? 1 - (double)k / (count - 1) : (double)k / (count - 1)));
            return points;
        }

        /// <summary>
        /// A surface whose u direction runs along rows of equally many points (interpolated by cubic curves on
        /// uniform parameters, so all rows share knots; rows of two points stay straight) and whose v direction
        /// takes the rows as the control rows of one Bezier span.
        /// </summary>
        internal static NurbsSurface Loft(IList<Point3d[]> rows)
        {
            int count = rows[0].Length;
            var curves = rows.Select(r => count == 2 ? NurbsCurve.Create(false, 1, r) : Curve.CreateInterpolatedCurve(r, 3, CurveKnotStyle.Uniform)).ToArray();
            var model = curves.First(c => c != null);
            int countU = model.controlPoints.Length;
            var points = new Point3d[countU, rows.Count];
            for (int i = 0; i < countU; i++)
            {
                // A row of one repeated point (a collapsed side) has no curve: its control points are that point.
                for (int j = 0; j < rows.Count; j++)
                    points[i, j] = curves[j] == null ? rows[j][0] : curves[j].controlPoints[i];
            }
            var vKnots = NurbsCurve.Create(false, rows.Count - 1, rows.Select(r => r[0])).knots;
            return new NurbsSurface(model.degree, rows.Count - 1, (double[])model.knots.Clone(), vKnots, points);
        }

        /// <summary>
        /// The unit direction at an edge point that lies in the face's tangent plane, across the edge and away from the face.
        /// Which side is away is probed from the edge's middle (a probe from an end can land on the next side of the face).
        /// </summary>
        private static Vector3d AwayFromFace(BrepFace face, BrepEdge edge, Point3d point)
        {
            Vector3d Across(Point3d p)
            {
                edge.ClosestPoint(p, out double t);
                face.surface.ClosestPoint(p, out double u, out double v);
                var across = Vector3d.CrossProduct(edge.TangentAt(t), face.surface.NormalAt(u, v));
                across.Unitize();
                return across;
            }
            var middle = edge.PointAt(edge.Domain.Mid);
            double step = 1e-3 * edge.GetLength();
            var probe = middle + Across(middle) * step;
            face.surface.ClosestPoint(probe, out double a, out double b);
            bool onFace = face.PointAt(a, b).DistanceTo(probe) < step / 2 && face.IsPointOnFace(a, b) == PointFaceRelation.Interior;
            return onFace ? -Across(point) : Across(point);
        }
    }

    public partial class BrepFace
    {
        private Point2d[] loopUV;
        private (Curve, Surface, Interval, Interval) loopUVKey;

        /// <summary>
        /// A surface covering the face region inside the loop of a trim edge, with that edge as its untrimmed
        /// South side: u along the edge (sampled at the given knots, else at 33 equal steps), v across to the
        /// rest of the loop (or to the loop's centroid when the edge is the whole loop). fitQuality is the
        /// largest gap between that side and the edge. The tolerance and section flag are not used.
        /// </summary>
        public Surface[] RefitTrim(BrepEdge edge, IEnumerable<double> knots, double tolerance, bool bSections, ref double fitQuality)
        {
            var domain = edge.Domain;
            var parameters = (knots ?? Enumerable.Empty<double>()).Where(t => t > domain.Min && t < domain.Max)
                .Concat(new[] { domain.Min, domain.Max }).OrderBy(t => t).Distinct().ToArray();
            if (parameters.Length == 2)
                parameters = Enumerable.Range(0, 33).Select(k => domain.ParameterAt(k / 32.0)).ToArray();
            var side = parameters.Select(edge.PointAt).ToArray();
            var opposite = new Point3d[side.Length];
            if (side[0].DistanceTo(side[side.Length - 1]) < 1e-9 * (1 + edge.GetLength()))
            {
                var polygon = LoopPolygon(trimLoop);
                var normal = VectorArea(polygon);
                var centroid = Vector3d.Zero;
                double weight = 0;
                for (int i = 1; i + 1 < polygon.Count; i++)
                {
                    double area = Vector3d.CrossProduct(polygon[i] - polygon[0], polygon[i + 1] - polygon[0]) * normal;
                    centroid = centroid + (Vector3d)(polygon[0] + polygon[i] + polygon[i + 1]) * (area / 3);
                    weight += area;
                }
                surface.ClosestPoint((Point3d)(centroid / weight), out double u, out double v);
                for (int k = 0; k < opposite.Length; k++)
                    opposite[k] = surface.PointAt(u, v);
            }
            else
            {
                var loopDomain = trimLoop.Domain;
                double Forward(double from, double to) => ((to - from) % loopDomain.Length + loopDomain.Length) % loopDomain.Length;
                trimLoop.ClosestPoint(side[0], out double ta);
                trimLoop.ClosestPoint(side[side.Length - 1], out double tb);
                trimLoop.ClosestPoint(edge.PointAt(domain.Mid), out double tm);
                bool forward = Forward(ta, tm) < Forward(ta, tb);
                double start = forward ? tb : ta, span = forward ? Forward(tb, ta) : Forward(ta, tb);
                for (int k = 0; k < opposite.Length; k++)
                {
                    double s = (double)k / (opposite.Length - 1);
                    double t = start + span * (forward ? 1 - s : s);
                    opposite[k] = trimLoop.PointAt(loopDomain.T0 + Forward(loopDomain.T0, t));
                }
            }
            var refit = Brep.Loft(new[] { side, opposite });
            var u0 = refit.Domain(0);
            double v0 = refit.Domain(1).T0;
            fitQuality = 0;
            int steps = 8 * (side.Length - 1);
            for (int k = 0; k <= steps; k++)
            {
                var p = refit.PointAt(u0.ParameterAt((double)k / steps), v0);
                edge.ClosestPoint(p, out double t);
                fitQuality = Math.Max(fitQuality, p.DistanceTo(edge.PointAt(t)));
            }
            return new Surface[] { refit };
        }

        /// <summary>
        /// Where a (u, v) point of a trimmed face lies against its trim loop (the loop taken into the
        /// surface's parameters as a polygon).
        /// </summary>
        internal PointFaceRelation LoopRelation(double u, double v)
        {
            var polygon = LoopUV();
            double boundary = 1e-6 * Math.Max(Math.Abs(surface.Domain(0).Length), Math.Abs(surface.Domain(1).Length));
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Point2d a = polygon[j], b = polygon[i];
                double dx = b.X - a.X, dy = b.Y - a.Y;
                double s = Math.Max(0, Math.Min(1, ((u - a.X) * dx + (v - a.Y) * dy) / Math.Max(dx * dx + dy * dy, 1e-300)));
                if (Math.Sqrt(Math.Pow(a.X + s * dx - u, 2) + Math.Pow(a.Y + s * dy - v, 2)) <= boundary)
                    return PointFaceRelation.Boundary;
                if ((a.Y > v) != (b.Y > v) && u < a.X + (v - a.Y) / dy * dx)
                    inside = !inside;
            }
            return inside ? PointFaceRelation.Interior : PointFaceRelation.Exterior;
        }

        /// <summary>
        /// Shrinks a trimmed face's underlying surface to just cover its trim loop.
        /// </summary>
        internal void ShrinkToLoop()
        {
            var polygon = LoopUV();
            Interval Cover(int direction, Func<Point2d, double> coordinate)
            {
                var domain = surface.Domain(direction);
                double min = polygon.Min(coordinate), max = polygon.Max(coordinate), pad = 1e-3 * (max - min);
                return new Interval(Math.Max(domain.Min, min - pad), Math.Min(domain.Max, max + pad));
            }
            surface = surface.Trim(Cover(0, p => p.X), Cover(1, p => p.Y));
        }

        /// <summary>
        /// The trim loop as a polygon in the surface's parameters, kept while loop, surface and domain stay the same.
        /// </summary>
        private Point2d[] LoopUV()
        {
            var key = (trimLoop, surface, surface.Domain(0), surface.Domain(1));
            if (loopUV == null || !key.Equals(loopUVKey))
            {
                loopUV = LoopPolygon(trimLoop).Select(p =>
                {
                    surface.ClosestPoint(p, out double u, out double v);
                    return new Point2d(u, v);
                }).ToArray();
                loopUVKey = key;
            }
            return loopUV;
        }

        /// <summary>
        /// A closed loop as a polygon (last point not repeated): the start of each straight segment, 128 points along each other one.
        /// </summary>
        internal static List<Point3d> LoopPolygon(Curve loop)
        {
            var points = new List<Point3d>();
            foreach (var segment in loop.DuplicateSegments())
            {
                int count = segment.IsLinear() ? 1 : 128;
                for (int k = 0; k < count; k++)
                    points.Add(segment.PointAt(segment.Domain.ParameterAt((double)k / count)));
            }
            return points;
        }

        /// <summary>
        /// Half the sum of the cross products around a polygon: normal to a planar polygon, as long as its area.
        /// </summary>
        internal static Vector3d VectorArea(List<Point3d> polygon)
        {
            var sum = Vector3d.Zero;
            for (int i = 1; i + 1 < polygon.Count; i++)
                sum = sum + Vector3d.CrossProduct(polygon[i] - polygon[0], polygon[i + 1] - polygon[0]);
            return sum * 0.5;
        }
    }

    /// <summary>
    /// Area of a brep's faces.
    /// </summary>
    public class AreaMassProperties
    {
        private AreaMassProperties(double area)
        {
            Area = area;
        }

        public double Area { get; }

        /// <summary>
        /// Sums the faces: a trimmed face gives the area inside its (planar) loop, an untrimmed face the integral
        /// of |Su x Sv| over its domain (8-point Gauss-Legendre on 4 x 4 cells, derivatives by central differences).
        /// </summary>
        public static AreaMassProperties Compute(Brep brep)
        {
            double[] nodes = { -0.9602898564975363, -0.7966664774136267, -0.5255324099163290, -0.1834346424956498, 0.1834346424956498, 0.5255324099163290, 0.7966664774136267, 0.9602898564975363 };
            double[] weights = { 0.1012285362903763, 0.2223810344533745, 0.3137066458778873, 0.3626837833783620, 0.3626837833783620, 0.3137066458778873, 0.2223810344533745, 0.1012285362903763 };
            const int cells = 4;
            double total = 0;
            foreach (var face in brep.Faces)
            {
                if (!face.IsSurface)
                {
                    total += BrepFace.VectorArea(BrepFace.LoopPolygon(face.trimLoop)).Length;
                    continue;
                }
                var surface = face.UnderlyingSurface();
                Interval du = surface.Domain(0), dv = surface.Domain(1);
                double cu = du.Length / cells, cv = dv.Length / cells, hu = 1e-5 * cu, hv = 1e-5 * cv;
                for (int i = 0; i < cells * nodes.Length; i++)
                {
                    double u = du.T0 + cu * (i / nodes.Length + 0.5 + 0.5 * nodes[i % nodes.Length]);
                    for (int j = 0; j < cells * nodes.Length; j++)
                    {
                        double v = dv.T0 + cv * (j / nodes.Length + 0.5 + 0.5 * nodes[j % nodes.Length]);
                        var su = (surface.PointAt(u + hu, v) - surface.PointAt(u - hu, v)) / (2 * hu);
                        var sv = (surface.PointAt(u, v + hv) - surface.PointAt(u, v - hv)) / (2 * hv);
                        total += Vector3d.CrossProduct(su, sv).Length * weights[i % nodes.Length] * weights[j % nodes.Length] * cu * cv / 4;
                    }
                }
            }
            return new AreaMassProperties(Math.Abs(total));
        }
    }
}
