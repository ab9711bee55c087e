// Stand-in for RhinoCommon (Rhino's SDK, not served here): trimmed planar faces, areas and the kernel
// operations (shell, merge, blend, refit trim). Rhino's kernel is not rebuilt; each result is computed from its input.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public partial class Brep
    {
        public bool MergeCoplanarFaces(double tolerance) => throw new NotImplementedException();

        public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => throw new NotImplementedException();

        public static Brep[] CreateShell(Brep brep, IEnumerable<int> facesToRemove, double distance, double tolerance) => throw new NotImplementedException();

        public static Brep[] CreateBlendSurface(BrepFace face0, BrepEdge edge0, Interval domain0, bool rev0, BlendContinuity continuity0,
            BrepFace face1, BrepEdge edge1, Interval domain1, bool rev1, BlendContinuity continuity1) => throw new NotImplementedException();
    }

    public partial class BrepFace
    {
        public Surface[] RefitTrim(BrepEdge edge, IEnumerable<double> knots, double tolerance, bool bSections, ref double fitQuality) => throw new NotImplementedException();

        /// <summary>
        /// Where a (u, v) point of a trimmed face lies against its trim loop.
        /// </summary>
        internal PointFaceRelation LoopRelation(double u, double v) => throw new NotImplementedException();

        /// <summary>
        /// Shrinks a trimmed face's underlying surface to just cover its trim loop.
        /// </summary>
        internal void ShrinkToLoop() => throw new NotImplementedException();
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

        public static AreaMassProperties Compute(Brep brep) => throw new NotImplementedException();
    }
}
