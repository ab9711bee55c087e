/*
 * Provides numeric helpers and parametric curve generators for RhinoCommon geometry. The numeric
 * helpers sort values into odd, even and non-integer lists, round them with away-from-zero
 * midpoints, and split them into truncated integer parts and non-negative fractional parts. Each
 * curve generator checks its inputs in order and returns at the first failure, leaving Success
 * false and setting ErrorMessage. Otherwise it samples points at evenly spaced parameter steps and
 * fits a curve through them, usually a degree-3 interpolated curve, then sets Success true. Thin
 * wrappers fix some arguments and delegate to the general methods. No mutable state is shared, so
 * calls need no particular order; GoldenAngle sets the phase step of the golden spiral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace FentaRix.Library
{
    /// <summary>
    /// 数学属性库 - 包含电池组件套件的数学相关底层功能
    /// </summary>
    public static class MathLibrary
    {
        #region 常量定义
        
        /// <summary>
        /// 黄金比例 (Golden Ratio) φ ≈ 1.618033988749895
        /// </summary>
        public static readonly double GoldenRatio = (1.0 + Math.Sqrt(5.0)) / 2.0;
        
        /// <summary>
        /// 黄金角度 ≈ 2.39996322972865 (π * (3 - sqrt(5)))
        /// </summary>
        public static readonly double GoldenAngle = Math.PI * (3 - Math.Sqrt(5));
        
        #endregion
        
        #region 数值处理工具
    
        /// <summary>
        /// 判断奇偶性，分割奇偶
        /// </summary>
        public static OddEvenResult ExtractOddEvenNumbers(List<double> numbers, double tolerance = 0.000001)
        {
            // The result is built first, so null or empty input still returns three empty lists
            // rather than null.
            var result = new OddEvenResult();
    
            // Null and empty inputs share this early return; callers never have to null-check the
            // lists.
            if (numbers == null || numbers.Count == 0)
                return result;
    
            // 预分配容量以优化性能
            int count = numbers.Count;
            // This is only a starting capacity; lists still grow past it. For example, 10 inputs
            // reserve 4 slots in each of the three lists.
            int estimatedCapacity = count / 3 + 1; // 假设约1/3可能是整数
            
            // All three lists get the same estimate, so together they reserve about the input
            // count.
            result.OddNumbers.Capacity = estimatedCapacity;
            result.EvenNumbers.Capacity = estimatedCapacity;
            result.NonIntegers.Capacity = estimatedCapacity;
    
            // 遍历所有数字进行奇偶分割
            for (int i = 0; i < count; i++)
            {
                // The original value, not the rounded one, is what gets stored in whichever list
                // is chosen.
                double number = numbers[i];
                // Nearness to an integer is judged against tolerance. For example, 3.0000004
                // rounds to 3, the gap 4e-7 is below 1e-6, so it counts as odd. A midpoint like
                // 2.5 leaves a gap of 0.5, so it lands in NonIntegers whatever the rounding mode.
                double rounded = Math.Round(number);
                
                // 如果近似为整数，则按奇偶分割
                if (Math.Abs(number - rounded) < tolerance)
                {
                    // The test is != 0 rather than == 1 because C# remainder keeps the dividend's
                    // sign. -3 % 2 is -1, so negative odd numbers are still caught here.
                    if ((long)rounded % 2 != 0)
                        result.OddNumbers.Add(number);
                    else
                        result.EvenNumbers.Add(number);
                }
                else
                {
                    // NaN and ±Infinity end up here. Rounding them returns the same value, the
                    // subtraction yields NaN, and no comparison with NaN is true.
                    result.NonIntegers.Add(number);
                }
            }
    
            // Each input appears in exactly one of the three lists, in its original relative
            // order.
            return result;
        }
    
        /// <summary>
        /// 按照给定的有效数位小数修约列表数据
        /// </summary>
        /// <param name="numbers">要修约的数字列表</param>
        /// <param name="digits">有效数位小数</param>
        /// <returns>修约后的数字列表</returns>
        public static List<double> RoundNumbers(List<double> numbers, int digits)
        {
            // Null or empty input yields a fresh empty list, never null.
            if (numbers == null || numbers.Count == 0)
                return new List<double>();
            
            // 确保有效数位在合理范围内（0-15位小数）
            digits = Math.Max(0, Math.Min(15, digits));
            
            // digits has already been clamped to 0–15, the range Math.Round accepts for decimal
            // places. For example, -2 becomes 0 and 20 becomes 15.
            int count = numbers.Count;
            // The output has the same length and order as the input, one rounded value per
            // element.
            var roundedResult = new List<double>(count);
            
            // 预处理优化：减少循环内部函数调用开销
            for (int i = 0; i < count; i++)
            {
                double number = numbers[i];
                
                // 边界情况处理：NaN和Infinity不需要修约
                if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    // Non-finite values are copied through as-is, so the output length still
                    // matches the input.
                    roundedResult.Add(number);
                    continue;
                }
                
                // 按照指定位数修约，使用MidpointRounding.AwayFromZero促进正确的商业舍入
                double rounded = Math.Round(number, digits, MidpointRounding.AwayFromZero);
                // AwayFromZero pushes exact midpoints outward. At 0 digits, 2.5 gives 3 and -2.5
                // gives -3, where the default to-even mode would give 2 and -2. At 2 digits, 0.125
                // (exact in binary) gives 0.13.
                roundedResult.Add(rounded);
            }
            
            // The output list is new; the input list is not modified.
            return roundedResult;
        }
        
        /// <summary>
        /// 按照参数中规定的有效位数对输入的数字进行修约
        /// </summary>
        /// <param name="number">要修约的数字</param>
        /// <param name="digits">有效数位小数</param>
        /// <returns>修约后的数字</returns>
        public static double RoundNumber(double number, int digits)
        {
            // 确保有效数位在合理范围内（0-15位小数）
            digits = Math.Max(0, Math.Min(15, digits));
            
            // 边界情况处理：NaN和Infinity不需要修约
            if (double.IsNaN(number) || double.IsInfinity(number))
            {
                // The clamp runs before this check, and the logic matches one iteration of
                // RoundNumbers, so both give identical results for the same value and digits.
                return number;
            }
            
            // 按照指定位数修约，使用MidpointRounding.AwayFromZero促进正确的商业舍入
            return Math.Round(number, digits, MidpointRounding.AwayFromZero);
        }
    
        /// <summary>
        /// 分割数字的整数部分与小数部分
        /// </summary>
        /// <param name="numbers">要分割的数字列表</param>
        /// <returns>整数部分与小数部分的结果</returns>
        public static SplitNumberResult SplitNumbers(List<double> numbers)
        {
            // The result starts with two empty lists, returned unchanged for null or empty input.
            var result = new SplitNumberResult();
    
            if (numbers == null || numbers.Count == 0)
                return result;
    
            // 预分配容量以优化性能
            int count = numbers.Count;
            // Exactly one integer part and one fractional part is added per input, so the capacity
            // is the input count.
            result.IntegerParts.Capacity = count;
            result.DecimalParts.Capacity = count;
    
            // 遍历所有数字进行分割
            for (int i = 0; i < count; i++)
            {
                // Truncation goes toward zero, so the sign lives only in the integer part. -3.7
                // gives -3 and about 0.7, and -0.5 gives 0 and 0.5, so the sign of values between
                // -1 and 0 is not kept in either part.
                double number = numbers[i];
                
                // 对数字进行绝对值处理，确保小数部分为正值
                int integerPart = (int)Math.Truncate(number);
                // Floating-point subtraction shows up here. 2.3 yields about 0.2999999999999998,
                // not exactly 0.3.
                double decimalPart = Math.Abs(number - integerPart);
                
                // IntegerParts and DecimalParts are parallel: index i in both lists comes from
                // input index i.
                result.IntegerParts.Add(integerPart);
                result.DecimalParts.Add(decimalPart);
            }
    
            return result;
        }
        
        /// <summary>
        /// 分割单个数字的整数部分与小数部分
        /// </summary>
        /// <param name="number">要分割的数字</param>
        /// <param name="integerPart">输出整数部分</param>
        /// <param name="decimalPart">输出小数部分</param>
        public static void SplitNumber(double number, out int integerPart, out double decimalPart)
        {
            // 对数字进行绝对值处理，确保小数部分为正值
            integerPart = (int)Math.Truncate(number);
            // This repeats one iteration of SplitNumbers, so single and list calls agree. The
            // fractional part is always non-negative.
            decimalPart = Math.Abs(number - integerPart);
        }
    
        #endregion
        
        #region 曲线生成算法 - Curve Generation Algorithms
        
        
        /// <summary>
        /// 创建阿基米德螺线 (r = a + bθ)
        /// </summary>
        /// <param name="startRadius">起始半径</param>
        /// <param name="growthRate">螺线增长率</param>
        /// <param name="startAngle">起始角度</param>
        /// <param name="endAngle">结束角度</param>
        /// <param name="samples">采样点数量</param>
        /// <param name="zGrowth">Z轴上升速率，默认为0表示2D螺线</param>
        /// <returns>阿基米德螺线结果对象</returns>
        public static ArchimedeanSpiralResult CreateArchimedeanSpiral(double startRadius, double growthRate,
                                                            double startAngle, double endAngle, int samples, 
                                                                      double zGrowth = 0.0)
        {
            // A fresh result has Success false and a null SpiralCurve until every check passes.
            var result = new ArchimedeanSpiralResult();
            
            // At least two steps are needed; with samples points counted as intervals, this gives
            // at least three points.
            if (samples < 2)
            {
                result.ErrorMessage = "采样点数必须大于或等于2";
                return result;
            }
            
            // The sweep must strictly increase; equal or reversed angles are rejected, not
            // swapped.
            if (endAngle <= startAngle)
            {
                result.ErrorMessage = "结束角度必须大于起始角度";
                return result;
            }
            
            // Only the start radius is checked; a negative growthRate is allowed and handled by
            // the clamp below.
            if (startRadius < 0)
            {
                result.ErrorMessage = "起始半径不能为负数";
                return result;
            }
            
            // 计算角度步长
            double angleStep = (endAngle - startAngle) / samples;
            
            // 生成采样点
            var points = new List<Point3d>(samples + 1);
            // The loop is inclusive, giving samples+1 points so the last one lands on endAngle.
            // For start 0, end 2π and samples 4, the step is π/2, giving angles 0, π/2, π, 3π/2,
            // 2π: five points.
            for (int i = 0; i <= samples; i++)
            {
                // The angle is absolute, not an offset from startAngle, and the radius and z below
                // use it directly.
                double angle = startAngle + i * angleStep;
                // Because the absolute angle is used, startAngle 2π with startRadius 1 and growth
                // 0.5 gives a first radius of 1+π ≈ 4.14, not 1. With a negative growth, the
                // radius bottoms out at 0, and later points sit on the axis.
                double radius = Math.Max(0, startRadius + growthRate * angle); // 确保半径非负
                
                // 计算螺线点的坐标
                double cosA = Math.Cos(angle);
                double sinA = Math.Sin(angle);
                
                double x = radius * cosA;
                double y = radius * sinA;
                // z is also taken from the absolute angle, so the first point sits at
                // zGrowth·startAngle, not at z = 0.
                double z = zGrowth * angle; // 空间阿基米德螺线：z = zGrowth * θ
                
                points.Add(new Point3d(x, y, z));
            }
            
            result.SamplePoints = points;
            // A single cubic interpolated curve is fitted through every sample point in order.
            result.SpiralCurve = Curve.CreateInterpolatedCurve(points, 3);
            result.Success = true;
            
            return result;
        }


        /// <summary>
        /// 创建2D阿基米德螺线（保持向后兼容）
        /// </summary>
        public static ArchimedeanSpiralResult CreateArchimedeanSpiral2D(double startRadius, double growthRate,
                                                              double startAngle, double endAngle, int samples)
        {
            // Passing zGrowth 0 keeps every point at z = 0.
            return CreateArchimedeanSpiral(startRadius, growthRate, startAngle, endAngle, samples, 0.0);
        }

        /// <summary>
        /// 创建螺旋线/圆柱螺线（Helix）
        /// </summary>
        /// <param name="basePoint">基点</param>
        /// <param name="direction">方向向量（会被单位化）</param>
        /// <param name="radius">半径（垂直于方向的截面圆半径）</param>
        /// <param name="initialPhase">初始相位（角度制，单位：度）</param>
        /// <param name="lead">导程（沿方向移动的距离，每完成一圈）</param>
        /// <param name="turns">圈数</param>
        /// <param name="samples">采样点数量（若为0则基于圈数自动估算）</param>
        /// <returns>螺旋线生成结果</returns>
        public static HelixResult CreateHelix(Point3d basePoint, Vector3d direction, double radius,
                                              double initialPhase, double lead, int turns, int samples = 0)
        {
            // Checks run in order: direction, radius, lead, turns. The first failure is the
            // message returned.
            var result = new HelixResult();

            // 参数校验（圈数>0，导程>0，半径>0）
            if (!direction.IsValid || direction.Length < 1e-6)
            {
                // The direction must be valid and have a length of at least 1e-6, or it cannot be
                // unitized into an axis.
                result.ErrorMessage = "方向向量无效";
                return result;
            }

            // The radius must be strictly positive; zero would collapse the helix onto its axis.
            if (radius <= 0)
            {
                result.ErrorMessage = "半径必须大于0";
                return result;
            }

            // The lead is the rise per full turn and must be positive.
            if (lead <= 0)
            {
                result.ErrorMessage = "导程必须大于0";
                return result;
            }

            // turns is an int, so only whole turns can be built.
            if (turns <= 0)
            {
                result.ErrorMessage = "圈数必须大于0";
                return result;
            }

            // 单位化方向向量
            var dir = direction;
            // Vector3d is a struct, so unitizing this copy leaves the caller's argument untouched.
            dir.Unitize();

            // 总高度和总角度
            double totalHeight = lead * turns;
            // The height and the sweep scale together. For lead 2 and turns 3, the helix rises 6
            // over 6π radians.
            double totalAngle = 2.0 * Math.PI * turns; // 多圈总弧度

            // 构造垂直于方向的正交平面（x轴与y轴）
            var basePlane = new Plane(basePoint, dir);
            // The plane chooses its X and Y axes perpendicular to dir itself; phase 0 is measured
            // from this XAxis.
            var xAxis = basePlane.XAxis;
            var yAxis = basePlane.YAxis;

            // 初始相位（度转弧度）
            double phaseRad = initialPhase * Math.PI / 180.0;

            // 采样点数量（根据圈数自动估算；最低100）
            int n = samples > 0 ? samples : Math.Max(100, turns * 20);

            // When samples is 0 or negative, n is max(100, turns·20). For example, 3 turns give
            // 100 points' worth of steps and 10 turns give 200; the list holds n+1 points.
            var points = new List<Point3d>(n + 1);

            for (int i = 0; i <= n; i++)
            {
                // t runs from 0 to 1 inclusive, so the first and last points are exact.
                double t = (double)i / n; // 标准化参数 [0, 1]
                // The phase rotates where the helix starts but does not change the total sweep.
                double theta = phaseRad + t * totalAngle; // 当前角度
                // The height is linear in t, so each 2π of rotation adds exactly one lead along
                // dir.
                double z = t * totalHeight; // 沿方向的高度

                double cos = Math.Cos(theta);
                double sin = Math.Sin(theta);

                // 截面圆在平面内的投影（垂直于方向）
                double offsetX = radius * cos;
                double offsetY = radius * sin;

                // 构造3D点：基点 + x轴偏移 + y轴偏移 + 方向高度
                var p = basePoint + offsetX * xAxis + offsetY * yAxis + z * dir;
                // Each point is the base point plus a circle offset in the plane plus the height
                // along the unit direction.
                points.Add(p);
            }

            result.SamplePoints = points;
            // The sample points and the fitted curve come from the same list, so they agree point
            // for point.
            result.HelixCurve = Curve.CreateInterpolatedCurve(points, 3);
            result.Success = true;

            return result;
        }

        /// <summary>
        /// 创建沿Z轴的标准螺旋线（简化接口）
        /// </summary>
        public static HelixResult CreateHelixAlongZ(Point3d basePoint, double radius, double lead, int turns)
        {
            // This uses the world Z axis, phase 0 and the automatic sample count.
            return CreateHelix(basePoint, Vector3d.ZAxis, radius, 0.0, lead, turns, 0);
        }
        
        /// <summary>
        /// 创建对数螺线 (r = a * e^(bθ))
        /// </summary>
        /// <param name="growthRate">螺线增长系数</param>
        /// <param name="startRadius">起始半径/缩放系数</param>
        /// <param name="startAngle">起始角度（弧度制）</param>
        /// <param name="endAngle">结束角度（弧度制）</param>
        /// <param name="samples">采样点数量</param>
        /// <param name="zGrowth">Z轴上升速率，默认为0表示2D螺线</param>
        /// <returns>对数螺线结果对象</returns>
        public static LogarithmicSpiralResult CreateLogarithmicSpiral(double growthRate, double startRadius,
                                                            double startAngle, double endAngle, int samples,
                                                                      double zGrowth = 0.0)
        {
            // A fresh result has Success false until the three checks pass.
            var result = new LogarithmicSpiralResult();
            
            if (samples < 2)
            {
                result.ErrorMessage = "采样点数必须大于或等于2";
                return result;
            }
            
            if (endAngle <= startAngle)
            {
                result.ErrorMessage = "结束角度必须大于起始角度";
                return result;
            }
            
            // Unlike the Archimedean version, zero is rejected too, since the radius is a
            // multiplier on the exponential.
            if (startRadius <= 0)
            {
                result.ErrorMessage = "起始半径必须大于0";
                return result;
            }
            
            // 计算角度步长
            double angleStep = (endAngle - startAngle) / samples;
            
            // 生成采样点
            var points = new List<Point3d>(samples + 1);
            for (int i = 0; i <= samples; i++)
            {
                double angle = startAngle + i * angleStep;
                // The absolute angle again: startRadius is reached only when the angle is 0. For
                // growth 0.2 at angle 2π, the radius is startRadius·e^1.2566 ≈ 3.51·startRadius. A
                // negative growthRate shrinks the spiral inward.
                double radius = startRadius * Math.Exp(growthRate * angle); // 对数增长
                
                // 计算螺线点的坐标
                double x = radius * Math.Cos(angle);
                double y = radius * Math.Sin(angle);
                // z rises linearly with the absolute angle, as in the Archimedean spiral.
                double z = zGrowth * angle; // 空间对数螺线：z = zGrowth * θ
                
                points.Add(new Point3d(x, y, z));
            }
            
            result.SamplePoints = points;
            // A cubic interpolated curve is fitted through all samples+1 points.
            result.SpiralCurve = Curve.CreateInterpolatedCurve(points, 3);
            result.Success = true;
            
            return result;
        }
         /// <summary>
         /// 创建2D对数螺线（保持向后兼容）
         /// </summary>
         public static LogarithmicSpiralResult CreateLogarithmicSpiral2D(double growthRate, double startRadius,
                                                               double startAngle, double endAngle, int samples)
         {
             // Forces zGrowth to 0, giving a planar spiral in the XY plane.
             return CreateLogarithmicSpiral(growthRate, startRadius, startAngle, endAngle, samples, 0.0);
         }
        
        #region 黄金螺线 - Golden Spiral
        
        /// <summary>
        /// 生成斐波那契数列
        /// </summary>
        /// <param name="firstTerm">第一项</param>
        /// <param name="secondTerm">第二项</param>
        /// <param name="count">生成数量</param>
        /// <returns>斐波那契数列</returns>
        public static List<double> GenerateFibonacciSequence(double firstTerm, double secondTerm, int count)
        {
            // Each new term reads the two previous entries of this same list, so it must be filled
            // in index order.
            var sequence = new List<double>();
            
            // A count of zero or below yields an empty list.
            if (count < 1)
                return sequence;
            
            sequence.Add(firstTerm);
            
            // A count of 1 returns just the first term; the second is never added.
            if (count == 1)
                return sequence;
            
            sequence.Add(secondTerm);
            
            // Any seed values are allowed. (0,1,6) gives 0,1,1,2,3,5 and (2,3,4) gives 2,3,5,8.
            for (int i = 2; i < count; i++)
            {
                double nextTerm = sequence[i - 1] + sequence[i - 2];
                sequence.Add(nextTerm);
            }
            
            // The list always holds exactly max(count,0) terms.
            return sequence;
        }
        
        /// <summary>
        /// 创建黄金螺线（Golden Spiral）- 基于斐波那契数列的连续弧段
        /// </summary>
        /// <param name="firstTerm">第一项fib1</param>
        /// <param name="secondTerm">第二项fib2</param>
        /// <param name="terms">项数</param>
        /// <param name="startPhase">起始相位</param>
        /// <returns>黄金螺线结果对象</returns>
        public static GoldenSpiralResult CreateGoldenSpiral(double firstTerm, double secondTerm, int terms, 
                                                          double startPhase = 0.0)
        {
            // The sequence and the curve stay empty or null when the term check fails.
            var result = new GoldenSpiralResult();
            
            // At least two terms are needed to form one arc between consecutive terms.
            if (terms < 2)
            {
                result.ErrorMessage = "项数必须至少为2";
                return result;
            }
            
            // 生成斐波那契序列用于半径计算
            result.FibonacciSequence = GenerateFibonacciSequence(firstTerm, secondTerm, terms);
            
            // 使用PolyCurve创建连续弧段
            var goldenSpiral = new PolyCurve();
            // Collects one start point per built arc plus the final end point.
            var allPoints = new List<Point3d>();
            
            // 当前角度位置
            double currentPhase = startPhase;
            
            // 创建连续弧段
            for (int i = 0; i < terms - 1; i++)
            {
                // 当前弧段的fib1和fib2
                double currentFib1 = result.FibonacciSequence[i];
                // Arc i runs from radius fib[i] at currentPhase to radius fib[i+1] one GoldenAngle
                // (about 137.5°) later. Its end point is the next arc's start, so the arcs meet
                // end to start.
                double currentFib2 = result.FibonacciSequence[i + 1];
                
                // 下一弧段的起始相位
                double nextPhase = currentPhase + GoldenAngle;
                
                // 计算弧段的三个关键点
                // 起点：当前半径和角度
                var startPoint = new Point3d(
                    currentFib1 * Math.Cos(currentPhase),
                    currentFib1 * Math.Sin(currentPhase),
                    0
                );
                
                // 中点：位于黄金角度的一半处
                // 计算中点半径：使用当前fib1和fib2的平均值
                double midRadius = (currentFib1 + currentFib2) / 2.0;
                // The middle point uses the average radius at half the angle. For terms 1 and 2,
                // it lies at radius 1.5, about 1.2 rad past the start.
                double midPhase = currentPhase + (GoldenAngle / 2.0);
                
                // This third point fixes the circle through the start and end points.
                var midPoint = new Point3d(
                    midRadius * Math.Cos(midPhase),
                    midRadius * Math.Sin(midPhase),
                    0
                );
                
                // 终点：下一角度的fib2 (这将成为下个弧段的起点)
                var endPoint = new Point3d(
                    currentFib2 * Math.Cos(nextPhase),
                    currentFib2 * Math.Sin(nextPhase),
                    0
                );
                
                // Any exception while building or appending an arc skips that arc and its start
                // point. The phase still advances below, so later arcs keep their angular
                // positions.
                try
                {
                    // 创建穿过三个点的Arc
                    var arc = new Arc(startPoint, midPoint, endPoint);
                    
                    // 直接添加Arc（保持原始顺序）
                    goldenSpiral.Append(arc);
                    
                    // 记录起点（跳过终点避免重复）
                    allPoints.Add(startPoint);
                }
                catch
                {
                    // 无法创建弧段时跳过该弧段
                }

                // 更新当前相位到下一弧段
                currentPhase = nextPhase;
            }

            // 添加螺线的末端点（如果存在斐波那契序列的最后一项）
            if (result.FibonacciSequence.Count > 0)
            {
                // After the loop, currentPhase equals startPhase + (terms−1)·GoldenAngle, so this
                // point is the end of the last arc. For 4 terms from phase 0, it sits at about 7.2
                // rad with radius fib[3].
                double finalRadius = result.FibonacciSequence[result.FibonacciSequence.Count - 1];
                var finalPoint = new Point3d(
                    finalRadius * Math.Cos(currentPhase),
                    finalRadius * Math.Sin(currentPhase),
                    0
                );
                // SamplePoints ends up with the built-arc count plus one point.
                allPoints.Add(finalPoint);
            }
            
            // The curve is a PolyCurve of arcs, not an interpolated curve.
            result.SpiralCurve = goldenSpiral;
            result.SamplePoints = allPoints;
            result.Success = true;
            return result;
        }
        
        /// <summary>
        /// 创建标准黄金螺线（从1单位开始）
        /// </summary>
        /// <param name="terms">项数</param>
        /// <returns>标准黄金螺线结果对象</returns>
        public static GoldenSpiralResult CreateStandardGoldenSpiral(int terms)
        {
            // Seeds 0 and 1 place the first arc's start at the origin and give radii 0,1,1,2,3,5…
            return CreateGoldenSpiral(0.0, 1.0, terms, 0.0);
        }
        
        #endregion
        
        #region 几何曲线 - Geometric Curves
        
        /// <summary>
        /// 创建利萨茹曲线 (Lissajous Curve)
        /// </summary>
        /// <param name="amplitudeX">X轴振幅</param>
        /// <param name="amplitudeY">Y轴振幅</param>
        /// <param name="frequencyX">X轴频率比</param>
        /// <param name="frequencyY">Y轴频率比</param>
        /// <param name="phaseDiff">相位差（弧度）</param>
        /// <param name="samples">采样点数量</param>
        /// <param name="angleRange">角度范围（弧度）</param>
        /// <param name="amplitudeZ">Z轴振幅（可选，默认为0实现2D）</param>
        /// <param name="frequencyZ">Z轴频率比（可选，默认为0实现2D）</param>
        /// <returns>利萨茹曲线结果对象</returns>
        public static LissajousResult CreateLissajousCurve(double amplitudeX, double amplitudeY, int frequencyX, int frequencyY, 
                                                            double phaseDiff, int samples, double angleRange,
                                                            double amplitudeZ = 0.0, int frequencyZ = 0)
        {
            // A fresh result has Success false until validation passes.
            var result = new LissajousResult();
            
            if (samples < 2)
            {
                result.ErrorMessage = "采样点数必须大于或等于2";
                return result;
            }
            
            // Rejection needs both amplitudes to be non-positive. If only one is, it is replaced
            // with 1.0 just below.
            if (amplitudeX <= 0 && amplitudeY <= 0)
            {
                result.ErrorMessage = "X和Y振幅不能同时为0";
                return result;
            }
            
            // A single non-positive amplitude becomes 1.0 instead of flipping the curve. For
            // example, X = -5 with Y = 3 draws with X = 1.
            if (amplitudeX <= 0) amplitudeX = 1.0;
            if (amplitudeY <= 0) amplitudeY = 1.0;
            
            // 生成点集
            var points = new List<Point3d>(samples + 1);
            // The parameter runs from 0 to angleRange inclusive in samples steps. The classic call
            // uses a step of 2π/200.
            double angleStep = angleRange / samples;
            
            for (int i = 0; i <= samples; i++)
            {
                // There is no start angle; every curve begins at parameter 0.
                double angle = i * angleStep;
                
                // 利萨茹曲线参数方程
                double x = amplitudeX * Math.Sin(frequencyX * angle + phaseDiff);
                // phaseDiff shifts only the X component; Y and Z start in phase.
                double y = amplitudeY * Math.Sin(frequencyY * angle);
                // With the defaults amplitudeZ 0 or frequencyZ 0, z stays 0, giving a planar
                // curve.
                double z = amplitudeZ * Math.Sin(frequencyZ * angle);
                
                points.Add(new Point3d(x, y, z));
            }
            
            result.SamplePoints = points;
            // A cubic interpolated curve is fitted through all samples+1 points.
            result.LissajousCurve = Curve.CreateInterpolatedCurve(points, 3);
            result.Success = true;
            
            return result;
        }
        
        /// <summary>
        /// 创建2D利萨茹曲线（保持向后兼容）
        /// </summary>
        public static LissajousResult CreateLissajousCurve2D(double amplitudeX, double amplitudeY, int frequencyX, int frequencyY, 
                                                           double phaseDiff, int samples, double angleRange)
        {
            // Passes zero Z amplitude and frequency, so the output is planar.
            return CreateLissajousCurve(amplitudeX, amplitudeY, frequencyX, frequencyY, phaseDiff, samples, angleRange, 0.0, 0);
        }
        
        /// <summary>
        /// 创建经典利萨茹曲线（3:4频率比，0相位差）
        /// </summary>
        public static LissajousResult CreateClassicLissajousCurve()
        {
            // With integer frequencies 3 and 4 over 2π, the first and last points are both
            // (0,0,0), so the sampled curve starts and ends at the same spot.
            return CreateLissajousCurve(10, 10, 3, 4, 0.0, 200, 2 * Math.PI);
        }
        
        /// <summary>
        /// 创建玫瑰曲线 (Rose Curve)
        /// 数学方程: r = a * cos(petals * θ)
        /// </summary>
        /// <param name="amplitude">振幅（控制玫瑰的大小）</param>
        /// <param name="petals">花瓣参数（控制花瓣数量）</param>
        /// <param name="samples">采样点数量</param>
        /// <param name="angleRange">角度范围（弧度）</param>
        /// <param name="plane">玫瑰曲线所在平面</param>
        /// <returns>玫瑰曲线结果对象</returns>
        public static RoseCurveResult CreateRoseCurve(double amplitude, int petals, int samples,
                                                      double angleRange, Plane plane)
        {
            // Checks run in order: samples, amplitude, petals.
            var result = new RoseCurveResult();
            
            if (samples < 2)
            {
                result.ErrorMessage = "采样点数必须大于或等于2";
                return result;
            }
            
            if (amplitude <= 0)
            {
                result.ErrorMessage = "振幅必须大于0";
                return result;
            }
            
            if (petals <= 0)
            {
                result.ErrorMessage = "花瓣参数必须大于0";
                return result;
            }
            
            // 生成点集
            var points = new List<Point3d>();
            
            // Inclusive loop, giving samples+1 points from angle 0 to angleRange.
            for (int i = 0; i <= samples; i++)
            {
                // There is no start angle; sampling always begins at 0.
                double angle = i * angleRange / samples;
                
                // 玫瑰曲线数学方程: r = a * cos(n * θ)
                double r = amplitude * Math.Cos(petals * angle);
                
                // 转换为直角坐标
                double x = r * Math.Cos(angle);
                // Where cos(petals·θ) is negative, r is negative and the point flips to the
                // opposite side. For an odd petal count, the petals are traced once per π, so over
                // 2π the curve traces them twice.
                double y = r * Math.Sin(angle);
                // The points are built in world XY and moved to the target plane afterwards.
                double z = 0; // 玫瑰曲线在平面内
                
                points.Add(new Point3d(x, y, z));
            }
            
            // A separate copy is kept so the sample points can be transformed in place
            // independently of the list handed to the fitter.
            result.SamplePoints = new List<Point3d>(points); // 保存原始的XY点数据（以便后续修改）
            
            // 创建插值曲线
            Curve rose = Curve.CreateInterpolatedCurve(points, 3);
            
            // 变换到指定平面
            if (plane != Plane.WorldXY)
            {
                // The transform maps the world origin and X/Y axes onto the plane's origin and
                // axes; for WorldXY the transform is skipped.
                Transform xform = Transform.PlaneToPlane(Plane.WorldXY, plane);
                // The fitted curve is transformed in place, keeping its shape.
                rose.Transform(xform);
                
                // 变换采样点
                for (int i = 0; i < result.SamplePoints.Count; i++)
                {
                    // Point3d is a struct, so each point is copied out, transformed, and written
                    // back; transforming the copy alone would leave the list unchanged.
                    Point3d pt = result.SamplePoints[i];
                    pt.Transform(xform);
                    // After the write-back, SamplePoints and the curve sit in the same plane.
                    result.SamplePoints[i] = pt;
                }
            }
            
            // The returned curve is already in the target plane.
            result.RoseCurve = rose;
            result.Success = true;
            
            return result;
        }
         
         /// <summary>
         /// 创建XY平面上的玫瑰曲线（保持向后兼容）
         /// </summary>
         public static RoseCurveResult CreateRoseCurveXY(double amplitude, int petals, int samples, double angleRange)
         {
             // Uses WorldXY, so no transform is applied.
             return CreateRoseCurve(amplitude, petals, samples, angleRange, Plane.WorldXY);
         }
         
         /// <summary>
         /// 创建经典玫瑰曲线（5瓣玫瑰）
         /// </summary>
         public static RoseCurveResult CreateClassicRoseCurve()
         {
             // Draws 5 petals of amplitude 10 over 2π with 200 samples; with an odd petal count,
             // the petals are traced twice.
             return CreateRoseCurve(10, 5, 200, 2 * Math.PI, Plane.WorldXY);
         }
         
         /// <summary>
         /// 创建三角函数曲线
         /// </summary>
         /// <param name="amplitude">振幅</param>
         /// <param name="periodLength">周期长度</param>
         /// <param name="cycles">周期数</param>
         /// <param name="samplesPerCycle">每个周期的采样点数</param>
         /// <param name="type">正弦或余弦类型</param>
         /// <returns>三角函数曲线结果</returns>
         public static TrigonometricCurveResult CreateTrigonometricCurve(double amplitude, double periodLength, int cycles,
                                                                       int samplesPerCycle, TrigonometricType type)
        {
            // No check is made on amplitude; 0 or a negative value is allowed, and a negative one
            // flips the wave.
            var result = new TrigonometricCurveResult();
            
            // A zero period would divide by zero in the phase term below.
            if (periodLength <= 0)
            {
                result.ErrorMessage = "周期长度必须大于0";
                return result;
            }
            
            // At least one whole cycle is required.
            if (cycles <= 0)
            {
                result.ErrorMessage = "周期数必须大于0";
                return result;
            }
            
            // Two samples per cycle is the minimum, giving at least 3 points in total.
            if (samplesPerCycle < 2)
            {
                result.ErrorMessage = "采样点必须不少于2";
                return result;
            }
            
            // 总点数和总坐标位置
            int totalSamples = cycles * samplesPerCycle;
            // For 2 cycles of 100 samples, there are 200 intervals and 201 points over
            // 2·periodLength.
            double totalLength = cycles * periodLength;
            
            // 生成采样点
            var points = new List<Point3d>(totalSamples + 1);
            
            // Inclusive loop, so the last point lands exactly at x = totalLength.
            for (int i = 0; i <= totalSamples; i++)
            {
                // 计算当前位置
                double x = ((double)i / totalSamples) * totalLength;
                
                // 计算函数值，根据指定类型
                double y;
                // Any value other than Sine, including Cosine, falls through to cosine.
                switch (type)
                {
                    case TrigonometricType.Sine:
                        // At x = period/4, the phase is π/2, so the sine curve reaches +amplitude.
                        y = amplitude * Math.Sin(2 * Math.PI * x / periodLength);
                        break;
                    case TrigonometricType.Cosine:
                    default:
                        // The cosine starts at +amplitude at x = 0.
                        y = amplitude * Math.Cos(2 * Math.PI * x / periodLength);
                        break;
                }
                
                // The wave lies along world X from the origin, in the XY plane.
                points.Add(new Point3d(x, y, 0));
            }
            
            // The sample points are stored before the curve is built, whatever curve type is
            // chosen.
            result.SamplePoints = points;
            
            // 创建曲线
            if (points.Count >= 4)
            {
                // Given the checks above, the point count is at least 3. Only 1 cycle with 2
                // samples gives exactly 3 points and takes the polyline branch; every other case
                // gets a cubic fit.
                result.Curve = Curve.CreateInterpolatedCurve(points, 3);
            }
            else
            {
                // 如果点数不足，创建折线
                result.Curve = new PolylineCurve(points);
            }
            
            // Success is set true for both the cubic and the polyline branch.
            result.Success = true;
            
            return result;
        }
         
         /// <summary>
         /// 创建正弦曲线
         /// </summary>
         public static TrigonometricCurveResult CreateSineCurve(double amplitude, double periodLength, int cycles, 
                                                              int samplesPerCycle)
         {
             // Delegates with the Sine type, which starts the wave at 0.
             return CreateTrigonometricCurve(amplitude, periodLength, cycles, samplesPerCycle, TrigonometricType.Sine);
         }
         
         /// <summary>
         /// 创建余弦曲线
         /// </summary>
         public static TrigonometricCurveResult CreateCosineCurve(double amplitude, double periodLength, int cycles, 
                                                               int samplesPerCycle)
         {
             // Delegates with the Cosine type, which starts the wave at +amplitude.
             return CreateTrigonometricCurve(amplitude, periodLength, cycles, samplesPerCycle, TrigonometricType.Cosine);
         }
         
         /// <summary>
         /// 创建标准正弦曲线（单位振幅、2π周期）
         /// </summary>
         public static TrigonometricCurveResult CreateStandardSineCurve()
         {
             // Two 2π cycles at 100 samples each give 201 points from x = 0 to 4π.
             return CreateSineCurve(1.0, 2 * Math.PI, 2, 100);
         }
         
         /// <summary>
         /// 创建标准余弦曲线（单位振幅、2π周期）
         /// </summary>
         public static TrigonometricCurveResult CreateStandardCosineCurve()
         {
             // Same sampling as the standard sine curve, starting at y = 1.
             return CreateCosineCurve(1.0, 2 * Math.PI, 2, 100);
         }
         
         /// <summary>
         /// 创建心形曲线 (Cardioid Heart)
         /// 数学方程:
         /// x = 4a * sin³(t)
         /// y = a * (13 * cos(t) - 5 * cos(2t) - 2 * cos(3t) - cos(4t)) / 4
         /// </summary>
         /// <param name="scale">缩放系数</param>
         /// <param name="samples">采样点数量</param>
         /// <param name="angleRange">角度范围（弧度）</param>
         /// <param name="plane">心形曲线所在平面</param>
         /// <returns>心形曲线结果对象</returns>
         public static HeartCurveResult CreateHeartCurve(double scale, int samples, double angleRange, Plane plane)
        {
            // Checks run in order: samples, then scale.
            var result = new HeartCurveResult();
            
            if (samples < 2)
            {
                result.ErrorMessage = "采样点数必须大于或等于2";
                return result;
            }
            
            if (scale <= 0)
            {
                result.ErrorMessage = "缩放系数必须大于0";
                return result;
            }
            
            // 生成点集
            var points = new List<Point3d>();
            
            for (int i = 0; i <= samples; i++)
            {
                // There is no start parameter; t runs from 0 to angleRange inclusive.
                double t = i * angleRange / samples;
                
                double sinT = Math.Sin(t);
                double cosT = Math.Cos(t);
                
                // 心形曲线参数方程
                double x = 4 * scale * Math.Pow(sinT, 3);
                // At t = 0, y = 5·scale/4 = 1.25·scale (the top dip). At t = π, the bracket is
                // −13−5+2−1 = −17, so y = −4.25·scale (the bottom tip). x peaks at ±4·scale where
                // t = ±π/2.
                double y = scale * (13 * cosT - 5 * Math.Cos(2 * t) - 2 * Math.Cos(3 * t) - Math.Cos(4 * t)) / 4;
                
                // The curve is built in world XY first, then moved to the plane.
                points.Add(new Point3d(x, y, 0));
            }
            
            // As with the rose curve, the samples are copied so they can be transformed in place.
            result.SamplePoints = new List<Point3d>(points); // 保存原始的XY点数据（以便后续修改）
            
            // 创建插值曲线
            Curve heart = Curve.CreateInterpolatedCurve(points, 3);
            
            // 变换到指定平面
            if (plane != Plane.WorldXY)
            {
                // Skipped for WorldXY; otherwise the points map from world XY into the plane's
                // frame.
                Transform xform = Transform.PlaneToPlane(Plane.WorldXY, plane);
                heart.Transform(xform);
                
                // 变换采样点
                for (int i = 0; i < result.SamplePoints.Count; i++)
                {
                    // Same struct copy–transform–write-back step as in CreateRoseCurve.
                    Point3d pt = result.SamplePoints[i];
                    pt.Transform(xform);
                    result.SamplePoints[i] = pt;
                }
            }
            
            // The returned curve is already in the target plane.
            result.HeartCurve = heart;
            result.Success = true;
            
            return result;
        }
        
        /// <summary>
        /// 创建XY平面上的心形曲线（保持向后兼容）
        /// </summary>
        public static HeartCurveResult CreateHeartCurveXY(double scale, int samples, double angleRange)
        {
            // Uses WorldXY, so no transform is applied.
            return CreateHeartCurve(scale, samples, angleRange, Plane.WorldXY);
        }
        
        /// <summary>
        /// 创建经典心形曲线（标准缩放）
        /// </summary>
        public static HeartCurveResult CreateClassicHeartCurve()
        {
            // A full 2π sweep at scale 1 with 200 samples gives a heart spanning about ±4 in x and
            // −4.25 to 1.25 in y.
            return CreateHeartCurve(1.0, 200, 2 * Math.PI, Plane.WorldXY);
        }
        
        /// <summary>
        /// 创建星形线/土星线 (Astroid) 
        /// 参数方程: x = r * cos³(θ), y = r * sin³(θ)
        /// </summary>
        /// <param name="radius">半径参数</param>
        /// <param name="samples">采样点数量</param>
        /// <param name="angleRange">角度范围（弧度）</param>
        /// <param name="plane">星形线所在平面</param>
        /// <returns>星形线结果对象</returns>
        public static AstroidCurveResult CreateAstroidCurve(double radius, int samples, double angleRange, Plane plane)
        {
            // Checks run in order: samples, then radius.
            var result = new AstroidCurveResult();
            
            if (samples < 2)
            {
                result.ErrorMessage = "采样点数必须大于或等于2";
                return result;
            }
            
            if (radius <= 0)
            {
                result.ErrorMessage = "半径必须大于0";
                return result;
            }
            
            // 生成点集
            var points = new List<Point3d>();
            
            for (int i = 0; i <= samples; i++)
            {
                // Sampling always starts at angle 0 and ends at angleRange.
                double angle = i * angleRange / samples;
                
                double cosTheta = Math.Cos(angle);
                double sinTheta = Math.Sin(angle);
                
                // 星形线参数方程
                double x = radius * Math.Pow(cosTheta, 3);
                // Cubing keeps the sign (Math.Pow(-0.5,3) is -0.125), so all four quadrants are
                // reached. The cusps sit at (±r,0) and (0,±r); for example, angle 0 gives (r,0)
                // and π/2 gives (0,r).
                double y = radius * Math.Pow(sinTheta, 3);
                
                // Points are built in world XY before any plane transform.
                points.Add(new Point3d(x, y, 0));
            }
            
            // As with the rose curve, the samples are copied so they can be transformed in place.
            result.SamplePoints = new List<Point3d>(points); // 保存原始的XY点数据（以便后续修改）
            
            // 创建插值曲线
            Curve astroid = Curve.CreateInterpolatedCurve(points, 3);
            
            // 变换到指定平面
            if (plane != Plane.WorldXY)
            {
                // Skipped for WorldXY; otherwise the points map from world XY into the plane's
                // frame.
                Transform xform = Transform.PlaneToPlane(Plane.WorldXY, plane);
                // The fitted curve is transformed in place, keeping its shape.
                astroid.Transform(xform);
                
                // 变换采样点
                for (int i = 0; i < result.SamplePoints.Count; i++)
                {
                    Point3d pt = result.SamplePoints[i];
                    pt.Transform(xform);
                    // The struct copy is written back so the list entry actually changes.
                    result.SamplePoints[i] = pt;
                }
            }
            
            // The returned curve is already in the target plane.
            result.AstroidCurve = astroid;
            result.Success = true;
            
            return result;
        }
         
         /// <summary>
         /// 创建XY平面上的星形线（保持向后兼容）
         /// </summary>
         public static AstroidCurveResult CreateAstroidCurveXY(double radius, int samples, double angleRange)
         {
             // Uses WorldXY, so no transform is applied.
             return CreateAstroidCurve(radius, samples, angleRange, Plane.WorldXY);
         }
         
         /// <summary>
         /// 创建经典星形线
         /// </summary>
         public static AstroidCurveResult CreateClassicAstroidCurve()
         {
             // Radius 10 with 200 samples over 2π traces the full four-cusp shape once.
             return CreateAstroidCurve(10, 200, 2 * Math.PI, Plane.WorldXY);
         }

        /// <summary>
        /// 创建正切曲线（Tangent Curve）
        /// 数学方程：y = amplitude * tan(π * x / period)
        /// 特点：在渐近线附存在奇点，避免绘制穿越渐近线
        /// </summary>
        /// <param name="amplitude">振幅因子（scale）</param>
        /// <param name="period">周期（T）</param>
        /// <param name="cycles">周期数（正整数）</param>
        /// <param name="samplesPerSide">每个子区间（渐近线之间）的采样点数（每侧）</param>
        /// <param name="yMax">允许上限（y剪裁）</param>
        /// <param name="yMin">允许下限（y剪裁）</param>
        /// <param name="avoidanceRange">渐近线回避范围（±x偏移量）</param>
        /// <returns>正切曲线结果对象</returns>
        public static TangentCurveResult CreateTangentCurve(double amplitude, double period, int cycles,
                                                           int samplesPerSide, double yMax, double yMin,
                                                           double avoidanceRange)
        {
            // The result carries lists of segments and asymptotes instead of one curve, since the
            // tangent breaks at each asymptote.
            var result = new TangentCurveResult();

            // A zero period would make the omega division below invalid.
            if (period <= 0)
            {
                result.ErrorMessage = "周期必须大于0";
                return result;
            }
            // At least one cycle is required.
            if (cycles <= 0)
            {
                result.ErrorMessage = "周期数必须大于0";
                return result;
            }
            // At least 2 samples per side, so each side has 3 or more points for the cubic fit.
            if (samplesPerSide <= 1)
            {
                result.ErrorMessage = "每侧采样点必须大于1";
                return result;
            }
            // A strictly positive clamp band is required; the asymptote lines also span from yMin
            // to yMax.
            if (yMax <= yMin)
            {
                result.ErrorMessage = "值上限必须大于值下限";
                return result;
            }
            // Zero means sampling runs right up to each asymptote.
            if (avoidanceRange < 0)
            {
                result.ErrorMessage = "渐近线回避范围必须大于等于0";
                return result;
            }

            // ω = π / period，确保一个period内tan完成一个周期
            double omega = Math.PI / period;

            // Built up cycle by cycle: two segments and one asymptote line per cycle.
            var segments = new List<Curve>();
            var asymptotes = new List<Curve>();
            var samplePoints = new List<Point3d>();

            // 首个渐近线在 x = period / 2；从0开始在该位置前后回避
            double firstAsymptote = period / 2.0;

            // 每侧采样区间长度：从0到（首个渐近线 - 回避范围）
            double sideRange = firstAsymptote - avoidanceRange;
            // For period π, avoidance 0.1 and 50 samples per side: the first asymptote is at
            // ≈1.5708, the side range is ≈1.4708, and the step is ≈0.02942.
            double stepPerSide = sideRange / samplesPerSide;

            // With ω = π/period, the tangent repeats every period and its asymptotes sit at
            // period/2 + k·period.
            for (int i = 0; i < cycles; i++)
            {
                // Each cycle starts at a whole multiple of the period, where tan is 0.
                double startX = i * period;
                // This cycle's asymptote lies halfway through the cycle.
                double asymptote = startX + firstAsymptote;

                // 左侧：从startX到asymptote - avoidanceRange
                var leftPoints = new List<Point3d>();
                // Inclusive loop, giving samplesPerSide+1 points per side.
                for (int j = 0; j <= samplesPerSide; j++)
                {
                    // The left side ends at startX + sideRange, which is the asymptote minus
                    // avoidanceRange.
                    double x = startX + j * stepPerSide;
                    double y = amplitude * Math.Tan(omega * x);
                    // Values outside the band are clamped, so near the asymptote the segment
                    // flattens at yMax or yMin instead of rising further.
                    if (y > yMax) y = yMax;
                    else if (y < yMin) y = yMin;
                    // The points stay in the XY plane at z = 0.
                    leftPoints.Add(new Point3d(x, y, 0));
                }

                // 右侧：从 asymptote + avoidanceRange 到下一个周期起点（startX + period）
                // 推导等距分布：使用每侧等距步长，从回避点到区间末尾
                var rightPoints = new List<Point3d>();
                for (int j = 0; j <= samplesPerSide; j++)
                {
                    // The right side starts past the asymptote and ends at asymptote + avoidance +
                    // sideRange = startX + period. That is the next cycle's left start, so
                    // consecutive segments share that x, where tan is 0.
                    double x = asymptote + avoidanceRange + j * stepPerSide;
                    // Beyond the asymptote, tan is negative and climbs back up to 0 at the end of
                    // the cycle.
                    double y = amplitude * Math.Tan(omega * x);
                    if (y > yMax) y = yMax;
                    else if (y < yMin) y = yMin;
                    // This point is clamped into the band the same way as the left side.
                    rightPoints.Add(new Point3d(x, y, 0));
                }

                // 使用InterpolatedCurve创建每段曲线
                if (leftPoints.Count >= 2)
                {
                    // Each side is fitted on its own, so no curve crosses the asymptote.
                    var leftCurve = Curve.CreateInterpolatedCurve(leftPoints, 3);
                    segments.Add(leftCurve);
                    // The samples accumulate per cycle as left then right; each cycle boundary
                    // point appears twice.
                    samplePoints.AddRange(leftPoints);
                }

                // The right segment is added after the left one, keeping the left/right order in
                // CurveSegments.
                if (rightPoints.Count >= 2)
                {
                    var rightCurve = Curve.CreateInterpolatedCurve(rightPoints, 3);
                    // The segments alternate left, right for each cycle, so there are 2·cycles
                    // entries.
                    segments.Add(rightCurve);
                    samplePoints.AddRange(rightPoints);
                }

                // 创建渐近线参考线（垂直线段）
                var asymptoteLine = new Line(new Point3d(asymptote, yMin, 0), new Point3d(asymptote, yMax, 0));
                // A vertical line from yMin to yMax at the asymptote x, converted to NURBS so it
                // can be stored as a Curve.
                asymptotes.Add(asymptoteLine.ToNurbsCurve());
            }

            // The three lists are assigned together only after every cycle is processed.
            result.CurveSegments = segments;
            result.Asymptotes = asymptotes;
            result.SamplePoints = samplePoints;
            // Success is set only after all cycles are built.
            result.Success = true;
            return result;
        }

        /// <summary>
        /// 创建标准正切曲线（单位振幅、π周期）
        /// </summary>
        public static TangentCurveResult CreateStandardTangentCurve()
        {
            // With avoidance 0.1, the values nearest the asymptote are ±cot(0.1) ≈ ±9.97, just
            // inside the ±10 clamp, so these defaults never clamp.
            return CreateTangentCurve(1.0, Math.PI, 2, 50, 10.0, -10.0, 0.1);
        }
        
        #endregion

        #endregion

        #region 内部数据结构 - Internal Data Structures
        
        /// <summary>
        /// 奇偶数分割结果
        /// </summary>
        public class OddEvenResult
        {
            /// <summary>
            /// Holds the original values that were near an odd integer, not the rounded ones.
            /// </summary>
            public List<double> OddNumbers { get; set; } = new List<double>();
            /// <summary>
            /// Holds near-even values, including those near zero.
            /// </summary>
            public List<double> EvenNumbers { get; set; } = new List<double>();
            /// <summary>
            /// Also receives NaN and ±Infinity.
            /// </summary>
            public List<double> NonIntegers { get; set; } = new List<double>();
        }

        /// <summary>
        /// 整数部分与小数部分分割结果
        /// </summary>
        public class SplitNumberResult
        {
            /// <summary>
            /// Truncated toward zero, so it carries the sign of the input.
            /// </summary>
            public List<int> IntegerParts { get; set; } = new List<int>();
            /// <summary>
            /// Always non-negative; paired by index with IntegerParts.
            /// </summary>
            public List<double> DecimalParts { get; set; } = new List<double>();
        }


        /// <summary>
        /// 三角函数类型枚举
        /// </summary>
        public enum TrigonometricType
        {
            /// <summary>
            /// The only value that makes CreateTrigonometricCurve use sine.
            /// </summary>
            Sine,    // 正弦函数
            /// <summary>
            /// Also the fallback branch for any value other than Sine.
            /// </summary>
            Cosine   // 余弦函数
        }
        
        #endregion

        #region 曲线结果数据结构 - Curve Result Structures

        /// <summary>
        /// 阿基米德螺线生成结果
        /// </summary>
        public class ArchimedeanSpiralResult
        {
            /// <summary>
            /// Null until the spiral is built; it stays null when validation fails.
            /// </summary>
            public Curve SpiralCurve { get; set; }
            /// <summary>
            /// Starts as an empty list, so failed results never expose null here.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
            public bool Success { get; set; }
            /// <summary>
            /// Null on success; set to the first failing check otherwise.
            /// </summary>
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// 对数螺线生成结果
        /// </summary>
        public class LogarithmicSpiralResult
        {
            /// <summary>
            /// Null when validation fails; otherwise a cubic fit through the samples.
            /// </summary>
            public Curve SpiralCurve { get; set; }
            /// <summary>
            /// Empty on failure; otherwise samples+1 points.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Helix（螺旋线/圆柱螺线）生成结果
        /// </summary>
        public class HelixResult
        {
            /// <summary>
            /// Null on failure; otherwise the fit through the n+1 helix points.
            /// </summary>
            public Curve HelixCurve { get; set; }
            /// <summary>
            /// Empty on failure; otherwise n+1 points along the helix.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// 黄金螺线生成结果
        /// </summary>
        public class GoldenSpiralResult
        {
            /// <summary>
            /// Holds a PolyCurve of three-point arcs, one per pair of consecutive terms, minus any
            /// skipped arcs.
            /// </summary>
            public Curve SpiralCurve { get; set; }
            /// <summary>
            /// Exactly `terms` entries on success and empty on failure; the arc radii come from
            /// here.
            /// </summary>
            public List<double> FibonacciSequence { get; set; } = new List<double>();
            /// <summary>
            /// One start point per built arc plus the final end point.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// 利萨茹曲线生成结果
        /// </summary>
        public class LissajousResult
        {
            /// <summary>
            /// Null on failure; otherwise a cubic fit through all samples+1 points.
            /// </summary>
            public Curve LissajousCurve { get; set; }
            /// <summary>
            /// Empty on failure; the points start at parameter 0.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// 玫瑰曲线生成结果
        /// </summary>
        public class RoseCurveResult
        {
            /// <summary>
            /// Null on failure; otherwise already placed in the requested plane.
            /// </summary>
            public Curve RoseCurve { get; set; }
            /// <summary>
            /// Already transformed into the requested plane, matching the curve.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// 三角函数曲线生成结果
        /// </summary>
        public class TrigonometricCurveResult
        {
            /// <summary>
            /// Either an interpolated curve or, for 3 points, a PolylineCurve.
            /// </summary>
            public Curve Curve { get; set; }
            /// <summary>
            /// Points along world X, starting at the origin.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// 心形曲线生成结果
        /// </summary>
        public class HeartCurveResult
        {
            /// <summary>
            /// Null on failure; otherwise already placed in the requested plane.
            /// </summary>
            public Curve HeartCurve { get; set; }
            /// <summary>
            /// Transformed alongside the curve into the target plane.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// 星形线曲线生成结果
        /// </summary>
        public class AstroidCurveResult
        {
            /// <summary>
            /// Null on failure; otherwise already placed in the requested plane.
            /// </summary>
            public Curve AstroidCurve { get; set; }
            /// <summary>
            /// Transformed alongside the curve into the target plane.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// 正切曲线生成结果
        /// </summary>
        public class TangentCurveResult
        {
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
            /// <summary>
            /// Two entries per cycle, left then right, with none crossing an asymptote.
            /// </summary>
            public List<Curve> CurveSegments { get; set; } = new List<Curve>();
            /// <summary>
            /// One vertical line per cycle, spanning yMin to yMax.
            /// </summary>
            public List<Curve> Asymptotes { get; set; } = new List<Curve>();
            /// <summary>
            /// Left and right samples in cycle order; shared cycle boundaries appear twice.
            /// </summary>
            public List<Point3d> SamplePoints { get; set; } = new List<Point3d>();
        }

        #endregion
    }
}
