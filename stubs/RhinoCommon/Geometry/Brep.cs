// Stand-in for RhinoCommon (Rhino's SDK, not served here): boundary representations (faces, edges, trims, vertices).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// A set of faces joined along shared edges. Each face is a surface, untrimmed or trimmed by one
    /// closed loop; each edge is a 3D curve with the trims (one per face side) that use it.
    /// </summary>
    public partial class Brep : GeometryBase
    {
        internal readonly List<BrepFace> faces = new List<BrepFace>();
        internal readonly List<BrepEdge> edges = new List<BrepEdge>();
        internal readonly List<BrepTrim> trims = new List<BrepTrim>();
        internal readonly List<BrepVertex> vertices = new List<BrepVertex>();

        public Brep()
        {
        }

        public BrepFaceList Faces => new BrepFaceList(this);

        public BrepEdgeList Edges => new BrepEdgeList(this);

        public BrepTrimList Trims => new BrepTrimList(this);

        public BrepVertexList Vertices => new BrepVertexList(this);

        /// <summary>
        /// Adds a face on a surface: untrimmed when trimLoop is null (its edges come from the sides of the
        /// domain, collapsed sides giving none), else trimmed by that closed 3D loop lying on the surface
        /// (its edges are the loop's segments). Edges that coincide with an existing edge within tolerance
        /// are shared. Returns the new face's index.
        /// </summary>
        internal int AddFace(Surface surface, Curve trimLoop = null, double tolerance = 1e-6)
        {
            int index = faces.Count;
            faces.Add(new BrepFace(this, index, surface, trimLoop));
            if (trimLoop != null)
            {
                foreach (var segment in trimLoop.DuplicateSegments())
                    AddTrim(index, segment, IsoStatus.None, tolerance);
                return index;
            }
            Interval du = surface.Domain(0), dv = surface.Domain(1);
            AddTrim(index, surface.IsoCurve(0, dv.T0), IsoStatus.South, tolerance);
            AddTrim(index, surface.IsoCurve(1, du.T1), IsoStatus.East, tolerance);
            AddTrim(index, surface.IsoCurve(0, dv.T1), IsoStatus.North, tolerance);
            AddTrim(index, surface.IsoCurve(1, du.T0), IsoStatus.West, tolerance);
            return index;
        }

        /// <summary>
        /// Adds one face's trim along a curve: on an existing coincident edge, else on a new edge (with its end vertices).
        /// A curve that collapses to a point gives nothing.
        /// </summary>
        private void AddTrim(int faceIndex, Curve curve, IsoStatus isoStatus, double tolerance)
        {
            Point3d start = curve.PointAtStart;
            if (Enumerable.Range(1, 8).All(k => curve.PointAt(curve.Domain.ParameterAt(k / 8.0)).DistanceTo(start) <= tolerance))
                return;
            int edgeIndex = edges.FindIndex(e => Coincide(e.curve, curve, tolerance));
            if (edgeIndex < 0)
            {
                edgeIndex = edges.Count;
                edges.Add(new BrepEdge(this, edgeIndex, curve));
                foreach (var end in new[] { start, curve.PointAtEnd })
                    if (!vertices.Any(x => x.Location.DistanceTo(end) <= tolerance))
                        vertices.Add(new BrepVertex(end));
            }
            trims.Add(new BrepTrim(faceIndex, edgeIndex, isoStatus));
            edges[edgeIndex].trimIndices.Add(trims.Count - 1);
        }

        /// <summary>
        /// True when two curves run between the same ends (either way round) and each point of one lies on the other.
        /// </summary>
        internal static bool Coincide(Curve a, Curve b, double tolerance)
        {
            bool forward = a.PointAtStart.DistanceTo(b.PointAtStart) <= tolerance && a.PointAtEnd.DistanceTo(b.PointAtEnd) <= tolerance;
            bool backward = a.PointAtStart.DistanceTo(b.PointAtEnd) <= tolerance && a.PointAtEnd.DistanceTo(b.PointAtStart) <= tolerance;
            if (!forward && !backward)
                return false;
            var samples = Enumerable.Range(1, 7).Select(k => k / 8.0).ToArray();
            Point3d At(Curve c, double s) => c.PointAt(c.Domain.ParameterAt(s));
            if (samples.All(s => At(a, s).DistanceTo(At(b, forward ? s : 1 - s)) <= tolerance))
                return true;
            return samples.All(s => b.ClosestPoint(At(a, s), out double t) && b.PointAt(t).DistanceTo(At(a, s)) <= tolerance)
                && samples.All(s => a.ClosestPoint(At(b, s), out double t) && a.PointAt(t).DistanceTo(At(b, s)) <= tolerance);
        }

        /// <summary>
        /// Every edge is used by two faces (a closed brep).
        /// </summary>
        public bool IsSolid => faces.Count > 0 && edges.All(e => e.trimIndices.Count == 2);

        /// <summary>
        /// Has faces, each evaluating to valid points, and every edge is used by some face.
        /// </summary>
        public override bool IsValid => faces.Count > 0 && edges.All(e => e.trimIndices.Count > 0)
            && faces.All(f => f.PointAt(f.Domain(0).Mid, f.Domain(1).Mid).IsValid);

        public Brep DuplicateBrep()
        {
            var copy = new Brep();
            foreach (var f in faces)
            {
                copy.faces.Add(new BrepFace(copy, f.index, (Surface)f.surface.Duplicate(), f.trimLoop?.DuplicateCurve())
                {
                    orientationIsReversed = f.orientationIsReversed
                });
            }
            foreach (var e in edges)
            {
                var edge = new BrepEdge(copy, e.index, e.curve.DuplicateCurve());
                edge.trimIndices.AddRange(e.trimIndices);
                copy.edges.Add(edge);
            }
            copy.trims.AddRange(trims);
            copy.vertices.AddRange(vertices.Select(v => new BrepVertex(v.Location)));
            return copy;
        }

        public override GeometryBase Duplicate() => DuplicateBrep();

        public override bool Transform(Transform xform)
        {
            foreach (var f in faces)
            {
                f.surface.Transform(xform);
                f.trimLoop?.Transform(xform);
            }
            foreach (var e in edges)
                e.curve.Transform(xform);
            foreach (var v in vertices)
            {
                var p = v.Location;
                p.Transform(xform);
                v.Location = p;
            }
            // Always true in this stub, unlike RhinoCommon, which returns false when the
            // transformation fails.
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var box = BoundingBox.Empty;
            foreach (var f in faces)
                box.Union(f.GetBoundingBox(accurate));
            return box;
        }

        /// <summary>
        /// Copies of the edge curves; naked only: the edges used by one face.
        /// </summary>
        public Curve[] DuplicateEdgeCurves(bool nakedOnly)
        {
            return edges.Where(e => !nakedOnly || e.trimIndices.Count == 1).Select(e => e.curve.DuplicateCurve()).ToArray();
        }

        /// <summary>
        /// Another brep with as many faces, edges and vertices, whose vertices and face sample points lie within
        /// tolerance of this one, and this one's of it.
        /// </summary>
        public bool IsDuplicate(GeometryBase other, double tolerance)
        {
            if (!(other is Brep b) || b.faces.Count != faces.Count || b.edges.Count != edges.Count || b.vertices.Count != vertices.Count)
                return false;
            if (!vertices.All(v => b.vertices.Any(w => w.Location.DistanceTo(v.Location) <= tolerance)))
                return false;
            return Covers(this, b, tolerance) && Covers(b, this, tolerance);
        }

        private static bool Covers(Brep a, Brep b, double tolerance)
        {
            foreach (var f in a.faces)
            {
                Interval du = f.Domain(0), dv = f.Domain(1);
                for (int i = 0; i <= 4; i++)
                {
                    for (int j = 0; j <= 4; j++)
                    {
                        double u = du.ParameterAt(i / 4.0), v = dv.ParameterAt(j / 4.0);
                        if (!f.IsSurface && f.IsPointOnFace(u, v) == PointFaceRelation.Exterior)
                            continue;
                        Point3d p = f.PointAt(u, v);
                        if (b.ClosestPoint(p).DistanceTo(p) > tolerance)
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The nearest point on any face (on a trimmed face: inside its loop, else on its edges). Faces are tried
        /// nearest control-point box first; a face whose box is farther than the best point so far is skipped.
        /// </summary>
        public Point3d ClosestPoint(Point3d testPoint)
        {
            Point3d best = Point3d.Unset;
            double bestDistance = double.MaxValue;
            void Consider(Point3d p)
            {
                double d = p.DistanceTo(testPoint);
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = p;
                }
            }
            foreach (var (f, gap) in faces.Select(f => (f, BoxDistance(ControlBox(f), testPoint))).OrderBy(x => x.Item2))
            {
                if (gap > bestDistance)
                    break;
                f.ClosestPoint(testPoint, out double u, out double v);
                if (f.IsSurface || f.IsPointOnFace(u, v) != PointFaceRelation.Exterior)
                    Consider(f.PointAt(u, v));
                else
                    foreach (var t in trims.Where(t => t.FaceIndex == f.index))
                        if (edges[t.EdgeIndex].curve.ClosestPoint(testPoint, out double s))
                            Consider(edges[t.EdgeIndex].curve.PointAt(s));
            }
            return best;
        }

        /// <summary>
        /// For a closed brep: a point within tolerance of it is on it (inside unless strictlyIn); otherwise a ray from
        /// the point crossing a mesh of the faces an odd number of times means inside (faces whose control-point box
        /// the ray misses are not meshed).
        /// </summary>
        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn)
        {
            if (!IsSolid)
                return false;
            if (faces.Any(f => BoxDistance(ControlBox(f), point) <= tolerance) && ClosestPoint(point).DistanceTo(point) <= tolerance)
                return !strictlyIn;
            var direction = new Vector3d(0.5773, 0.5871, 0.5679);
            int crossings = 0;
            const int n = 48;
            foreach (var f in faces.Where(f => RayHitsBox(point, direction, ControlBox(f))))
            {
                var grid = f.SampleGrid(n + 1, n + 1);
                Interval du = f.Domain(0), dv = f.Domain(1);
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++)
                    {
                        if (!f.IsSurface && f.IsPointOnFace(du.ParameterAt((i + 0.5) / n), dv.ParameterAt((j + 0.5) / n)) == PointFaceRelation.Exterior)
                            continue;
                        if (RayHitsTriangle(point, direction, grid[i, j], grid[i + 1, j], grid[i + 1, j + 1]))
                            crossings++;
                        if (RayHitsTriangle(point, direction, grid[i, j], grid[i + 1, j + 1], grid[i, j + 1]))
                            crossings++;
                    }
                }
            }
            return crossings % 2 == 1;
        }

        /// <summary>
        /// The box around a face's control points, which holds the whole surface (its weights being positive).
        /// </summary>
        private static BoundingBox ControlBox(BrepFace face) => new BoundingBox(face.AsNurbs().controlPoints.Cast<Point3d>());

        private static double BoxDistance(BoundingBox box, Point3d p)
        {
            double Gap(double x, double min, double max) => Math.Max(0, Math.Max(min - x, x - max));
            return new Vector3d(Gap(p.X, box.Min.X, box.Max.X), Gap(p.Y, box.Min.Y, box.Max.Y), Gap(p.Z, box.Min.Z, box.Max.Z)).Length;
        }

        /// <summary>
        /// Slab test: does the ray from origin along direction (no zero component) meet the box?
        /// </summary>
        private static bool RayHitsBox(Point3d origin, Vector3d direction, BoundingBox box)
        {
            double near = 0, far = double.MaxValue;
            foreach (var (o, d, min, max) in new[] { (origin.X, direction.X, box.Min.X, box.Max.X), (origin.Y, direction.Y, box.Min.Y, box.Max.Y), (origin.Z, direction.Z, box.Min.Z, box.Max.Z) })
            {
                double t0 = (min - o) / d, t1 = (max - o) / d;
                near = Math.Max(near, Math.Min(t0, t1));
                far = Math.Min(far, Math.Max(t0, t1));
            }
            return near <= far;
        }

        /// <summary>
        /// Moeller-Trumbore: does the ray from origin along direction pass through the triangle (half-open edges)?
        /// </summary>
        private static bool RayHitsTriangle(Point3d origin, Vector3d direction, Point3d a, Point3d b, Point3d c)
        {
            Vector3d e1 = b - a, e2 = c - a, p = Vector3d.CrossProduct(direction, e2);
            double det = e1 * p;
            if (Math.Abs(det) < 1e-300)
                return false;
            Vector3d s = origin - a;
            double u = (s * p) / det;
            if (u < 0 || u >= 1)
                return false;
            Vector3d q = Vector3d.CrossProduct(s, e1);
            double v = (direction * q) / det;
            if (v < 0 || u + v >= 1)
                return false;
            return (e2 * q) / det > 0;
        }

        /// <summary>
        /// A one-face brep on a copy of the surface (a face's underlying surface for a face).
        /// </summary>
        public static Brep CreateFromSurface(Surface surface)
        {
            if (surface == null)
                return null;
            var brep = new Brep();
            brep.AddFace(surface.ToNurbsSurface());
            return brep;
        }

        /// <summary>
        /// A triangle: a bilinear surface whose north side collapses onto the third corner.
        /// </summary>
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance)
        {
            if (Vector3d.CrossProduct(corner2 - corner1, corner3 - corner1).Length <= tolerance * Math.Max(tolerance, (corner2 - corner1).Length + (corner3 - corner1).Length))
                return null;
            var points = new Point3d[,] { { corner1, corner3 }, { corner2, corner3 } };
            var brep = new Brep();
            brep.AddFace(new NurbsSurface(1, 1, new double[] { 0, 1 }, new double[] { 0, 1 }, points), null, tolerance);
            return brep;
        }

        /// <summary>
        /// Breps that share a coincident edge (directly or through others) become one brep whose faces share those edges,
        /// their orientations made compatible across those edges (each joined brep keeps its first face's orientation).
        /// </summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var input = brepsToJoin.Where(b => b != null).ToList();
            var group = Enumerable.Range(0, input.Count).ToArray();
            int Root(int i) => group[i] == i ? i : group[i] = Root(group[i]);
            for (int i = 0; i < input.Count; i++)
                for (int j = i + 1; j < input.Count; j++)
                    if (input[i].edges.Any(a => input[j].edges.Any(b => Coincide(a.curve, b.curve, tolerance))))
                        group[Root(i)] = Root(j);
            var joined = new List<Brep>();
            foreach (var members in Enumerable.Range(0, input.Count).GroupBy(Root))
            {
                var brep = new Brep();
                foreach (int i in members)
                    brep.AppendFaces(input[i], tolerance);
                brep.OrientFaces();
                joined.Add(brep);
            }
            return joined.ToArray();
        }

        /// <summary>
        /// Adds copies of another brep's faces, each with its orientation; as everywhere in this stand-in, an edge
        /// that coincides with one of this brep's edges is shared with it.
        /// </summary>
        public void Append(Brep other) => AppendFaces(other, 1e-6);

        /// <summary>
        /// Append also comes through here, so appended faces share any edge that coincides with one
        /// already in this brep. RhinoCommon's Append keeps the appended edges separate (naked)
        /// until the breps are joined.
        /// </summary>
        private void AppendFaces(Brep other, double tolerance)
        {
            foreach (var f in other.faces)
            {
                int index = AddFace((Surface)f.surface.Duplicate(), f.trimLoop?.DuplicateCurve(), tolerance);
                faces[index].orientationIsReversed = f.orientationIsReversed;
            }
        }

        /// <summary>
        /// Flips faces so that across each shared edge the two faces' normals lie on the same side (the faces run along
        /// the edge in opposite directions): walking out over shared edges from each connected set's first face, a face
        /// reached is flipped when its normal crossed with the edge tangent points into it as the other face's does.
        /// </summary>
        private void OrientFaces()
        {
            var reached = new bool[faces.Count];
            for (int first = 0; first < faces.Count; first++)
            {
                if (reached[first])
                    continue;
                reached[first] = true;
                var queue = new Queue<int>(new[] { first });
                while (queue.Count > 0)
                {
                    int f = queue.Dequeue();
                    foreach (var edge in trims.Where(t => t.FaceIndex == f).Select(t => edges[t.EdgeIndex]))
                    {
                        foreach (int g in edge.AdjacentFaces().Where(g => !reached[g]))
                        {
                            reached[g] = true;
                            if (NormalCrossTangentPointsInto(faces[f], edge) == NormalCrossTangentPointsInto(faces[g], edge))
                                faces[g].orientationIsReversed = !faces[g].orientationIsReversed;
                            queue.Enqueue(g);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// At the edge's middle: does the face's normal crossed with the edge tangent point into the face?
        /// </summary>
        private static bool NormalCrossTangentPointsInto(BrepFace face, BrepEdge edge)
        {
            double t = edge.Domain.Mid;
            Point3d p = edge.PointAt(t);
            face.ClosestPoint(p, out double u, out double v);
            return Vector3d.CrossProduct(face.NormalAt(u, v), edge.TangentAt(t)) * AwayFromFace(face, edge, p) < 0;
        }

        /// <summary>
        /// A surface bounded by the curves: two give the ruled surface between them, three or four a Coons patch on the
        /// loop they form (three: the fourth side collapses to a point). Fitted through a grid of the patch's points.
        /// </summary>
        public static Brep CreateEdgeSurface(IEnumerable<Curve> curves)
        {
            var list = curves.Where(c => c != null).ToList();
            if (list.Count < 2 || list.Count > 4)
                return null;
            Point3d At(Curve c, double s, bool reversed) => c.PointAt(c.Domain.ParameterAt(reversed ? 1 - s : s));
            Func<double, double, Point3d> f;
            bool straightU, straightV = true;
            if (list.Count == 2)
            {
                Curve a = list[0], b = list[1];
                bool flip = a.PointAtStart.DistanceTo(b.PointAtStart) + a.PointAtEnd.DistanceTo(b.PointAtEnd)
                    > a.PointAtStart.DistanceTo(b.PointAtEnd) + a.PointAtEnd.DistanceTo(b.PointAtStart);
                f = (u, v) => At(a, u, false) * (1 - v) + At(b, u, flip) * v;
                straightU = a.IsLinear() && b.IsLinear();
            }
            else
            {
                // Chain the curves into a loop: each next curve starts (or, reversed, ends) where the last one ends.
                var loop = new List<(Curve curve, bool reversed)> { (list[0], false) };
                var rest = list.Skip(1).ToList();
                while (rest.Count > 0)
                {
                    Point3d end = At(loop[loop.Count - 1].curve, 1, loop[loop.Count - 1].reversed);
                    var next = rest.OrderBy(c => Math.Min(c.PointAtStart.DistanceTo(end), c.PointAtEnd.DistanceTo(end))).First();
                    loop.Add((next, next.PointAtEnd.DistanceTo(end) < next.PointAtStart.DistanceTo(end)));
                    rest.Remove(next);
                }
                // Sides: south, east, then north and west run back against the loop.
                Point3d South(double u) => At(loop[0].curve, u, loop[0].reversed);
                Point3d East(double v) => At(loop[1].curve, v, loop[1].reversed);
                Point3d North(double u) => At(loop[2].curve, 1 - u, loop[2].reversed);
                Point3d West(double v) => loop.Count == 4 ? At(loop[3].curve, 1 - v, loop[3].reversed) : South(0);
                f = (u, v) =>
                {
                    Point3d ruled = South(u) * (1 - v) + North(u) * v + (Vector3d)(West(v) * (1 - u) + East(v) * u);
                    Point3d corners = South(0) * ((1 - u) * (1 - v)) + South(1) * (u * (1 - v)) + North(0) * ((1 - u) * v) + North(1) * (u * v);
                    return ruled - (Vector3d)corners;
                };
                straightU = loop[0].curve.IsLinear() && loop[2].curve.IsLinear();
                straightV = loop[1].curve.IsLinear() && (loop.Count == 3 || loop[3].curve.IsLinear());
            }
            // Straight sides need a single span that way; curved ones are followed by a cubic through 16 points.
            var surface = NurbsSurface.Fit(f, new Interval(0, 1), new Interval(0, 1), straightU ? 1 : 3, straightV ? 1 : 3, straightU ? 2 : 16, straightV ? 2 : 16);
            var brep = new Brep();
            brep.AddFace(surface);
            return brep;
        }
    }

    /// <summary>
    /// One face of a brep: its surface, its orientation and, when trimmed, its trim loop.
    /// </summary>
    public partial class BrepFace : Surface
    {
        internal Brep brep;
        internal int index;
        internal Surface surface;
        internal bool orientationIsReversed;
        internal Curve trimLoop;

        internal BrepFace(Brep brep, int index, Surface surface, Curve trimLoop)
        {
            this.brep = brep;
            this.index = index;
            this.surface = surface;
            this.trimLoop = trimLoop;
        }

        /// <summary>
        /// False when the face is trimmed by a loop.
        /// </summary>
        public bool IsSurface => trimLoop == null;

        public Surface UnderlyingSurface() => surface;

        public Surface DuplicateSurface() => (Surface)surface.Duplicate();

        /// <summary>
        /// A one-face brep on copies of this face's surface and trim loop, with its orientation.
        /// </summary>
        public Brep DuplicateFace(bool duplicateMeshes)
        {
            // duplicateMeshes is ignored in this stub, unlike RhinoCommon, which also copies the
            // face's render and analysis meshes when it is true.
            var copy = new Brep();
            int index = copy.AddFace((Surface)surface.Duplicate(), trimLoop?.DuplicateCurve());
            copy.faces[index].orientationIsReversed = orientationIsReversed;
            return copy;
        }

        /// <summary>
        /// Where a (u, v) point lies on the face: for an untrimmed face against its domain (boundary within a
        /// billionth of the domain), for a trimmed face against its trim loop.
        /// </summary>
        public PointFaceRelation IsPointOnFace(double u, double v)
        {
            if (!IsSurface)
                return LoopRelation(u, v);
            Interval du = Domain(0), dv = Domain(1);
            double eu = 1e-9 * Math.Abs(du.Length), ev = 1e-9 * Math.Abs(dv.Length);
            if (u < du.Min - eu || u > du.Max + eu || v < dv.Min - ev || v > dv.Max + ev)
                return PointFaceRelation.Exterior;
            if (u <= du.Min + eu || u >= du.Max - eu || v <= dv.Min + ev || v >= dv.Max - ev)
                return PointFaceRelation.Boundary;
            return PointFaceRelation.Interior;
        }

        internal override NurbsSurface AsNurbs() => surface.AsNurbs();

        public override Interval Domain(int direction) => surface.Domain(direction);

        public override bool SetDomain(int direction, Interval domain) => surface.SetDomain(direction, domain);

        public override Point3d PointAt(double u, double v) => surface.PointAt(u, v);

        /// <summary>
        /// The surface normal, reversed when the face's orientation is.
        /// </summary>
        public override Vector3d NormalAt(double u, double v)
        {
            Vector3d n = surface.NormalAt(u, v);
            return orientationIsReversed ? -n : n;
        }

        /// <summary>
        /// A trimmed face is bounded by its loop, an untrimmed one by its surface.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate) => IsSurface ? surface.GetBoundingBox(accurate) : trimLoop.GetBoundingBox(accurate);

        /// <summary>
        /// A copy of the face as a one-face brep.
        /// </summary>
        public override GeometryBase Duplicate() => DuplicateFace(false);

        /// <summary>
        /// Moves the face's surface and trim loop (the brep's edges stay where they are).
        /// </summary>
        public override bool Transform(Transform xform)
        {
            trimLoop?.Transform(xform);
            return surface.Transform(xform);
        }
    }

    /// <summary>
    /// An edge of a brep: a 3D curve and the trims that use it.
    /// </summary>
    public class BrepEdge : Curve
    {
        internal Brep brep;
        internal int index;
        internal Curve curve;
        internal readonly List<int> trimIndices = new List<int>();

        internal BrepEdge(Brep brep, int index, Curve curve)
        {
            this.brep = brep;
            this.index = index;
            this.curve = curve;
        }

        /// <summary>
        /// The face of each trim on the edge (a seam gives its face twice).
        /// </summary>
        public int[] AdjacentFaces() => trimIndices.Select(t => brep.trims[t].FaceIndex).ToArray();

        public int[] TrimIndices() => trimIndices.ToArray();

        public override Interval Domain => curve.Domain;

        public override Point3d PointAt(double t) => curve.PointAt(t);

        internal override double[] SampleParameters() => curve.SampleParameters();

        internal override Polyline PolylinePoints() => curve.PolylinePoints();

        internal override Curve TrimCore(double t0, double t1) => curve.TrimCore(t0, t1);

        public override GeometryBase Duplicate() => curve.Duplicate();

        public override bool Transform(Transform xform) => curve.Transform(xform);
    }

    /// <summary>
    /// One face's use of an edge: IsoStatus tells which side of the face's domain it runs along (None for a free trim).
    /// </summary>
    public class BrepTrim
    {
        internal BrepTrim(int faceIndex, int edgeIndex, IsoStatus isoStatus)
        {
            FaceIndex = faceIndex;
            EdgeIndex = edgeIndex;
            IsoStatus = isoStatus;
        }

        internal int FaceIndex { get; }
        internal int EdgeIndex { get; }
        public IsoStatus IsoStatus { get; }
    }

    public class BrepVertex
    {
        internal BrepVertex(Point3d location)
        {
            Location = location;
        }

        public Point3d Location { get; internal set; }
    }

    public partial class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly Brep brep;

        internal BrepFaceList(Brep brep)
        {
            this.brep = brep;
        }

        public int Count => brep.faces.Count;

        public BrepFace this[int index] => brep.faces[index];

        /// <summary>
        /// False: reverses every face's orientation. True: clears the reversed flags while every face's normal stays as
        /// it is: a reversed face's surface is transposed (reversing the surface's normal), its trims' sides swapped to
        /// match (South with West, North with East); its edges and trim loop stay.
        /// </summary>
        public void Flip(bool onlyReversedFaces)
        {
            foreach (var f in brep.faces)
            {
                if (!onlyReversedFaces)
                {
                    f.orientationIsReversed = !f.orientationIsReversed;
                }
                else if (f.orientationIsReversed)
                {
                    f.surface = f.surface.Transpose();
                    f.orientationIsReversed = false;
                    for (int k = 0; k < brep.trims.Count; k++)
                    {
                        var t = brep.trims[k];
                        if (t.FaceIndex == f.index)
                            brep.trims[k] = new BrepTrim(t.FaceIndex, t.EdgeIndex, Transposed(t.IsoStatus));
                    }
                }
            }
        }

        private static IsoStatus Transposed(IsoStatus side) => side switch
        {
            IsoStatus.South => IsoStatus.West,
            IsoStatus.West => IsoStatus.South,
            IsoStatus.North => IsoStatus.East,
            IsoStatus.East => IsoStatus.North,
            _ => side,
        };

        /// <summary>
        /// Shrinks each trimmed face's surface to its loop; an untrimmed face already ends at its edges.
        /// </summary>
        public bool ShrinkFaces()
        {
            foreach (var f in brep.faces)
                if (!f.IsSurface)
                    f.ShrinkToLoop();
            // Always true in this stub, unlike RhinoCommon, which returns false when a face cannot
            // be shrunk.
            return true;
        }

        /// <summary>
        /// Splits each untrimmed face at the full-multiplicity knots where its surface's tangent turns, rebuilding the
        /// brep's topology from the pieces. Returns false when a face could not be split.
        /// </summary>
        public bool SplitKinkyFaces()
        {
            var pieces = new List<(Surface surface, Curve loop, bool reversed)>();
            bool split = false;
            foreach (var f in brep.faces)
            {
                var parts = new List<Surface> { f.surface };
                // Only untrimmed faces are split in this stub. RhinoCommon also splits trimmed
                // faces at their kinks.
                if (f.IsSurface)
                {
                    for (int dir = 0; dir < 2; dir++)
                    {
                        var kinks = Kinks(f.surface.AsNurbs(), dir);
                        if (kinks.Count == 0)
                            continue;
                        split = true;
                        var cuts = kinks.Prepend(double.MinValue).Append(double.MaxValue).ToList();
                        parts = parts.SelectMany(p => Enumerable.Range(0, cuts.Count - 1).Select(k => dir == 0
                            ? p.Trim(new Interval(cuts[k], cuts[k + 1]), p.Domain(1))
                            : p.Trim(p.Domain(0), new Interval(cuts[k], cuts[k + 1])))).ToList();
                    }
                }
                pieces.AddRange(parts.Select(p => (p, f.trimLoop, f.orientationIsReversed)));
            }
            if (!split)
                return true;
            if (pieces.Any(p => p.surface == null))
                return false;
            var rebuilt = new Brep();
            foreach (var (surface, loop, reversed) in pieces)
                rebuilt.faces[rebuilt.AddFace(surface, loop)].orientationIsReversed = reversed;
            foreach (var f in rebuilt.faces)
                f.brep = brep;
            foreach (var e in rebuilt.edges)
                e.brep = brep;
            brep.faces.Clear();
            brep.faces.AddRange(rebuilt.faces);
            brep.edges.Clear();
            brep.edges.AddRange(rebuilt.edges);
            brep.trims.Clear();
            brep.trims.AddRange(rebuilt.trims);
            brep.vertices.Clear();
            brep.vertices.AddRange(rebuilt.vertices);
            return true;
        }

        /// <summary>
        /// Interior knots of full multiplicity in that direction where the tangent across them turns by over 0.1 degree.
        /// </summary>
        private static List<double> Kinks(NurbsSurface s, int dir)
        {
            int p = s.degrees[dir];
            var k = s.knots[dir];
            Interval d = s.Domain(dir), other = s.Domain(1 - dir);
            double h = 1e-6 * d.Length;
            var kinks = new List<double>();
            foreach (double t in k.Skip(p).Take(k.Length - 2 * p).Distinct())
            {
                if (k.Count(x => x == t) < p)
                    continue;
                Point3d At(double a, double c) => dir == 0 ? s.PointAt(a, c) : s.PointAt(c, a);
                bool kinked = Enumerable.Range(0, 5).Select(i => other.ParameterAt(i / 4.0)).Any(c =>
                    Vector3d.VectorAngle(At(t, c) - At(t - h, c), At(t + h, c) - At(t, c)) > RhinoMath.ToRadians(0.1));
                if (kinked)
                    kinks.Add(t);
            }
            return kinks;
        }

        public IEnumerator<BrepFace> GetEnumerator() => brep.faces.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepEdgeList : IEnumerable<BrepEdge>
    {
        private readonly Brep brep;

        internal BrepEdgeList(Brep brep)
        {
            this.brep = brep;
        }

        public int Count => brep.edges.Count;

        public BrepEdge this[int index] => brep.edges[index];

        public IEnumerator<BrepEdge> GetEnumerator() => brep.edges.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BrepTrimList
    {
        private readonly Brep brep;

        internal BrepTrimList(Brep brep)
        {
            this.brep = brep;
        }

        public int Count => brep.trims.Count;

        public BrepTrim this[int index] => brep.trims[index];
    }

    public class BrepVertexList : IEnumerable<BrepVertex>
    {
        private readonly Brep brep;

        internal BrepVertexList(Brep brep)
        {
            this.brep = brep;
        }

        public int Count => brep.vertices.Count;

        public BrepVertex this[int index] => brep.vertices[index];

        public IEnumerator<BrepVertex> GetEnumerator() => brep.vertices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
