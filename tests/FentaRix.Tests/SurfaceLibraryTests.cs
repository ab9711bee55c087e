/*
 * Tests the SurfaceLibrary brep and surface tools on small known shapes: flat ruled faces, sphere
 * faces around one center, quarter-cylinders spanned between two arcs, and joined multi-face
 * breps. Each test calls one tool, then checks the returned result object. It looks at success
 * flags, counts, messages and warnings, and measures the geometry back through points, bounding
 * boxes, domains or PointLibrary. Several tests also check that the input is left as it was, such
 * as a face's domain or a scattered object's location.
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
    public class SurfaceLibraryTests
    {
        /// <summary>
        /// Center of every sphere here; expected points such as (3,2,3) and the poles are offsets
        /// from it.
        /// </summary>
        private static readonly Point3d Center = P(1, 2, 3);

        /// <summary>
        /// A flat face over [0, w] x [0, h] at height z, its normal up.
        /// </summary>
        private static Brep Flat(double w, double h, double z = 0) => Ruled(P(0, 0, z), P(w, 0, z), P(0, h, z), P(w, h, z));

        /// <summary>
        /// First face of a radius-2 sphere, with u over [0, 2π] and v over [-π/2, π/2], which the
        /// divide, remap and transpose tests rely on.
        /// </summary>
        private static BrepFace SphereFace(double radius = 2) => new Sphere(Center, radius).ToBrep().Faces[0];

        [Fact]
        public void RemoveBrepDuplicates_FindsTheCopyButNotTheMovedCopy()
        {
            var sphere = new Sphere(Center, 2).ToBrep();
            var moved = sphere.DuplicateBrep();
            // Moved 0.01, ten times the 0.001 tolerance, so it must stay unique.
            moved.Transform(Transform.Translation(new Vector3d(0, 0, 0.01)));
            var result = SurfaceLibrary.RemoveBrepDuplicates(new List<Brep> { sphere, sphere.DuplicateBrep(), moved }, 0.001);
            Assert.True(result.Success);
            Assert.Equal(1, result.DuplicateCount);
            Assert.Equal(2, result.UniqueBreps.Count);
            // The exact copy joins the original's group {0,1} and the moved copy stands alone,
            // giving one duplicate and two unique breps.
            Assert.Equal(new[] { new[] { 0, 1 }, new[] { 2 } }, result.IndexGroups.Select(g => g.ToArray()));
            // A missing item is skipped, not counted as a copy.
            Assert.Equal(0, SurfaceLibrary.RemoveBrepDuplicates(new List<Brep> { sphere, null }, 0.001).DuplicateCount);
        }

        [Fact]
        public void CalculatePanelAngle_MeasuresCornersAndFlagsParallelPanels()
        {
            // A vertical panel standing on the x axis, meeting the horizontal Flat face at a right
            // angle along y 0.
            var upright = Ruled(P(0, 0), P(1, 0), P(0, 0, 1), P(1, 0, 1));
            var corner = SurfaceLibrary.CalculatePanelAngle(Flat(1, 1), upright, 0.01);
            Assert.True(corner.Success);
            Assert.Equal(90, corner.NormalAngle, 6);
            Assert.Equal(90, corner.MinorAngle, 6);
            Assert.Equal(90, corner.SupplementaryAngle, 6);

            // A trimmed panel is measured on a copy: the caller's face keeps its domain.
            var disc = Brep.CreatePlanarBreps(new ArcCurve(new Arc(new Plane(P(0.5, 0.5), Vector3d.ZAxis), 2, 2 * Math.PI)), 0.001)[0];
            // Captured before the call, then compared after it.
            var domain = disc.Faces[0].Domain(0);
            Assert.Equal(90, SurfaceLibrary.CalculatePanelAngle(disc, upright, 0.01).MinorAngle, 6);
            Assert.Equal(domain, disc.Faces[0].Domain(0));

            // Both faces point up at different heights, so they are parallel in the same
            // direction, with a supplementary angle of 180.
            var same = SurfaceLibrary.CalculatePanelAngle(Flat(1, 1), Flat(2, 1, 3), 0.01);
            Assert.True(same.IsParallelSameDirection);
            Assert.Equal(180, same.SupplementaryAngle);
            // Putting the y 1 line first flips this face's normal down, so the panels are parallel
            // but opposite and the minor angle is 180.
            var opposite = SurfaceLibrary.CalculatePanelAngle(Flat(1, 1), Ruled(P(0, 1, 2), P(1, 1, 2), P(0, 0, 2), P(1, 0, 2)), 0.01);
            Assert.True(opposite.IsParallelOppositeDirection);
            Assert.Equal(180, opposite.MinorAngle);
        }

        [Fact]
        public void CreateSoccerBall_GivesTruncatedIcosahedronOnTheSphere()
        {
            // A truncated icosahedron has 60 vertices, 12 pentagons and 20 hexagons. Every vertex
            // must lie on the radius-5 sphere, which comes back as a solid.
            var ball = SurfaceLibrary.CreateSoccerBall(Center, 5);
            Assert.True(ball.Success);
            Assert.Equal(60, ball.Vertices.Count);
            Assert.All(ball.Vertices, p => Assert.Equal(5, p.DistanceTo(Center), 9));
            Assert.Equal(12, ball.Pentagons.Count);
            Assert.Equal(20, ball.Hexagons.Count);
            Assert.True(ball.Sphere.IsSolid);

            // A zero radius is refused with this exact message.
            var refused = SurfaceLibrary.CreateSoccerBall(Center, 0);
            Assert.False(refused.Success);
            Assert.Equal("半径必须大于0", refused.Message);
        }

        [Fact]
        public void CreateSphericalTriMesh_RoundsTheTargetToAFrequency()
        {
            // A target of 80 faces at radius 3 reports frequency 2 and 80 faces, each a triangle
            // with its three vertices on the sphere.
            var mesh = SurfaceLibrary.CreateSphericalTriMesh(Center, 3, 80, 0.001);
            Assert.Equal(2, mesh.Frequency);
            Assert.Equal(80, mesh.ActualFaceCount);
            Assert.All(mesh.Breps, b => Assert.Equal(3, b.Vertices.Count));
            Assert.All(mesh.Breps.SelectMany(b => b.Vertices), v => Assert.Equal(3, v.Location.DistanceTo(Center), 9));
        }

        [Fact]
        public void ClassifySurfaces_TellsPlanarSingleAndDoubleCurved()
        {
            var axis = new Plane(P(0, 0), Vector3d.ZAxis);
            var lowArc = new ArcCurve(new Arc(axis, 3, Math.PI / 2));
            var highArc = new ArcCurve(new Arc(new Plane(P(0, 0, 4), Vector3d.ZAxis), 3, Math.PI / 2));
            // Quarter arcs of radius 3 at z 0 and z 4 span a quarter-cylinder, curved in one
            // direction only.
            var cylinder = Brep.CreateEdgeSurface(new Curve[] { lowArc, highArc });
            var sphere = new Sphere(Center, 2).ToBrep();
            // The null entry is counted as invalid rather than sorted into a list.
            var result = SurfaceLibrary.ClassifySurfaces(new List<Brep> { sphere, cylinder, Flat(2, 1), null }, 0.001);
            // Assert.Same shows the input breps themselves are returned, not copies.
            Assert.Same(sphere, Assert.Single(result.DoubleCurvedBreps));
            Assert.Same(cylinder, Assert.Single(result.SingleCurvedBreps));
            Assert.Single(result.PlanarBreps);
            Assert.Equal(1, result.InvalidCount);
        }

        [Fact]
        public void DivideSurfaceByUV_CutsThePiecesAndTheirCorners()
        {
            var face = SphereFace();
            // 3 spans in u and 2 in v give 6 pieces, each 2π/3 by π/2 in parameter.
            var result = SurfaceLibrary.DivideSurfaceByUV(face, 3, 2);
            Assert.Equal(6, result.SuccessCount);
            Assert.Equal(6, result.DividedSurfaces.Count);
            for (int k = 0; k < 6; k++)
            {
                var piece = result.DividedSurfaces[k];
                Interval du = piece.Domain(0), dv = piece.Domain(1);
                Assert.Equal(2 * Math.PI / 3, du.Length, 9);
                Assert.Equal(Math.PI / 2, dv.Length, 9);
                // Corner 2 is the piece's point at (u max, v max).
                Assert.Equal(0, piece.PointAt(du.T1, dv.T1).DistanceTo(result.CornerPoints[k][2]), 9);
                // Pieces keep the face's own parameters, so the same (u, v) gives the same point
                // on piece and face.
                Assert.Equal(0, piece.PointAt(du.T1, dv.T0).DistanceTo(face.PointAt(du.T1, dv.T0)), 9);
                Assert.Equal(0, Mid(piece).DistanceTo(face.PointAt(du.Mid, dv.Mid)), 9);
            }
            // Piece 1's corner 0 is on the equator at u 0 (center plus 2 in x) and its corner 3 is
            // the north pole. So piece 1 is the first u span's upper v half.
            Assert.Equal(0, result.CornerPoints[1][0].DistanceTo(P(1, 2, 3) + new Vector3d(2, 0, 0)), 9);
            Assert.Equal(0, result.CornerPoints[1][3].DistanceTo(P(1, 2, 5)), 9);
        }

        [Fact]
        public void RemapSurfaceDomain_KeepsTheShapeOnTheNewDomain()
        {
            var face = SphereFace();
            // Remapped to [0,10] x [5,6], the new middle (5, 5.5) must still land on the face's
            // middle.
            var result = SurfaceLibrary.RemapSurfaceDomain(face, new Interval(0, 10), new Interval(5, 6));
            Assert.True(result.Success);
            Assert.Equal(2 * Math.PI, result.OriginalUDomain.T1, 12);
            Assert.Equal(10, result.RemappedSurface.Domain(0).T1);
            Assert.Equal(5, result.RemappedSurface.Domain(1).T0);
            Assert.Equal(0, result.RemappedSurface.PointAt(5, 5.5).DistanceTo(Mid(face)), 9);
            // The input face keeps its [0, 2π] u domain.
            Assert.Equal(2 * Math.PI, face.Domain(0).T1, 12);
            // A decreasing interval (3 to 1) is refused.
            Assert.False(SurfaceLibrary.RemapSurfaceDomain(face, new Interval(3, 1), new Interval(0, 1)).Success);
        }

        [Fact]
        public void ExplodeBrep_KeepsTangentFacesTogetherAndSplitsAtACorner()
        {
            // The middle face is built with its normal down, opposite to its tangent neighbour's: joining orients it.
            var joined = Brep.JoinBreps(new[] { Flat(1, 1), Ruled(P(1, 1), P(2, 1), P(1, 0), P(2, 0)), Ruled(P(2, 0), P(2, 1), P(2, 0, 1), P(2, 1, 1)) }, 0.001);
            var brep = Assert.Single(joined);
            Assert.Equal(3, brep.Faces.Count);
            // Three quads have 12 edges; the two shared seams count once each, which leaves 10.
            Assert.Equal(10, brep.Edges.Count);
            var result = SurfaceLibrary.ExplodeBrep(brep, 0.001);
            Assert.True(result.Success);
            Assert.Equal(3, result.OriginalFaceCount);
            // The two flat faces meet tangentially and stay as one piece. The upright face at x 2
            // meets them at a corner and splits off, giving pieces of 1 and 2 faces.
            Assert.Equal(2, result.ResultCount);
            Assert.Equal(new[] { 1, 2 }, result.ExplodedBreps.Select(b => b.Faces.Count).OrderBy(n => n));
        }

        [Fact]
        public void ExtendSurface_MovesTheEdgeOutByTheDistance()
        {
            foreach (bool smooth in new[] { true, false })
            {
                // Edge 1 of Flat(2,1) is its x 2 side. Moving it 0.5 out gives max x 2.5, while
                // the face stays at z 0 and keeps its other sides.
                var result = SurfaceLibrary.ExtendSurface(Flat(2, 1), new List<int> { 1 }, new List<double> { 0.5 }, new List<bool> { smooth });
                Assert.Equal(1, result.ExtendedCount);
                var box = result.ExtendedBrep.GetBoundingBox(true);
                Assert.Equal(2.5, box.Max.X, 6);
                Assert.Equal(0, box.Min.X, 6);
                Assert.Equal(1, box.Max.Y, 6);
                Assert.Equal(0, box.Max.Z, 6);
            }
            var arc = new ArcCurve(new Arc(new Plane(P(0, 0), Vector3d.ZAxis), 3, Math.PI / 2));
            var curved = Brep.CreateEdgeSurface(new Curve[] { arc, new ArcCurve(new Arc(new Plane(P(0, 0, 4), Vector3d.ZAxis), 3, Math.PI / 2)) });
            // Edge 2 of the quarter-cylinder is its top at z 4, which rises to 5; an empty smooth
            // list is accepted.
            var north = SurfaceLibrary.ExtendSurface(curved, new List<int> { 2 }, new List<double> { 1 }, new List<bool>());
            Assert.Equal(5, north.ExtendedBrep.GetBoundingBox(true).Max.Z, 6);

            // The second face of two (its u along y) is extended across its own side; the first face stays.
            var pair = Brep.JoinBreps(new[] { Flat(1, 1), Ruled(P(2, 0), P(2, 1), P(1, 0), P(1, 1)) }, 0.001)[0];
            // Finds the index of the second face's y 0 side by its midpoint (1.5,0).
            int side = pair.Edges.ToList().FindIndex(e => e.PointAt(e.Domain.Mid).DistanceTo(P(1.5, 0)) < 1e-9);
            var second = SurfaceLibrary.ExtendSurface(pair, new List<int> { side }, new List<double> { 0.5 }, new List<bool> { false });
            Assert.Equal(1, second.ExtendedCount);
            var faces = second.ExtendedBrep.Faces.Select(f => f.GetBoundingBox(true)).ToList();
            Assert.Equal(2, faces.Count);
            Assert.True(faces[0].Min.DistanceTo(P(0, 0)) < 1e-6 && faces[0].Max.DistanceTo(P(1, 1)) < 1e-6);
            // Only the second face grows, from y 0 down to -0.5; the first keeps its box from
            // (0,0) to (1,1).
            Assert.True(faces[1].Min.DistanceTo(P(1, -0.5)) < 1e-6 && faces[1].Max.DistanceTo(P(2, 1)) < 1e-6);

            // A trimmed edge runs along no side of its surface: it is not extended and the trim stays.
            var disc = Brep.CreatePlanarBreps(new ArcCurve(new Arc(Plane.WorldXY, 1, 2 * Math.PI)), 0.001)[0];
            var trimmed = SurfaceLibrary.ExtendSurface(disc, new List<int> { 0 }, new List<double> { 0.5 }, new List<bool>());
            // The failure comes back as a warning naming the edge index.
            Assert.Equal(new[] { "Failed to extend edge 0" }, trimmed.Warnings);
            // IsSurface being false shows the face is still trimmed.
            Assert.False(trimmed.ExtendedBrep.Faces[0].IsSurface);

            // Index 7 is past the last of 4 edges and -1 is not positive, so both fail, each with
            // its own warning, in input order.
            var bad = SurfaceLibrary.ExtendSurface(Flat(2, 1), new List<int> { 7, 0 }, new List<double> { 1, -1 }, new List<bool> { true });
            Assert.Equal(2, bad.FailCount);
            Assert.Equal(new[] { "Edge index 7 out of range (0-3)", "Distance must be positive for edge 0" }, bad.Warnings);
        }

        [Fact]
        public void ExtractUVLines_GivesIsoCurvesAtEvenSteps()
        {
            // 4 divisions in u give 5 lines and 2 in v give 3, both ends included.
            var result = SurfaceLibrary.ExtractUVLines(Flat(2, 1).Faces[0], 4, 2);
            Assert.Equal(5, result.ULineCount);
            Assert.Equal(3, result.VLineCount);
            // ULines[3] lies at x = 3/4 × 2 = 1.5 and runs across y from 0 to 1.
            Assert.Equal(0, result.ULines[3].PointAtStart.DistanceTo(P(1.5, 0)), 9);
            Assert.Equal(0, result.ULines[3].PointAtEnd.DistanceTo(P(1.5, 1)), 9);
            // VLines[1] lies at y = 1/2 × 1 = 0.5 and runs across x from 0 to 2.
            Assert.Equal(0, result.VLines[1].PointAtStart.DistanceTo(P(0, 0.5)), 9);
            Assert.Equal(0, result.VLines[1].PointAtEnd.DistanceTo(P(2, 0.5)), 9);
        }

        [Fact]
        public void CreateSurfaceFromEdgeCurves_SpansTwoThreeOrFourCurves()
        {
            // c is raised to z 1, so the spanned surfaces are not planar.
            Point3d a = P(0, 0), b = P(3, 0), c = P(3, 2, 1), d = P(0, 2);
            // The cases are two opposite sides, a closed triangle, and four sides with two of them
            // reversed (c to b and d to a).
            var cases = new[]
            {
                new List<Curve> { new LineCurve(a, b), new LineCurve(d, c) },
                new List<Curve> { new LineCurve(a, b), new LineCurve(b, c), new LineCurve(c, a) },
                new List<Curve> { new LineCurve(a, b), new LineCurve(c, b), new LineCurve(c, d), new LineCurve(d, a) },
            };
            foreach (var curves in cases)
            {
                var result = SurfaceLibrary.CreateSurfaceFromEdgeCurves(curves);
                Assert.True(result.Success);
                Assert.Equal(curves.Count, result.CurveCount);
                var edges = result.EdgeSurface.Edges.Count;
                // The triangle's surface has 3 edges; two or four curves give 4.
                Assert.Equal(curves.Count == 3 ? 3 : 4, edges);
                var face = result.EdgeSurface.Faces[0];
                foreach (var curve in curves)
                    Assert.True(PointLibrary.IsPointOnSurface(curve.PointAt(curve.Domain.ParameterAt(0.3)), face, 1e-6));
            }
            // A single curve is refused with this message.
            var refused = SurfaceLibrary.CreateSurfaceFromEdgeCurves(new List<Curve> { new LineCurve(a, b) });
            Assert.False(refused.Success);
            Assert.Equal("At least 2 curves required to create edge surface", refused.Message);
        }

        [Fact]
        public void AnalyzeSurfaceInfo_ReadsDegreesAndPointCounts()
        {
            var result = SurfaceLibrary.AnalyzeSurfaceInfo(SphereFace());
            Assert.True(result.Success);
            Assert.Equal(2, result.SurfaceType);
            // Degree 2 with 9 u points and 5 v points gives 9 + 2 - 1 = 10 and 5 + 2 - 1 = 6
            // knots, as the detail text states.
            Assert.Equal((2, 9, 2, 5), (result.UDegree, result.UCount, result.VDegree, result.VCount));
            Assert.Contains("U Closed: True", result.DetailInfo);
            Assert.Contains("V Closed: False", result.DetailInfo);
            Assert.Contains("U Knots: 10, V Knots: 6", result.DetailInfo);
            // A flat ruled face reports type 0, against the sphere's 2.
            Assert.Equal(0, SurfaceLibrary.AnalyzeSurfaceInfo(Flat(1, 1).Faces[0]).SurfaceType);
        }

        [Fact]
        public void CheckSurfaceIsTrimmed_AndShrinkTrimmedSurface_LeaveUntrimmedFaces()
        {
            // Two untrimmed faces, the second rising to z 1 along x 2.
            var brep = Brep.JoinBreps(new[] { Flat(1, 1), Ruled(P(1, 0), P(2, 0), P(1, 1), P(2, 1, 1)) }, 0.001)[0];
            var check = SurfaceLibrary.CheckSurfaceIsTrimmed(brep);
            // One flag per face, in face order.
            Assert.Equal(new[] { false, false }, check.IsTrimmedList);
            Assert.Equal("All 2 face(s) are untrimmed", check.Message);

            var shrunk = SurfaceLibrary.ShrinkTrimmedSurface(brep);
            Assert.True(shrunk.Success);
            Assert.Equal(0, shrunk.TrimmedCount);
            Assert.Equal("No faces needed shrinking (2 face(s), all untrimmed)", shrunk.Message);
            // A new brep comes back even when nothing was shrunk, with the same bounding box.
            Assert.NotSame(brep, shrunk.ShrunkenBrep);
            Assert.Equal(brep.GetBoundingBox(true).Max, shrunk.ShrunkenBrep.GetBoundingBox(true).Max);
        }

        [Fact]
        public void RebuildSurface_GivesTheDegreesAndCountsAsked()
        {
            // Degree 3 in u and 1 in v, with 13 and 7 control points.
            var result = SurfaceLibrary.RebuildSurface(SphereFace(), 3, 1, 13, 7);
            Assert.True(result.Success);
            var info = SurfaceLibrary.AnalyzeSurfaceInfo(result.RebuiltBrep.Faces[0]);
            Assert.Equal((3, 13, 1, 7), (info.UDegree, info.UCount, info.VDegree, info.VCount));
            // The rebuilt face's middle still lies at radius 2 from the center.
            Assert.Equal(2, Mid(result.RebuiltBrep.Faces[0]).DistanceTo(Center), 9);
        }

        [Fact]
        public void ScatterObjectsOnSurface_PlacesEveryObjectOnTheSurfaceRepeatably()
        {
            var sphere = new Sphere(Center, 2).ToBrep();
            var objects = new List<GeometryBase> { new Point(P(5, 5, 5)) };
            // Twelve placements from seed 7.
            var first = SurfaceLibrary.ScatterObjectsOnSurface(sphere, objects, 12, 7, false);
            Assert.Equal(12, first.GeneratedCount);
            var locations = first.ScatteredObjects.Select(g => ((Point)g).Location).ToList();
            // Each placed point lies on the radius-2 sphere.
            Assert.All(locations, p => Assert.Equal(2, p.DistanceTo(Center), 9));
            // The same seed repeats the same locations, and seed 8 gives different ones.
            Assert.Equal(locations, SurfaceLibrary.ScatterObjectsOnSurface(sphere, objects, 12, 7, false).ScatteredObjects.Select(g => ((Point)g).Location));
            Assert.NotEqual(locations, SurfaceLibrary.ScatterObjectsOnSurface(sphere, objects, 12, 8, false).ScatteredObjects.Select(g => ((Point)g).Location));
            // The input point itself is not moved.
            Assert.Equal(P(5, 5, 5), ((Point)objects[0]).Location);
        }

        [Fact]
        public void TransposeSurface_SwapsTheDomains()
        {
            // The new u is the old v range and the new v is the old u range.
            var result = SurfaceLibrary.TransposeSurface(SphereFace());
            Assert.Equal(new Interval(-Math.PI / 2, Math.PI / 2).ToString(), result.NewUDomain.ToString());
            Assert.Equal(new Interval(0, 2 * Math.PI).ToString(), result.NewVDomain.ToString());
            Assert.Equal(result.OriginalUDomain.ToString(), result.NewVDomain.ToString());
            var face = result.TransposedBrep.Faces[0];
            // (0, π) on the transposed face is the old (u π, v 0), the equator point opposite the
            // seam: the center minus 2 in x.
            Assert.Equal(0, face.PointAt(0, Math.PI).DistanceTo(P(-1, 2, 3)), 9);
        }

        [Fact]
        public void CreateSurfaceUVRectangle_MeasuresTheSidesOrFallsBackToTheBox()
        {
            // On a flat 2 by 1 face the sides measure 2 and 1.
            var flat = SurfaceLibrary.CreateSurfaceUVRectangle(Flat(2, 1).Faces[0]);
            Assert.Equal(2, flat.ULength, 9);
            Assert.Equal(1, flat.VLength, 9);
            // A sphere's corners all sit on its poles: the box of the sphere gives the sides.
            var sphere = SurfaceLibrary.CreateSurfaceUVRectangle(SphereFace());
            // The radius-2 sphere's box is 4 wide each way.
            Assert.Equal(4, sphere.ULength, 6);
            Assert.Equal(4, sphere.VLength, 6);
        }
    }
}
