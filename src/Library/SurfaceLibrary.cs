using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace FentaRix.Library
{
    /// <summary>
    /// 建筑曲面工具库
    /// 包括混接曲面、法向分析、壳、重复物件检测、角度测量等功能
    /// </summary>
    public static class SurfaceLibrary
    {
        #region S-02 混接曲面 (BlendSurface)

        /// <summary>
        /// 混接曲面结果
        /// </summary>
        public class BlendSurfaceResult
        {
            /// <summary>
            /// Holds every Brep that Brep.CreateBlendSurface returned; on each failure path it
            /// keeps its initial empty list, so callers can read it without a null check.
            /// </summary>
            public List<Brep> BlendSurfaces { get; set; } = new List<Brep>();
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 在两个曲面之间创建混接曲面
        /// </summary>
        /// <param name="surfaceA">曲面A</param>
        /// <param name="surfaceB">曲面B</param>
        /// <param name="edgeIndexA">曲面A的方向边缘索引</param>
        /// <param name="edgeIndexB">曲面B的方向边缘索引</param>
        /// <param name="reverseA">是否反转曲面A的混接方向</param>
        /// <param name="reverseB">是否反转曲面B的混接方向</param>
        /// <param name="continuityA">曲面A的连续性: 0=位置(G0), 1=正切(G1), 2=曲率(G2)</param>
        /// <param name="continuityB">曲面B的连续性: 0=位置(G0), 1=正切(G1), 2=曲率(G2)</param>
        /// <returns>混接曲面结果</returns>
        public static BlendSurfaceResult CreateBlendSurface(
            Brep surfaceA, Brep surfaceB,
            int edgeIndexA, int edgeIndexB,
            bool reverseA, bool reverseB,
            int continuityA, int continuityB)
        {
            // Every exit below returns this object, and Success stays at its default false until
            // the blend actually produces Breps.
            var result = new BlendSurfaceResult();

            // 输入验证
            if (surfaceA == null || surfaceB == null)
            {
                result.Success = false;
                result.Message = "输入曲面不能为空";
                return result;
            }

            // Validity is read only after the null check above, so IsValid is never called on a
            // null reference.
            if (!surfaceA.IsValid || !surfaceB.IsValid)
            {
                result.Success = false;
                result.Message = "输入曲面无效";
                return result;
            }

            // 检查面数量
            int faceCountA = surfaceA.Faces.Count;
            int faceCountB = surfaceB.Faces.Count;

            // Faces are checked because the blend call later indexes Faces with the chosen edge's
            // adjacent face; an empty face list could not supply one.
            if (faceCountA == 0)
            {
                result.Success = false;
                result.Message = "曲面A没有面";
                return result;
            }

            if (faceCountB == 0)
            {
                result.Success = false;
                result.Message = "曲面B没有面";
                return result;
            }

            // 获取方向边
            int edgeCountA = surfaceA.Edges.Count;
            int edgeCountB = surfaceB.Edges.Count;

            // The range message shows the valid span, e.g. a Brep with 4 edges rejects edgeIndexA
            // = 4 with "(0-3)"; an edgeless Brep reports "(0--1)" because the upper bound is Count
            // - 1.
            if (edgeIndexA < 0 || edgeIndexA >= edgeCountA)
            {
                result.Success = false;
                result.Message = $"边缘A索引 {edgeIndexA} 超出范围 (0-{edgeCountA - 1})";
                return result;
            }

            if (edgeIndexB < 0 || edgeIndexB >= edgeCountB)
            {
                result.Success = false;
                result.Message = $"边缘B索引 {edgeIndexB} 超出范围 (0-{edgeCountB - 1})";
                return result;
            }

            // 转换连续性类型
            if (continuityA < 0 || continuityA > 2 || continuityB < 0 || continuityB > 2)
            {
                result.Success = false;
                result.Message = "连续性值必须在0-2之间";
                return result;
            }

            try
            {
                // 转换连续性枚举
                var contA = (BlendContinuity)continuityA;
                var contB = (BlendContinuity)continuityB;

                // Edges are taken from the input Breps themselves; the blend call only reads them.
                var edgeA = surfaceA.Edges[edgeIndexA];
                var edgeB = surfaceB.Edges[edgeIndexB];

                // 创建混接曲面
                Brep[] blendResults = Brep.CreateBlendSurface(
                    surfaceA.Faces[edgeA.AdjacentFaces()[0]], edgeA, edgeA.Domain, reverseA, contA,
                    surfaceB.Faces[edgeB.AdjacentFaces()[0]], edgeB, edgeB.Domain, reverseB, contB
                );

                // A null array and an empty array both count as failure; when several Breps come
                // back, all of them are kept and the message reports their count.
                if (blendResults != null && blendResults.Length > 0)
                {
                    result.BlendSurfaces = new List<Brep>(blendResults);
                    result.Success = true;
                    result.Message = $"成功创建{blendResults.Length}个混接曲面";
                }
                else
                {
                    result.Success = false;
                    result.Message = "无法创建混接曲面，请检查边缘是否适合进行混接操作";
                }
            }
            catch (Exception ex)
            {
                // Any exception from RhinoCommon inside the try is turned into a failed result
                // with its message appended, so the caller never sees it thrown.
                result.Success = false;
                result.Message = "混接曲面创建失败: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region S-05 删除重复多面体物件 (BrepRemoveDuplicates)

        /// <summary>
        /// 删除重复多面体物件结果
        /// </summary>
        public class BrepRemoveDuplicatesResult
        {
            /// <summary>
            /// Holds the input Brep references themselves, in order of first occurrence; nothing is
            /// copied.
            /// </summary>
            public List<Brep> UniqueBreps { get; set; } = new List<Brep>();
            /// <summary>
            /// Number of inputs that were absorbed as duplicates of an earlier Brep; null or
            /// invalid inputs are not counted here.
            /// </summary>
            public int DuplicateCount { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";

            /// <summary>
            /// 索引分组：每组包含一个唯一物件及其重复物件的原始索引
            /// </summary>
            public List<List<int>> IndexGroups { get; set; } = new List<List<int>>();
        }

        /// <summary>
        /// 删除重复的多面体物件
        /// 两两比较未处理的物件，使用IsDuplicate判断是否重复
        /// </summary>
        /// <param name="inputBreps">输入的多面体列表</param>
        /// <param name="tolerance">容差距离</param>
        /// <returns>去重后的结果</returns>
        public static BrepRemoveDuplicatesResult RemoveBrepDuplicates(List<Brep> inputBreps, double tolerance)
        {
            // Success stays false until the scan finishes; only an exception during the scan
            // leaves it false.
            var result = new BrepRemoveDuplicatesResult();

            // Null or empty input is treated as a successful no-op with empty lists rather than an
            // error.
            if (inputBreps == null || inputBreps.Count == 0)
            {
                result.Success = true;
                result.Message = "没有输入多面体";
                return result;
            }

            // A negative tolerance is replaced by 0.001; zero is passed through unchanged.
            if (tolerance < 0)
                tolerance = 0.001;

            try
            {
                int n = inputBreps.Count;
                // Indices already placed in a group or skipped as null/invalid; it lets both loops
                // pass over Breps that an earlier outer iteration has already absorbed.
                var processed = new HashSet<int>();

                // Preset to the worst case of no duplicates at all, so the lists never have to
                // grow.
                result.UniqueBreps.Capacity = n;
                result.IndexGroups.Capacity = n;

                // 逐个遍历物件
                for (int i = 0; i < n; i++)
                {
                    // An index absorbed as a duplicate of an earlier Brep never starts a group of
                    // its own.
                    if (processed.Contains(i))
                        continue;

                    var brep = inputBreps[i];
                    // Null or invalid entries are marked processed but added to no group, so they
                    // vanish from UniqueBreps, IndexGroups and DuplicateCount alike.
                    if (brep == null || !brep.IsValid)
                    {
                        processed.Add(i);
                        continue;
                    }

                    // 标记当前物件为已处理
                    result.UniqueBreps.Add(brep);
                    // Marking i here keeps the index bookkeeping uniform; the inner loop starts at
                    // i + 1, so it would not revisit i anyway.
                    processed.Add(i);

                    // The group always starts with i, so IndexGroups[k][0] is the input index of
                    // UniqueBreps[k]; both lists get exactly one entry per surviving outer
                    // iteration.
                    var currentGroup = new List<int> { i };

                    // 与之后所有未处理的物件比较
                    for (int j = i + 1; j < n; j++)
                    {
                        // Indices taken by an earlier group are not compared again, which keeps
                        // every index in at most one group.
                        if (processed.Contains(j))
                            continue;

                        var otherBrep = inputBreps[j];
                        // A null or invalid later entry is retired here as well, so the outer loop
                        // skips it without testing it again.
                        if (otherBrep == null || !otherBrep.IsValid)
                        {
                            processed.Add(j);
                            continue;
                        }

                        // 使用RhinoCommon的IsDuplicate方法进行重复检测
                        if (brep.IsDuplicate(otherBrep, tolerance))
                        {
                            // Each candidate is compared only with the group's first Brep, not
                            // with other members: if B is within tolerance of A and C is within
                            // tolerance of B but not of A, C starts its own group.
                            processed.Add(j);
                            currentGroup.Add(j);
                        }
                    }

                    result.IndexGroups.Add(currentGroup);
                }

                // Each group of size s contributes s - 1 duplicates. Example: inputs [A, B, A',
                // null, B'] give groups [0,2] and [1,4], index 3 is dropped, DuplicateCount = 1 +
                // 1 = 2 and UniqueBreps = [A, B].
                result.DuplicateCount = result.IndexGroups.Sum(g => g.Count - 1);
                result.Success = true;

                // Success is true on both branches; only the message differs.
                if (result.DuplicateCount > 0)
                {
                    result.Message = $"已删除{result.DuplicateCount}个重复多面体，剩余{result.UniqueBreps.Count}个唯一多面体";
                }
                else
                {
                    result.Message = "没有发现重复的多面体";
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "处理重复多面体时出错: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region S-03 抽壳 (CreateBrepShell)

        /// <summary>
        /// 抽壳结果
        /// </summary>
        public class BrepShellResult
        {
            /// <summary>
            /// Only shells that came back non-null and valid are kept here.
            /// </summary>
            public List<Brep> ShellBreps { get; set; } = new List<Brep>();
            /// <summary>
            /// Equals the number of in-range indices passed to CreateShell; a repeated index is
            /// counted each time it appears.
            /// </summary>
            public int RemovedFaceCount { get; set; }
            public List<string> Warnings { get; set; } = new List<string>();
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 封闭实体抽壳
        /// 移除指定面后，按厚度向内偏移生成壳体
        /// </summary>
        /// <param name="inputBrep">输入的封闭实体Brep</param>
        /// <param name="removalIndices">要移除的面索引列表</param>
        /// <param name="thickness">抽壳厚度</param>
        /// <param name="mergeFaces">是否合并共面</param>
        /// <param name="tolerance">容差距离</param>
        /// <returns>抽壳结果</returns>
        public static BrepShellResult CreateBrepShell(
            Brep inputBrep,
            List<int> removalIndices,
            double thickness,
            bool mergeFaces,
            double tolerance)
        {
            // Success remains false on every early return below; Warnings may already hold entries
            // when a later check fails.
            var result = new BrepShellResult();

            // 输入验证
            if (inputBrep == null)
            {
                result.Success = false;
                result.Message = "请提供有效的Brep";
                return result;
            }

            // The null check must come first so that IsValid is not read on a null Brep.
            if (!inputBrep.IsValid)
            {
                result.Success = false;
                result.Message = "输入的Brep无效";
                return result;
            }

            // 检查是否是封闭实体
            if (!inputBrep.IsSolid)
            {
                // A non-solid input only adds a warning and the method still attempts the shell.
                result.Warnings.Add("输入的Brep不是封闭的实体，抽壳结果可能不正确");
            }

            // 检查移除索引
            if (removalIndices == null || removalIndices.Count == 0)
            {
                // At least one removal index is required; a null list and an empty list give the
                // same message.
                result.Success = false;
                result.Message = "请提供至少一个要移除的面索引";
                return result;
            }

            // Indices are validated against this count; they are not de-duplicated.
            int faceCount = inputBrep.Faces.Count;
            var validIndices = new List<int>();
            var invalidIndices = new List<int>();

            // 验证并过滤索引
            foreach (int idx in removalIndices)
            {
                // Example: with 6 faces, indices [0, 7, -1, 2] give validIndices [0, 2] and
                // invalidIndices [7, -1], and the warning reads "(0-5) … 7, -1".
                if (idx >= 0 && idx < faceCount)
                {
                    validIndices.Add(idx);
                }
                else
                {
                    invalidIndices.Add(idx);
                }
            }

            if (invalidIndices.Count > 0)
            {
                result.Warnings.Add($"以下索引超出范围（0-{faceCount - 1}）已被忽略: {string.Join(", ", invalidIndices)}");
            }

            // When every index was out of range, the method fails after the warning above has
            // already been recorded.
            if (validIndices.Count == 0)
            {
                result.Success = false;
                result.Message = "没有有效的面索引可以移除";
                return result;
            }

            // 验证厚度
            if (thickness <= 0)
            {
                // Thickness is checked only after the indices, so index warnings remain in the
                // result even when this check fails.
                result.Success = false;
                result.Message = "厚度必须大于0";
                return result;
            }

            try
            {
                // 执行抽壳
                Brep[] shells = Brep.CreateShell(
                    inputBrep,
                    validIndices,
                    thickness,
                    tolerance
                );

                // A null array and an empty array are both treated as failure.
                if (shells == null || shells.Length == 0)
                {
                    result.Success = false;
                    result.Message = "无法创建壳体，请检查输入参数";
                    return result;
                }

                // 验证结果
                var validShells = new List<Brep>();
                // Null or invalid shells are dropped without a warning; the method fails below
                // only if none survive.
                foreach (var shell in shells)
                {
                    if (shell != null && shell.IsValid)
                    {
                        validShells.Add(shell);
                    }
                }

                if (validShells.Count == 0)
                {
                    result.Success = false;
                    result.Message = "生成的壳体无效";
                    return result;
                }

                // 如果需要合并面
                if (mergeFaces)
                {
                    // Coplanar merging changes each shell in place and its return value is not
                    // inspected; an exception on one shell becomes a warning and the remaining
                    // shells are still processed.
                    for (int i = 0; i < validShells.Count; i++)
                    {
                        try
                        {
                            validShells[i].MergeCoplanarFaces(tolerance);
                        }
                        catch (Exception ex)
                        {
                            result.Warnings.Add($"合并第{i}个壳体的共面时出错: {ex.Message}");
                        }
                    }
                }

                // Results are written only after the shell and merge steps have both completed.
                result.ShellBreps = validShells;
                result.RemovedFaceCount = validIndices.Count;
                result.Success = true;
                result.Message = $"成功创建{validShells.Count}个壳体，移除了{validIndices.Count}个面";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "创建壳体时发生错误: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region S-09 板片角度计算 (CalculatePanelAngle)

        /// <summary>
        /// 板片角度结果
        /// </summary>
        public class PanelAngleResult
        {
            /// <summary>
            /// In degrees: 0 for same-direction parallel, 180 for opposite parallel, otherwise the
            /// angle between the two half-planes that hold the panels.
            /// </summary>
            public double MinorAngle { get; set; }
            public double SupplementaryAngle { get; set; }
            /// <summary>
            /// In degrees, while the tolerance argument of CalculatePanelAngle is in radians.
            /// </summary>
            public double NormalAngle { get; set; }
            public bool IsParallelSameDirection { get; set; }
            public bool IsParallelOppositeDirection { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
            public List<string> Remarks { get; set; } = new List<string>();
        }

        /// <summary>
        /// 计算两个立体面板之间的角度
        /// </summary>
        /// <param name="panelA">面板A</param>
        /// <param name="panelB">面板B</param>
        /// <param name="tolerance">容差角度（弧度）</param>
        /// <returns>角度结果</returns>
        public static PanelAngleResult CalculatePanelAngle(
            Brep panelA,
            Brep panelB,
            double tolerance)
        {
            // Remarks collect human-readable steps, while Message is set only on failure.
            var result = new PanelAngleResult();

            if (panelA == null || panelB == null)
            {
                result.Success = false;
                result.Message = "输入面板不能为空";
                return result;
            }

            if (!panelA.IsValid || !panelB.IsValid)
            {
                result.Success = false;
                result.Message = "输入面板无效";
                return result;
            }

            // Panels without faces are rejected because only Faces[0] of each panel is sampled
            // later.
            if (panelA.Faces.Count == 0 || panelB.Faces.Count == 0)
            {
                result.Success = false;
                result.Message = "输入面板没有面";
                return result;
            }

            try
            {
                // 复制输入面板以避免修改原始输入，再缩小面以避免边缘拟合误差
                panelA = panelA.DuplicateBrep();
                // Copies are needed because ShrinkFaces and GetFaceNormal's SetDomain both change
                // the Brep they are given; working on duplicates leaves the caller's panels
                // untouched.
                panelB = panelB.DuplicateBrep();
                // Shrinking pulls each face's underlying surface in toward its trimmed region, so
                // the domain midpoint sampled next lies nearer the visible part of the panel.
                panelA.Faces.ShrinkFaces();
                panelB.Faces.ShrinkFaces();

                // 获取各自第一个面的中心点法向量
                Vector3d normalA = GetFaceNormal(panelA.Faces[0]);
                // Only the first face of each panel is sampled, so a multi-face panel is judged by
                // Faces[0] alone.
                Vector3d normalB = GetFaceNormal(panelB.Faces[0]);

                // 计算法向量夹角
                double angle = Vector3d.VectorAngle(normalA, normalB);
                // VectorAngle yields radians in [0, π]; the degree value is stored for output,
                // while the comparisons below use the radian value.
                double normalAngleDegrees = RhinoMath.ToDegrees(angle);

                result.NormalAngle = normalAngleDegrees;
                result.Remarks.Add($"法向量夹角: {normalAngleDegrees:F2}度");

                // 检查平行情况
                if (angle <= tolerance)
                {
                    // 面板平行同向
                    result.IsParallelSameDirection = true;
                    // Example with tolerance 0.01 rad (about 0.57°): normals 0.3° apart give
                    // 0.0052 rad ≤ 0.01, so the panels count as same-direction parallel.
                    result.MinorAngle = 0.0;
                    result.SupplementaryAngle = 180.0;
                    result.Success = true;
                    result.Remarks.Add("面板同向平行");
                }
                else if (angle >= Math.PI - tolerance)
                {
                    // 面板反向平行
                    result.IsParallelOppositeDirection = true;
                    // Example with tolerance 0.01: normals 179.8° apart give 3.1381 rad ≥ π − 0.01
                    // = 3.1316, so MinorAngle = 180 and SupplementaryAngle = 0.
                    result.MinorAngle = 180.0;
                    result.SupplementaryAngle = 0.0;
                    result.Success = true;
                    result.Remarks.Add("面板反向平行");
                }
                else
                {
                    // 不平行情况：计算方向向量
                    double? panelAngle = CalculatePanelIntersectionAngle(
                        panelA, panelB, normalA, normalB, tolerance);

                    if (panelAngle.HasValue)
                    {
                        result.MinorAngle = panelAngle.Value;
                        // The two outputs always sum to 180, e.g. a minor angle of 72.5 gives a
                        // supplementary angle of 107.5.
                        result.SupplementaryAngle = 180.0 - panelAngle.Value;
                        result.Success = true;
                        result.Remarks.Add($"面板夹角: {panelAngle.Value:F2}度");
                    }
                    else
                    {
                        // A null angle means the helper could not intersect the two planes.
                        result.Success = false;
                        result.Message = "无法计算平面交线";
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from duplication, shrinking or evaluation all end here as a failed
                // result.
                result.Success = false;
                result.Message = "计算角度时出错: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 获取面的中心点法向量
        /// </summary>
        private static Vector3d GetFaceNormal(BrepFace face)
        {
            // 将面的定义域重设为[0,1]
            face.SetDomain(0, new Interval(0.0, 1.0));
            // Both directions are set to [0,1] so that (0.5, 0.5) is the parameter midpoint
            // whatever the face's domains were; this changes the face passed in, which is why
            // CalculatePanelAngle passes duplicates.
            face.SetDomain(1, new Interval(0.0, 1.0));

            // 使用中心点作为法向量计算点
            return face.NormalAt(0.5, 0.5);
        }

        /// <summary>
        /// 计算两个面板的交线角度（使用平面交线方法）
        /// </summary>
        private static double? CalculatePanelIntersectionAngle(
            Brep panelA, Brep panelB,
            Vector3d normalA, Vector3d normalB,
            double tolerance)
        {
            // 获取面板的中心点作为参考
            Point3d centerA = GetBrepCenter(panelA);
            // Both centers are vertex averages from GetBrepCenter, so they depend on the Brep's
            // vertices rather than on its surface area.
            Point3d centerB = GetBrepCenter(panelB);

            // 创建平面（使用法向量和中心点）
            Plane planeA = new Plane(centerA, normalA);
            // Each plane passes through its panel's center with the normal sampled earlier; both
            // planes carry the same intersection line, which serves as the hinge between the
            // panels.
            Plane planeB = new Plane(centerB, normalB);

            // 计算交线
            Line intersectionLine;
            // PlanePlane reports false when the planes do not meet in a line, such as parallel
            // planes; the method then returns null and the caller fails.
            bool success = Intersection.PlanePlane(planeA, planeB, out intersectionLine);

            if (!success)
            {
                return null;
            }

            // 从交线中心点引出到两个平面中心的向量
            Vector3d vectorA = GetVectorToLine(centerA, intersectionLine);
            // The hinge line lies in each plane and each center lies in its own plane, so each
            // vector lies in its panel's plane and is perpendicular to the hinge; their angle is
            // the opening between the two panels.
            Vector3d vectorB = GetVectorToLine(centerB, intersectionLine);

            // 计算向量角度
            double vectorAngle = Vector3d.VectorAngle(vectorA, vectorB);
            // Example: an L-shaped pair of panels meeting at a right angle gives perpendicular
            // vectors and 90°; a pair opened almost flat gives a value near 180°.
            double vectorAngleDegrees = RhinoMath.ToDegrees(vectorAngle);

            // 处理角度边界情况
            if (vectorAngleDegrees > 180.0)
            {
                vectorAngleDegrees = 360.0 - vectorAngleDegrees;
            }

            // The value is in degrees, within [0, 180] as returned by VectorAngle.
            return vectorAngleDegrees;
        }

        /// <summary>
        /// 计算从点到线的标准化向量
        /// </summary>
        private static Vector3d GetVectorToLine(Point3d point, Line line)
        {
            // 获取点到线的投影点
            Point3d closestPoint = line.ClosestPoint(point, false);

            // 计算从投影点到原点的向量
            Vector3d vector = point - closestPoint;
            // The vector runs from the foot of the perpendicular on the infinite line
            // (ClosestPoint with false does not clamp to the segment) to the point, then is scaled
            // to unit length.
            vector.Unitize(); // 标准化

            // Its direction alone matters to the caller, which only measures angles between such
            // vectors.
            return vector;
        }

        /// <summary>
        /// 获取Brep的几何中心
        /// </summary>
        private static Point3d GetBrepCenter(Brep brep)
        {
            // Vertices are topological corner points, so the average ignores how the surface
            // curves between them.
            var vertices = brep.Vertices;
            int count = vertices.Count;

            // A vertex-less Brep maps to the world origin rather than failing.
            if (count == 0)
                return Point3d.Origin;

            if (count == 1)
                return vertices[0].Location;

            // Example: a unit square panel with corners (0,0,0), (1,0,0), (1,1,0), (0,1,0) sums to
            // (2,2,0) and averages to (0.5,0.5,0).
            Point3d sum = Point3d.Origin;
            for (int i = 0; i < count; i++)
            {
                sum += vertices[i].Location;
            }

            // Dividing a Point3d by the vertex count scales every coordinate by 1/count.
            return sum / count;
        }

        #endregion

        #region S-08 足球球体 (CreateSoccerBall)

        /// <summary>
        /// 足球球体结果
        /// </summary>
        public class SoccerBallResult
        {
            /// <summary>
            /// Plain Brep of the full sphere; the polygons below are separate curves and do not
            /// trim it.
            /// </summary>
            public Brep Sphere { get; set; }
            /// <summary>
            /// Points on the sphere one third of the way along each directed icosahedron edge, up
            /// to 60 of them.
            /// </summary>
            public List<Point3d> Vertices { get; set; } = new List<Point3d>();
            public List<Curve> Pentagons { get; set; } = new List<Curve>();
            public List<Curve> Hexagons { get; set; } = new List<Curve>();
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 创建足球球体
        /// </summary>
        /// <param name="center">球心</param>
        /// <param name="radius">半径</param>
        /// <returns>足球球体结果</returns>
        public static SoccerBallResult CreateSoccerBall(Point3d center, double radius)
        {
            // Success stays false unless every pentagon and hexagon lookup below succeeds.
            var result = new SoccerBallResult();

            // A non-positive radius is rejected before any geometry is built.
            if (radius <= 0)
            {
                result.Success = false;
                result.Message = "半径必须大于0";
                return result;
            }

            try
            {
                // 第一个输出：球体本身
                var sphere = new Sphere(center, radius);
                // The sphere Brep is set before the tiling is built, so it is already present on
                // the result even if a later step throws.
                result.Sphere = sphere.ToBrep();

                // 生成正二十面体顶点并投影到球面
                var verts = BuildIcosahedronVertices();
                // The face table's vertex indices refer to the list from BuildIcosahedronVertices,
                // so both must keep the same vertex order.
                var faces = BuildIcosahedronFaces();
                // For each vertex, next maps one neighbour to the neighbour that follows it around
                // that vertex; OrderNeighborsAroundVertex walks this map.
                var next = BuildVertexNeighborSuccessor(faces); // 顶点的"逆时针邻居后继"映射

                // 生成边的三等分点（落在球面上）
                // 边(i,j) -> 点
                var edgeMap = new Dictionary<string, Point3d>(30 * 4);
                // Key "i|j" holds the point one third from vertex i toward j. Each face adds its
                // three edges in its own cyclic order; the reverse direction of each edge comes
                // from the adjacent face, where the edge runs the other way, so both thirds of
                // every edge come from a consistently oriented table.
                foreach (var f in faces)
                {
                    // Twenty faces times three calls is 60 insertions, and a key already present
                    // is skipped, so edgeMap holds at most 60 points.
                    AddEdgePointOnSphere(verts, edgeMap, f[0], f[1], 1.0/3.0, center, radius);
                    AddEdgePointOnSphere(verts, edgeMap, f[1], f[2], 1.0/3.0, center, radius);
                    AddEdgePointOnSphere(verts, edgeMap, f[2], f[0], 1.0/3.0, center, radius);
                }

                // Order follows dictionary enumeration, not vertex or edge index, so callers
                // should not rely on positions in this list.
                result.Vertices = new List<Point3d>(edgeMap.Values);

                // 第二个输出：12个五边形
                result.Pentagons = new List<Curve>(12);
                // One pentagon per icosahedron vertex: the five points one third out along its
                // edges outline the cap cut off around that vertex.
                for (int v = 0; v < verts.Count; v++)
                {
                    // The ring lists the vertex's neighbours in face order, so consecutive
                    // pentagon corners lie on adjacent edges.
                    var ring = OrderNeighborsAroundVertex(v, next); // 长度5（必然）
                    // 用三平分点命名的点组成闭合五边形
                    var poly = new Polyline();
                    foreach (int u in ring)
                    {
                        // Key (v, u) selects the third nearer v, which is the pentagon's corner on
                        // edge v–u.
                        string k = GetEdgeKey(v, u);
                        poly.Add(edgeMap[k]);
                    }
                    // Repeating the first point closes the polyline: 5 corners become 6 points.
                    if (poly.Count > 0)
                    {
                        poly.Add(poly[0]);
                        result.Pentagons.Add(new PolylineCurve(poly));
                    }
                }

                // 第三个输出：20个六边形
                result.Hexagons = new List<Curve>(20);
                // One hexagon per face. It walks along edge 0–1 from the f1 end to the f0 end,
                // crosses corner f0 to edge 0–2, runs to the f2 end, crosses to edge 2–1 and runs
                // to the f1 end; closing back to the first point crosses corner f1.
                foreach (var f in faces)
                {
                    // 6 个命名点：(1,0),(0,1),(0,2),(2,0),(2,1),(1,2)
                    var poly = new Polyline();
                    // Keys (f1,f0), (f0,f2) and (f2,f1) come from neighbouring faces; a missing
                    // key throws KeyNotFoundException, which the outer catch turns into a failed
                    // result.
                    poly.Add(edgeMap[GetEdgeKey(f[1], f[0])]); // (1,0) on edge 0-1
                    poly.Add(edgeMap[GetEdgeKey(f[0], f[1])]); // (0,1)
                    poly.Add(edgeMap[GetEdgeKey(f[0], f[2])]); // (0,2)
                    poly.Add(edgeMap[GetEdgeKey(f[2], f[0])]); // (2,0)
                    poly.Add(edgeMap[GetEdgeKey(f[2], f[1])]); // (2,1)
                    poly.Add(edgeMap[GetEdgeKey(f[1], f[2])]); // (1,2)
                    if (poly.Count > 0)
                    {
                        // Closing the polyline gives 7 points for the 6 hexagon corners.
                        poly.Add(poly[0]);
                        result.Hexagons.Add(new PolylineCurve(poly));
                    }
                }

                // Success is set only after all pentagon and hexagon lookups have passed.
                result.Success = true;
                result.Message = $"生成足球球体: {result.Vertices.Count}个顶点, {result.Pentagons.Count}个五边形, {result.Hexagons.Count}个六边形";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "生成足球球体时出错: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// The twelve points are the cyclic permutations of (0, ±1, ±phi); their common length does
        /// not matter because AddEdgePointOnSphere normalizes after interpolating.
        /// </summary>
        private static List<Point3d> BuildIcosahedronVertices()
        {
            double phi = MathLibrary.GoldenRatio;
            // 未归一化坐标
            var v = new List<Point3d>(12)
            {
                new Point3d(-1,  phi,  0), new Point3d( 1,  phi,  0),
                new Point3d(-1, -phi,  0), new Point3d( 1, -phi,  0),
                new Point3d( 0, -1,  phi), new Point3d( 0,  1,  phi),
                new Point3d( 0, -1, -phi), new Point3d( 0,  1, -phi),
                new Point3d( phi,  0, -1), new Point3d( phi,  0,  1),
                new Point3d(-phi,  0, -1), new Point3d(-phi,  0,  1)
            };
            // The list is returned unnormalized, and its index order is the one the face table
            // refers to.
            return v;
        }

        /// <summary>
        /// Each triple lists vertex indices in the list above; the edge-map and successor logic
        /// need every directed edge to occur in exactly one triple.
        /// </summary>
        private static List<int[]> BuildIcosahedronFaces()
        {
            // 带逆时针朝向的三角面片
            return new List<int[]>
            {
                new [] {0,11,5}, new [] {0,5,1}, new [] {0,1,7}, new [] {0,7,10}, new [] {0,10,11},
                new [] {1,5,9}, new [] {5,11,4}, new [] {11,10,2}, new [] {10,7,6}, new [] {7,1,8},
                new [] {3,9,4}, new [] {3,4,2}, new [] {3,2,6}, new [] {3,6,8}, new [] {3,8,9},
                new [] {4,9,5}, new [] {2,4,11}, new [] {6,2,10}, new [] {8,6,7}, new [] {9,8,1}
            };
        }

        // 构建每个顶点的"逆时针后继"映射：next[v][u] = 下一个邻居
        private static Dictionary<int, Dictionary<int, int>> BuildVertexNeighborSuccessor(List<int[]> faces)
        {
            // 对于每个面 (a,b,c)，存在循环 a->b->c->a
            var succ = new Dictionary<int, Dictionary<int, int>>();
            // For face (a,b,c), around vertex a neighbour b is followed by c, around b neighbour c
            // by a, and around c neighbour a by b.
            foreach (var f in faces)
            {
                int a = f[0], b = f[1], c = f[2];
                // Writes next[a][b] = c; the two calls below do the same for b and c.
                AddSuccessor(succ, a, b, c);
                AddSuccessor(succ, b, c, a);
                AddSuccessor(succ, c, a, b);
            }
            return succ;
        }

        private static void AddSuccessor(Dictionary<int, Dictionary<int, int>> next, int i, int j, int k)
        {
            // The inner map is created on first use; a repeated (i, j) pair would overwrite, which
            // a table with each directed edge once never produces.
            if (!next.ContainsKey(i)) next[i] = new Dictionary<int, int>();
            next[i][j] = k;
        }

        // 按逆时针从任一邻居起遍历，严格得到长度5的环
        private static List<int> OrderNeighborsAroundVertex(int vertex, Dictionary<int, Dictionary<int, int>> next)
        {
            // next[vertex] holds one entry per face around the vertex.
            var nb = next[vertex];
            var ring = new List<int>(5);
            // 选取任意起点
            int s = -1;
            // The start is the first key the dictionary enumerates; it only rotates where the
            // pentagon starts, not its shape.
            foreach (var kv in nb) { s = kv.Key; break; }
            int cur = s;
            // Exactly five steps are taken; nb[cur] throws KeyNotFoundException if the walk
            // reaches a neighbour with no entry.
            for (int i = 0; i < 5; i++)
            {
                ring.Add(cur);
                cur = nb[cur];
            }
            return ring;
        }

        private static void AddEdgePointOnSphere(List<Point3d> vertices, Dictionary<string, Point3d> map, int i, int j, double t, Point3d center, double radius)
        {
            // The first insertion for a key wins and later calls return early, so each directed
            // edge is interpolated once.
            string key = GetEdgeKey(i, j);
            if (map.ContainsKey(key)) return;
            // Example with t = 1/3 on vertices 0 and 1, (-1, phi, 0) and (1, phi, 0): the result
            // is (-1/3, phi, 0), one third of the way from vertex 0.
            Point3d p = Lerp(vertices[i], vertices[j], t);
            // 投影到球面（从球心发射方向向量）
            var v = new Vector3d(p);
            // A zero vector has no direction, so the X axis is used instead; Unitize could not
            // succeed on zero.
            if (v.IsZero) v = new Vector3d(1,0,0);
            // If Unitize fails, no entry is stored and a later lookup of this key throws inside
            // CreateSoccerBall's try.
            if (v.Unitize())
            {
                // The direction is taken from the world origin, where the icosahedron is centred,
                // and then applied around the requested center at the requested radius.
                Point3d p2 = center + v * radius;
                map[key] = p2;
            }
        }

        /// <summary>
        /// Keys are ordered, so (2,5) gives "2|5" and (5,2) gives "5|2": the two thirds of one edge
        /// are stored separately.
        /// </summary>
        private static string GetEdgeKey(int i, int j) => string.Format("{0}|{1}", i, j);

        private static Point3d Lerp(Point3d a, Point3d b, double t)
        {
            // Component-wise interpolation: t = 0 returns a, t = 1 returns b, t = 1/3 lies one
            // third of the way from a to b.
            return new Point3d(
                a.X * (1 - t) + b.X * t,
                a.Y * (1 - t) + b.Y * t,
                a.Z * (1 - t) + b.Z * t
            );
        }

        #endregion

        #region S-09b 球面等三角形索引 (CreateSphericalTriMesh)

        /// <summary>
        /// 球面等三角形索引结果
        /// </summary>
        public class SphericalTriMeshResult
        {
            /// <summary>
            /// One single-face Brep per lattice triangle that CreateFromCornerPoints built
            /// successfully.
            /// </summary>
            public List<Brep> Breps { get; set; } = new List<Brep>();
            /// <summary>
            /// Equal to Breps.Count, which can be lower than 20·frequency² when some triangles fail
            /// to build.
            /// </summary>
            public int ActualFaceCount { get; set; }
            public int Frequency { get; set; }
            public List<string> Warnings { get; set; } = new List<string>();
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// Vertex indices into the list from GetIcosahedronVerticesNormalized.
        /// </summary>
        private struct Tri
        {
            public int a, b, c;
            public Tri(int a, int b, int c) { this.a = a; this.b = b; this.c = c; }
        }

        /// <summary>
        /// 创建球面等三角形索引（组件三）
        /// 目标面数自动调整：将目标面数取整到相近的20*frequency^2
        /// </summary>
        /// <param name="center">球心</param>
        /// <param name="radius">半径</param>
        /// <param name="targetFaces">目标面数</param>
        /// <param name="tolerance">容差</param>
        /// <returns>球面等三角形索引结果</returns>
        public static SphericalTriMeshResult CreateSphericalTriMesh(Point3d center, double radius, int targetFaces, double tolerance)
        {
            // Warnings can accumulate even on success; Message summarises the face count.
            var result = new SphericalTriMeshResult();

            if (radius <= 0)
            {
                result.Success = false;
                result.Message = "半径必须大于0";
                return result;
            }

            // Targets under 20 are raised to 20, the icosahedron's own face count at frequency 1.
            if (targetFaces < 20)
            {
                result.Warnings.Add("目标面数至少为20，已自动调整为20");
                targetFaces = 20;
            }

            // 计算最接近目标面数的frequency
            int frequency = CalculateBestFrequency(targetFaces);
            // Each icosahedron face splits into frequency² triangles, so 20·f² is the count the
            // lattice aims for.
            int actualFaces = 20 * frequency * frequency;

            // Large counts only warn; generation still proceeds.
            if (actualFaces > 5000)
            {
                result.Warnings.Add($"将生成{actualFaces}个面，可能导致性能问题");
            }

            try
            {
                // All generation, including Brep creation, runs inside the try, so any exception
                // becomes a failed result.
                result.Breps = BuildTriangularBrepsOnSphere(center, radius, frequency, tolerance);
                result.ActualFaceCount = result.Breps.Count;
                result.Frequency = frequency;
                result.Success = true;
                result.Message = $"生成{result.Breps.Count}个三角面，目标{targetFaces}面";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "生成球面网格时出错: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 计算最接近目标面数的frequency
        /// </summary>
        private static int CalculateBestFrequency(int targetFaces)
        {
            // 20 * frequency^2 = targetFaces
            int idealFrequency = (int)Math.Sqrt(targetFaces / 20.0);
            
            // 确保至少为1
            idealFrequency = Math.Max(1, idealFrequency);

            // 限制frequency范围以避免过多面片
            idealFrequency = Math.Min(50, idealFrequency);

            // 检查更大的频率是否更接近目标
            int bestFrequency = idealFrequency;
            // Example: target 100 gives 100/20 = 5, sqrt 2.236, truncated to 2; candidates 1, 2, 3
            // yield 20, 80, 180 faces with differences 80, 20, 80, so frequency 2 (80 faces) is
            // chosen.
            int bestDiff = Math.Abs(20 * bestFrequency * bestFrequency - targetFaces);

            // 检查相邻的频率值
            for (int f = Math.Max(1, idealFrequency - 1); f <= idealFrequency + 1; f++)
            {
                // Candidates run from ideal − 1 (but at least 1) to ideal + 1, and the smallest
                // difference wins; on a tie the earlier value stays because the comparison is
                // strict.
                int diff = Math.Abs(20 * f * f - targetFaces);
                if (diff < bestDiff)
                {
                    bestFrequency = f;
                    bestDiff = diff;
                }
            }

            // Example at the top: target 60000 gives sqrt(3000) = 54, capped to 50; candidates 49,
            // 50, 51 differ from the target by 11980, 10000, 7980, so 51 is returned. The result
            // therefore lies in 1..51.
            return bestFrequency;
        }

        /// <summary>
        /// 构建球面上的三角形Brep列表
        /// </summary>
        private static List<Brep> BuildTriangularBrepsOnSphere(Point3d center, double radius, int f, double tolerance)
        {
            // Unit-length vertices, so the barycentric blend below only needs one normalization
            // before scaling to the radius.
            var icoVerts = GetIcosahedronVerticesNormalized();
            // Same face table as the soccer-ball builder, but as Tri structs.
            var icoTris = GetIcosahedronTriFaces();
            // The capacity is twice the 20·f² triangles actually produced.
            var triBreps = new List<Brep>(20 * f * f * 2);

            // Each of the 20 faces is subdivided independently; points on an edge shared by two
            // faces are computed once per face.
            foreach (var t in icoTris)
            {
                // A, B and C weight the lattice corners: (0,0) is A, (f,0) is B and (0,f) is C.
                var A = icoVerts[t.a];
                var B = icoVerts[t.b];
                var C = icoVerts[t.c];

                // 构建lattice网格
                var points = new Point3d[f + 1, f + 1];
                // Only entries with i + j ≤ f are filled; the rest of the square array stays at
                // its default.
                for (int i = 0; i <= f; i++)
                {
                    for (int j = 0; j <= f - i; j++)
                    {
                        // u and v are B's and C's barycentric weights and w is A's. Example for f
                        // = 2 at (i,j) = (1,0): u = 0.5, v = 0, w = 0.5, which is the midpoint of
                        // AB before it is pushed onto the sphere.
                        double u = (double)i / f;
                        double v = (double)j / f;
                        double w = 1.0 - u - v;

                        // 在球面坐标重心插值
                        Point3d P = new Point3d(A.X * w + B.X * u + C.X * v,
                                                A.Y * w + B.Y * u + C.Y * v,
                                                A.Z * w + B.Z * u + C.Z * v);

                        // 投影到球面（归一化）
                        var dir = new Vector3d(P.X, P.Y, P.Z);
                        // Unitize fails only for a zero-length vector, which this branch covers by
                        // falling back to the center.
                        if (dir.Unitize())
                        {
                            points[i, j] = new Point3d(center.X + dir.X * radius,
                                                       center.Y + dir.Y * radius,
                                                       center.Z + dir.Z * radius);
                        }
                        else
                        {
                            points[i, j] = center; // 退化情况
                        }
                    }
                }

                // 生成三角形面片
                for (int i = 0; i < f; i++)
                {
                    // Per face: f(f+1)/2 upward triangles plus f(f−1)/2 downward ones make f².
                    // Example f = 2: upward at (0,0), (0,1), (1,0), downward at (0,0) only, so 4
                    // triangles.
                    for (int j = 0; j < f - i; j++)
                    {
                        // 对应Lattice可见的"上三角"
                        Point3d p00 = points[i, j];
                        // p10 steps toward B and p01 toward C; both stay inside the lattice
                        // because j < f − i.
                        Point3d p10 = points[i + 1, j];
                        Point3d p01 = points[i, j + 1];

                        // Three corners form one triangular Brep; a null or invalid result is
                        // skipped silently, lowering the final count.
                        var b1 = Brep.CreateFromCornerPoints(p00, p10, p01, tolerance);
                        if (b1 != null && b1.IsValid) triBreps.Add(b1);

                        // Equivalent to (i+1) + (j+1) ≤ f, which keeps p11 inside the lattice.
                        // Example f = 2, i = 0: j = 0 gives 1 ≤ 1 (added), j = 1 gives 2 ≤ 1
                        // (skipped).
                        if (j + 1 <= f - (i + 1))
                        {
                            Point3d p11 = points[i + 1, j + 1];
                            // The downward triangle reuses p10 and p01 from the upward one and
                            // fills the gap toward p11.
                            var b2 = Brep.CreateFromCornerPoints(p10, p11, p01, tolerance);
                            if (b2 != null && b2.IsValid) triBreps.Add(b2);
                        }
                    }
                }
            }

            // Triangles are grouped by icosahedron face in table order.
            return triBreps;
        }

        /// <summary>
        /// 获取归一化的正二十面体顶点
        /// </summary>
        private static List<Point3d> GetIcosahedronVerticesNormalized()
        {
            double phi = MathLibrary.GoldenRatio;
            // Same coordinates and order as BuildIcosahedronVertices; the shared face indices
            // depend on that order matching.
            var verts = new List<Point3d>
            {
                new Point3d(-1, phi, 0), new Point3d(1, phi, 0), new Point3d(-1, -phi, 0), new Point3d(1, -phi, 0),
                new Point3d(0, -1, phi), new Point3d(0, 1, phi), new Point3d(0, -1, -phi), new Point3d(0, 1, -phi),
                new Point3d(phi, 0, -1), new Point3d(phi, 0, 1), new Point3d(-phi, 0, -1), new Point3d(-phi, 0, 1)
            };

            // 归一化到单位球
            for (int i = 0; i < verts.Count; i++)
            {
                // Each point is treated as a vector from the origin and scaled to unit length; a
                // point that fails to unitize is left unchanged.
                var v = new Vector3d(verts[i].X, verts[i].Y, verts[i].Z);
                if (v.Unitize())
                {
                    verts[i] = new Point3d(v.X, v.Y, v.Z);
                }
            }

            return verts;
        }

        /// <summary>
        /// 获取正二十面体的三角面定义
        /// </summary>
        private static List<Tri> GetIcosahedronTriFaces()
        {
            // Identical index triples to BuildIcosahedronFaces, kept as a second copy in Tri form.
            return new List<Tri>
            {
                new Tri(0, 11, 5), new Tri(0, 5, 1), new Tri(0, 1, 7), new Tri(0, 7, 10), new Tri(0, 10, 11),
                new Tri(1, 5, 9), new Tri(5, 11, 4), new Tri(11, 10, 2), new Tri(10, 7, 6), new Tri(7, 1, 8),
                new Tri(3, 9, 4), new Tri(3, 4, 2), new Tri(3, 2, 6), new Tri(3, 6, 8), new Tri(3, 8, 9),
                new Tri(4, 9, 5), new Tri(2, 4, 11), new Tri(6, 2, 10), new Tri(8, 6, 7), new Tri(9, 8, 1)
            };
        }

        #endregion

        #region 识别曲面 - 平面/单曲/双曲分类

        /// <summary>
        /// 曲面类型枚举
        /// </summary>
        public enum SurfaceType
        {
            /// <summary>
            /// The numeric values are used as ints elsewhere (SurfaceInfoAnalysisResult.SurfaceType
            /// and its name array), so their order must stay 0, 1, 2.
            /// </summary>
            Planar = 0,
            SingleCurved = 1,
            DoubleCurved = 2
        }

        /// <summary>
        /// 曲面分类结果
        /// </summary>
        public class SurfaceClassifierResult
        {
            /// <summary>
            /// The three lists hold the input Brep references themselves, each valid input in
            /// exactly one list.
            /// </summary>
            public List<Brep> PlanarBreps { get; set; } = new List<Brep>();
            public List<Brep> SingleCurvedBreps { get; set; } = new List<Brep>();
            public List<Brep> DoubleCurvedBreps { get; set; } = new List<Brep>();
            /// <summary>
            /// Null or invalid inputs; they appear in no list and get one warning each.
            /// </summary>
            public int InvalidCount { get; set; } = 0;
            public bool Success { get; set; }
            /// <summary>
            /// Summary string; Message is never set by ClassifySurfaces.
            /// </summary>
            public string Statistics { get; set; } = "";
            public string Message { get; set; } = "";
            public List<string> Warnings { get; set; } = new List<string>();
        }

        /// <summary>
        /// 识别并分类曲面（平面/单曲/双曲）
        /// </summary>
        /// <param name="inputBreps">输入的Brep列表</param>
        /// <param name="tolerance">平面容差（弧度）</param>
        /// <returns>分类结果</returns>
        public static SurfaceClassifierResult ClassifySurfaces(
            List<Brep> inputBreps,
            double tolerance)
        {
            // Success ends up true on every path, including empty input.
            var result = new SurfaceClassifierResult();

            // Empty or null input succeeds with a statistics note instead of an error.
            if (inputBreps == null || inputBreps.Count == 0)
            {
                result.Success = true;
                result.Statistics = "没有输入曲面";
                return result;
            }

            int totalCount = inputBreps.Count;
            
            // 预分配容量，避免重复扩容
            result.PlanarBreps.Capacity = totalCount;
            result.SingleCurvedBreps.Capacity = totalCount;
            result.DoubleCurvedBreps.Capacity = totalCount;
            // Sized on the guess that about one input in ten is invalid; the list still grows if
            // more are.
            result.Warnings.Capacity = totalCount / 10 + 1;

            int invalidCount = 0;

            for (int i = 0; i < totalCount; i++)
            {
                var brep = inputBreps[i];

                // Invalid entries are counted and warned about by index, then skipped.
                if (brep == null || !brep.IsValid)
                {
                    invalidCount++;
                    result.Warnings.Add($"索引 {i} 处的曲面无效，跳过");
                    continue;
                }

                // 分析曲面类型
                SurfaceType surfaceType = AnalyzeBrepType(brep, tolerance);

                // AnalyzeBrepType returns only these three values, so every valid Brep lands in
                // one list.
                switch (surfaceType)
                {
                    case SurfaceType.Planar:
                        result.PlanarBreps.Add(brep);
                        break;
                    case SurfaceType.SingleCurved:
                        result.SingleCurvedBreps.Add(brep);
                        break;
                    case SurfaceType.DoubleCurved:
                        result.DoubleCurvedBreps.Add(brep);
                        break;
                }
            }

            // Set once after the loop from the local counter.
            result.InvalidCount = invalidCount;
            result.Success = true;
            
            // 拼接统计信息
            string stats = $"总共{totalCount}个面";
            // Example: 10 inputs with 4 planar, 3 single, 2 double and 1 invalid give
            // "总共10个面，平面4个，单曲3个，双曲2个，无效1个"; the total includes invalid entries.
            stats += $"，平面{result.PlanarBreps.Count}个";
            stats += $"，单曲{result.SingleCurvedBreps.Count}个";
            stats += $"，双曲{result.DoubleCurvedBreps.Count}个";
            if (invalidCount > 0)
            {
                stats += $"，无效{invalidCount}个";
            }
            result.Statistics = stats;

            return result;
        }

        /// <summary>
        /// 分析Brep的曲面类型（取最复杂的面的类型作为整体）
        /// </summary>
        private static SurfaceType AnalyzeBrepType(Brep brep, double tolerance)
        {
            // Any exception while classifying a Brep yields SingleCurved rather than failing the
            // batch.
            try
            {
                // A face-less Brep is reported as SingleCurved, the same default as the catch
                // below.
                if (brep.Faces.Count == 0)
                    return SurfaceType.SingleCurved;

                // Two flags are enough because the priority rule only needs to know whether any
                // face reached each level.
                bool hasCurved = false;
                bool hasDoubleCurved = false;

                // 遍历所有面，取最"复杂"的类型作为整体
                foreach (var face in brep.Faces)
                {
                    // The underlying surface ignores trims, so a trimmed face is judged by the
                    // whole surface it is cut from.
                    var surface = face.UnderlyingSurface();
                    SurfaceType faceType = AnalyzeSurfaceType(surface, tolerance);

                    // Planar faces set neither flag, so a Brep is planar only when every face is.
                    if (faceType == SurfaceType.SingleCurved)
                        hasCurved = true;
                    else if (faceType == SurfaceType.DoubleCurved)
                        hasDoubleCurved = true;
                }

                // 优先级：双曲 > 单曲 > 平面
                if (hasDoubleCurved)
                    return SurfaceType.DoubleCurved;
                // Reached only when no face was double-curved.
                if (hasCurved)
                    return SurfaceType.SingleCurved;

                return SurfaceType.Planar;
            }
            catch
            {
                // Same default as for an empty Brep.
                return SurfaceType.SingleCurved;
            }
        }

        /// <summary>
        /// 分析单个曲面的类型（使用曲率精确判断）
        /// </summary>
        private static SurfaceType AnalyzeSurfaceType(Surface surface, double tolerance)
        {
            // Any exception falls through to the corner-normal heuristic instead of failing.
            try
            {
                // 方法1: 使用IsPlanar方法精确判断平面度
                if (surface.IsPlanar(tolerance))
                    return SurfaceType.Planar;

                // 方法2: 基于曲率分析判断单曲/双曲
                var uDomain = surface.Domain(0);
                // Both domains are needed to find the parameter midpoint.
                var vDomain = surface.Domain(1);

                // The midpoint is in parameter space, which may not be the geometric center of the
                // surface.
                double uMid = uDomain.Mid;
                double vMid = vDomain.Mid;

                // 计算中点处曲率
                var curvature = surface.CurvatureAt(uMid, vMid);
                // CurvatureAt returns null when evaluation fails at that point; only then is the
                // multi-point vote used.
                if (curvature != null)
                {
                    // A successful midpoint evaluation decides the type from that single point.
                    return ClassifyByCurvature(curvature);
                }

                // 方法3: 如果中点曲率计算失败，在多个采样点上按曲率投票
                return AnalyzeByMultiplePoints(surface, tolerance);
            }
            catch
            {
                // 回退到粗略判断
                return AnalyzeSurfaceTypeSimple(surface, tolerance);
            }
        }

        /// <summary>
        /// 基于曲率判断曲面类型
        /// </summary>
        private static SurfaceType ClassifyByCurvature(SurfaceCurvature curvature)
        {
            // 获取主曲率（kappa值）
            double kappa1 = curvature.Kappa(0); // 第一主曲率
            // Kappa(0) and Kappa(1) are the two principal curvatures at the sampled point; only
            // their magnitudes are used below.
            double kappa2 = curvature.Kappa(1); // 第二主曲率

            // 计算曲率半径
            double r1 = Math.Abs(kappa1) < 1e-10 ? double.PositiveInfinity : Math.Abs(1.0 / kappa1);
            // Near-zero curvature maps to an infinite radius to avoid dividing by almost nothing.
            // Example: a cylinder of radius 5 gives kappa 0.2 and 0, so r1 = 5 and r2 = ∞.
            double r2 = Math.Abs(kappa2) < 1e-10 ? double.PositiveInfinity : Math.Abs(1.0 / kappa2);

            // 判断标准：
            // 平面: 两个主曲率都接近0（半径都是无穷大）
            // 单曲: 一个主曲率接近0，另一个不接近0（一个半径无穷大，另一个有限）
            // 双曲: 两个主曲率都不接近0（两个半径都有限）

            double threshold = 1e6; // 阈值，大于此值视为平面

            // A radius above 1e6 also counts as flat, so the effective rule is |kappa| < 1e-6 in
            // model units. Example: an arc of radius 2,000,000 has kappa 5e-7 and is flat.
            bool r1IsFlat = double.IsInfinity(r1) || r1 > threshold;
            bool r2IsFlat = double.IsInfinity(r2) || r2 > threshold;

            // Example: both radii infinite on a plane gives Planar.
            if (r1IsFlat && r2IsFlat)
                return SurfaceType.Planar;

            // Example: the cylinder above has one finite and one flat radius, so it is
            // SingleCurved.
            if (r1IsFlat || r2IsFlat)
                return SurfaceType.SingleCurved;

            // Example: a sphere of radius 5 has both radii equal to 5, so it is DoubleCurved.
            return SurfaceType.DoubleCurved;
        }

        /// <summary>
        /// 在多个采样点计算曲率并投票判断曲面类型
        /// </summary>
        private static SurfaceType AnalyzeByMultiplePoints(Surface surface, double tolerance)
        {
            // Any exception in the sampling setup yields SingleCurved.
            try
            {
                var uDomain = surface.Domain(0);
                var vDomain = surface.Domain(1);

                // 在5x5网格的内部3x3=9个点上采样
                int samples = 5;
                // Votes from points where curvature evaluation succeeded; failed points add to no
                // count.
                int planarCount = 0, singleCount = 0, doubleCount = 0;

                // With samples = 5 the indices run 1..3, giving normalized parameters 0.25, 0.5
                // and 0.75 in each direction: 9 points that avoid the domain edges.
                for (int ui = 1; ui < samples - 1; ui++)
                {
                    for (int vi = 1; vi < samples - 1; vi++)
                    {
                        // ParameterAt maps a normalized value onto the domain, e.g. domain [2,6]
                        // at 0.25 gives 3.
                        double u = uDomain.ParameterAt((double)ui / (samples - 1));
                        double v = vDomain.ParameterAt((double)vi / (samples - 1));

                        try
                        {
                            // A throw at one point only skips that point, so the vote still runs
                            // on the others.
                            var curvature = surface.CurvatureAt(u, v);
                            if (curvature != null)
                            {
                                var type = ClassifyByCurvature(curvature);
                                if (type == SurfaceType.Planar)
                                    planarCount++;
                                else if (type == SurfaceType.SingleCurved)
                                    singleCount++;
                                else
                                    doubleCount++;
                            }
                        }
                        catch
                        {
                            // 曲率计算失败则跳过
                        }
                    }
                }

                // 基于投票决定
                int total = planarCount + singleCount + doubleCount;
                // With no usable votes the corner-normal heuristic decides.
                if (total == 0)
                    return AnalyzeSurfaceTypeSimple(surface, tolerance);

                // Ties favour Planar: 3 planar, 3 single, 3 double returns Planar, and 4 planar, 4
                // single, 1 double does too.
                if (planarCount >= singleCount && planarCount >= doubleCount)
                    return SurfaceType.Planar;

                // Between the curved types a tie favours SingleCurved, e.g. 0 planar, 4 single, 4
                // double.
                return singleCount >= doubleCount ? SurfaceType.SingleCurved : SurfaceType.DoubleCurved;
            }
            catch
            {
                return SurfaceType.SingleCurved;
            }
        }

        /// <summary>
        /// 简化版本的曲面类型分析（回退方案）
        /// </summary>
        private static SurfaceType AnalyzeSurfaceTypeSimple(Surface surface, double tolerance)
        {
            // The heuristic's own failures fall back to SingleCurved.
            try
            {
                // 首先检查是否为平面
                if (surface.IsPlanar(tolerance))
                    return SurfaceType.Planar;

                // 简单启发式：检查法向量变化
                var uDomain = surface.Domain(0);
                var vDomain = surface.Domain(1);

                // 采样四个角点的法向量
                var normals = new Vector3d[4];
                // Normals at the four domain corners, in the order (T0,T0), (T1,T0), (T1,T1),
                // (T0,T1).
                normals[0] = surface.NormalAt(uDomain.T0, vDomain.T0);
                normals[1] = surface.NormalAt(uDomain.T1, vDomain.T0);
                normals[2] = surface.NormalAt(uDomain.T1, vDomain.T1);
                normals[3] = surface.NormalAt(uDomain.T0, vDomain.T1);

                // 计算法向量的最大夹角
                double maxAngle = 0;
                // All 6 pairs are compared, including the diagonals, and the largest angle is
                // kept.
                for (int i = 0; i < 4; i++)
                {
                    for (int j = i + 1; j < 4; j++)
                    {
                        double angle = Vector3d.VectorAngle(normals[i], normals[j]);
                        maxAngle = Math.Max(maxAngle, angle);
                    }
                }

                // Thresholds are fixed angles and do not use the tolerance argument.
                double angleTolerance = Math.PI / 12.0; // 15度角度容差

                // Example: a largest spread of 10° is Planar, 40° is SingleCurved, and 70° is
                // DoubleCurved.
                if (maxAngle < angleTolerance)
                    return SurfaceType.Planar;

                if (maxAngle < Math.PI / 3.0) // 60度阈值
                    return SurfaceType.SingleCurved;

                return SurfaceType.DoubleCurved;
            }
            catch
            {
                // Same default as the other classifiers.
                return SurfaceType.SingleCurved;
            }
        }

        #endregion

        #region 曲面等分 - 按UV方向将曲面划分为子曲面

        /// <summary>
        /// 曲面等分结果
        /// </summary>
        public class SurfaceDivideUVResult
        {
            /// <summary>
            /// Sub-surfaces in u-major order (u outer, v inner), with failed cells left out, so
            /// positions do not map directly to (u, v) when FailCount &gt; 0.
            /// </summary>
            public List<Surface> DividedSurfaces { get; set; } = new List<Surface>();
            public int SuccessCount { get; set; } = 0;
            public int FailCount { get; set; } = 0;
            public string Message { get; set; } = "";
            public List<string> Warnings { get; set; } = new List<string>();
            /// <summary>
            /// Parallel to DividedSurfaces: entry k holds the four corners of sub-surface k.
            /// </summary>
            public List<List<Point3d>> CornerPoints { get; set; } = new List<List<Point3d>>();
            public bool Success { get; set; }
        }

        /// <summary>
        /// 按UV方向对曲面进行等分，生成子曲面
        /// </summary>
        /// <param name="surface">要分割的基础曲面</param>
        /// <param name="uCount">U方向等分数量</param>
        /// <param name="vCount">V方向等分数量</param>
        /// <returns>等分结果</returns>
        public static SurfaceDivideUVResult DivideSurfaceByUV(
            Surface surface,
            int uCount,
            int vCount)
        {
            // Success is decided after the loop by whether any cell succeeded.
            var result = new SurfaceDivideUVResult();

            if (surface == null)
            {
                result.Success = false;
                result.Message = "请提供有效的曲面";
                return result;
            }

            if (!surface.IsValid)
            {
                result.Success = false;
                result.Message = "输入的曲面无效";
                return result;
            }

            // Both counts must be at least 1, which also keeps the step division below away from
            // zero.
            if (uCount < 1 || vCount < 1)
            {
                result.Success = false;
                result.Message = "U和V等分数量必须大于等于1";
                return result;
            }

            // Large counts only warn; the division still runs.
            if (uCount > 1000 || vCount > 1000)
            {
                result.Warnings.Add("等分数量过大，可能导致性能问题");
            }

            try
            {
                var uDomain = surface.Domain(0);
                var vDomain = surface.Domain(1);

                // Steps are uniform in parameter, not in arc length. Example: u domain [0,10] with
                // uCount 4 gives cells [0,2.5], [2.5,5], [5,7.5], [7.5,10].
                double uStep = uDomain.Length / uCount;
                double vStep = vDomain.Length / vCount;

                int totalChunks = uCount * vCount;
                result.DividedSurfaces.Capacity = totalChunks;
                result.CornerPoints.Capacity = totalChunks;

                // 按UV方向循环分割
                int successCount = 0;
                int failCount = 0;

                // Every cell is tried even after failures; each is counted as a success or a
                // failure.
                for (int u = 0; u < uCount; u++)
                {
                    for (int v = 0; v < vCount; v++)
                    {
                        // Bounds are computed from T0 each time instead of accumulated, so the
                        // last upper bound is T0 + count·step, equal to T1 up to rounding.
                        double uStart = uDomain.T0 + u * uStep;
                        double uEnd = uDomain.T0 + (u + 1) * uStep;
                        double vStart = vDomain.T0 + v * vStep;
                        double vEnd = vDomain.T0 + (v + 1) * vStep;

                        // 使用Interval参数来裁剪曲面
                        Interval uInterval = new Interval(uStart, uEnd);
                        Interval vInterval = new Interval(vStart, vEnd);

                        try
                        {
                            // Trim returns a new surface limited to the two intervals; the input
                            // surface is not changed.
                            Surface subSurface = surface.Trim(uInterval, vInterval);

                            if (subSurface != null && subSurface.IsValid)
                            {
                                result.DividedSurfaces.Add(subSurface);
                                successCount++;

                                // 记录角点信息（计算四个角点位置）
                                List<Point3d> cornerInfo = new List<Point3d>(4)
                                {
                                    surface.PointAt(uStart, vStart),
                                    surface.PointAt(uEnd, vStart),
                                    surface.PointAt(uEnd, vEnd),
                                    surface.PointAt(uStart, vEnd)
                                };
                                // Corners are evaluated on the input surface in the order
                                // (start,start), (end,start), (end,end), (start,end), and are
                                // added together with the sub-surface so both lists stay aligned.
                                result.CornerPoints.Add(cornerInfo);
                            }
                            else
                            {
                                // A null or invalid trim counts as a failure without a warning;
                                // only exceptions add a per-cell warning.
                                failCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The cell's (u, v) position is named in the warning.
                            failCount++;
                            result.Warnings.Add($"分割第({u},{v})块曲面时出错: {ex.Message}");
                        }
                    }
                }

                result.SuccessCount = successCount;
                result.FailCount = failCount;

                if (failCount > 0)
                {
                    // A summary warning is added in addition to any per-cell warnings.
                    result.Warnings.Add($"共有{failCount}个子曲面分割失败");
                }

                // Partial success still counts as success; only zero sub-surfaces is a failure.
                if (successCount == 0)
                {
                    result.Success = false;
                    result.Message = "没有成功分割出任何子曲面";
                }
                else
                {
                    result.Success = true;
                    result.Message = $"成功分割为{successCount}个子曲面 ({uCount}x{vCount})";
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "曲面分割失败: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region 曲面定义域重新界定 - 重映射曲面UV参数范围

        /// <summary>
        /// 曲面定义域重新界定结果
        /// </summary>
        public class SurfaceDomainRemapResult
        {
            /// <summary>
            /// A NURBS copy of the input with the new domains applied.
            /// </summary>
            public NurbsSurface RemappedSurface { get; set; }
            public Interval OriginalUDomain { get; set; }
            public Interval OriginalVDomain { get; set; }
            public Interval NewUDomain { get; set; }
            public Interval NewVDomain { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 重新映射曲面的UV定义域
        /// </summary>
        /// <param name="surface">输入曲面</param>
        /// <param name="uDomain">新的U定义域</param>
        /// <param name="vDomain">新的V定义域</param>
        /// <returns>重映射结果</returns>
        public static SurfaceDomainRemapResult RemapSurfaceDomain(
            Surface surface,
            Interval uDomain,
            Interval vDomain)
        {
            // Messages in this method are English, unlike the Chinese ones above.
            var result = new SurfaceDomainRemapResult();

            if (surface == null || !surface.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid surface input";
                return result;
            }

            // Domains must be strictly increasing; e.g. [1,0] and [2,2] are rejected.
            if (!uDomain.IsValid || uDomain.T0 >= uDomain.T1)
            {
                result.Success = false;
                result.Message = "Invalid U domain: T0 must be less than T1";
                return result;
            }

            if (!vDomain.IsValid || vDomain.T0 >= vDomain.T1)
            {
                result.Success = false;
                result.Message = "Invalid V domain: T0 must be less than T1";
                return result;
            }

            try
            {
                // 记录原始定义域
                result.OriginalUDomain = surface.Domain(0);
                result.OriginalVDomain = surface.Domain(1);

                // 转换为NurbsSurface以支持SetDomain
                NurbsSurface nurbsSurface = surface.ToNurbsSurface();
                // A failed NURBS conversion is reported instead of continuing with nothing to
                // reparameterise.
                if (nurbsSurface == null)
                {
                    result.Success = false;
                    result.Message = "Failed to convert surface to NurbsSurface";
                    return result;
                }

                // 设置新的定义域
                nurbsSurface.SetDomain(0, uDomain);
                // SetDomain changes the parameterisation, not the shape; its return values are not
                // checked, so the requested intervals are reported as given.
                nurbsSurface.SetDomain(1, vDomain);

                // The caller's surface is left as it was; ToNurbsSurface produced a separate
                // object above.
                result.RemappedSurface = nurbsSurface;
                result.NewUDomain = uDomain;
                result.NewVDomain = vDomain;
                result.Success = true;

                // Both domains are shown with four decimals, e.g. "U domain: [0.0000, 1.0000] ->
                // [0.0000, 10.0000]; V domain: …".
                result.Message = $"U domain: [{result.OriginalUDomain.T0:F4}, {result.OriginalUDomain.T1:F4}] -> [{uDomain.T0:F4}, {uDomain.T1:F4}]; " +
                               $"V domain: [{result.OriginalVDomain.T0:F4}, {result.OriginalVDomain.T1:F4}] -> [{vDomain.T0:F4}, {vDomain.T1:F4}]";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Domain remapping failed: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region 曲面/多面体炸开 - 按切线拆分曲面

        /// <summary>
        /// 曲面/多面体炸开结果
        /// </summary>
        public class SurfaceExplodeResult
        {
            /// <summary>
            /// Each entry is either a single duplicated face or the result of joining one tangent
            /// group.
            /// </summary>
            public List<Brep> ExplodedBreps { get; set; } = new List<Brep>();
            public int OriginalFaceCount { get; set; }
            public int ResultCount { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 按切线关系拆分Brep曲面
        /// 使用并查集算法分组相邻相切的面片
        /// </summary>
        /// <param name="brep">输入Brep</param>
        /// <param name="tolerance">合并容差</param>
        /// <returns>拆分结果</returns>
        public static SurfaceExplodeResult ExplodeBrep(Brep brep, double tolerance)
        {
            // Messages here are English.
            var result = new SurfaceExplodeResult();

            if (brep == null || !brep.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid Brep input";
                return result;
            }

            // A face-less Brep would give an empty union-find, so it is rejected up front.
            if (brep.Faces.Count == 0)
            {
                result.Success = false;
                result.Message = "Brep has no faces";
                return result;
            }

            try
            {
                // Step 1: 复制Brep并翻转曲面法线
                var brepCopy = brep.DuplicateBrep();
                // The flip is applied to the copy only; the tangency test and every duplicated
                // face below come from this copy, not from the input Brep.
                brepCopy.Faces.Flip(true);
                
                int faceCount = brepCopy.Faces.Count;
                // Recorded before grouping so the message compares input faces with output pieces.
                result.OriginalFaceCount = faceCount;

                // Step 2: 构建切线面片组（并查集）
                var tangentGroups = BuildTangentGroups(brepCopy);

                // Step 3: 为每个组创建新的Brep
                result.ExplodedBreps = MergeTangentGroups(brepCopy, tangentGroups, tolerance);
                // ResultCount counts output Breps, which can differ from the number of groups when
                // a join yields several pieces.
                result.ResultCount = result.ExplodedBreps.Count;
                result.Success = true;
                result.Message = $"Exploded into {result.ResultCount} surface(s) from {result.OriginalFaceCount} face(s)";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Explode failed: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 构建切线面片组（并查集）
        /// </summary>
        private static List<HashSet<int>> BuildTangentGroups(Brep brep)
        {
            // One union-find node per face index; faces start in their own groups.
            var unionFind = new UnionFind(brep.Faces.Count);

            // 检查所有相邻面的切线性
            foreach (var edge in brep.Edges)
            {
                // Only edges shared by exactly two faces can merge groups; naked edges with one
                // face and edges with three or more faces are ignored.
                var adjacentFaces = edge.AdjacentFaces();
                if (adjacentFaces != null && adjacentFaces.Length == 2)
                {
                    int face1 = adjacentFaces[0];
                    int face2 = adjacentFaces[1];

                    // An edge whose two sides belong to the same face, such as a seam, cannot join
                    // anything new and is skipped.
                    if (face1 != face2)
                    {
                        // 判断两个面在边界处是否相切
                        if (AreFacesTangent(brep.Faces[face1], brep.Faces[face2], edge, 
                            RhinoMath.ToRadians(1.0))) // 1度切线容差
                        {
                            // Union is transitive, so a chain of faces each tangent to the next
                            // ends in one group even if the first and last are not tangent.
                            unionFind.Union(face1, face2);
                        }
                    }
                }
            }

            // Every face index appears in exactly one returned group.
            return unionFind.GetGroups();
        }

        /// <summary>
        /// 判断两个面是否在边上相切
        /// </summary>
        private static bool AreFacesTangent(BrepFace face1, BrepFace face2, BrepEdge edge, double angleThreshold)
        {
            try
            {
                // 获取边的中点
                Point3d midPoint = edge.PointAtNormalizedLength(0.5);

                // 在两个面的参数空间中查找中点的法向量
                double u1, v1;
                // The edge midpoint is projected onto each face; if projection fails, the faces
                // are treated as not tangent.
                if (!face1.ClosestPoint(midPoint, out u1, out v1))
                    return false;

                // Normals are compared only at the edge midpoint, so a pair tangent at that point
                // and creased elsewhere still counts as tangent.
                Vector3d normal1 = face1.NormalAt(u1, v1);

                double u2, v2;
                if (!face2.ClosestPoint(midPoint, out u2, out v2))
                    return false;

                Vector3d normal2 = face2.NormalAt(u2, v2);

                // 检查法向量是否接近
                double angle = Vector3d.VectorAngle(normal1, normal2);
                // The comparison is strict: at the 1° threshold (0.01745 rad) a 0.5° crease is
                // tangent and a 2° crease is not; normals pointing opposite ways (180°) are never
                // tangent.
                return angle < angleThreshold;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 并查集数据结构
        /// </summary>
        private class UnionFind
        {
            /// <summary>
            /// parent[x] is x for a root; otherwise it points toward the root of x's set.
            /// </summary>
            private int[] parent;
            /// <summary>
            /// Rank is an upper bound on tree height, used only to decide which root to attach
            /// under which.
            /// </summary>
            private int[] rank;

            /// <summary>
            /// Size must equal the number of faces so every face index is a valid node.
            /// </summary>
            public UnionFind(int size)
            {
                parent = new int[size];
                rank = new int[size];
                for (int i = 0; i < size; i++)
                {
                    parent[i] = i;
                    rank[i] = 0;
                }
            }

            public int Find(int x)
            {
                // Recursion compresses the path: each node on it is pointed directly at the root,
                // so later Find calls are shorter.
                if (parent[x] != x)
                    parent[x] = Find(parent[x]); // 路径压缩
                return parent[x];
            }

            public void Union(int x, int y)
            {
                int rootX = Find(x);
                int rootY = Find(y);

                // Already in the same set; nothing changes.
                if (rootX == rootY)
                    return;

                // 按秩合并
                if (rank[rootX] < rank[rootY])
                    parent[rootX] = rootY;
                else if (rank[rootX] > rank[rootY])
                    parent[rootY] = rootX;
                else
                {
                    // On equal rank, y's root goes under x's and x's rank grows by one.
                    parent[rootY] = rootX;
                    rank[rootX]++;
                }
            }

            public List<HashSet<int>> GetGroups()
            {
                // Groups are keyed by root index.
                var groups = new Dictionary<int, HashSet<int>>();

                for (int i = 0; i < parent.Length; i++)
                {
                    // Calling Find here also compresses paths as it goes.
                    int root = Find(i);
                    if (!groups.ContainsKey(root))
                        groups[root] = new HashSet<int>();
                    groups[root].Add(i);
                }

                // The dictionary's values become the list; every set has at least one member, so
                // no group is empty.
                return groups.Values.ToList();
            }
        }

        /// <summary>
        /// 将切线组合并为新Brep
        /// </summary>
        private static List<Brep> MergeTangentGroups(Brep originalBrep, 
            List<HashSet<int>> tangentGroups, double tolerance)
        {
            // Single faces and joined groups both land here; order follows the group list.
            var resultBreps = new List<Brep>();
            // Faces that produced a valid duplicate; since every face belongs to one group, the
            // final loop revisits only faces whose duplicate came back null or invalid.
            var processedFaces = new HashSet<int>();

            foreach (var group in tangentGroups)
            {
                // GetGroups never yields empty sets, so this guard does not trigger for its
                // output.
                if (group.Count == 0)
                    continue;

                // A lone face needs no join and is duplicated directly.
                if (group.Count == 1)
                {
                    // 单面，直接复制
                    int faceIdx = group.First();
                    // DuplicateFace(false) copies the face as a one-face Brep without its render
                    // meshes.
                    var singleBrep = originalBrep.Faces[faceIdx].DuplicateFace(false);
                    if (singleBrep != null && singleBrep.IsValid)
                    {
                        resultBreps.Add(singleBrep);
                        processedFaces.Add(faceIdx);
                    }
                }
                else
                {
                    // 多面切线组，尝试合并
                    var breps = new List<Brep>();

                    foreach (int faceIdx in group)
                    {
                        // A face whose duplicate is null or invalid is left out of the join and
                        // not marked processed.
                        var faceBrep = originalBrep.Faces[faceIdx].DuplicateFace(false);
                        if (faceBrep != null && faceBrep.IsValid)
                        {
                            breps.Add(faceBrep);
                            processedFaces.Add(faceIdx);
                        }
                    }

                    if (breps.Count > 0)
                    {
                        // 尝试合并面片
                        try
                        {
                            // JoinBreps can return several Breps for one group when pieces do not
                            // meet within tolerance; all of them are kept.
                            var joined = Brep.JoinBreps(breps, tolerance);
                            if (joined != null && joined.Length > 0)
                            {
                                resultBreps.AddRange(joined);
                            }
                            else
                            {
                                // 无法合并时保留单个面片
                                resultBreps.AddRange(breps);
                            }
                        }
                        catch
                        {
                            // Any exception from joining keeps the unjoined face copies, so faces
                            // are not lost.
                            resultBreps.AddRange(breps);
                        }
                    }
                }
            }

            // 添加未处理的面片
            for (int i = 0; i < originalBrep.Faces.Count; i++)
            {
                // Faces left unprocessed by the groups get one more duplication attempt here.
                if (!processedFaces.Contains(i))
                {
                    var faceBrep = originalBrep.Faces[i].DuplicateFace(false);
                    if (faceBrep != null && faceBrep.IsValid)
                    {
                        resultBreps.Add(faceBrep);
                    }
                }
            }

            // Output order: group results first, then any retried faces.
            return resultBreps;
        }

        #endregion

        #region S-08 曲面延伸 - 延伸曲面边缘指定距离

        /// <summary>
        /// Outcome of ExtendSurface; ExtendedBrep is set whenever the loop completes, even if no
        /// edge was extended.
        /// </summary>
        public class SurfaceExtendResult
        {
            /// <summary>
            /// A new Brep assembled from separate face copies, or a duplicate of the input if no
            /// extension succeeded.
            /// </summary>
            public Brep ExtendedBrep { get; set; }
            public int ExtendedCount { get; set; }
            public int FailCount { get; set; }
            public List<string> Warnings { get; set; } = new List<string>();
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 延伸曲面边缘
        /// </summary>
        /// <param name="brep">输入Brep</param>
        /// <param name="edgeIndices">要延伸的边索引列表</param>
        /// <param name="distances">延伸距离列表</param>
        /// <param name="smoothOptions">是否平滑延伸选项</param>
        /// <returns>延伸结果</returns>
        public static SurfaceExtendResult ExtendSurface(Brep brep, List<int> edgeIndices, List<double> distances, List<bool> smoothOptions)
        {
            // Messages here are English.
            var result = new SurfaceExtendResult();

            if (brep == null || !brep.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid Brep input";
                return result;
            }

            // Edge indices and distances are both required; smoothOptions may be empty.
            if (edgeIndices == null || edgeIndices.Count == 0)
            {
                result.Success = false;
                result.Message = "No edge indices provided";
                return result;
            }

            if (distances == null || distances.Count == 0)
            {
                result.Success = false;
                result.Message = "No distances provided";
                return result;
            }

            try
            {
                // 获取原始Brep的副本进行修改
                Brep resultBrep = brep.DuplicateBrep();
                // The two counters add up to the number of entries in edgeIndices.
                int extendedCount = 0;
                int failCount = 0;

                for (int i = 0; i < edgeIndices.Count; i++)
                {
                    int edgeIdx = edgeIndices[i];
                    // The last distance is reused for extra edges. Example: edges [3,5,7] with
                    // distances [1,2] use 1, 2, 2; with [2.0] all use 2.0.
                    double distance = distances[Math.Min(i, distances.Count - 1)];
                    // Same reuse rule for smoothing; an empty list means smooth for every edge.
                    bool smooth = smoothOptions.Count > 0 ? smoothOptions[Math.Min(i, smoothOptions.Count - 1)] : true;

                    // Indices are checked against the current resultBrep, which after a successful
                    // extension is the rebuilt Brep below, not the input.
                    if (edgeIdx < 0 || edgeIdx >= resultBrep.Edges.Count)
                    {
                        result.Warnings.Add($"Edge index {edgeIdx} out of range (0-{resultBrep.Edges.Count - 1})");
                        failCount++;
                        continue;
                    }

                    // Zero or negative distances are rejected per edge, and processing continues
                    // with the next.
                    if (distance <= 0)
                    {
                        result.Warnings.Add($"Distance must be positive for edge {edgeIdx}");
                        failCount++;
                        continue;
                    }

                    // 获取边所在的面
                    if (resultBrep.Faces.Count > 0)
                    {
                        // The first face adjacent to the edge is the one extended.
                        int faceIndex = resultBrep.Edges[edgeIdx].AdjacentFaces()[0];
                        var face = resultBrep.Faces[faceIndex];
                        // DuplicateSurface gives the face's untrimmed surface, so the extended
                        // face carries no trims from the input.
                        var surface = face.DuplicateSurface();

                        // 按边在该面上的位置确定延伸方向
                        IsoStatus direction = GetDirectionForEdge(resultBrep, edgeIdx);
                        
                        // Extend grows the surface on the side named by the IsoStatus by the given
                        // distance; a null or invalid result counts as a failure for this edge.
                        Surface extendedSurface = surface.Extend(direction, distance, smooth);
                        
                        if (extendedSurface != null && extendedSurface.IsValid)
                        {
                            // 只替换被延伸的面，其余的面按原顺序保留
                            var extendedBrep = new Brep();
                            // Faces are appended one by one in index order, so the replaced face
                            // keeps its index; they are appended side by side without being
                            // joined, so edge indices change after each successful extension and
                            // later edgeIndices are resolved against this new Brep.
                            for (int f = 0; f < resultBrep.Faces.Count; f++)
                                extendedBrep.Append(f == faceIndex ? extendedSurface.ToBrep() : resultBrep.Faces[f].DuplicateFace(false));
                            // Later iterations build on this Brep, so extensions accumulate.
                            resultBrep = extendedBrep;
                            extendedCount++;
                        }
                        else
                        {
                            result.Warnings.Add($"Failed to extend edge {edgeIdx}");
                            failCount++;
                        }
                    }
                }

                result.ExtendedBrep = resultBrep;
                result.ExtendedCount = extendedCount;
                result.FailCount = failCount;
                // Success is true even if every edge failed; ExtendedCount and FailCount tell the
                // outcome, e.g. "Successfully extended 0 of 3 edge(s)".
                result.Success = true;
                result.Message = $"Successfully extended {extendedCount} of {edgeIndices.Count} edge(s)";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Surface extension failed: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 根据边所在面的修剪线确定延伸方向
        /// </summary>
        private static IsoStatus GetDirectionForEdge(Brep brep, int edgeIndex)
        {
            // 边在其第一个相邻面上的修剪线所沿的定义域边界（自由修剪线为None，不能延伸）
            return brep.Trims[brep.Edges[edgeIndex].TrimIndices()[0]].IsoStatus;
        }

        #endregion

        #region S-08C Extract UVLines - UV等参线提取

        /// <summary>
        /// UV曲线提取结果
        /// </summary>
        public class ExtractUVLinesResult
        {
            /// <summary>
            /// U方向曲线（在各U参数处提取，沿V方向延伸）
            /// </summary>
            public List<Curve> ULines { get; set; } = new List<Curve>();
            
            /// <summary>
            /// V方向曲线（在各V参数处提取，沿U方向延伸）
            /// </summary>
            public List<Curve> VLines { get; set; } = new List<Curve>();
            
            /// <summary>
            /// U方向曲线数量
            /// </summary>
            public int ULineCount { get; set; }
            
            /// <summary>
            /// V方向曲线数量
            /// </summary>
            public int VLineCount { get; set; }
            
            /// <summary>
            /// 操作是否成功
            /// </summary>
            public bool Success { get; set; }
            
            /// <summary>
            /// 操作结果信息
            /// </summary>
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 从曲面提取UV等参线
        /// </summary>
        /// <param name="surface">输入曲面</param>
        /// <param name="uDivisions">U方向分段数</param>
        /// <param name="vDivisions">V方向分段数</param>
        /// <returns>提取结果</returns>
        public static ExtractUVLinesResult ExtractUVLines(Surface surface, int uDivisions, int vDivisions)
        {
            // Messages here are English.
            var result = new ExtractUVLinesResult();

            if (surface == null || !surface.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid surface input";
                return result;
            }

            // Division counts are clamped to 1..1000 rather than rejected, e.g. 0 becomes 1 and
            // 5000 becomes 1000.
            if (uDivisions < 1)
                uDivisions = 1;
            if (uDivisions > 1000)
                uDivisions = 1000;

            if (vDivisions < 1)
                vDivisions = 1;
            if (vDivisions > 1000)
                vDivisions = 1000;

            try
            {
                // 提取U方向曲线（U参数固定）
                result.ULines = ExtractULines(surface, uDivisions);
                
                // 提取V方向曲线（V参数固定）
                result.VLines = ExtractVLines(surface, vDivisions);

                // Counts come from the returned lists, so skipped curves are reflected.
                result.ULineCount = result.ULines.Count;
                result.VLineCount = result.VLines.Count;

                result.Success = true;
                result.Message = $"Extracted {result.ULineCount} U-lines and {result.VLineCount} V-lines";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Extraction failed: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 提取U方向曲线
        /// </summary>
        private static List<Curve> ExtractULines(Surface surface, int divisions)
        {
            // Up to divisions + 1 curves, one at each division boundary including both ends of the
            // domain.
            var curves = new List<Curve>();

            var uDomain = surface.Domain(0);
            double uStart = uDomain.T0;
            double uEnd = uDomain.T1;
            // Equal steps in parameter space, not in length.
            double uStep = (uEnd - uStart) / divisions;

            // 等分沿V方向的曲线段
            for (int i = 0; i <= divisions; i++)
            {
                // Example: u domain [0,1] with 4 divisions gives u = 0, 0.25, 0.5, 0.75, 1, so 5
                // curves.
                double uParam = uStart + i * uStep;
                var curve = surface.IsoCurve(1, uParam); // direction = 1表示沿V方向
                
                // Null or invalid iso-curves are skipped, so the count can fall below divisions +
                // 1.
                if (curve != null && curve.IsValid)
                {
                    curves.Add(curve);
                }
            }

            return curves;
        }

        /// <summary>
        /// 提取V方向曲线
        /// </summary>
        private static List<Curve> ExtractVLines(Surface surface, int divisions)
        {
            var curves = new List<Curve>();

            var vDomain = surface.Domain(1);
            double vStart = vDomain.T0;
            double vEnd = vDomain.T1;
            // Same stepping as for U, applied to the V domain.
            double vStep = (vEnd - vStart) / divisions;

            // 等分沿U方向的曲线段
            for (int i = 0; i <= divisions; i++)
            {
                // The last value is vStart + divisions·vStep, equal to the domain end up to
                // rounding.
                double vParam = vStart + i * vStep;
                var curve = surface.IsoCurve(0, vParam); // direction = 0表示沿U方向
                
                // Invalid curves are dropped in the same way as in ExtractULines.
                if (curve != null && curve.IsValid)
                {
                    curves.Add(curve);
                }
            }

            return curves;
        }

        #endregion

        #region S-01a Surface from Edge Curves - 边缘曲线生成曲面

        /// <summary>
        /// 边缘曲面生成结果
        /// </summary>
        public class SurfaceFromEdgeCurvesResult
        {
            public Brep EdgeSurface { get; set; }
            public int CurveCount { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
            public List<string> Warnings { get; set; } = new List<string>();
        }

        /// <summary>
        /// 从边缘曲线创建曲面
        /// </summary>
        /// <param name="inputCurves">输入曲线列表（2-4条）</param>
        /// <returns>边缘曲面结果</returns>
        public static SurfaceFromEdgeCurvesResult CreateSurfaceFromEdgeCurves(List<Curve> inputCurves)
        {
            // Messages here are English.
            var result = new SurfaceFromEdgeCurvesResult();

            if (inputCurves == null || inputCurves.Count == 0)
            {
                result.Success = false;
                result.Message = "No curves provided";
                return result;
            }

            // A single curve is rejected separately from no curves so the message can say why.
            if (inputCurves.Count < 2)
            {
                result.Success = false;
                result.Message = "At least 2 curves required to create edge surface";
                return result;
            }

            // 处理输入曲线
            var curvesToProcess = new List<Curve>();
            // Extra curves are dropped with a warning and the first four are kept in order.
            if (inputCurves.Count > 4)
            {
                result.Warnings.Add("More than 4 curves provided, using first 4 only");
                curvesToProcess.Add(inputCurves[0]);
                curvesToProcess.Add(inputCurves[1]);
                curvesToProcess.Add(inputCurves[2]);
                curvesToProcess.Add(inputCurves[3]);
            }
            else
            {
                curvesToProcess.AddRange(inputCurves);
            }

            try
            {
                // 验证曲线有效性
                for (int i = 0; i < curvesToProcess.Count; i++)
                {
                    // The first null or invalid curve ends the method, and the message names its
                    // index in the processed list.
                    if (curvesToProcess[i] == null || !curvesToProcess[i].IsValid)
                    {
                        result.Success = false;
                        result.Message = $"Curve {i} is invalid";
                        return result;
                    }
                }

                // 使用Rhino的CreateEdgeSurface方法
                Brep edgeSur = Brep.CreateEdgeSurface(curvesToProcess);

                // A null or invalid Brep is reported as a boundary problem.
                if (edgeSur != null && edgeSur.IsValid)
                {
                    // 优化：分割扭结面
                    edgeSur.Faces.SplitKinkyFaces();

                    // The Brep is stored after SplitKinkyFaces, so EdgeSurface may hold more faces
                    // than the single one CreateEdgeSurface built.
                    result.EdgeSurface = edgeSur;
                    result.CurveCount = curvesToProcess.Count;
                    result.Success = true;
                    result.Message = $"Created surface from {curvesToProcess.Count} edge curves";
                }
                else
                {
                    result.Success = false;
                    result.Message = "Failed to create edge surface. Curves may not form a valid boundary.";
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Error creating edge surface: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region S-13 Surface Info - 曲面信息获取与形状识别

        /// <summary>
        /// 曲面信息分析结果
        /// </summary>
        public class SurfaceInfoAnalysisResult
        {
            /// <summary>
            /// Integer form of the SurfaceType enum, also used to index the name array in
            /// AnalyzeSurfaceInfo.
            /// </summary>
            public int SurfaceType { get; set; } // 0=Planar, 1=SingleCurved, 2=DoubleCurved
            public int UDegree { get; set; }
            public int UCount { get; set; }
            public int VDegree { get; set; }
            public int VCount { get; set; }
            public string DetailInfo { get; set; } = "";
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 分析曲面信息：获取阶数和点数，并识别曲面类型
        /// </summary>
        /// <param name="surface">输入曲面</param>
        /// <returns>曲面信息分析结果</returns>
        public static SurfaceInfoAnalysisResult AnalyzeSurfaceInfo(Surface surface)
        {
            // Messages here are English.
            var result = new SurfaceInfoAnalysisResult();

            if (surface == null || !surface.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid surface input";
                return result;
            }

            try
            {
                // 识别曲面类型
                result.SurfaceType = AnalyzeSurfaceTypeInternal(surface);

                // 获取曲面参数信息
                GetNurbsParametersInternal(surface, out int uDegree, out int uCount, out int vDegree, out int vCount, out string detailInfo);
                
                // Values from GetNurbsParametersInternal; degrees are -1 and counts 0 when the
                // NURBS conversion failed.
                result.UDegree = uDegree;
                result.UCount = uCount;
                result.VDegree = vDegree;
                result.VCount = vCount;
                result.DetailInfo = detailInfo;
                result.Success = true;

                // 生成消息
                string[] surfaceTypeNames = new string[] { "Planar", "Single-curved", "Double-curved" };
                // The type is always 0, 1 or 2 because AnalyzeSurfaceTypeInternal casts only enum
                // members, so the index stays in range.
                result.Message = $"Surface type: {surfaceTypeNames[result.SurfaceType]}";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Analysis failed: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// 识别曲面类型：平面(0)、单曲(1)、双曲(2)
        /// </summary>
        private static int AnalyzeSurfaceTypeInternal(Surface surface)
        {
            // Any exception falls back to the corner-normal comparison.
            try
            {
                // 方法1: 使用IsPlanar精确判断平面
                if (surface.IsPlanar())
                    return (int)SurfaceType.Planar;

                // 方法2: 基于主曲率方向的曲率判断
                var uDomain = surface.Domain(0);
                // Both domains give the parameter midpoint used for curvature.
                var vDomain = surface.Domain(1);
                double uMid = uDomain.Mid;
                double vMid = vDomain.Mid;

                var curvature = surface.CurvatureAt(uMid, vMid);
                if (curvature != null)
                {
                    // The principal curvatures at the midpoint; only their magnitudes matter.
                    double kappa1 = curvature.Kappa(0);
                    double kappa2 = curvature.Kappa(1);

                    // 计算曲率半径
                    double r1 = Math.Abs(kappa1) < 1e-10 ? 0 : Math.Abs(1.0 / kappa1);
                    // Unlike ClassifyByCurvature, near-zero curvature maps to radius 0 here, and 0
                    // is counted as flat just below, so both methods classify the same way.
                    double r2 = Math.Abs(kappa2) < 1e-10 ? 0 : Math.Abs(1.0 / kappa2);

                    double threshold = 1e6; // 大于此值视为平面

                    // Flat means zero (from near-zero curvature) or above 1e6, e.g. kappa 5e-7
                    // gives radius 2,000,000, which counts as flat.
                    bool r1IsFlat = r1 == 0 || r1 > threshold;
                    bool r2IsFlat = r2 == 0 || r2 > threshold;

                    // Both flat gives Planar even after IsPlanar said no, so a surface can reach
                    // Planar by this path too.
                    if (r1IsFlat && r2IsFlat)
                        return (int)SurfaceType.Planar;

                    if (r1IsFlat || r2IsFlat)
                        return (int)SurfaceType.SingleCurved;

                    return (int)SurfaceType.DoubleCurved;
                }

                // 方法3: 使用法向量变化分析
                return AnalyzeByNormalsInternal(surface);
            }
            catch
            {
                // The same fallback is used whether curvature returned null or an exception was
                // thrown.
                return AnalyzeByNormalsInternal(surface);
            }
        }

        /// <summary>
        /// 基于法向量变化判断曲面类型
        /// </summary>
        private static int AnalyzeByNormalsInternal(Surface surface)
        {
            try
            {
                // Corners are taken at the domain limits.
                var uDomain = surface.Domain(0);
                var vDomain = surface.Domain(1);

                // 采样四个角点的法向量
                Vector3d n1 = surface.NormalAt(uDomain.T0, vDomain.T0);
                // The four normals go around the domain in order, so n1–n2, n2–n3, n3–n4 and n4–n1
                // are adjacent pairs.
                Vector3d n2 = surface.NormalAt(uDomain.T1, vDomain.T0);
                Vector3d n3 = surface.NormalAt(uDomain.T1, vDomain.T1);
                Vector3d n4 = surface.NormalAt(uDomain.T0, vDomain.T1);

                // 计算相邻角点法向量夹角之和
                double angle1 = Vector3d.VectorAngle(n1, n2);
                // Only adjacent corners are compared, not diagonals.
                double angle2 = Vector3d.VectorAngle(n2, n3);
                double angle3 = Vector3d.VectorAngle(n3, n4);
                double angle4 = Vector3d.VectorAngle(n4, n1);

                // Example: adjacent angles of 10° each sum to 40°, which is at least 30°, so the
                // surface counts as DoubleCurved; four angles of 5° sum to 20° and give
                // SingleCurved.
                double totalAngle = angle1 + angle2 + angle3 + angle4;

                double threshold = 30.0 * Math.PI / 180.0; // 30度阈值

                // This fallback never returns Planar; it only separates the two curved types.
                return totalAngle < threshold ? (int)SurfaceType.SingleCurved : (int)SurfaceType.DoubleCurved;
            }
            catch
            {
                // Errors default to SingleCurved, the same default as the other classifiers.
                return (int)SurfaceType.SingleCurved; // 默认单曲
            }
        }

        /// <summary>
        /// 获取NURBS曲面参数
        /// </summary>
        private static void GetNurbsParametersInternal(Surface surface, out int uDegree, out int uCount, out int vDegree, out int vCount, out string detailInfo)
        {
            // All outputs are assigned before the try so the out contract holds on every path,
            // including the catch.
            uDegree = 0;
            uCount = 0;
            vDegree = 0;
            vCount = 0;
            detailInfo = "";

            try
            {
                // ToNurbsSurface gives a separate NURBS approximation; the input surface is not
                // changed.
                var nurbsSurface = surface.ToNurbsSurface();
                if (nurbsSurface != null)
                {
                    // Degree(0) and Degree(1) are the U and V degrees; the point counts come from
                    // the control-point grid.
                    uDegree = nurbsSurface.Degree(0);
                    uCount = nurbsSurface.Points.CountU;
                    vDegree = nurbsSurface.Degree(1);
                    vCount = nurbsSurface.Points.CountV;

                    // Domains are read from the input surface, not from the NURBS copy.
                    var uDomain = surface.Domain(0);
                    var vDomain = surface.Domain(1);

                    // One fact per line, joined with newlines, for display as a multi-line report.
                    detailInfo = $"NURBS Surface - U Degree: {uDegree}, U Points: {uCount}, V Degree: {vDegree}, V Points: {vCount}\n" +
                                 $"U Domain: [{uDomain.T0:F4}, {uDomain.T1:F4}]\n" +
                                 $"V Domain: [{vDomain.T0:F4}, {vDomain.T1:F4}]\n" +
                                 $"U Closed: {nurbsSurface.IsClosed(0)}, Periodic: {nurbsSurface.IsPeriodic(0)}\n" +
                                 $"V Closed: {nurbsSurface.IsClosed(1)}, Periodic: {nurbsSurface.IsPeriodic(1)}\n" +
                                 $"U Knots: {nurbsSurface.KnotsU.Count}, V Knots: {nurbsSurface.KnotsV.Count}";
                }
                else
                {
                    // Degrees of -1 mark a failed conversion while the point counts stay 0.
                    uDegree = vDegree = -1; // 非NURBS
                    var uDomain = surface.Domain(0);
                    var vDomain = surface.Domain(1);
                    detailInfo = $"Non-NURBS Surface ({surface.GetType().Name})\n" +
                                $"U Domain: [{uDomain.T0:F4}, {uDomain.T1:F4}]\n" +
                                $"V Domain: [{vDomain.T0:F4}, {vDomain.T1:F4}]";
                }
            }
            catch (Exception ex)
            {
                detailInfo = $"Error analyzing surface: {ex.Message}";
                // An error leaves the degrees at -1 and the counts at 0, with the exception text
                // in the detail.
                uDegree = vDegree = -1;
            }
        }

        #endregion

        #region S-09 Surface Is Trimmed - 曲面边缘修剪检查

        /// <summary>
        /// Outcome of CheckSurfaceIsTrimmed.
        /// </summary>
        public class SurfaceIsTrimmedResult
        {
            /// <summary>
            /// Entry i belongs to face i, so the list length equals FaceCount.
            /// </summary>
            public List<bool> IsTrimmedList { get; set; } = new List<bool>();
            public int FaceCount { get; set; }
            public int TrimmedCount { get; set; }
            public int UntrimmedCount { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 检查曲面每个面的边缘修剪状态
        /// </summary>
        /// <param name="brep">输入Brep</param>
        /// <returns>修剪状态结果</returns>
        public static SurfaceIsTrimmedResult CheckSurfaceIsTrimmed(Brep brep)
        {
            // Messages here are English.
            var result = new SurfaceIsTrimmedResult();

            if (brep == null || !brep.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid Brep input";
                return result;
            }

            try
            {
                // Faces are visited in index order so the flags line up with face indices.
                int faceCount = brep.Faces.Count;
                var isTrimmedList = new List<bool>(faceCount);
                int trimmedCount = 0;

                for (int i = 0; i < faceCount; i++)
                {
                    // 检查面是否被修剪
                    var face = brep.Faces[i];
                    bool isTrimmed = !face.IsSurface; // IsSurface为false表示面已被修剪
                    
                    isTrimmedList.Add(isTrimmed);
                    // Trimmed and untrimmed counts always add up to FaceCount.
                    if (isTrimmed) trimmedCount++;
                }

                result.IsTrimmedList = isTrimmedList;
                result.FaceCount = faceCount;
                result.TrimmedCount = trimmedCount;
                result.UntrimmedCount = faceCount - trimmedCount;
                result.Success = true;

                // 生成消息
                if (trimmedCount == 0)
                {
                    // A face-less Brep takes this branch and reports "All 0 face(s) are
                    // untrimmed".
                    result.Message = $"All {faceCount} face(s) are untrimmed";
                }
                else if (trimmedCount == faceCount)
                {
                    result.Message = $"All {faceCount} face(s) are trimmed";
                }
                else
                {
                    result.Message = $"{trimmedCount} of {faceCount} face(s) are trimmed, {faceCount - trimmedCount} are untrimmed";
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Error checking trim status: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region S-17 Surface Rebuild - 曲面重建

        /// <summary>
        /// Outcome of RebuildSurface; the degree and point fields hold the values actually used
        /// after clamping.
        /// </summary>
        public class SurfaceRebuildResult
        {
            public Brep RebuiltBrep { get; set; }
            public int UDegree { get; set; }
            public int VDegree { get; set; }
            public int UPoints { get; set; }
            public int VPoints { get; set; }
            public bool Success { get; set; }
            public string Info { get; set; } = "";
            public string Message { get; set; } = "";
            public List<string> Warnings { get; set; } = new List<string>();
        }

        /// <summary>
        /// 重建NURBS曲面
        /// </summary>
        public static SurfaceRebuildResult RebuildSurface(Surface surface, int uDegree, int vDegree, int uCount, int vCount)
        {
            // Messages here are English.
            var result = new SurfaceRebuildResult();

            if (surface == null || !surface.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid surface input";
                return result;
            }

            // 验证参数
            if (uDegree < 1) uDegree = 1;
            // Degrees are clamped to 1..11 before the point counts are checked, because the
            // minimum count depends on the degree.
            if (uDegree > 11) uDegree = 11;
            if (vDegree < 1) vDegree = 1;
            if (vDegree > 11) vDegree = 11;

            // A degree-d direction needs at least d + 1 control points. Example: uDegree 3 with
            // uCount 2 becomes uCount 4, with a warning.
            if (uCount < uDegree + 1)
            {
                uCount = uDegree + 1;
                result.Warnings.Add($"U point count adjusted to {uCount} (minimum for degree {uDegree})");
            }
            if (vCount < vDegree + 1)
            {
                vCount = vDegree + 1;
                result.Warnings.Add($"V point count adjusted to {vCount} (minimum for degree {vDegree})");
            }

            // The upper cap is applied after the minimum; the minimum never exceeds 12, so the two
            // never conflict.
            if (uCount > 1000)
            {
                uCount = 1000;
                result.Warnings.Add("U point count limited to 1000");
            }
            if (vCount > 1000)
            {
                vCount = 1000;
                result.Warnings.Add("V point count limited to 1000");
            }

            try
            {
                // 执行曲面重建
                Surface rebuilt = surface.Rebuild(uDegree, vDegree, uCount, vCount);

                // A null or invalid rebuild fails without a warning entry.
                if (rebuilt == null || !rebuilt.IsValid)
                {
                    result.Success = false;
                    result.Message = "Surface rebuild failed";
                    return result;
                }

                // 转换为Brep
                Brep brep = Brep.CreateFromSurface(rebuilt);
                // Wrapping the rebuilt surface as a Brep can fail on its own, so it is checked
                // separately.
                if (brep == null || !brep.IsValid)
                {
                    result.Success = false;
                    result.Message = "Failed to create Brep from rebuilt surface";
                    return result;
                }

                // The stored values are the clamped ones, which may differ from the arguments.
                result.RebuiltBrep = brep;
                result.UDegree = uDegree;
                result.VDegree = vDegree;
                result.UPoints = uCount;
                result.VPoints = vCount;
                // Info and Message carry the same text.
                result.Info = $"Rebuilt with U degree {uDegree}, {uCount} points; V degree {vDegree}, {vCount} points";
                result.Success = true;
                result.Message = result.Info;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Rebuild failed: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region S-18 Surface Refit Trim - 曲面修剪边重拟合

        /// <summary>
        /// Outcome of RefitTrimSurface.
        /// </summary>
        public class SurfaceRefitTrimResult
        {
            public List<Brep> RefittedBreps { get; set; } = new List<Brep>();
            /// <summary>
            /// Filled in by RefitTrim through its ref argument.
            /// </summary>
            public double FitQuality { get; set; }
            public int SurfaceCount { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 重拟合曲面修剪边
        /// </summary>
        public static SurfaceRefitTrimResult RefitTrimSurface(Brep brep, List<double> knotParams, bool useSections, double angleTolerance)
        {
            // Messages here are English.
            var result = new SurfaceRefitTrimResult();

            if (brep == null || !brep.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid Brep input";
                return result;
            }

            // The edge scan needs faces to pick from.
            if (brep.Faces.Count == 0)
            {
                result.Success = false;
                result.Message = "Brep has no faces";
                return result;
            }

            try
            {
                // 取第一条修剪边及其所在的面进行重拟合
                BrepFace face = null;

                // 找第一个有剪切线的边
                BrepEdge trimEdge = null;
                // Edges are scanned in index order and the first qualifying one is used; any
                // others are ignored.
                foreach (var edge in brep.Edges)
                {
                    // 检查该边是否参与修剪（非等参修剪线）
                    bool isTrimEdge = false;
                    // An edge can have several trims, one for each face it borders.
                    int[] trimIndices = edge.TrimIndices();
                    for (int k = 0; k < trimIndices.Length; k++)
                    {
                        // IsoStatus.None means the trim curve does not run along a domain boundary
                        // or iso line, i.e. it is a genuine cut through the surface.
                        if (brep.Trims[trimIndices[k]].IsoStatus == IsoStatus.None)
                        {
                            isTrimEdge = true;
                            // The face is picked with the same position k in AdjacentFaces that
                            // matched in TrimIndices.
                            face = brep.Faces[edge.AdjacentFaces()[k]];
                            break;
                        }
                    }
                    
                    // The scan stops at the first edge that qualifies.
                    if (isTrimEdge)
                    {
                        trimEdge = edge;
                        break;
                    }
                }

                // Without a cutting trim there is nothing to refit.
                if (trimEdge == null)
                {
                    result.Success = false;
                    result.Message = "No trim edge found, surface may not be trimmed";
                    return result;
                }

                // 执行重拟合
                double fitQuality = 0;
                // RefitTrim uses the given knot parameters, angle tolerance and section flag and
                // writes its fit measure into fitQuality.
                var refittedSurfaces = face.RefitTrim(
                    trimEdge,
                    knotParams,
                    angleTolerance,
                    useSections,
                    ref fitQuality
                );

                // A null or empty array means no surface was produced.
                if (refittedSurfaces == null || refittedSurfaces.Length == 0)
                {
                    result.Success = false;
                    result.Message = "Failed to refit trim edge";
                    return result;
                }

                // 将曲面转换为Brep
                var breps = new List<Brep>();
                // Null or invalid surfaces are dropped before wrapping, so SurfaceCount can be
                // lower than the array length.
                foreach (var surf in refittedSurfaces)
                {
                    if (surf != null && surf.IsValid)
                    {
                        breps.Add(surf.ToBrep());
                    }
                }

                // FitQuality is the value RefitTrim reported.
                result.RefittedBreps = breps;
                result.FitQuality = fitQuality;
                result.SurfaceCount = breps.Count;
                result.Success = true;
                result.Message = $"Refit complete: {breps.Count} surface(s), fit quality: {fitQuality:F4}";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Refit failed: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region S-07 随机散布对象 - 组件

        /// <summary>
        /// 组件散布结果
        /// </summary>
        public class SurfaceScatterObjectsResult
        {
            /// <summary>
            /// Transformed duplicates of the input geometry; the input objects themselves are not
            /// moved.
            /// </summary>
            public List<GeometryBase> ScatteredObjects { get; set; } = new List<GeometryBase>();
            /// <summary>
            /// Can fall short of RequestedCount when the attempt limit runs out.
            /// </summary>
            public int GeneratedCount { get; set; }
            public int RequestedCount { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 在曲面上随机散布对象
        /// </summary>
        /// <param name="brep">基础曲面 (Brep)</param>
        /// <param name="geometries">要散布的对象列表</param>
        /// <param name="count">散布数量</param>
        /// <param name="seed">随机种子</param>
        /// <param name="keepOrientation">是否保持原始方向</param>
        /// <returns>散布结果</returns>
        public static SurfaceScatterObjectsResult ScatterObjectsOnSurface(
            Brep brep,
            List<GeometryBase> geometries,
            int count,
            int seed,
            bool keepOrientation)
        {
            // Messages here are English.
            var result = new SurfaceScatterObjectsResult();

            // 验证输入
            if (brep == null || !brep.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid Brep input";
                return result;
            }

            if (brep.Faces.Count == 0)
            {
                result.Success = false;
                result.Message = "Brep has no faces";
                return result;
            }

            if (geometries == null || geometries.Count == 0)
            {
                result.Success = false;
                result.Message = "No objects provided";
                return result;
            }

            // A non-positive count is rejected before any sampling.
            if (count <= 0)
            {
                result.Success = false;
                result.Message = "Count must be positive";
                return result;
            }

            // Recorded before the try so it is present even if scattering throws.
            result.RequestedCount = count;

            try
            {
                // 初始化随机数生成器
                var scatteredObjects = new List<GeometryBase>();
                // A fixed seed makes the placements repeat for the same inputs.
                Random rand = new Random(seed);

                // 获取Brep的第一个面（用于简化处理）
                var face = brep.Faces[0];
                // Only Faces[0] is used; other faces of the Brep receive no objects.
                var surface = face.UnderlyingSurface();
                // Random values in [0,1) are mapped onto these domains.
                var uDomain = surface.Domain(0);
                var vDomain = surface.Domain(1);

                // 生成随机散布
                int generatedCount = 0;
                // Example: count 10 allows at most 1000 attempts, so sampling ends even if few
                // points fall on the trimmed face.
                int maxAttempts = count * 100; // 防止死循环
                int attempts = 0;

                // The loop ends when enough objects are placed or the attempts are used up,
                // whichever comes first.
                while (generatedCount < count && attempts < maxAttempts)
                {
                    // Every iteration costs an attempt, including rejected ones.
                    attempts++;

                    // 从对象列表中随机选择
                    GeometryBase currentGeom = geometries[rand.Next(geometries.Count)].Duplicate();
                    // A null duplicate is skipped but still used up an attempt.
                    if (currentGeom == null)
                        continue;

                    // 获取当前对象的AABB用于后续计算
                    BoundingBox bbox = currentGeom.GetBoundingBox(Plane.WorldXY);
                    // Objects without a valid bounding box cannot be aligned and are skipped.
                    if (bbox.IsValid == false)
                        continue;

                    // 随机UV参数
                    double u = rand.NextDouble();
                    // Two more draws per attempt; an early rejection above consumes fewer draws,
                    // which changes later values for the same seed.
                    double v = rand.NextDouble();

                    // 映射到实际参数范围
                    double uParam = uDomain.ParameterAt(u);
                    // ParameterAt maps the [0,1) draws onto the domain, e.g. domain [0,4] at 0.5
                    // gives 2.
                    double vParam = vDomain.ParameterAt(v);

                    // 检查点是否在面的有效区域内（排除被修剪掉的区域）
                    PointFaceRelation relation = face.IsPointOnFace(uParam, vParam);
                    // UVs are drawn over the whole untrimmed domain and rejected if outside the
                    // trimmed face, so heavily trimmed faces use more attempts per placement.
                    if (relation != PointFaceRelation.Interior && relation != PointFaceRelation.Boundary)
                        continue;

                    // 获取随机点
                    Point3d randomPoint = surface.PointAt(uParam, vParam);

                    // 获取该点的法向量
                    Vector3d normal = surface.NormalAt(uParam, vParam);
                    // The normal is flipped to have non-negative Z, so the tilt from world Z is at
                    // most 90°.
                    if (normal.Z < 0)
                        normal = -normal; // 确保朝向在Z正向

                    // 计算对象的边界框下方中心点
                    Point3d bottomCenter = new Point3d(bbox.Center.X, bbox.Center.Y, bbox.Min.Z);

                    // 计算从对象中心到随机点的位移
                    Transform t = Transform.Translation(randomPoint - bottomCenter);

                    // 如果不保持原始方向，则调整方向到表面法向量
                    if (!keepOrientation)
                    {
                        // The object's own Z axis is tilted onto the surface normal.
                        Vector3d up = Vector3d.ZAxis;
                        // Example: a normal tilted 30° from Z gives a 30° rotation about Z ×
                        // normal, pivoting on the placement point.
                        double angle = Vector3d.VectorAngle(up, normal);

                        // Tilts up to about 0.06° are treated as upright and leave the object
                        // unrotated.
                        if (Math.Abs(angle) > 0.001)
                        {
                            Vector3d axis = Vector3d.CrossProduct(up, normal);
                            // The cross product is nearly zero when the normal is close to Z, and
                            // then no axis is available.
                            if (axis.IsValid && axis.Length > 0.001)
                            {
                                axis.Unitize();
                                Transform rotation = Transform.Rotation(angle, axis, randomPoint);
                                // rotation * t applies the translation first, then rotates about
                                // randomPoint, so the object's bottom center stays on the surface
                                // point.
                                t = rotation * t;
                            }
                            else if (angle > Math.PI / 2)
                            {
                                // 向量反向的情况
                                Transform rotation = Transform.Rotation(Math.PI, Vector3d.XAxis, randomPoint);
                                t = rotation * t;
                            }
                        }
                    }

                    // 应用变换
                    currentGeom.Transform(t);
                    // Each placed object is a separate duplicate, so the same source can appear
                    // many times.
                    scatteredObjects.Add(currentGeom);
                    generatedCount++;
                }

                result.ScatteredObjects = scatteredObjects;
                result.GeneratedCount = generatedCount;
                result.Success = true;

                // A shortfall is still reported as success, with a message naming how many were
                // placed.
                if (generatedCount < count)
                {
                    result.Message = $"Only placed {generatedCount} of {count} requested objects (surface area may be too small)";
                }
                else
                {
                    result.Message = $"Successfully scattered {generatedCount} objects";
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Scattering failed: " + ex.Message;
            }

            return result;
        }
        #endregion


        #region S-19 曲面转置 - 转置

        /// <summary>
        /// 曲面转置结果
        /// </summary>
        public class SurfaceTransposeResult
        {
            /// <summary>
            /// The transposed surface wrapped as a Brep.
            /// </summary>
            public Brep TransposedBrep { get; set; }
            public Interval OriginalUDomain { get; set; }
            public Interval OriginalVDomain { get; set; }
            public Interval NewUDomain { get; set; }
            public Interval NewVDomain { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 转置曲面的UV参数
        /// </summary>
        /// <param name="surface">输入曲面</param>
        /// <returns>转置结果</returns>
        public static SurfaceTransposeResult TransposeSurface(Surface surface)
        {
            // Success stays false until the transposed surface has been checked and wrapped.
            var result = new SurfaceTransposeResult();

            if (surface == null || !surface.IsValid)
            {
                result.Success = false;
                result.Message = "请提供有效的曲面";
                return result;
            }

            try
            {
                // 记录原始UV域
                result.OriginalUDomain = surface.Domain(0);
                // Domains are recorded before transposing so the message can show both sides.
                result.OriginalVDomain = surface.Domain(1);

                // 转置曲面UV
                Surface transposed = surface.Transpose();

                // A null or invalid transpose is reported as failure.
                if (transposed == null || !transposed.IsValid)
                {
                    result.Success = false;
                    result.Message = "曲面转置失败";
                    return result;
                }

                // 记录新的UV域
                result.NewUDomain = transposed.Domain(0);
                // After transposing, the new U domain is expected to equal the old V domain and
                // vice versa, and the message shows both.
                result.NewVDomain = transposed.Domain(1);

                // 转换为Brep
                result.TransposedBrep = transposed.ToBrep();
                // Success is set only after the Brep wrap has run without throwing.
                result.Success = true;
                result.Message = $"UV已转置: U[{result.OriginalUDomain.T0:F4},{result.OriginalUDomain.T1:F4}]→[{result.NewUDomain.T0:F4},{result.NewUDomain.T1:F4}], " +
                                $"V[{result.OriginalVDomain.T0:F4},{result.OriginalVDomain.T1:F4}]→[{result.NewVDomain.T0:F4},{result.NewVDomain.T1:F4}]";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "曲面转置失败: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region S-14 创建UV域矩形 - 正交投影

        /// <summary>
        /// UV域矩形结果
        /// </summary>
        public class SurfaceUVRectangleResult
        {
            /// <summary>
            /// A rectangle on world XY with one corner at the origin; it does not lie on the
            /// surface.
            /// </summary>
            public Rectangle3d UVRectangle { get; set; }
            public Interval UDomain { get; set; }
            public Interval VDomain { get; set; }
            /// <summary>
            /// Chord distance between two domain corners, not arc length along the surface.
            /// </summary>
            public double ULength { get; set; }
            public double VLength { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 创建曲面UV域的矩形表示
        /// </summary>
        /// <param name="surface">输入曲面</param>
        /// <returns>UV矩形结果</returns>
        public static SurfaceUVRectangleResult CreateSurfaceUVRectangle(Surface surface)
        {
            // Success stays false unless both sizes are obtained.
            var result = new SurfaceUVRectangleResult();

            if (surface == null || !surface.IsValid)
            {
                result.Success = false;
                result.Message = "请提供有效的曲面";
                return result;
            }

            try
            {
                // 获取曲面的UV定义域
                Interval uDomain = surface.Domain(0);
                // Both domains are also returned unchanged in the result.
                Interval vDomain = surface.Domain(1);

                result.UDomain = uDomain;
                result.VDomain = vDomain;

                // 在四个角点提取坐标来计算UV矩形
                Point3d p00 = surface.PointAt(uDomain.T0, vDomain.T0);
                // Only p00, p10 and p01 feed the sizes; p11 is evaluated but not used.
                Point3d p10 = surface.PointAt(uDomain.T1, vDomain.T0);
                Point3d p01 = surface.PointAt(uDomain.T0, vDomain.T1);
                Point3d p11 = surface.PointAt(uDomain.T1, vDomain.T1);

                // 计算UV矩形的长宽（基于实际坐标距离）
                double uLength = p00.DistanceTo(p10);
                // ULength spans the v = T0 side and VLength the u = T0 side.
                double vLength = p00.DistanceTo(p01);

                // 如果距离计算不合理，使用边界框的尺寸
                if (uLength < 1e-6 || vLength < 1e-6)
                {
                    // The bounding box is used only when a side collapses below 1e-6, such as when
                    // two corners meet at a pole.
                    BoundingBox bbox = surface.GetBoundingBox(true);
                    if (!bbox.IsValid)
                    {
                        result.Success = false;
                        result.Message = "无法获取曲面的有效边界框";
                        return result;
                    }

                    // Example: a diagonal of (10, 0, 5) gives uLength 10 and vLength 0, so vLength
                    // is set to 10 and the rectangle is 10 × 10.
                    Vector3d diagonal = bbox.Diagonal;
                    uLength = diagonal.X;
                    vLength = diagonal.Y;

                    // 如果某一维为0，用对角线来填充
                    if (uLength < 1e-6 && vLength < 1e-6)
                    {
                        // When both X and Y are near zero the full diagonal length, including Z,
                        // is used for both sides.
                        uLength = diagonal.Length;
                        vLength = uLength;
                    }
                    else if (uLength < 1e-6)
                    {
                        // A single collapsed side copies the other, giving a square.
                        uLength = vLength;
                    }
                    else if (vLength < 1e-6)
                    {
                        vLength = uLength;
                    }
                }

                result.ULength = uLength;
                result.VLength = vLength;

                // 创建UV矩形（平面上的2D矩形）
                Plane plane = Plane.WorldXY;
                // Rectangle3d uses the plane's X and Y axes for width and height, so U runs along
                // world X and V along world Y.
                result.UVRectangle = new Rectangle3d(plane, uLength, vLength);

                result.Success = true;
                result.Message = $"UV矩形: U长度={uLength:F4}, V长度={vLength:F4}";
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "创建UV矩形失败: " + ex.Message;
            }

            return result;
        }

        #endregion

        #region S-02 曲面抽壳 - 收缩修剪

        /// <summary>
        /// 曲面收缩结果
        /// </summary>
        public class SurfaceShrinkTrimmedResult
        {
            /// <summary>
            /// A shrunk duplicate; the input Brep is not modified.
            /// </summary>
            public Brep ShrunkenBrep { get; set; }
            public int FaceCount { get; set; }
            /// <summary>
            /// Number of faces that were trimmed before shrinking.
            /// </summary>
            public int TrimmedCount { get; set; }
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 收缩修剪曲面：将已修剪的面收缩至其边界
        /// </summary>
        /// <param name="brep">输入Brep</param>
        /// <returns>收缩结果</returns>
        public static SurfaceShrinkTrimmedResult ShrinkTrimmedSurface(Brep brep)
        {
            // Messages here are English.
            var result = new SurfaceShrinkTrimmedResult();

            if (brep == null || !brep.IsValid)
            {
                result.Success = false;
                result.Message = "Invalid Brep input";
                return result;
            }

            try
            {
                // 复制输入Brep以避免修改原始输入
                Brep shrunkenBrep = brep.DuplicateBrep();
                
                // DuplicateBrep returning null is reported before any shrinking.
                if (shrunkenBrep == null)
                {
                    result.Success = false;
                    result.Message = "Failed to duplicate Brep";
                    return result;
                }

                // 统计被修剪的面数量
                int total = shrunkenBrep.Faces.Count;
                // Trimmed faces are counted on the copy before ShrinkFaces runs, so the count
                // reflects the input's trim state.
                int trimmedCount = 0;
                for (int i = 0; i < total; i++)
                {
                    // IsSurface false marks a trimmed face, the same test used in
                    // CheckSurfaceIsTrimmed.
                    if (shrunkenBrep.Faces[i] != null && !shrunkenBrep.Faces[i].IsSurface)
                        trimmedCount++;
                }

                // 执行曲面收缩操作
                shrunkenBrep.Faces.ShrinkFaces();

                // ShrinkFaces changes the copy in place and its return value is not inspected.
                result.ShrunkenBrep = shrunkenBrep;
                result.FaceCount = total;
                result.TrimmedCount = trimmedCount;
                result.Success = true;

                // The message counts faces that were trimmed beforehand, not faces the shrink
                // actually changed.
                if (trimmedCount > 0)
                {
                    result.Message = $"Shrunk {trimmedCount} trimmed face(s) to boundaries (total {total} face(s))";
                }
                else
                {
                    result.Message = $"No faces needed shrinking ({total} face(s), all untrimmed)";
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = "Shrink operation failed: " + ex.Message;
            }

            return result;
        }

        #endregion
    }
}
