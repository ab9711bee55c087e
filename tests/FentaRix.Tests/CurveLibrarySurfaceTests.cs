/*
 * Checks CurveLibrary's surface helpers on two faces: a flat ruled face over [0,2] x [0,1] and a
 * sphere face of radius 2 about (0,0,5). The facts turn 3D points into face parameters, draw a
 * curve on the sphere through given points, and carry a curve from the flat face onto the sphere.
 * Results are checked by sampling evenly along each curve and measuring each sample's distance to
 * the centre.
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
    public class CurveLibrarySurfaceTests
    {
        private static readonly Point3d Center = P(0, 0, 5);

        private static BrepFace SphereFace() => new Sphere(Center, 2).ToBrep().Faces[0];

        /// <summary>
        /// A flat face over [0, 2] x [0, 1] (domain [0, 1] x [0, 1]).
        /// </summary>
        private static BrepFace Flat()
        {
            return Ruled(P(0, 0), P(2, 0), P(0, 1), P(2, 1)).Faces[0];
        }

        private static IEnumerable<Point3d> Samples(Curve curve, int count)
        {
            // Returns count + 1 points including both ends, spread evenly in parameter rather than
            // in arc length.
            return Enumerable.Range(0, count + 1).Select(i => curve.PointAt(curve.Domain.ParameterAt(i / (double)count)));
        }

        [Fact]
        public void ConvertPointsToUV_GivesParametersAndRefusesAPointOffTheSurface()
        {
            var face = Flat();
            // On the flat face u is x / 2 and v is y, so (1, 0.5) maps to (0.5, 0.5); without a
            // tolerance, a point 0.3 above the face is still mapped.
            var uv = CurveLibrary.ConvertPointsToUV(face, new List<Point3d> { P(1, 0.5, 0.3), P(0.5, 0.25) });
            Assert.Equal(0.5, uv[0].X, 9);
            Assert.Equal(0.5, uv[0].Y, 9);
            Assert.Equal(0.25, uv[1].X, 9);
            Assert.Equal(0.25, uv[1].Y, 9);
            // With tolerance 0.01, one point 0.3 off the face makes the whole list null, while
            // 0.003 off is accepted.
            Assert.Null(CurveLibrary.ConvertPointsToUV(face, new List<Point3d> { P(1, 0.5), P(1, 0.5, 0.3) }, 0.01));
            Assert.NotNull(CurveLibrary.ConvertPointsToUV(face, new List<Point3d> { P(1, 0.5), P(1.5, 0.5, 0.003) }, 0.01));

            // (2, 0.75) sits at the face's u end: u = 2 / 2 = 1 and v = 0.75, even one unit below
            // the face.
            Assert.True(CurveLibrary.ConvertPointToUV(face, P(2, 0.75, -1), out double u, out double v));
            Assert.Equal(1, u, 9);
            Assert.Equal(0.75, v, 9);
            Assert.False(CurveLibrary.ConvertPointToUV(null, P(0, 0), out _, out _));
        }

        [Fact]
        public void CreateCurveOnSurface_RunsOnTheSurfaceThroughThePoints()
        {
            var face = SphereFace();
            // Points on the sphere: the equator at +x, the diagonal (1,1,1) scaled to length 2,
            // the equator at +y, and the top pole.
            var points = new List<Point3d> { P(2, 0, 5), Center + new Vector3d(1, 1, 1) * (2 / Math.Sqrt(3)), P(0, 2, 5), P(0, 0, 7) };
            var open = CurveLibrary.CreateCurveOnSurface(face, points, 0.001, false);
            Assert.False(open.IsClosed);
            Assert.Equal(0, open.PointAtStart.DistanceTo(points[0]), 6);
            Assert.Equal(0, open.PointAtEnd.DistanceTo(points[3]), 6);
            Assert.All(Samples(open, 40), p => Assert.Equal(2, p.DistanceTo(Center), 3));
            // The open curve should pass within 0.02 of the diagonal point somewhere among 401
            // samples.
            Assert.Contains(Samples(open, 400), p => p.DistanceTo(points[1]) < 0.02);

            var closed = CurveLibrary.CreateCurveOnSurface(face, points.Take(3).ToList(), 0.001, true);
            Assert.True(closed.IsClosed);
            Assert.All(Samples(closed, 40), p => Assert.Equal(2, p.DistanceTo(Center), 3));
            // A single point is too few for a curve and yields null.
            Assert.Null(CurveLibrary.CreateCurveOnSurface(face, points.Take(1).ToList(), 0.001, false));
        }

        [Fact]
        public void MapCurvesToSurface_CarriesACurveFromAFlatFaceOntoACurvedOne()
        {
            var curve = new LineCurve(P(0.2, 0.5), P(1.8, 0.5));
            var mapped = CurveLibrary.MapCurvesToSurface(new List<Curve> { curve }, Flat(), SphereFace(), 20, 0.001);
            Assert.Single(mapped);
            // Half way across v is the sphere's equator; u runs from a tenth to nine tenths of the way round.
            Assert.True(mapped[0].PointAtStart.X > 0 && mapped[0].PointAtStart.Y > 0);
            Assert.True(mapped[0].PointAtEnd.X > 0 && mapped[0].PointAtEnd.Y < 0);
            // Every sample stays on the sphere and at the centre's height 5, so the mapped curve
            // runs along the equator.
            Assert.All(Samples(mapped[0], 30), p => Assert.Equal(2, p.DistanceTo(Center), 2));
            Assert.All(Samples(mapped[0], 30), p => Assert.Equal(5, p.Z, 6));
        }
    }
}
