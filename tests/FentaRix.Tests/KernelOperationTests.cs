/*
 * Tests the geometry operations on small shapes whose answers can be worked by hand: splitting
 * curves into closed regions, hollowing a box through one face, blending between two face edges,
 * and checking, shrinking, scattering on and refitting a trimmed circular face. Each expected
 * area, face count or point follows from the coordinates given, and each operation also has its
 * refusal messages checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FentaRix.Library;
using Rhino.Geometry;
using Xunit;
using static FentaRix.Tests.Shapes;

namespace FentaRix.Tests
{
    public class KernelOperationTests
    {
        private static double Area(Brep brep) => AreaMassProperties.Compute(brep).Area;

        private static Curve Rectangle(double x0, double y0, double x1, double y1)
        {
            // Five points with the first repeated, so the polyline is closed; the corners run
            // counterclockwise when x0 < x1 and y0 < y1.
            return new PolylineCurve(new[] { P(x0, y0), P(x1, y0), P(x1, y1), P(x0, y1), P(x0, y0) });
        }

        /// <summary>
        /// A four-sided face through its corners, as a component would get it from an edge surface.
        /// </summary>
        private static Brep Quad(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            return Brep.CreateEdgeSurface(new Curve[] { new LineCurve(a, b), new LineCurve(b, c), new LineCurve(c, d), new LineCurve(d, a) });
        }

        private static Brep CircleFace()
        {
            var circle = new ArcCurve(new Arc(new Plane(P(5, 5), Vector3d.ZAxis), 2, 2 * Math.PI));
            // A planar face trimmed by the radius-2 circle about (5, 5); the trim tests below rely
            // on its underlying surface reaching past the circle.
            return Brep.CreatePlanarBreps(circle, 0.001)[0];
        }

        [Fact]
        public void IdentifyClosedRegions_GivesTheOuterLoopFirstThenItsPartsByArea()
        {
            // The line at x = 1 cuts the 4 × 4 square into a 1 × 4 and a 3 × 4 part; its ends lie
            // on the square, so both parts close.
            var split = CurveLibrary.IdentifyClosedRegions(new List<Curve> { Rectangle(0, 0, 4, 4), new LineCurve(P(1, 0), P(1, 4)) }, 0.001);
            Assert.Equal(16, Area(split.MaxSurface), 6);
            // The outline is the outer boundary only: perimeter 4 · 4 = 16, and the chord inside
            // adds nothing.
            Assert.Equal(16, split.MaxOutline.GetLength(), 6);
            Assert.True(split.MaxOutline.IsClosed);
            Assert.Equal(2, split.OtherCount);
            // Parts come largest first: 12 before 4.
            Assert.Equal(new[] { 12.0, 4.0 }, split.OtherSurfaces.Select(b => Math.Round(Area(b), 6)));
            Assert.Equal(2, split.OtherOutlines.Count);

            // A 4 × 2 and a 3 × 3 rectangle overlapping in the unit square (3..4, 1..2): union 8 +
            // 9 − 1 = 16, parts 9 − 1 = 8, 8 − 1 = 7 and the overlap 1.
            var overlap = CurveLibrary.IdentifyClosedRegions(new List<Curve> { Rectangle(0, 0, 4, 2), Rectangle(3, 1, 6, 4) }, 0.001);
            Assert.Equal(16, Area(overlap.MaxSurface), 6);
            Assert.Equal(new[] { 8.0, 7.0, 1.0 }, overlap.OtherSurfaces.Select(b => Math.Round(Area(b), 6)));

            // Arcs meeting a chord at three-edge nodes: the disc and its two parts, flattened within the tolerance.
            var circle = new ArcCurve(new Arc(new Plane(P(0, 0), Vector3d.ZAxis), 2, 2 * Math.PI));
            // The chord overshoots the circle at both ends; those loose tails bound nothing and
            // leave the region count at two.
            var chord = CurveLibrary.IdentifyClosedRegions(new List<Curve> { circle, new LineCurve(P(-3, 1), P(3, 1)) }, 0.001);
            // Chord at distance 1 from the centre of a radius-2 circle spans the angle 2π/3, so
            // the minor segment is 2²/2 · (2π/3 − sin(2π/3)) = 4π/3 − √3.
            double segment = 4 * Math.PI / 3 - Math.Sqrt(3);
            Assert.Equal(4 * Math.PI, Area(chord.MaxSurface), 0.01);
            Assert.Equal(2, chord.OtherCount);
            Assert.Equal(4 * Math.PI - segment, Area(chord.OtherSurfaces[0]), 0.01);
            Assert.Equal(segment, Area(chord.OtherSurfaces[1]), 0.01);

            // Two crossing lines and a separate line enclose nothing: no outer surface, no parts.
            var open = CurveLibrary.IdentifyClosedRegions(new List<Curve> { new LineCurve(P(0, 0), P(2, 2)), new LineCurve(P(0, 2), P(2, 0)), new LineCurve(P(5, 0), P(5, 3)) }, 0.001);
            Assert.Null(open.MaxSurface);
            Assert.Equal(0, open.OtherCount);
        }

        [Fact]
        public void CreateBrepShell_HollowsABoxThroughItsOpenTop()
        {
            // Corners of a 2-unit cube: indices 0 to 3 at z = 0, 4 to 7 the same corners at z = 2.
            Point3d[] c = { P(0, 0, 0), P(2, 0, 0), P(2, 2, 0), P(0, 2, 0), P(0, 0, 2), P(2, 0, 2), P(2, 2, 2), P(0, 2, 2) };
            var sides = new[] { Quad(c[0], c[3], c[2], c[1]), Quad(c[4], c[5], c[6], c[7]), Quad(c[0], c[1], c[5], c[4]), Quad(c[1], c[2], c[6], c[5]), Quad(c[2], c[3], c[7], c[6]), Quad(c[3], c[0], c[4], c[7]) };
            var box = Brep.JoinBreps(sides, 0.001)[0];
            // The join need not keep the input order, so the top face's index is searched for as
            // the face Mid places at z = 2.
            int top = box.Faces.Select(Mid).ToList().FindIndex(p => Math.Abs(p.Z - 2) < 1e-9);

            var shell = SurfaceLibrary.CreateBrepShell(box, new List<int> { top }, 0.2, false, 0.001);
            Assert.True(shell.Success, shell.Message);
            var brep = Assert.Single(shell.ShellBreps);
            Assert.True(brep.IsValid);
            Assert.True(brep.IsSolid);
            // 14 fits the five kept outer faces, five inner faces offset by 0.2 and four rim faces
            // closing the wall tops around the opening.
            Assert.Equal(14, brep.Faces.Count);
            var centers = brep.Faces.Select(Mid).ToList();
            // Every kept outer face reappears unchanged in the shell.
            Assert.All(box.Faces.Where((f, i) => i != top).Select(Mid), p => Assert.Contains(centers, q => q.DistanceTo(p) < 1e-6));
            // The inner walls sit 0.2 in from each side and from the floor, while their tops stay
            // at z = 2 where the opening is.
            var corners = (from x in new[] { 0.0, 2 } from y in new[] { 0.0, 2 } from z in new[] { 0.0, 2 } select P(x, y, z))
                .Concat(from x in new[] { 0.2, 1.8 } from y in new[] { 0.2, 1.8 } from z in new[] { 0.2, 2 } select P(x, y, z));
            Assert.Equal(16, brep.Vertices.Count);
            Assert.All(corners, p => Assert.Contains(brep.Vertices, v => v.Location.DistanceTo(p) < 1e-6));

            var merged = SurfaceLibrary.CreateBrepShell(box, new List<int> { top }, 0.2, true, 0.001);
            Assert.True(merged.Success, merged.Message);
            // Merging only lowers the face count; the equal area shows the shape itself is
            // unchanged.
            Assert.True(merged.ShellBreps[0].Faces.Count < 14);
            Assert.Equal(Area(brep), Area(merged.ShellBreps[0]), 6);

            Assert.Equal("请提供至少一个要移除的面索引", SurfaceLibrary.CreateBrepShell(box, new List<int>(), 0.2, false, 0.001).Message);
            // A box has faces 0 to 5, so both 6 and −1 are dropped; with none left the call fails,
            // and the warning lists the rejected indices in input order.
            var outOfRange = SurfaceLibrary.CreateBrepShell(box, new List<int> { 6, -1 }, 0.2, false, 0.001);
            Assert.Equal("没有有效的面索引可以移除", outOfRange.Message);
            Assert.Contains("6, -1", outOfRange.Warnings[0]);
            Assert.Equal("厚度必须大于0", SurfaceLibrary.CreateBrepShell(box, new List<int> { top }, 0, false, 0.001).Message);
        }

        [Fact]
        public void CreateBlendSurface_RunsFromEdgeToEdgeAndLeavesEachFaceTangentially()
        {
            // Each facing edge is its face's North side, where the away direction was once taken into the face.
            var a = Quad(P(0, 0), P(4, 0), P(4, 1), P(0, 1));
            var b = Quad(P(0, 4, 1), P(4, 4, 1), P(4, 3, 1), P(0, 3, 1));
            // The edge whose two ends both lie on y = 1 is the side of strip a facing strip b,
            // which lies at y = 3..4 and z = 1.
            int edgeA = a.Edges.ToList().FindIndex(e => Math.Abs(e.PointAtStart.Y - 1) + Math.Abs(e.PointAtEnd.Y - 1) < 1e-9);
            int edgeB = b.Edges.ToList().FindIndex(e => Math.Abs(e.PointAtStart.Y - 3) + Math.Abs(e.PointAtEnd.Y - 3) < 1e-9);
            // True when the two edges run in opposite x directions; reversing B then pairs their
            // ends at the same x, so the blend is not twisted.
            bool reverseB = (a.Edges[edgeA].PointAtStart.X < 2) != (b.Edges[edgeB].PointAtStart.X < 2);

            for (int continuity = 0; continuity <= 2; continuity++)
            {
                // The same continuity, 0 to 2, is asked for at both ends.
                var blend = SurfaceLibrary.CreateBlendSurface(a, b, edgeA, edgeB, false, reverseB, continuity, continuity);
                Assert.True(blend.Success, blend.Message);
                var face = Assert.Single(blend.BlendSurfaces).Faces[0];
                Interval u = face.Domain(0), v = face.Domain(1);
                for (double s = 0; s <= 1; s += 0.25)
                {
                    // The v = T0 rim must lie on edge A (y = 1, z = 0), the v = T1 rim on edge B
                    // (y = 3, z = 1), at the same x for the same u.
                    var start = face.PointAt(u.ParameterAt(s), v.T0);
                    var end = face.PointAt(u.ParameterAt(s), v.T1);
                    Assert.Equal(0, start.DistanceTo(P(start.X, 1, 0)), 6);
                    Assert.Equal(0, end.DistanceTo(P(end.X, 3, 1)), 6);
                    Assert.Equal(start.X, end.X, 6);
                    // Just inside its ends the blend lies beyond each edge, not back over the strips.
                    Assert.InRange(face.PointAt(u.ParameterAt(s), v.ParameterAt(0.05)).Y, 1 + 1e-3, 3);
                    Assert.InRange(face.PointAt(u.ParameterAt(s), v.ParameterAt(0.95)).Y, 1, 3 - 1e-3);
                    double tiltA = Vector3d.VectorAngle(face.NormalAt(u.ParameterAt(s), v.T0), Vector3d.ZAxis);
                    double tiltB = Vector3d.VectorAngle(face.NormalAt(u.ParameterAt(s), v.T1), Vector3d.ZAxis);
                    // A normal and its reverse count alike, so the tilt is folded into 0..π/2.
                    tiltA = Math.Min(tiltA, Math.PI - tiltA);
                    tiltB = Math.Min(tiltB, Math.PI - tiltB);
                    // Position-only blending runs straight across: a rise of 1 over 2 in y tilts
                    // it by atan(1/2) ≈ 0.46, above 0.3. With tangency both ends must lie flat
                    // like the strips.
                    if (continuity == 0)
                        Assert.True(tiltA > 0.3);
                    else
                        Assert.True(tiltA < 1e-6 && tiltB < 1e-6);
                }
            }

            // An edge of the second face (a wall on a floor) blends tangent to that wall, not to the floor.
            var wall = Brep.JoinBreps(new[] { Ruled(P(0, 0), P(0, 1), P(1, 0), P(1, 1)), Ruled(P(1, 0), P(1, 1), P(1, 0, 1), P(1, 1, 1)) }, 0.001)[0];
            // The edge with midpoint (1, 0.5, 1) is the top of the wall; its faces are the wall
            // and nothing else.
            int top = wall.Edges.ToList().FindIndex(e => e.PointAt(e.Domain.Mid).DistanceTo(P(1, 0.5, 1)) < 1e-9);
            var ledge = Ruled(P(2, 0, 2), P(2, 1, 2), P(3, 0, 2), P(3, 1, 2));
            int lip = ledge.Edges.ToList().FindIndex(e => e.PointAt(e.Domain.Mid).DistanceTo(P(2, 0.5, 2)) < 1e-9);
            var up = Assert.Single(SurfaceLibrary.CreateBlendSurface(wall, ledge, top, lip, false, false, 1, 1).BlendSurfaces).Faces[0];
            // The normal at the wall end is at least horizontal, as for a surface leaving the
            // vertical wall; a blend following the floor would have an upright normal there.
            Assert.True(Vector3d.VectorAngle(up.NormalAt(up.Domain(0).Mid, up.Domain(1).T0), Vector3d.ZAxis) > Math.PI / 2 - 1e-6);
            // Just inside its start the blend has moved past the wall's plane x = 1 toward the
            // ledge.
            Assert.True(up.PointAt(up.Domain(0).Mid, up.Domain(1).ParameterAt(0.05)).X > 1);

            // The message names the bad index and the valid range 0-3 of a four-edge face.
            Assert.Equal("边缘A索引 9 超出范围 (0-3)", SurfaceLibrary.CreateBlendSurface(a, b, 9, edgeB, false, false, 1, 1).Message);
            Assert.Equal("连续性值必须在0-2之间", SurfaceLibrary.CreateBlendSurface(a, b, edgeA, edgeB, false, false, 1, 3).Message);
        }

        [Fact]
        public void TrimmedCircleFace_IsReportedShrunkAndScatteredInside()
        {
            var face = CircleFace();
            var check = SurfaceLibrary.CheckSurfaceIsTrimmed(face);
            // One entry per face.
            Assert.Equal(new[] { true }, check.IsTrimmedList);
            Assert.Equal("All 1 face(s) are trimmed", check.Message);
            Assert.Equal("All 1 face(s) are untrimmed", SurfaceLibrary.CheckSurfaceIsTrimmed(Quad(P(0, 0), P(1, 0), P(1, 1), P(0, 1))).Message);

            var shrink = SurfaceLibrary.ShrinkTrimmedSurface(face);
            Assert.Equal(1, shrink.TrimmedCount);
            var before = face.Faces[0].UnderlyingSurface().GetBoundingBox(true);
            var after = shrink.ShrunkenBrep.Faces[0].UnderlyingSurface().GetBoundingBox(true);
            // The plane under the circle reaches past the square 3..7 that bounds the circle.
            Assert.True(before.Min.X < 2.9 && before.Max.Y > 7.1);
            Assert.Equal(3, after.Min.X, 2);
            Assert.Equal(3, after.Min.Y, 2);
            Assert.Equal(7, after.Max.X, 2);
            Assert.Equal(7, after.Max.Y, 2);
            // Shrinking keeps the trim: the face is still not its bare surface.
            Assert.False(shrink.ShrunkenBrep.Faces[0].IsSurface);

            var scatter = SurfaceLibrary.ScatterObjectsOnSurface(face, new List<GeometryBase> { new Point(P(0, 0)) }, 40, 3, true);
            Assert.Equal(40, scatter.GeneratedCount);
            // Every scattered copy of the point lies within radius 2 of (5, 5), so placement
            // follows the trim, not the larger underlying surface.
            Assert.All(scatter.ScatteredObjects, g => Assert.True(((Point)g).Location.DistanceTo(P(5, 5)) <= 2 + 1e-9));
        }

        [Fact]
        public void RefitTrimSurface_FollowsTheCircleOrReportsNoTrimEdge()
        {
            var refit = SurfaceLibrary.RefitTrimSurface(CircleFace(), new List<double>(), false, 0.01);
            Assert.True(refit.Success, refit.Message);
            Assert.Equal(1, refit.SurfaceCount);
            // FitQuality stays within the requested tolerance 0.01.
            Assert.InRange(refit.FitQuality, 0, 0.01);
            var face = refit.RefittedBreps[0].Faces[0];
            Interval u = face.Domain(0), v = face.Domain(1);
            for (double s = 0; s <= 1; s += 0.1)
            {
                // The refit runs from the trim circle at v = T0 to the centre (5, 5) at v = T1,
                // where that side collapses to a point.
                Assert.Equal(2, face.PointAt(u.ParameterAt(s), v.T0).DistanceTo(P(5, 5)), 2);
                Assert.Equal(0, face.PointAt(u.ParameterAt(s), v.T1).DistanceTo(P(5, 5)), 2);
            }

            // The trim edge is on the second face of a joined pair: that face is refitted.
            var half = new PolyCurve();
            // The half-disc: a line up x = 1 from (1, 0) to (1, 1), then an arc through (1.5, 0.5)
            // back down, radius 0.5.
            half.Append(new LineCurve(P(1, 0), P(1, 1)));
            half.Append(new Arc(P(1, 1), P(1.5, 0.5), P(1, 0)));
            // Joined along the shared edge x = 1 to the unit square, so the curved trim edge
            // belongs only to the second face.
            var pair = Brep.JoinBreps(new[] { Quad(P(0, 0), P(1, 0), P(1, 1), P(0, 1)), Brep.CreatePlanarBreps(half, 0.001)[0] }, 0.001)[0];
            // A null parameter list is accepted like the empty one above.
            var second = SurfaceLibrary.RefitTrimSurface(pair, null, false, 0.01);
            Assert.True(second.Success, second.Message);
            var box = second.RefittedBreps[0].GetBoundingBox(true);
            // The refitted result spans just the half-disc, from (1, 0) to (1.5, 1); the unit
            // square is not in it.
            Assert.True(box.Min.DistanceTo(P(1, 0)) < 1e-3 && box.Max.DistanceTo(P(1.5, 1)) < 1e-3);

            var untrimmed = SurfaceLibrary.RefitTrimSurface(Quad(P(0, 0), P(1, 0), P(1, 1), P(0, 1)), null, false, 0.01);
            // A face with no trim edge fails rather than returning an unchanged copy.
            Assert.False(untrimmed.Success);
            Assert.StartsWith("No trim edge found", untrimmed.Message);
        }
    }
}
