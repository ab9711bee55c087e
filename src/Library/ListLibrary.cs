/*
 * Reshapes Grasshopper data trees of IGH_Goo with a set of static helpers. They can pad branches
 * to a common length, replace empty or wholly invalid branches with a preset, look up one branch
 * or item, drop a branch by position, trim the first or last item of each branch, or trim the
 * first or last branch of the tree. The tree methods walk Paths[i] and Branches[i] together by
 * position and append into a new GH_Structure instead of editing the input. AlignListLength,
 * SelectData and TrimListEnds keep each branch's original path, while RemoveBranch and
 * TrimTreeBranches renumber the remaining branches as {0}, {1}, and so on. Some early exits return
 * the caller's own tree instance, and IsDataValid supplies SelectData's per-item test.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace FentaRix.Library
{
    /// <summary>
    /// 列表基础方法库（GH1组件使用）
    /// 适配Grasshopper 1.0.0070+ / Rhino 7+
    /// 角色分工：
    /// - 方法库只做「格式转换+逻辑验证+基础条件判断」，无业务逻辑、无重复转换、无错误拼接
    /// - 实用组件只做「用户输入透传+库方法调用+结果输出」，无重复格式转换、无自定义逻辑验证
    /// </summary>
    public static class ListLibrary
    {
        #region 对齐列表长度（GH1-3 组件）

        /// <summary>
        /// 对齐列表长度结果
        /// </summary>
        public class AlignLengthResult
        {
            /// <summary>
            /// Starts as an empty tree, so the early returns still hand back a usable result.
            /// </summary>
            public GH_Structure<IGH_Goo> AlignedTree { get; set; } = new GH_Structure<IGH_Goo>();
            /// <summary>
            /// Length of the longest branch. It is 0 for a null tree, a tree with no paths, or a
            /// tree whose branches are all empty.
            /// </summary>
            public int MaxLength { get; set; }
        }

        /// <summary>
        /// 对齐列表长度
        /// 角色职责：按分支独立对齐数据树长度，循环重复项（可选）或填充预设值（可选）
        /// 用户输入：inputTree（数据树）、paddingValue（预设值，可选）、loopLast（是否重复最后一项）
        /// 方法库职责：数据树格式转换，逻辑验证（空树，循环/填充逻辑），输出对齐后的数据树和最大长度
        /// </summary>
        public static AlignLengthResult AlignListLength(GH_Structure<IGH_Goo> inputTree, IGH_Goo paddingValue = null, bool loopLast = false)
        {
            AlignLengthResult result = new AlignLengthResult();

            // 处理空树情况
            if (inputTree == null || inputTree.PathCount == 0)
            {
                result.MaxLength = 0;
                return result;
            }

            int pathCount = inputTree.PathCount;

            // 计算所有分支的最大长度
            int maxLength = 0;
            // This first pass finds the target length; for example, branches {0}:[a,b,c] and
            // {1}:[x] give 3.
            for (int i = 0; i < pathCount; i++)
            {
                var branch = inputTree.Branches[i];
                if (branch != null && branch.Count > maxLength)
                {
                    maxLength = branch.Count;
                }
            }

            result.MaxLength = maxLength;

            // 如果所有分支都为空，直接返回
            if (maxLength == 0)
            {
                // When every branch is empty nothing is padded, so AlignedTree stays empty and
                // none of the input paths are carried over.
                return result;
            }

            // 按分支独立对齐长度
            for (int i = 0; i < pathCount; i++)
            {
                // Paths and Branches are parallel lists, so the same index gives a branch and its
                // path.
                GH_Path path = inputTree.Paths[i];
                var branch = inputTree.Branches[i];

                // An empty branch has no last item to repeat, so it is filled with paddingValue
                // even when loopLast is set. Without a padding value it is left out of the result,
                // path included.
                if (branch == null || branch.Count == 0)
                {
                    // 空分支仅在有预设值时填充预设值
                    if (paddingValue != null)
                    {
                        for (int j = 0; j < maxLength; j++)
                        {
                            result.AlignedTree.Append(paddingValue, path);
                        }
                    }
                    continue;
                }

                int branchLength = branch.Count;
                var alignedList = new List<IGH_Goo>(maxLength);

                // 添加原始数据
                for (int j = 0; j < branchLength; j++)
                {
                    alignedList.Add(branch[j]);
                }

                // 计算需要填充的数量
                int fillCount = maxLength - branchLength;

                if (fillCount > 0)
                {
                    // loopLast takes precedence over paddingValue. Padded to length 3, [x] becomes
                    // [x,x,x] with loopLast and [x,p,p] otherwise.
                    if (loopLast)
                    {
                        // 循环最后一项
                        var lastItem = branch[branchLength - 1];
                        for (int j = 0; j < fillCount; j++)
                        {
                            alignedList.Add(lastItem);
                        }
                    }
                    else
                    {
                        // 使用预设值填充
                        for (int j = 0; j < fillCount; j++)
                        {
                            // When paddingValue is null, the entries added here are null.
                            alignedList.Add(paddingValue);
                        }
                    }
                }

                // Each branch goes back under its original path, so the output keeps the input's
                // structure.
                result.AlignedTree.AppendRange(alignedList, path);
            }

            return result;
        }
        #endregion

        #region 选择数据（GH1-4 组件）

        /// <summary>
        /// 选择数据
        /// 角色职责：选择数据树中每个分支的所有数据，按分支处理，处理null和无效值
        /// 用户输入：inputTree（数据树）、presetValue（预设值，可选）
        /// 方法库职责：数据树格式转换，逻辑验证（空树，无有效数据分支），输出选择后的数据树
        /// </summary>
        public static GH_Structure<IGH_Goo> SelectData(GH_Structure<IGH_Goo> inputTree, IGH_Goo presetValue)
        {
            GH_Structure<IGH_Goo> resultTree = new GH_Structure<IGH_Goo>();

            // 处理空树情况
            if (inputTree == null || inputTree.IsEmpty)
            {
                // A null or empty tree still yields one branch {0} holding presetValue, which may
                // itself be null.
                resultTree.Append(presetValue, new GH_Path(0));
                return resultTree;
            }

            int pathCount = inputTree.PathCount;

            for (int i = 0; i < pathCount; i++)
            {
                GH_Path path = inputTree.Paths[i];
                var branch = inputTree.Branches[i];

                // An empty branch keeps its path but receives a single presetValue item.
                if (branch == null || branch.Count == 0)
                {
                    // 空分支替换为预设值
                    resultTree.Append(presetValue, path);
                    continue;
                }

                int branchLength = branch.Count;
                int invalidCount = 0;

                // 统计无效值数量
                for (int j = 0; j < branchLength; j++)
                {
                    // The test is all-or-nothing: a branch is replaced only if every item is
                    // invalid. So [null, "", 3] is kept as it is, null and empty string included.
                    if (!IsDataValid(branch[j]))
                    {
                        invalidCount++;
                    }
                }

                // 如果分支全部是无效数据，用预设值替换
                if (invalidCount == branchLength)
                {
                    // A branch in which every item fails IsDataValid collapses to one presetValue
                    // item, not one per original item.
                    resultTree.Append(presetValue, path);
                    continue;
                }

                // 添加原始数据
                resultTree.AppendRange(branch, path);
            }

            return resultTree;
        }

        /// <summary>
        /// 判断数据是否有效
        /// 角色判断：处理null和无效值的判断逻辑
        /// </summary>
        public static bool IsDataValid(IGH_Goo item)
        {
            // 基础null检查
            if (item == null)
                return false;

            // 字符串类型判断（优先处理断头线的"Null Line"）
            if (item is GH_String strItem)
            {
                // Null, empty and whitespace-only strings are invalid.
                return !string.IsNullOrEmpty(strItem.Value?.Trim());
            }
            // 数值类型判断（处理整数、浮点数，排除NaN和无穷）
            else if (item is GH_Number numItem)
            {
                // NaN and positive or negative infinity are invalid, while every other double, 0
                // included, passes.
                return !double.IsNaN(numItem.Value) && !double.IsInfinity(numItem.Value);
            }
            // 整数类型判断
            else if (item is GH_Integer)
            {
                // Integers and booleans are valid for any value, 0 and false included.
                return true; // GH_Integer类型默认有效
            }
            // 布尔类型判断
            else if (item is GH_Boolean)
            {
                return true; // 布尔类型默认有效（无论true/false）
            }
            // 点类型判断
            else if (item is GH_Point ptItem)
            {
                // Points and vectors rely on their own IsValid, which rejects unset values such as
                // Point3d.Unset.
                return ptItem.Value.IsValid;
            }
            // 向量类型判断
            else if (item is GH_Vector vecItem)
            {
                return vecItem.Value.IsValid;
            }
            // 曲线类型判断
            else if (item is GH_Curve curveItem)
            {
                // A wrapper with no geometry is invalid, as is geometry whose IsValid is false.
                return curveItem.Value != null && curveItem.Value.IsValid;
            }
            // 曲面类型判断
            else if (item is GH_Surface surItem)
            {
                return surItem.Value != null && surItem.Value.IsValid;
            }
            // Brep类型判断
            else if (item is GH_Brep brepItem)
            {
                // A Brep also needs at least one face and a mesh at least one vertex, so geometry
                // that is empty but reports valid is treated as invalid.
                return brepItem.Value != null && brepItem.Value.IsValid && brepItem.Value.Faces.Count > 0;
            }
            // Mesh类型判断
            else if (item is GH_Mesh meshItem)
            {
                return meshItem.Value != null && meshItem.Value.IsValid && meshItem.Value.Vertices.Count > 0;
            }
            // 其他类型的简单判断（基础null排除）
            else
            {
                // Other types fall back to their text form. The substring tests are
                // case-sensitive, so "Null" and "<null>" are separate checks, and text such as
                // "Null Line" makes the item invalid.
                string itemStr = item.ToString();
                if (itemStr.Contains("Null") || itemStr.Contains("<null>") || itemStr.Contains("无效") 
                    || itemStr.Contains("empty"))
                {
                    return false;
                }
                return !string.IsNullOrEmpty(itemStr?.Trim());
            }
        }
        #endregion

        #region 生成Null（GH1-8 组件）

        /// <summary>
        /// 生成本原生的Null指
        /// 角色职责：生成系统原生的Null，对齐本原生Null
        /// 用户输入：无
        /// 方法库职责：返回本原生的Null
        /// </summary>
        public static object GenerateNull()
        {
            // Returns a plain null reference with no goo wrapper around it.
            return null;
        }
        #endregion

        #region 列表快速浏览（GH1-9 组件）

        /// <summary>
        /// 列表快速浏览结果
        /// </summary>
        public class QuickViewResult
        {
            public List<IGH_Goo> Data { get; set; } = new List<IGH_Goo>();
            public string Path { get; set; } = "";
            /// <summary>
            /// Success separates an empty branch (true, with empty Data) from a lookup error
            /// (false, with ErrorMessage set).
            /// </summary>
            public bool Success { get; set; }
            public string ErrorMessage { get; set; } = "";
        }

        /// <summary>
        /// 列表快速浏览
        /// 角色职责：快速查看列表树的结构和数据，查看指定分支或指定分支和项
        /// 用户输入：tree（数据树）、branchIndex（分支索引）、itemIndex（项索引，可选）
        /// 方法库职责：数据树格式转换，逻辑验证（空树，分支索引，项索引），输出指定分支或指定分支和项的数据
        /// </summary>
        public static QuickViewResult QuickViewData(GH_Structure<IGH_Goo> tree, int branchIndex, int? itemIndex = null)
        {
            QuickViewResult result = new QuickViewResult();

            // 验证树不为空
            if (tree == null || tree.PathCount == 0)
            {
                result.Success = false;
                result.ErrorMessage = "数据树为空";
                return result;
            }

            int pathCount = tree.PathCount;

            // 验证分支索引
            if (branchIndex < 0 || branchIndex >= pathCount)
            {
                // branchIndex is a position in the path list, not a path value: for paths {0;2}
                // and {0;5}, index 1 selects {0;5}.
                result.Success = false;
                result.ErrorMessage = $"分支索引 {branchIndex} 超出范围 (0-{pathCount - 1})";
                return result;
            }

            GH_Path path = tree.Paths[branchIndex];
            var branch = tree.Branches[branchIndex];

            if (branch == null || branch.Count == 0)
            {
                // An empty branch counts as a valid lookup. Success is true, Data stays empty, and
                // itemIndex is not checked.
                result.Success = true;
                result.Path = path.ToString();
                return result;
            }

            int branchCount = branch.Count;

            // 如果指定了项索引
            if (itemIndex.HasValue)
            {
                int idx = itemIndex.Value;

                if (idx < 0 || idx >= branchCount)
                {
                    result.Success = false;
                    result.ErrorMessage = $"项索引 {idx} 超出范围 (0-{branchCount - 1})";
                    return result;
                }

                // 只返回指定的项
                result.Data.Add(branch[idx]);
            }
            else
            {
                // 返回分支的所有项
                result.Data = new List<IGH_Goo>(branch);
            }

            // Path text uses GH_Path's own formatting, for example "{0;5}".
            result.Path = path.ToString();
            result.Success = true;

            return result;
        }
        #endregion

        #region 移除分支（GH1-10 组件）

        /// <summary>
        /// 移除分支结果
        /// </summary>
        public class RemoveBranchResult
        {
            public GH_Structure<IGH_Goo> ResultTree { get; set; } = new GH_Structure<IGH_Goo>();
            public string Message { get; set; } = "";
            public bool Success { get; set; }
        }

        /// <summary>
        /// 移除分支
        /// 角色职责：从Tree中删除指定路径（或索引）的分支
        /// 用户输入：inputTree（数据树）、removeIndex（索引，从0开始）
        /// 方法库职责：数据树格式转换，逻辑验证（空树，索引范围），删除指定分支并重新排列剩余分支路径
        /// </summary>
        public static RemoveBranchResult RemoveBranch(GH_Structure<IGH_Goo> inputTree, int removeIndex)
        {
            RemoveBranchResult result = new RemoveBranchResult();

            // 处理空树情况
            if (inputTree == null || inputTree.PathCount == 0)
            {
                // A null or pathless tree counts as success, and a null input is replaced by a new
                // empty tree.
                result.Success = true;
                result.ResultTree = inputTree ?? new GH_Structure<IGH_Goo>();
                return result;
            }

            int pathCount = inputTree.PathCount;

            // 处理负数索引
            if (removeIndex < 0)
            {
                // Negative indices count from the end: with 5 branches, -1 removes index 4 and -5
                // removes index 0. An index of -6 becomes -1 and fails the range check, and the
                // error message then shows the adjusted value.
                removeIndex = pathCount + removeIndex;
            }

            // 验证索引范围
            if (removeIndex < 0 || removeIndex >= pathCount)
            {
                result.Success = false;
                result.Message = $"索引 {removeIndex} 超出范围 [0, {pathCount - 1}]，未执行删除操作";
                result.ResultTree = inputTree; // 返回原始树
                return result;
            }

            // 删除指定分支，重新排列剩余分支
            int resultPathIndex = 0;

            // The remaining branches are renumbered {0}, {1} and so on by position, and their
            // original paths are discarded.
            for (int i = 0; i < pathCount; i++)
            {
                if (i != removeIndex)
                {
                    GH_Path path = new GH_Path(resultPathIndex);
                    var branch = inputTree.Branches[i];
                    // An empty branch is not appended but still uses up a number. Removing branch
                    // 0 from [a], [], [c] leaves only {1}:[c], with no {0} branch.
                    if (branch != null && branch.Count > 0)
                    {
                        result.ResultTree.AppendRange(branch, path);
                    }
                    resultPathIndex++;
                }
            }

            result.Success = true;
            return result;
        }
        #endregion

        #region 修剪列表两端（GH1-11 组件）

        /// <summary>
        /// 修剪列表两端结果
        /// </summary>
        public class TrimEndsResult
        {
            public GH_Structure<IGH_Goo> ResultTree { get; set; } = new GH_Structure<IGH_Goo>();
            public List<string> Warnings { get; set; } = new List<string>();
        }

        /// <summary>
        /// 修剪列表两端
        /// 角色职责：修剪数据树每个分支的头尾的1个数据（可同时删除），处理空分支
        /// 用户输入：inputTree（数据树）、trimStart（是否删除头1个）、trimEnd（是否删除尾1个）
        /// 方法库职责：数据树格式转换，逻辑验证（空树，参数，数据不足），输出修剪后的数据树
        /// </summary>
        public static TrimEndsResult TrimListEnds(GH_Structure<IGH_Goo> inputTree, bool trimStart, bool trimEnd)
        {
            TrimEndsResult result = new TrimEndsResult();

            // 空树处理
            if (inputTree == null || inputTree.PathCount == 0)
            {
                // Returns the caller's tree instance, or a new empty tree when the input is null.
                result.ResultTree = inputTree ?? new GH_Structure<IGH_Goo>();
                return result;
            }

            // 参数检查
            if (!trimStart && !trimEnd)
            {
                // With neither flag set, the input tree itself is returned, not a copy.
                result.ResultTree = inputTree;
                return result;
            }

            int pathCount = inputTree.PathCount;

            for (int i = 0; i < pathCount; i++)
            {
                GH_Path path = inputTree.Paths[i];
                var branch = inputTree.Branches[i];

                // Empty branches are dropped from the result instead of being kept empty.
                if (branch == null || branch.Count == 0)
                {
                    // 空分支跳过
                    continue;
                }

                int branchLength = branch.Count;
                // removeCount is 1 or 2 here, because at least one flag is set.
                int removeCount = (trimStart ? 1 : 0) + (trimEnd ? 1 : 0);
                
                // 检查数据量是否足够
                if (branchLength <= removeCount)
                {
                    // A branch that would end up empty is left out and a warning is recorded, for
                    // example two items with both flags set.
                    result.Warnings.Add($"分支 {path} 数据不足，删除后为空");
                    // 数据不足时跳过该分支
                    continue;
                }

                // 计算要保留的范围
                int startIndex = trimStart ? 1 : 0;
                // Keeps the half-open range [startIndex, endIndex); five items with both flags
                // keep indices 1 to 3.
                int endIndex = trimEnd ? branchLength - 1 : branchLength;

                // 添加处理后的分支
                var processedList = new List<IGH_Goo>(endIndex - startIndex);
                for (int j = startIndex; j < endIndex; j++)
                {
                    processedList.Add(branch[j]);
                }

                // Each trimmed branch keeps its original path.
                result.ResultTree.AppendRange(processedList, path);
            }

            return result;
        }
        #endregion

        #region 修剪树枝两端（GH1-12 组件）

        /// <summary>
        /// 修剪树枝两端结果
        /// </summary>
        public class TrimTreeResult
        {
            public GH_Structure<IGH_Goo> ResultTree { get; set; } = new GH_Structure<IGH_Goo>();
            public bool Success { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 修剪树枝两端
        /// 角色职责：修剪数据树的头/尾分支（可同时删除），删除后重新排列剩余分支路径
        /// 用户输入：inputTree（数据树）、trimFirst（是否删除头分支）、trimLast（是否删除尾分支）
        /// 方法库职责：数据树格式转换，逻辑验证（空树，参数，分支数不足），输出修剪后的数据树
        /// </summary>
        public static TrimTreeResult TrimTreeBranches(GH_Structure<IGH_Goo> inputTree, bool trimFirst, bool trimLast)
        {
            TrimTreeResult result = new TrimTreeResult();

            // 检查空树
            if (inputTree == null || inputTree.PathCount == 0)
            {
                // A null or pathless tree counts as success, and a null input is replaced by a new
                // empty tree.
                result.Success = true;
                result.ResultTree = inputTree ?? new GH_Structure<IGH_Goo>();
                return result;
            }

            int pathCount = inputTree.PathCount;

            // 参数检查
            if (!trimFirst && !trimLast)
            {
                result.Success = true;
                result.ResultTree = inputTree;
                return result;
            }

            // 检查分支数量是否足够（最少需要1个）
            int removeCount = (trimFirst ? 1 : 0) + (trimLast ? 1 : 0);
            // At least one branch must remain. With 2 branches and both flags set, or 1 branch and
            // either flag, the call fails and ResultTree stays the default empty tree.
            if (pathCount <= removeCount)
            {
                result.Success = false;
                result.Message = $"数据树分支数 {pathCount} 不足，删除后为空";
                return result;
            }

            int startIdx = trimFirst ? 1 : 0;
            // Keeps branch positions [startIdx, endIdx); 4 branches with both flags keep positions
            // 1 and 2, renumbered as {0} and {1}.
            int endIdx = trimLast ? pathCount - 1 : pathCount;
            int resultPathIndex = 0;

            for (int i = startIdx; i < endIdx; i++)
            {
                var branch = inputTree.Branches[i];
                GH_Path newPath = new GH_Path(resultPathIndex);

                // Empty branches are skipped but still advance the numbering, which leaves a gap
                // in the output paths.
                if (branch != null && branch.Count > 0)
                {
                    result.ResultTree.AppendRange(branch, newPath);
                }

                resultPathIndex++;
            }

            result.Success = true;
            return result;
        }
        #endregion
    }
}
