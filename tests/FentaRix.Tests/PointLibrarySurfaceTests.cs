/*
 * Tests the PointLibrary queries of points against surfaces and breps. Side-of-surface codes are 1
 * on the normal's side, -1 behind, 0 within tolerance and 2 for a null surface, checked singly and
 * in batch. The file also checks a point's membership on one surface or the nearest of a list,
 * inside, outside or on for a closed brep, and the mapping of points from one surface to another
 * by their place in the domain.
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
    public class PointLibrarySurfaceTests
    {
        /// <summary>
        /// A flat face at height z over [x0, x1] x [0, 1], its normal up (+Z).
        /// </summary>
        private static Surface Flat(double x0, double x1, double z = 0)
        {
            return Ruled(P(x0, 0, z), P(x1, 0, z), P(x0, 1, z), P(x1, 1, z)).Faces[0];
        }

        [Fact]
        public void GetPointSurfaceRelation_TellsOnFrontAndBackSides()
        {
            var surface = Flat(0, 2);
            Assert.Equal(0, PointLibrary.GetPointSurfaceRelation(P(1, 0.5, 0.0005), surface, 0.001));
            Assert.Equal(1, PointLibrary.GetPointSurfaceRelation(P(1, 0.5, 3), surface, 0.001));
            Assert.Equal(-1, PointLibrary.GetPointSurfaceRelation(P(1.5, 0.2, -0.5), surface, 0.001));
            Assert.Equal(2, PointLibrary.GetPointSurfaceRelation(P(1, 0.5), null, 0.001));
            // (5,5,1) lies beyond the face's x range [0,2] yet still counts as front, and the
            // corner (0,0) counts as on.
            Assert.Equal(new[] { 0, 1, -1 }, PointLibrary.GetPointSurfaceRelationBatch(new[] { P(0, 0), P(5, 5, 1), P(-1, 0.5, -2) }, surface, 0.001));
            Assert.Equal(new[] { 2, 2 }, PointLibrary.GetPointSurfaceRelationBatch(new[] { P(0, 0), P(1, 1) }, null, 0.001));
        }

        [Fact]
        public void IsPointOnSurface_AndFindPointBelongingSurface_TakeTheNearestWithinTolerance()
        {
            var surfaces = new List<Surface> { Flat(0, 1), Flat(0, 1, 2), Flat(5, 6, 2) };
            Assert.True(PointLibrary.IsPointOnSurface(P(0.3, 0.7, 2), surfaces[1], 0.001));
            Assert.False(PointLibrary.IsPointOnSurface(P(0.3, 0.7, 1), surfaces[1], 0.001));

            // The point is 0.0004 above the z 2 face, within 0.001, so index 1 comes back with
            // that distance.
            Assert.Equal(1, PointLibrary.FindPointBelongingSurface(P(0.5, 0.5, 2.0004), surfaces, 0.001, out double distance));
            Assert.Equal(0.0004, distance, 9);
            // The nearest faces are the two at z 2, each 2 away in x. So -1 comes back, while the
            // distance still reports 2.
            Assert.Equal(-1, PointLibrary.FindPointBelongingSurface(P(3, 0.5, 2), surfaces, 0.001, out distance));
            Assert.Equal(2, distance, 9);
        }

        [Fact]
        public void GetPointBrepRelation_OnASphere_TellsInsideOutsideAndOn()
        {
            var sphere = new Sphere(P(1, 2, 3), 4).ToBrep();
            // Distances from the center (1,2,3) against radius 4: √3 is inside, 4.01 is outside
            // and exactly 4 is on.
            Assert.Equal(1, PointLibrary.GetPointBrepRelation(P(2, 3, 4), sphere, 0.001));
            Assert.Equal(-1, PointLibrary.GetPointBrepRelation(P(1, 2, 7.01), sphere, 0.001));
            Assert.Equal(0, PointLibrary.GetPointBrepRelation(P(1, 2, 3) + new Vector3d(1, 1, 1) * (4 / Math.Sqrt(3)), sphere, 0.001));
            // The batch distances are 0, 9, 4 and 3.99, which give inside, outside, on and inside.
            Assert.Equal(new[] { 1, -1, 0, 1 }, PointLibrary.GetPointBrepRelationBatch(new[] { P(1, 2, 3), P(10, 2, 3), P(1, -2, 3), P(1, 2, -0.99) }, sphere, 0.001));
            Assert.Equal(new[] { 2 }, PointLibrary.GetPointBrepRelationBatch(new[] { P(0, 0) }, null, 0.001));
        }

        [Fact]
        public void MapPointToSurface_TakesTheMiddleOfOneSurfaceToTheMiddleOfTheOther()
        {
            var source = Flat(0, 2);
            var target = new Sphere(P(0, 0, 10), 3).ToBrep().Faces[0];
            // (1,0.5,1) sits 1 above the middle of the source's [0,1] x [0,1] domain, so it maps
            // to the target's domain middle. The normal there points outward.
            Point3d mapped = PointLibrary.MapPointToSurface(P(1, 0.5, 1), source, target, out Vector3d normal, out Vector2d uv);
            // The sphere's domain is [0, 2pi] x [-pi/2, pi/2]: its middle is on the equator opposite the seam.
            Assert.Equal(0, mapped.DistanceTo(P(-3, 0, 10)), 6);
            Assert.Equal(0, (normal - new Vector3d(-1, 0, 0)).Length, 6);
            Assert.Equal(Math.PI, uv.X, 9);
            Assert.Equal(0, uv.Y, 9);

            // The corners (0,0) and (2,1) map to the sphere's v limits, the south pole (0,0,7) and
            // the north pole (0,0,13). The last point's height of 5 does not change where it
            // lands.
            var batch = PointLibrary.MapPointsToSurfaceBatch(new[] { P(1, 0.5), P(0, 0), P(2, 1, 5) }, source, target);
            Assert.Equal(3, batch.Count);
            Assert.Equal(0, batch[0].DistanceTo(P(-3, 0, 10)), 6);
            Assert.Equal(0, batch[1].DistanceTo(P(0, 0, 7)), 6);
            Assert.Equal(0, batch[2].DistanceTo(P(0, 0, 13)), 6);
        }
    }
}
