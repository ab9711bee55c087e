/*
 * Tests the curve generators: each result's curve must run through its own sample points, and
 * start points, end points and counts are checked against values worked from the curve's formula.
 * Guard tests expect each bad input to come back as an error message, not an exception. Points are
 * compared within a tolerance through a small comparer.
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
    public class MathLibraryCurveTests
    {
        /// <summary>
        /// The largest distance from the points (about 20 of them, evenly picked) to the curve.
        /// </summary>
        private static double Gap(Curve curve, IEnumerable<Point3d> points)
        {
            // Integer division: 41 points give stride 2, so indices 0, 2, … 40, 21 points; fewer
            // than 40 points give stride 1 and all are checked.
            int stride = Math.Max(1, points.Count() / 20);
            // Max throws on an empty sequence, so each call needs at least one point.
            return points.Where((p, i) => i % stride == 0).Max(p => Distance(curve, p));
        }

        [Fact]
        public void ArchimedeanSpiralRunsThroughItsSamples()
        {
            var spiral = MathLibrary.CreateArchimedeanSpiral(1, 0.5, 0, 4 * Math.PI, 40, 0.25);
            Assert.True(spiral.Success);
            // 40 segments give 41 samples, both ends included.
            Assert.Equal(41, spiral.SamplePoints.Count);
            Assert.True(Gap(spiral.SpiralCurve, spiral.SamplePoints) < 1e-9);
            // The end fits r = 1 + 0.5 · θ and a rise of 0.25 per radian at θ = 4π: r = 1 + 2π on
            // the x axis, z = π.
            Assert.Equal(new Point3d(1 + 2 * Math.PI, 0, Math.PI), spiral.SpiralCurve.PointAtEnd, new PointComparer(1e-9));

            var flat = MathLibrary.CreateArchimedeanSpiral2D(2, 1, 0, Math.PI, 10);
            Assert.True(Gap(flat.SpiralCurve, flat.SamplePoints) < 1e-9);
            Assert.True(flat.SpiralCurve.IsPlanar());
            // r = 2 + 1 · π at θ = π, which points along −x.
            Assert.Equal(-(2 + Math.PI), flat.SpiralCurve.PointAtEnd.X, 9);
        }

        [Fact]
        public void HelixRisesOneLeadPerTurn()
        {
            var helix = MathLibrary.CreateHelix(new Point3d(1, 2, 3), new Vector3d(0, 0, 2), 2, 90, 5, 3, 60);
            Assert.True(helix.Success);
            // 60 segments give 61 samples.
            Assert.Equal(61, helix.SamplePoints.Count);
            Assert.True(Gap(helix.HelixCurve, helix.SamplePoints) < 1e-9);
            // The end fits a start height of 3 plus 3 turns of lead 5: 3 + 15 = 18. The axis
            // vector's length 2 does not scale the rise.
            Assert.Equal(18, helix.HelixCurve.PointAtEnd.Z, 9);
            // Every sample sits at radius 2 from the axis through (1, 2).
            Assert.All(helix.SamplePoints, p => Assert.Equal(2, Math.Sqrt((p.X - 1) * (p.X - 1) + (p.Y - 2) * (p.Y - 2)), 9));

            var alongZ = MathLibrary.CreateHelixAlongZ(Point3d.Origin, 1, 2, 2);
            Assert.Equal(101, alongZ.SamplePoints.Count);
            Assert.True(Gap(alongZ.HelixCurve, alongZ.SamplePoints) < 1e-9);
            // Without a count, 101 samples; 2 whole turns of lead 2 end at z = 4, back at angle 0,
            // so x = 1.
            Assert.Equal(new Point3d(1, 0, 4), alongZ.HelixCurve.PointAtEnd, new PointComparer(1e-9));
        }

        [Fact]
        public void LogarithmicSpiralGrowsExponentially()
        {
            var spiral = MathLibrary.CreateLogarithmicSpiral(0.2, 1, 0, 2 * Math.PI, 30, 1);
            Assert.True(Gap(spiral.SpiralCurve, spiral.SamplePoints) < 1e-9);
            Point3d end = spiral.SpiralCurve.PointAtEnd;
            // r = 1 · e^(0.2 · 2π) = e^(0.4π), reached on the x axis after a full turn; the rise
            // of 1 per radian gives z = 2π.
            Assert.Equal(Math.Exp(0.4 * Math.PI), end.X, 9);
            Assert.Equal(2 * Math.PI, end.Z, 9);

            var flat = MathLibrary.CreateLogarithmicSpiral2D(0.1, 2, 0, Math.PI, 20);
            Assert.True(Gap(flat.SpiralCurve, flat.SamplePoints) < 1e-9);
            // r = 2 · e^(0.1π) at θ = π, on the −x side.
            Assert.Equal(-2 * Math.Exp(0.1 * Math.PI), flat.SpiralCurve.PointAtEnd.X, 9);
        }

        [Fact]
        public void GoldenSpiralIsAChainOfArcsThroughTheFibonacciRadii()
        {
            var spiral = MathLibrary.CreateGoldenSpiral(1, 2, 6, 0.3);
            // The first two terms 1 and 2 are given and each later term is the sum of the two
            // before: 6 terms end at 13.
            Assert.Equal(new List<double> { 1, 2, 3, 5, 8, 13 }, spiral.FibonacciSequence);
            var poly = Assert.IsType<PolyCurve>(spiral.SpiralCurve);
            // One arc joins each pair of successive samples: 6 samples, 5 arcs.
            Assert.Equal(5, poly.SegmentCount);
            Assert.Equal(6, spiral.SamplePoints.Count);
            Assert.True(Gap(poly, spiral.SamplePoints) < 1e-9);
            for (int i = 0; i < 6; i++)
                Assert.Equal(spiral.FibonacciSequence[i], spiral.SamplePoints[i].DistanceTo(Point3d.Origin), 9);
            Assert.Equal(13, poly.PointAtEnd.DistanceTo(Point3d.Origin), 9);
            Assert.All(poly.DuplicateSegments(), s => Assert.True(s.IsArc()));

            var standard = MathLibrary.CreateStandardGoldenSpiral(5);
            // The standard sequence starts 0, 1, so the first sample, radius 0, is the origin.
            Assert.Equal(new List<double> { 0, 1, 1, 2, 3 }, standard.FibonacciSequence);
            Assert.Equal(4, ((PolyCurve)standard.SpiralCurve).SegmentCount);
            Assert.Equal(Point3d.Origin, standard.SpiralCurve.PointAtStart, new PointComparer(1e-9));
            Assert.True(Gap(standard.SpiralCurve, standard.SamplePoints) < 1e-9);
        }

        [Fact]
        public void LissajousCurveFollowsItsFrequencies()
        {
            var curve = MathLibrary.CreateLissajousCurve2D(3, 2, 1, 2, Math.PI / 2, 40, 2 * Math.PI);
            Assert.True(Gap(curve.LissajousCurve, curve.SamplePoints) < 1e-9);
            // At t = 0 the curve sits at full x amplitude 3 and y = 0, which the π/2 phase brings
            // about.
            Assert.Equal(new Point3d(3, 0, 0), curve.LissajousCurve.PointAtStart, new PointComparer(1e-9));
            // Whole frequencies over 2π return to the start, so the curve closes.
            Assert.True(curve.LissajousCurve.IsClosed);

            var classic = MathLibrary.CreateClassicLissajousCurve();
            // The classic curve uses 201 samples.
            Assert.Equal(201, classic.SamplePoints.Count);
            Assert.True(Gap(classic.LissajousCurve, classic.SamplePoints) < 1e-9);
        }

        [Fact]
        public void RoseCurveOnAnotherPlaneMovesCurveAndSamples()
        {
            var plane = new Plane(new Point3d(5, 0, 2), new Vector3d(1, 1, 1));
            var rose = MathLibrary.CreateRoseCurve(4, 3, 60, Math.PI, plane);
            Assert.True(rose.Success);
            // The first sample lies at radius 4 along the plane's X axis from its origin.
            Assert.Equal(plane.Origin + plane.XAxis * 4, rose.SamplePoints[0], new PointComparer(1e-9));
            // Every sample lies in the plane: its offset from the origin has no component along
            // the normal.
            Assert.All(rose.SamplePoints, p => Assert.True(Math.Abs((p - plane.Origin) * plane.Normal) < 1e-9));
            Assert.True(Gap(rose.RoseCurve, rose.SamplePoints) < 1e-9);
            Assert.True(rose.RoseCurve.TryGetPlane(out Plane fitted, 1e-9));
            // The fitted plane may face either way, so only |cos| = 1 between the normals is
            // required.
            Assert.True(Math.Abs(Math.Abs(fitted.Normal * plane.Normal) - 1) < 1e-9);

            var xy = MathLibrary.CreateRoseCurveXY(2, 2, 40, 2 * Math.PI);
            Assert.True(Gap(xy.RoseCurve, xy.SamplePoints) < 1e-9);
            var classic = MathLibrary.CreateClassicRoseCurve();
            Assert.True(Gap(classic.RoseCurve, classic.SamplePoints) < 1e-9);
            // The classic rose starts at radius 10 on the x axis.
            Assert.Equal(new Point3d(10, 0, 0), classic.RoseCurve.PointAtStart, new PointComparer(1e-9));
        }

        [Fact]
        public void TrigonometricCurvesMatchSineAndCosine()
        {
            var sine = MathLibrary.CreateTrigonometricCurve(2, 4, 2, 8, MathLibrary.TrigonometricType.Sine);
            Assert.IsType<NurbsCurve>(sine.Curve);
            Assert.True(Gap(sine.Curve, sine.SamplePoints) < 1e-9);
            // The values fit amplitude 2 and period 4 with samples 0.5 apart: sample 2 is at x =
            // 1, a quarter period, where y = 2.
            Assert.Equal(2, sine.SamplePoints[2].Y, 9);
            // Two periods of length 4 end at x = 8, where the sine is back to 0.
            Assert.Equal(new Point3d(8, 0, 0), sine.Curve.PointAtEnd, new PointComparer(1e-9));

            var cosine = MathLibrary.CreateCosineCurve(1, 2, 1, 2);
            var polyline = Assert.IsType<PolylineCurve>(cosine.Curve);
            // 2√5 is two straight pieces each spanning 1 in x and 2 in y, as from (0, 1) down to
            // (1, −1) and back up to (2, 1).
            Assert.Equal(2 * Math.Sqrt(5), polyline.GetLength(), 9);

            Assert.True(Gap(MathLibrary.CreateStandardSineCurve().Curve, MathLibrary.CreateStandardSineCurve().SamplePoints) < 1e-9);
            var standardCosine = MathLibrary.CreateStandardCosineCurve();
            Assert.Equal(201, standardCosine.SamplePoints.Count);
            // The standard cosine spans two periods of 2π and ends at its peak, y = 1.
            Assert.Equal(new Point3d(4 * Math.PI, 1, 0), standardCosine.Curve.PointAtEnd, new PointComparer(1e-9));
        }

        [Fact]
        public void HeartAndAstroidCurvesCloseThroughTheirSamples()
        {
            var heart = MathLibrary.CreateHeartCurveXY(2, 60, 2 * Math.PI);
            Assert.True(Gap(heart.HeartCurve, heart.SamplePoints) < 1e-9);
            Assert.True(heart.HeartCurve.IsClosed);
            // The heart starts on the y axis, at 2.5 for scale 2.
            Assert.Equal(new Point3d(0, 2.5, 0), heart.HeartCurve.PointAtStart, new PointComparer(1e-9));
            var classicHeart = MathLibrary.CreateClassicHeartCurve();
            Assert.True(Gap(classicHeart.HeartCurve, classicHeart.SamplePoints) < 1e-9);

            var moved = MathLibrary.CreateAstroidCurve(3, 40, 2 * Math.PI, new Plane(new Point3d(0, 0, 7), Vector3d.ZAxis));
            Assert.True(Gap(moved.AstroidCurve, moved.SamplePoints) < 1e-9);
            // The plane's origin (0, 0, 7) lifts the curve: it starts at radius 3 on the x axis,
            // at z = 7.
            Assert.Equal(new Point3d(3, 0, 7), moved.AstroidCurve.PointAtStart, new PointComparer(1e-9));
            // Sample 10 of 40 over 2π is a quarter turn, where the astroid reaches radius 3 on the
            // y axis.
            Assert.Equal(new Point3d(0, 3, 7), moved.SamplePoints[10], new PointComparer(1e-9));
            var classicAstroid = MathLibrary.CreateClassicAstroidCurve();
            Assert.True(classicAstroid.AstroidCurve.IsClosed);
            Assert.True(Gap(MathLibrary.CreateAstroidCurveXY(1, 20, Math.PI).AstroidCurve, MathLibrary.CreateAstroidCurveXY(1, 20, Math.PI).SamplePoints) < 1e-9);
        }

        [Fact]
        public void TangentCurveGivesTwoBranchesPerCycleBetweenAsymptotes()
        {
            var tangent = MathLibrary.CreateTangentCurve(1, 2, 2, 10, 5, -5, 0.2);
            Assert.True(tangent.Success);
            // Period 2 over two cycles: two branches per cycle, four in all, with asymptotes at x
            // = 1 and 3.
            Assert.Equal(4, tangent.CurveSegments.Count);
            Assert.Equal(new[] { 1.0, 3.0 }, tangent.Asymptotes.Select(a => a.PointAtStart.X));
            // 44 samples are 11 per branch; branch i owns samples 11 · i to 11 · i + 10.
            Assert.Equal(44, tangent.SamplePoints.Count);
            // Each branch keeps the avoidance range in x from the asymptote at x = 1.
            Assert.Equal(0.8, tangent.SamplePoints[10].X, 9);
            Assert.Equal(1.2, tangent.SamplePoints[11].X, 9);
            for (int i = 0; i < 4; i++)
                Assert.True(Gap(tangent.CurveSegments[i], tangent.SamplePoints.Skip(11 * i).Take(11)) < 1e-9);
            // Values are cut to the range −5..5.
            Assert.All(tangent.SamplePoints, p => Assert.InRange(p.Y, -5, 5));

            var standard = MathLibrary.CreateStandardTangentCurve();
            Assert.Equal(4, standard.CurveSegments.Count);
            // The standard curve's asymptote lines are 20 long.
            Assert.Equal(20, standard.Asymptotes[0].GetLength(), 9);
        }

        [Fact]
        public void GuardsReturnTheirMessages()
        {
            // Guards return their message instead of throwing, and the texts are compared exactly,
            // so any change to their wording fails these asserts.
            Assert.Equal("采样点数必须大于或等于2", MathLibrary.CreateArchimedeanSpiral(1, 1, 0, 1, 1).ErrorMessage);
            Assert.Equal("结束角度必须大于起始角度", MathLibrary.CreateArchimedeanSpiral2D(1, 1, 1, 1, 10).ErrorMessage);
            Assert.Equal("起始半径不能为负数", MathLibrary.CreateArchimedeanSpiral(-1, 1, 0, 1, 10).ErrorMessage);
            Assert.Equal("方向向量无效", MathLibrary.CreateHelix(Point3d.Origin, Vector3d.Zero, 1, 0, 1, 1).ErrorMessage);
            Assert.Equal("半径必须大于0", MathLibrary.CreateHelixAlongZ(Point3d.Origin, 0, 1, 1).ErrorMessage);
            Assert.Equal("导程必须大于0", MathLibrary.CreateHelixAlongZ(Point3d.Origin, 1, 0, 1).ErrorMessage);
            Assert.Equal("圈数必须大于0", MathLibrary.CreateHelixAlongZ(Point3d.Origin, 1, 1, 0).ErrorMessage);
            Assert.Equal("起始半径必须大于0", MathLibrary.CreateLogarithmicSpiral2D(0.1, 0, 0, 1, 10).ErrorMessage);
            Assert.Equal("结束角度必须大于起始角度", MathLibrary.CreateLogarithmicSpiral(0.1, 1, 2, 1, 10).ErrorMessage);
            Assert.Equal("项数必须至少为2", MathLibrary.CreateStandardGoldenSpiral(1).ErrorMessage);
            Assert.Equal("X和Y振幅不能同时为0", MathLibrary.CreateLissajousCurve2D(0, 0, 1, 1, 0, 10, 1).ErrorMessage);
            Assert.Equal("振幅必须大于0", MathLibrary.CreateRoseCurveXY(0, 3, 10, 1).ErrorMessage);
            Assert.Equal("花瓣参数必须大于0", MathLibrary.CreateRoseCurveXY(1, 0, 10, 1).ErrorMessage);
            Assert.Equal("采样点必须不少于2", MathLibrary.CreateSineCurve(1, 1, 1, 1).ErrorMessage);
            Assert.Equal("周期长度必须大于0", MathLibrary.CreateSineCurve(1, 0, 1, 10).ErrorMessage);
            Assert.Equal("缩放系数必须大于0", MathLibrary.CreateHeartCurveXY(0, 10, 1).ErrorMessage);
            Assert.Equal("半径必须大于0", MathLibrary.CreateAstroidCurveXY(0, 10, 1).ErrorMessage);
            Assert.Equal("采样点数必须大于或等于2", MathLibrary.CreateAstroidCurveXY(1, 1, 1).ErrorMessage);
            Assert.Equal("每侧采样点必须大于1", MathLibrary.CreateTangentCurve(1, 1, 1, 1, 1, -1, 0).ErrorMessage);
            // Equal limits, both 1, are refused as well as reversed ones.
            Assert.Equal("值上限必须大于值下限", MathLibrary.CreateTangentCurve(1, 1, 1, 5, 1, 1, 0).ErrorMessage);
        }

        /// <summary>
        /// Points match when they lie within the tolerance of each other.
        /// </summary>
        private class PointComparer : IEqualityComparer<Point3d>
        {
            private readonly double tolerance;

            public PointComparer(double tolerance) => this.tolerance = tolerance;

            public bool Equals(Point3d a, Point3d b) => a.DistanceTo(b) <= tolerance;

            /// <summary>
            /// A constant hash puts every point in one bucket, so Equals, and with it the
            /// tolerance, decides every comparison.
            /// </summary>
            public int GetHashCode(Point3d p) => 0;
        }
    }
}
