/*
 * Classifies points against surfaces, closed solids and planar curves, maps points between
 * surfaces by normalised parameters, and fits curves through unordered point sets. The
 * classification methods share one return code scheme: 0 means within tolerance of the geometry, 1
 * and -1 mean the two sides or inside/outside, and 2 means invalid input or a failed query. Each
 * batch method applies its single-point method once per element. Curve fitting goes through
 * FitCurveToPoints, which hands off to one of four private fitters. These order the points either
 * by greedy nearest-neighbour chaining or by projection onto a direction, then reduce them to
 * control points that Rhino interpolates into a degree-3 curve. The class holds no state, so its
 * methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace FentaRix.Library
{
    /// <summary>
    /// 点位库（Point Library）
    /// 提供点位关系操作的底层实现
    /// </summary>
    public static class PointLibrary
    {
        /// <summary>
        /// 拟合算法枚举
        /// </summary>
        public enum FitAlgorithm
        {
            /// <summary>
            /// Each member selects one private fitter in FitCurveToPoints; any other value makes
            /// that method return null.
            /// </summary>
            Polyline,      // 折线
            MovingAverage, // 移动平均
            PCA,           // 主成分分析
            LeastSquares   // 最小二乘
        }

        #region 关系 1-2: 点与面相关 - 点在面上/点在某侧

        /// <summary>
        /// 判断点相对于曲面的位置
        /// </summary>
        public static int GetPointSurfaceRelation(Point3d point, Surface surface, double tolerance)
        {
            // Invalid input returns 2, the same code used below when the closest-point query
            // fails.
            if (!point.IsValid || surface == null || !surface.IsValid)
                return 2; // 错误

            // 获取点在曲面上的最近点
            double u, v;
            // The foot point's parameters (u, v) are reused both for the distance test and for the
            // normal, so both refer to the same spot on the surface.
            if (!surface.ClosestPoint(point, out u, out v))
                return 2;

            Point3d closestPt = surface.PointAt(u, v);
            double dist = point.DistanceTo(closestPt);

            // The tolerance is inclusive: a distance exactly equal to tolerance counts as on the
            // surface.
            if (dist <= tolerance)
                return 0; // 在面上

            // 判断点在哪一侧 - 通过法线方向判断
            Vector3d normal = surface.NormalAt(u, v);
            // The sign of the dot product between the offset from the foot point and the surface
            // normal picks the side. For example, offset (0,0,2) against normal (0,0,1) gives 2,
            // so the result is 1. A dot product of exactly zero falls to -1.
            Vector3d toPt = point - closestPt;
            double side = toPt * normal;

            return side > 0 ? 1 : -1; // 1 = 法线正向侧, -1 = 法线反向侧
        }

        /// <summary>
        /// 批量判断点集相对于曲面的位置
        /// </summary>
        public static List<int> GetPointSurfaceRelationBatch(IList<Point3d> points, Surface surface, double tolerance)
        {
            // The null-conditional count lets a null list allocate an empty result instead of
            // throwing.
            List<int> results = new List<int>(points?.Count ?? 0);

            // With a null or invalid surface, every point gets code 2, so the output still has one
            // entry per input. A null or empty point list returns an empty list.
            if (points == null || points.Count == 0 || surface == null || !surface.IsValid)
            {
                for (int i = 0; i < (points?.Count ?? 0); i++)
                    results.Add(2);
                return results;
            }

            for (int i = 0; i < points.Count; i++)
            {
                // Output index i always corresponds to input index i.
                results.Add(GetPointSurfaceRelation(points[i], surface, tolerance));
            }

            return results;
        }

        /// <summary>
        /// 判断点是否在曲面上
        /// </summary>
        public static bool IsPointOnSurface(Point3d point, Surface surface, double tolerance)
        {
            // Uses the same nearest-point distance test as GetPointSurfaceRelation. It returns
            // false wherever that method would return 2, and true exactly where it would return 0.
            if (!point.IsValid || surface == null || !surface.IsValid)
                return false;

            double u, v;
            if (!surface.ClosestPoint(point, out u, out v))
                return false;

            Point3d closestPt = surface.PointAt(u, v);
            return point.DistanceTo(closestPt) <= tolerance;
        }

        /// <summary>
        /// 查找点所在的曲面（返回最近且在容差内的曲面索引）
        /// </summary>
        public static int FindPointBelongingSurface(Point3d point, IList<Surface> surfaces, double tolerance, out double distance)
        {
            // distance is assigned before the guard so the out parameter is always set. It stays
            // double.MaxValue when no surface yields a closest point.
            distance = double.MaxValue;
            int bestIndex = -1;

            if (!point.IsValid || surfaces == null || surfaces.Count == 0)
                return -1;

            for (int i = 0; i < surfaces.Count; i++)
            {
                Surface surf = surfaces[i];
                // Null or invalid entries are skipped rather than ending the search, so the
                // returned index still refers to a position in the original list.
                if (surf != null && surf.IsValid)
                {
                    double u, v;
                    if (surf.ClosestPoint(point, out u, out v))
                    {
                        Point3d closestPt = surf.PointAt(u, v);
                        double dist = point.DistanceTo(closestPt);
                        // The strict less-than keeps the earliest index when two surfaces are
                        // equally close.
                        if (dist < distance)
                        {
                            distance = dist;
                            bestIndex = i;
                        }
                    }
                }
            }

            // Tolerance is checked only after the nearest surface is found. If that surface is out
            // of tolerance, the result is -1, while distance still reports its gap.
            return (bestIndex >= 0 && distance <= tolerance) ? bestIndex : -1;
        }

        #endregion

        #region 关系 3: 点与体相关 - 点在体内

        /// <summary>
        /// 判断点相对于封闭体的位置
        /// </summary>
        public static int GetPointBrepRelation(Point3d point, Brep brep, double tolerance)
        {
            // Returns 0 on the skin, 1 inside, -1 outside and 2 for a null or invalid Brep or
            // point.
            if (!point.IsValid || brep == null || !brep.IsValid)
                return 2; // 错误

            // 找到点到体的最近点
            Point3d closestPt = brep.ClosestPoint(point);
            // The skin distance is tested first, so points near the boundary report 0 before the
            // inside test runs.
            double dist = point.DistanceTo(closestPt);

            if (dist <= tolerance)
                return 0; // 在体表面上

            // 判断点在体内还是体外
            bool isInside = brep.IsPointInside(point, tolerance, false);
            // IsPointInside is called with the same tolerance and strictlyIn set to false; its
            // boolean answer maps directly to 1 or -1.
            return isInside ? 1 : -1; // 1 = 体内, -1 = 体外
        }

        /// <summary>
        /// 批量判断点集相对于封闭体的位置
        /// </summary>
        public static List<int> GetPointBrepRelationBatch(IList<Point3d> points, Brep brep, double tolerance)
        {
            // Same shape as the surface batch: one result per input point, in input order.
            List<int> results = new List<int>(points?.Count ?? 0);

            // A null or invalid Brep fills every slot with 2; a null or empty point list gives an
            // empty list.
            if (points == null || points.Count == 0 || brep == null || !brep.IsValid)
            {
                for (int i = 0; i < (points?.Count ?? 0); i++)
                    results.Add(2);
                return results;
            }

            for (int i = 0; i < points.Count; i++)
            {
                results.Add(GetPointBrepRelation(points[i], brep, tolerance));
            }

            return results;
        }

        #endregion

        #region 关系 4-5: 点与线相关 - 点在封闭线内/点在开放线某侧

        /// <summary>
        /// 判断点相对于封闭平面曲线的关系
        /// </summary>
        public static int GetPointClosedCurveRelation(Point3d point, Curve curve, double tolerance)
        {
            // Returns 0 on the curve, 1 inside the enclosed region, -1 outside and 2 for bad
            // input.
            if (!point.IsValid || curve == null || !curve.IsValid)
                return 2;

            // Only closed planar curves are accepted here. Open ones return 2 and are handled by
            // GetPointOpenCurveRelation.
            if (!curve.IsPlanar() || !curve.IsClosed)
                return 2;

            // 获取点到曲线的最近点
            double t;
            if (!curve.ClosestPoint(point, out t))
                return 2;

            Point3d closestPt = curve.PointAt(t);
            double dist = point.DistanceTo(closestPt);

            // This test uses true 3D distance, so a point off the curve's plane but within
            // tolerance of the curve still counts as on it.
            if (dist <= tolerance)
                return 0; // 在曲线上

            // 判断点是否在封闭曲线内部（使用PointContainment）
            Plane plane;
            if (!curve.TryGetPlane(out plane))
                return 2;

            // The point is projected onto the curve's plane, so a point above or below the region
            // is classified by its footprint. For example, a point 5 units above a unit circle's
            // centre is farther than tolerance from the circle, projects to the centre, and
            // returns 1.
            Point3d projPoint = plane.ClosestPoint(point);
            PointContainment containment = curve.Contains(projPoint, plane, tolerance);

            switch (containment)
            {
                case PointContainment.Inside:
                    return 1; // 在封闭区域内
                case PointContainment.Outside:
                    return -1; // 在封闭区域外
                case PointContainment.Coincident:
                    return 0; // 刚好在曲线上
                // Any containment result other than the three named cases, such as Unset, is
                // reported as outside.
                default:
                    return -1;
            }
        }

        /// <summary>
        /// 判断点相对于开放平面曲线的哪一侧
        /// </summary>
        public static int GetPointOpenCurveRelation(Point3d point, Curve curve, double tolerance)
        {
            if (!point.IsValid || curve == null || !curve.IsValid)
                return 2;

            // Requires an open planar curve; closed curves are rejected with 2.
            if (!curve.IsPlanar() || curve.IsClosed)
                return 2;

            // 获取点到曲线的最近点
            double t;
            if (!curve.ClosestPoint(point, out t))
                return 2;

            Point3d closestPt = curve.PointAt(t);
            double dist = point.DistanceTo(closestPt);

            if (dist <= tolerance)
                return 0; // 在曲线上

            // 获取曲线所在的平面，判断左右

            Plane plane;
            // The plane's normal orients the left/right test below; without a plane the method
            // returns 2.
            if (!curve.TryGetPlane(out plane))
                return 2;

            // 获取曲线在最近点处的切线方向
            Vector3d tangent = curve.TangentAt(t);

            // 计算从曲线到点的方向
            Vector3d toPt = point - closestPt;

            // 叉积判断左右
            Vector3d cross = Vector3d.CrossProduct(tangent, toPt);
            // The cross product of tangent and offset, dotted with the plane normal, is positive
            // when the point lies left of the curve's direction of travel seen from the normal's
            // side. For example, tangent (1,0,0), offset (0,1,0) and normal (0,0,1) give side 1. A
            // result of exactly zero falls to -1.
            double side = cross * plane.Normal;

            return side > 0 ? 1 : -1; // 1 = 左侧, -1 = 右侧
        }

        #endregion

        #region 关系 6: 点与点相关 - 点在面上映射

        /// <summary>
        /// 将点映射到目标曲面上
        /// </summary>
        public static Point3d MapPointToSurface(Point3d point, Surface sourceSurface, Surface targetSurface,
                                               out Vector3d normal, out Vector2d uv)
        {
            // Both out values start Unset, so every early return leaves them in a recognisable
            // state.
            normal = Vector3d.Unset;
            uv = Vector2d.Unset;

            // Only null surfaces are rejected here; an invalid point also returns Point3d.Unset.
            if (!point.IsValid || sourceSurface == null || targetSurface == null)
                return Point3d.Unset;

            // 找到源曲面上的最近点
            double u, v;
            if (!sourceSurface.ClosestPoint(point, out u, out v))
                return Point3d.Unset;

            // 获取源曲面的参数域
            Interval domainU = sourceSurface.Domain(0);
            Interval domainV = sourceSurface.Domain(1);

            // 获取目标曲面的参数域
            Interval targetDomainU = targetSurface.Domain(0);
            Interval targetDomainV = targetSurface.Domain(1);

            // 归一化到 [0,1]
            double lengthU = domainU.Length;
            double lengthV = domainV.Length;
            // Parameters are normalised to 0..1 across the source domain, and a zero-length domain
            // maps to 0. For example, u = 5 on domain [0,10] gives 0.5, which on a target domain
            // [2,4] becomes 3.
            double normalizedU = lengthU > 0 ? (u - domainU.Min) / lengthU : 0;
            double normalizedV = lengthV > 0 ? (v - domainV.Min) / lengthV : 0;
            // Clamping keeps the mapped parameter inside the target domain even if the source
            // parameter lies slightly outside its own domain.
            normalizedU = Math.Max(0, Math.Min(1, normalizedU));
            normalizedV = Math.Max(0, Math.Min(1, normalizedV));

            // 映射到目标曲面的参数域
            double targetU = targetDomainU.Min + normalizedU * targetDomainU.Length;
            double targetV = targetDomainV.Min + normalizedV * targetDomainV.Length;

            // 获取目标曲面上的点
            Point3d targetPoint = targetSurface.PointAt(targetU, targetV);

            // 获取法线
            normal = targetSurface.NormalAt(targetU, targetV);
            // The normal is unitized before it is returned.
            normal.Unitize();

            // uv holds the target-surface parameters, not the normalised 0..1 values.
            uv = new Vector2d(targetU, targetV);

            return targetPoint;
        }

        /// <summary>
        /// 批量将点映射到目标曲面
        /// </summary>
        public static List<Point3d> MapPointsToSurfaceBatch(IList<Point3d> points, Surface sourceSurface, Surface targetSurface)
        {
            // Unlike the relation batches, null surfaces produce an empty list rather than one
            // placeholder per point.
            List<Point3d> results = new List<Point3d>(points?.Count ?? 0);

            if (points == null || points.Count == 0 || sourceSurface == null || targetSurface == null)
                return results;

            for (int i = 0; i < points.Count; i++)
            {
                Vector3d normal;
                Vector2d uv;
                // A point that cannot be mapped is still added, as Point3d.Unset, so output
                // indices match input indices.
                Point3d mapped = MapPointToSurface(points[i], sourceSurface, targetSurface, out normal, out uv);
                results.Add(mapped);
            }

            return results;
        }

        #endregion

        #region 关系 7: 点与点相关 - 点拟合曲线

        /// <summary>
        /// 将点集拟合成曲线
        /// </summary>
        public static Curve FitCurveToPoints(List<Point3d> points, int controlPointCount, FitAlgorithm algorithm)
        {
            // Fewer than two points cannot define a curve, so null is returned before dispatch.
            if (points == null || points.Count < 2)
                return null;

            switch (algorithm)
            {
                case FitAlgorithm.Polyline:
                    return FitPolyline(points);
                case FitAlgorithm.MovingAverage:
                    return FitMovingAverage(points, controlPointCount);
                case FitAlgorithm.PCA:
                    return FitPCA(points, controlPointCount);
                case FitAlgorithm.LeastSquares:
                    return FitLeastSquares(points, controlPointCount);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 计算拟合误差（平均偏差）
        /// </summary>
        public static double CalculateFittingError(List<Point3d> points, Curve curve)
        {
            // Returns the mean distance from each point to its closest point on the curve; null
            // input returns 0.
            if (points == null || curve == null)
                return 0;

            double totalError = 0;
            int count = points.Count;

            for (int i = 0; i < count; i++)
            {
                double t;
                // A point whose closest-point query fails adds nothing to the total but still
                // counts in the divisor.
                if (curve.ClosestPoint(points[i], out t))
                {
                    Point3d closestPt = curve.PointAt(t);
                    totalError += points[i].DistanceTo(closestPt);
                }
            }

            // Guards the empty list, which would otherwise give 0 divided by 0.
            if (count <= 0)
                return 0;

            return totalError / count;
        }

        /// <summary>
        /// 折线拟合 - 按最近邻排序后连接
        /// </summary>
        private static Curve FitPolyline(List<Point3d> points)
        {
            // Ordering first makes the polyline follow a chain of neighbours instead of the input
            // order; lists of two points pass through unchanged.
            List<Point3d> sortedPoints = SortPointsByNearestNeighbor(points);
            return new PolylineCurve(sortedPoints);
        }

        /// <summary>
        /// 移动平均拟合
        /// </summary>
        private static Curve FitMovingAverage(List<Point3d> points, int controlPointCount)
        {
            // 计算主方向
            Vector3d principalDir = FindPrincipalDirection(points);

            // 按主向量排序
            Point3d centroid = CalculateCentroid(points);

            // 计算每个点的t参数（排序用）
            int n = points.Count;
            // Each point's t is its signed projection, from the centroid, onto the first-to-last
            // direction. Sorting indices by t orders the points along that direction without
            // moving them.
            double[] tValues = new double[n];

            for (int i = 0; i < n; i++)
            {
                Vector3d toPt = points[i] - centroid;
                tValues[i] = toPt * principalDir;
            }

            // 排序
            int[] sortedIndices = new int[n];
            for (int i = 0; i < n; i++) sortedIndices[i] = i;

            Array.Sort(sortedIndices, (a, b) => tValues[a].CompareTo(tValues[b]));

            // 计算参数范围
            double minT = tValues[sortedIndices[0]];
            double maxT = tValues[sortedIndices[n - 1]];
            double range = maxT - minT;

            // If every point projects to the same t, there is no spread to sample, so null is
            // returned.
            if (range < 1e-10)
                return null;

            // 移动平均参数
            double windowSize = Math.Max(2, n / controlPointCount);
            double windowRange = windowSize * range / n;

            // 生成控制点
            List<Point3d> controlPts = new List<Point3d>(controlPointCount);

            // Window centres are spaced evenly from minT to maxT inclusive. For example, range 10
            // with 6 control points puts a centre every 2 units.
            for (int i = 0; i < controlPointCount; i++)
            {
                // 当前窗口中心
                double windowCenterT = minT + range * i / (controlPointCount - 1);

                // 距离权重
                double sumX = 0, sumY = 0, sumZ = 0;
                double sumWeight = 0;
                int count = 0;

                for (int j = 0; j < n; j++)
                {
                    int idx = sortedIndices[j];
                    double dt = Math.Abs(tValues[idx] - windowCenterT);

                    // Only points strictly closer than windowRange to the centre contribute.
                    if (dt < windowRange)
                    {
                        // Weights fall off as 1/(1+dt): a point at the centre weighs 1, and one 1
                        // unit away weighs 0.5.
                        double weight = 1.0 / (1.0 + dt);
                        sumX += points[idx].X * weight;
                        sumY += points[idx].Y * weight;
                        sumZ += points[idx].Z * weight;
                        sumWeight += weight;
                        count++;
                    }
                }

                // An empty window adds no control point, so the result can have fewer than
                // controlPointCount points.
                if (count > 0 && sumWeight > 0)
                {
                    controlPts.Add(new Point3d(sumX / sumWeight, sumY / sumWeight, sumZ / sumWeight));
                }
            }

            // Fewer than two control points gives null. Exactly two become a straight LineCurve,
            // and three or more become a degree-3 interpolated curve with chord-length knots.
            if (controlPts.Count < 2)
                return null;

            // 用控制点构建插值曲线
            if (controlPts.Count == 2)
                return new LineCurve(controlPts[0], controlPts[1]);

            return Curve.CreateInterpolatedCurve(controlPts, 3, CurveKnotStyle.Chord);
        }

        /// <summary>
        /// 主成分分析拟合
        /// </summary>
        private static Curve FitPCA(List<Point3d> points, int controlPointCount)
        {
            // 计算点集的主要轴方向
            Vector3d principalAxis = CalculatePrincipalAxis(points);

            // 将数据投影到主轴上
            Point3d centroid = CalculateCentroid(points);

            // Uses the same projection and sort as the moving-average fitter, but along the world
            // axis returned by CalculatePrincipalAxis.
            int n = points.Count;
            double[] tValues = new double[n];

            for (int i = 0; i < n; i++)
            {
                Vector3d toPt = points[i] - centroid;
                tValues[i] = toPt * principalAxis;
            }

            // 按t参数排序
            int[] sortedIndices = new int[n];
            for (int i = 0; i < n; i++) sortedIndices[i] = i;

            Array.Sort(sortedIndices, (a, b) => tValues[a].CompareTo(tValues[b]));

            // 生成控制点（按分段求平均）
            List<Point3d> controlPts = new List<Point3d>(controlPointCount);

            for (int i = 0; i < controlPointCount; i++)
            {
                // The sorted points are split into controlPointCount consecutive runs of
                // near-equal size by integer division. For example, n = 10 with 4 control points
                // gives runs [0,2), [2,5), [5,7) and [7,10).
                int startIdx = i * n / controlPointCount;
                int endIdx = Math.Min((i + 1) * n / controlPointCount, n);

                if (startIdx >= n)
                    break;

                // 求平均
                double sumX = 0, sumY = 0, sumZ = 0;
                int cnt = 0;
                for (int j = startIdx; j < endIdx; j++)
                {
                    int idx = sortedIndices[j];
                    sumX += points[idx].X;
                    sumY += points[idx].Y;
                    sumZ += points[idx].Z;
                    cnt++;
                }

                // Runs can be empty when controlPointCount exceeds n. For example, n = 3 with 5
                // control points gives starts 0,0,1,1,2 and only three non-empty runs. Empty runs
                // are skipped.
                if (cnt > 0)
                    controlPts.Add(new Point3d(sumX / cnt, sumY / cnt, sumZ / cnt));
            }

            if (controlPts.Count < 2)
                return null;

            // There is no separate two-point branch here; any count of two or more goes straight
            // to interpolation.
            return Curve.CreateInterpolatedCurve(controlPts, 3, CurveKnotStyle.Chord);
        }

        /// <summary>
        /// 最小二乘拟合
        /// </summary>
        private static Curve FitLeastSquares(List<Point3d> points, int controlPointCount)
        {
            // 使用最近邻排序后的点，然后用均匀控制点做最小二乘
            List<Point3d> sortedPoints = SortPointsByNearestNeighbor(points);
            int n = sortedPoints.Count;

            // 均匀选择控制点
            List<Point3d> controlPts = new List<Point3d>(controlPointCount);
            for (int i = 0; i < controlPointCount; i++)
            {
                // Initial control points sit at evenly spaced indices along the nearest-neighbour
                // chain, including both ends. For example, n = 11 with 3 control points picks
                // indices 0, 5 and 10.
                int idx = (int)((double)i / (controlPointCount - 1) * (n - 1));
                controlPts.Add(sortedPoints[idx]);
            }

            // 对控制点进行迭代优化（最小化到原始点的距离）
            for (int iter = 0; iter < 5; iter++)
            {
                // Each of the five passes moves every control point halfway toward the mean of its
                // five nearest original points. The unsorted input is passed here because only
                // distances matter.
                controlPts = OptimizeControlPoints(points, controlPts);
            }

            if (controlPts.Count < 2)
                return null;

            return Curve.CreateInterpolatedCurve(controlPts, 3, CurveKnotStyle.Chord);
        }

        #endregion

        #region 辅助函数

        /// <summary>
        /// 计算点集的重心
        /// </summary>
        public static Point3d CalculateCentroid(List<Point3d> points)
        {
            // Null or empty input returns the origin rather than dividing by zero.
            if (points == null || points.Count == 0)
                return Point3d.Origin;

            int n = points.Count;
            double sumX = 0, sumY = 0, sumZ = 0;

            for (int i = 0; i < n; i++)
            {
                sumX += points[i].X;
                sumY += points[i].Y;
                sumZ += points[i].Z;
            }

            return new Point3d(sumX / n, sumY / n, sumZ / n);
        }

        /// <summary>
        /// 按最近邻算法排序点集
        /// </summary>
        public static List<Point3d> SortPointsByNearestNeighbor(List<Point3d> points)
        {
            // Lists of two or fewer points are returned as the same instance, not a copy.
            if (points == null || points.Count <= 2)
                return points;

            int n = points.Count;

            // 找到离第一个点最远的点作为起点
            double maxDist = 0;
            // The walk starts at the point farthest from the first input point, so it begins from
            // an extreme of the set rather than wherever the first point happens to sit.
            int startIdx = 0;

            for (int i = 1; i < n; i++)
            {
                double dist = points[0].DistanceTo(points[i]);
                if (dist > maxDist)
                {
                    maxDist = dist;
                    startIdx = i;
                }
            }

            // 使用 NearestNeighbor 算法排序
            List<Point3d> result = new List<Point3d>(n);
            bool[] used = new bool[n];
            int currentIdx = startIdx;

            // Greedy walk: each step appends the current point, marks it used, and moves to the
            // nearest unused point, with ties keeping the lower index. This costs O(n²) distance
            // evaluations.
            for (int i = 0; i < n; i++)
            {
                result.Add(points[currentIdx]);
                used[currentIdx] = true;

                double minDist = double.MaxValue;
                int nearestIdx = -1;

                for (int j = 0; j < n; j++)
                {
                    if (!used[j])
                    {
                        double dist = points[currentIdx].DistanceTo(points[j]);
                        if (dist < minDist)
                        {
                            minDist = dist;
                            nearestIdx = j;
                        }
                    }
                }

                // Once no unused point remains, the loop ends with every input point appended
                // exactly once.
                if (nearestIdx < 0)
                    break;

                currentIdx = nearestIdx;
            }

            return result;
        }

        /// <summary>
        /// 计算主方向（从第一个点到最后一个点）
        /// </summary>
        public static Vector3d FindPrincipalDirection(List<Point3d> points)
        {
            // The direction runs from the first to the last point in input order and is unitized.
            // Coincident endpoints or fewer than two points fall back to the X axis, so input
            // order decides the sweep direction in the moving-average fitter.
            if (points == null || points.Count < 2)
                return Vector3d.XAxis;

            int n = points.Count;

            // 使用第一个和最后一个点决定方向
            Vector3d dir = points[n - 1] - points[0];
            if (dir.IsZero)
                dir = Vector3d.XAxis;
            else
                dir.Unitize();

            return dir;
        }

        /// <summary>
        /// 计算点集的主轴（PCA的一部分）
        /// </summary>
        public static Vector3d CalculatePrincipalAxis(List<Point3d> points)
        {
            // Null or empty input returns the X axis.
            if (points == null || points.Count == 0)
                return Vector3d.XAxis;

            Point3d centroid = CalculateCentroid(points);
            int n = points.Count;

            // 计算各坐标轴方向的方差
            double[,] cov = new double[3, 3];

            // Only the diagonal of cov is filled, holding the summed squared deviations along X, Y
            // and Z. The axis with the largest sum is returned, so the result is always a world
            // axis, with ties preferring X, then Y. For example, a spread of 10 along Y and 1
            // along X returns YAxis.
            for (int i = 0; i < n; i++)
            {
                Vector3d d = new Vector3d(
                    points[i].X - centroid.X,
                    points[i].Y - centroid.Y,
                    points[i].Z - centroid.Z
                );

                cov[0, 0] += d.X * d.X;
                cov[1, 1] += d.Y * d.Y;
                cov[2, 2] += d.Z * d.Z;
            }

            // 简化的主轴计算：取方差最大的轴
            if (cov[0, 0] >= cov[1, 1] && cov[0, 0] >= cov[2, 2])
                return Vector3d.XAxis;
            else if (cov[1, 1] >= cov[0, 0] && cov[1, 1] >= cov[2, 2])
                return Vector3d.YAxis;
            else
                return Vector3d.ZAxis;
        }

        /// <summary>
        /// 生成随机向量
        /// </summary>
        public static Vector3d GenerateRandomVector(double minLength, double maxLength, Random random)
        {
            // theta is uniform around Z, and phi is the acos of a uniform value in [-1,1], which
            // spreads directions evenly over the sphere. The length r is uniform between minLength
            // and maxLength.
            double theta = random.NextDouble() * 2 * Math.PI;
            double phi = Math.Acos(2 * random.NextDouble() - 1);
            double r = minLength + random.NextDouble() * (maxLength - minLength);

            double sinPhi = Math.Sin(phi);
            // Spherical to Cartesian conversion: r = 2, phi = pi/2 and theta = 0 give (2,0,0).
            double x = r * sinPhi * Math.Cos(theta);
            double y = r * sinPhi * Math.Sin(theta);
            double z = r * Math.Cos(phi);

            return new Vector3d(x, y, z);
        }

        /// <summary>
        /// 优化控制点以最小化拟合误差
        /// </summary>
        private static List<Point3d> OptimizeControlPoints(List<Point3d> originalPoints, List<Point3d> controlPoints)
        {
            // 将每个控制点向其最近的原始点靠拢
            int cpCount = controlPoints.Count;
            // Builds and returns a new list; the input control points are only read.
            int ptCount = originalPoints.Count;

            List<Point3d> newControlPoints = new List<Point3d>(cpCount);

            for (int i = 0; i < cpCount; i++)
            {
                Point3d controlPt = controlPoints[i];

                // 找到影响该控制点的点
                double[] distances = new double[ptCount];
                int[] indices = new int[ptCount];

                for (int j = 0; j < ptCount; j++)
                {
                    // Distances are stored by original position, and only the indices array is
                    // reordered afterward.
                    distances[j] = controlPt.DistanceTo(originalPoints[j]);
                    indices[j] = j;
                }

                // 简单排序（取最近的几个点）
                for (int j = 0; j < Math.Min(5, ptCount); j++)
                {
                    // This is a partial selection sort: only the first min(5, ptCount) slots
                    // receive the nearest indices, and the rest stay unordered.
                    int minIdx = j;
                    for (int k = j + 1; k < ptCount; k++)
                    {
                        if (distances[indices[k]] < distances[indices[minIdx]])
                            minIdx = k;
                    }
                    if (minIdx != j)
                    {
                        int temp = indices[j];
                        indices[j] = indices[minIdx];
                        indices[minIdx] = temp;
                    }
                }

                // 计算这些点的中心
                double sumX = 0, sumY = 0, sumZ = 0;
                // With fewer than five original points, all of them are averaged.
                int count = Math.Min(5, ptCount);

                for (int j = 0; j < count; j++)
                {
                    Point3d pt = originalPoints[indices[j]];
                    sumX += pt.X;
                    sumY += pt.Y;
                    sumZ += pt.Z;
                }

                // Each control point then moves to the midpoint between itself and this mean. For
                // example, (0,0,0) with a neighbour mean of (4,2,0) becomes (2,1,0).
                sumX /= count;
                sumY /= count;
                sumZ /= count;

                // 与原控制点做平均
                newControlPoints.Add(new Point3d(
                    controlPt.X * 0.5 + sumX * 0.5,
                    controlPt.Y * 0.5 + sumY * 0.5,
                    controlPt.Z * 0.5 + sumZ * 0.5
                ));
            }

            return newControlPoints;
        }

        #endregion
    }
}
