// Stand-in for RhinoCommon (Rhino's SDK, not served here): boundary representations (faces, edges, trims, vertices).
using System;
using System.Collections;
using System.Collections.Generic;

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
        internal int AddFace(Surface surface, Curve trimLoop = null, double tolerance = 1e-6) => throw new NotImplementedException();

        public bool IsSolid => throw new NotImplementedException();

        public override bool IsValid => throw new NotImplementedException();

        public Brep DuplicateBrep() => throw new NotImplementedException();

        public override GeometryBase Duplicate() => DuplicateBrep();

        public override bool Transform(Transform xform) => throw new NotImplementedException();

        public override BoundingBox GetBoundingBox(bool accurate) => throw new NotImplementedException();

        public Curve[] DuplicateEdgeCurves(bool nakedOnly) => throw new NotImplementedException();

        public bool IsDuplicate(GeometryBase other, double tolerance) => throw new NotImplementedException();

        public Point3d ClosestPoint(Point3d testPoint) => throw new NotImplementedException();

        public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn) => throw new NotImplementedException();

        public static Brep CreateFromSurface(Surface surface) => throw new NotImplementedException();

        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance) => throw new NotImplementedException();

        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance) => throw new NotImplementedException();

        public static Brep CreateEdgeSurface(IEnumerable<Curve> curves) => throw new NotImplementedException();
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

        public Brep DuplicateFace(bool duplicateMeshes) => throw new NotImplementedException();

        public PointFaceRelation IsPointOnFace(double u, double v) => throw new NotImplementedException();

        public override Interval Domain(int direction) => surface.Domain(direction);

        public override bool SetDomain(int direction, Interval domain) => throw new NotImplementedException();

        public override Point3d PointAt(double u, double v) => surface.PointAt(u, v);

        public override GeometryBase Duplicate() => throw new NotImplementedException();

        public override bool Transform(Transform xform) => throw new NotImplementedException();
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

        public int[] AdjacentFaces() => throw new NotImplementedException();

        public int[] TrimIndices() => trimIndices.ToArray();

        public override Interval Domain => curve.Domain;

        public override Point3d PointAt(double t) => curve.PointAt(t);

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

        public void Flip(bool onlyReversedFaces) => throw new NotImplementedException();

        public bool ShrinkFaces() => throw new NotImplementedException();

        public bool SplitKinkyFaces() => throw new NotImplementedException();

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
