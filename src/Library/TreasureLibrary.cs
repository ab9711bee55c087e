/*
 * Looks up Rhino document objects by id and reports a type label, any displayed text and the
 * geometry for each. It also builds clock time strings and a rounded-rectangle drawing path, and
 * generates colour lists: random, seeded, rainbow and gradient. GetObjectsInfo takes the active
 * document and calls GetObjectInfo once per id. GetObjectInfo checks the object and its geometry,
 * then hands off to AnalyzeObject, which passes annotation objects on to AnalyzeAnnotation.
 * IsTextType, GetTextContent and GetObjectTypeName repeat the same type checks for a single
 * RhinoObject. No state is shared between calls; each colour method creates its own Random.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using System.Drawing.Drawing2D;
using Point = Rhino.Geometry.Point;

namespace FentaRix.Library
{
    /// <summary>
    /// 宝库库 - 共享组件库
    /// 整合对象信息获取、时钟颜色显示、随机颜色生成等功能
    /// </summary>
    public static class TreasureLibrary
    {
        #region 对象信息获取

        /// <summary>
        /// 对象信息结果
        /// </summary>
        public class ObjectInfoResult
        {
            /// <summary>
            /// Stays empty when the lookup fails, since only AnalyzeObject and AnalyzeAnnotation
            /// assign it.
            /// </summary>
            public string TypeName { get; set; } = "";
            public string TextContent { get; set; } = "";
            public GeometryBase Geometry { get; set; }
            /// <summary>
            /// Becomes true only after the object is found and has geometry; on every failure path
            /// it stays false and Message explains why.
            /// </summary>
            public bool IsValid { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// 获取对象信息列表
        /// </summary>
        public static List<ObjectInfoResult> GetObjectsInfo(List<Guid> ids)
        {
            // Null or empty ids, or no active document, give an empty list rather than null, so
            // callers cannot tell these cases apart.
            var results = new List<ObjectInfoResult>();

            if (ids == null || ids.Count == 0)
                return results;

            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
                return results;

            // Adds one entry per id in input order, including failed lookups, so output index i
            // matches ids[i]; a duplicate id yields a duplicate entry.
            foreach (var id in ids)
            {
                // The document is passed in so GetObjectInfo does not read ActiveDoc again for
                // each id.
                var info = GetObjectInfo(doc, id);
                results.Add(info);
            }

            return results;
        }

        /// <summary>
        /// 获取单个对象信息
        /// </summary>
        public static ObjectInfoResult GetObjectInfo(RhinoDoc doc, Guid id)
        {
            var result = new ObjectInfoResult();

            if (doc == null)
            {
                result.Message = "未找到活动的Rhino文档";
                return result;
            }

            // A missing or deleted id returns null here, and the result carries the id in its
            // message.
            var obj = doc.Objects.FindId(id);
            if (obj == null)
            {
                result.Message = $"对象（{id}）未找到或已被删除";
                return result;
            }

            var geometry = obj.Geometry;
            if (geometry == null)
            {
                result.Message = $"对象（{id}）没有几何体";
                return result;
            }

            // TypeName, TextContent and Geometry are filled before IsValid is set, so a valid
            // result is always fully populated.
            AnalyzeObject(obj, geometry, result);
            result.IsValid = true;

            return result;
        }

        /// <summary>
        /// 分析对象类型
        /// </summary>
        private static void AnalyzeObject(RhinoObject obj, GeometryBase geometry, ObjectInfoResult result)
        {
            // 点
            if (geometry is Point)
            {
                // The checks below run in order and the first match wins; for example, an
                // annotation object whose geometry is a TextEntity is labelled "Text" at the
                // TextEntity check and never reaches AnalyzeAnnotation.
                result.TypeName = "Point";
                result.Geometry = geometry;
                return;
            }

            // 曲线
            if (geometry is Curve)
            {
                result.TypeName = "Curve";
                result.Geometry = geometry;
                return;
            }

            // 曲面
            if (geometry is Brep || geometry is Surface)
            {
                // Brep and Surface geometry share the label "Surface".
                result.TypeName = "Surface";
                result.Geometry = geometry;
                return;
            }

            // 网格
            if (geometry is Mesh)
            {
                result.TypeName = "Mesh";
                result.Geometry = geometry;
                return;
            }

            // SubD
            if (geometry is SubD)
            {
                result.TypeName = "SubD";
                result.Geometry = geometry;
                return;
            }

            // 文本类型
            if (geometry is TextDot textDot)
            {
                result.TypeName = "TextDot";
                // A null text is turned into "" so that TextContent is never null on this path.
                result.TextContent = textDot.Text ?? "";
                result.Geometry = geometry;
                return;
            }

            if (geometry is TextEntity textEntity)
            {
                result.TypeName = "Text";
                result.TextContent = textEntity.PlainText ?? "";
                result.Geometry = geometry;
                return;
            }

            // 注释对象
            if (obj is AnnotationObjectBase annotationObj)
            {
                // This is reached only when the geometry matched none of the checks above; the
                // test is on the RhinoObject itself, not on its geometry.
                AnalyzeAnnotation(annotationObj, result);
                return;
            }

            // 其他类型
            result.TypeName = "Other";
            // The fallback leaves TextContent as "".
            result.Geometry = geometry;
        }

        /// <summary>
        /// 分析注释对象
        /// </summary>
        private static void AnalyzeAnnotation(AnnotationObjectBase annotationObj, ObjectInfoResult result)
        {
            // Geometry is read again from the annotation object; only the last branch guards
            // against null, using ?. and ??.
            var geometry = annotationObj.Geometry;

            if (geometry is TextEntity textEntity)
            {
                result.TypeName = "Text";
                result.TextContent = textEntity.PlainText ?? "";
            }
            else if (geometry is Leader leader)
            {
                result.TypeName = "Leader";
                result.TextContent = leader.PlainText ?? "";
            }
            else if (geometry is LinearDimension linearDim)
            {
                result.TypeName = "LinearDimension";
                result.TextContent = linearDim.PlainText ?? "";
            }
            else if (geometry is AngularDimension angularDim)
            {
                result.TypeName = "AngularDimension";
                result.TextContent = angularDim.PlainText ?? "";
            }
            else if (geometry is RadialDimension radialDim)
            {
                result.TypeName = "RadialDimension";
                result.TextContent = radialDim.PlainText ?? "";
            }
            else
            {
                result.TypeName = "Annotation";
                // Annotation kinds outside the five listed use the geometry's ToString as their
                // text, or "" when the geometry is null.
                result.TextContent = geometry?.ToString() ?? "";
            }

            result.Geometry = geometry;
        }

        /// <summary>
        /// 检查对象是否是文字类型
        /// </summary>
        public static bool IsTextType(RhinoObject obj)
        {
            // Any AnnotationObjectBase counts as text, so this can return true for an annotation
            // whose kind GetTextContent does not list, and for which it returns "".
            if (obj == null)
                return false;

            var geometry = obj.Geometry;
            if (geometry == null)
                return false;

            // 检查 TextDot
            if (geometry is TextDot)
                return true;

            // 检查 TextEntity
            if (geometry is TextEntity)
                return true;

            // 检查注释对象
            if (obj is AnnotationObjectBase)
                return true;

            return false;
        }

        /// <summary>
        /// 获取文字内容
        /// </summary>
        public static string GetTextContent(RhinoObject obj)
        {
            if (obj == null)
                return string.Empty;

            var geometry = obj.Geometry;
            if (geometry == null)
                return string.Empty;

            // TextDot
            if (geometry is TextDot textDot)
                return textDot.Text ?? "";

            // TextEntity
            if (geometry is TextEntity textEntity)
                return textEntity.PlainText ?? "";

            // 注释对象
            if (obj is AnnotationObjectBase annotationObj)
            {
                // Covers the same five annotation kinds as AnalyzeAnnotation; any other kind falls
                // through to string.Empty.
                var annoGeom = annotationObj.Geometry;
                if (annoGeom is TextEntity te)
                    return te.PlainText ?? "";
                if (annoGeom is Leader leader)
                    return leader.PlainText ?? "";
                if (annoGeom is LinearDimension linearDim)
                    return linearDim.PlainText ?? "";
                if (annoGeom is AngularDimension angularDim)
                    return angularDim.PlainText ?? "";
                if (annoGeom is RadialDimension radialDim)
                    return radialDim.PlainText ?? "";
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取对象类型名称
        /// </summary>
        public static string GetObjectTypeName(RhinoObject obj)
        {
            if (obj == null)
                return "Unknown";

            var geometry = obj.Geometry;
            if (geometry == null)
                return "Unknown";

            // For a found object with geometry, this returns the same label AnalyzeObject would
            // assign, because the order and branches match; a null object or null geometry gives
            // "Unknown", where GetObjectInfo leaves TypeName "".
            if (geometry is Point) return "Point";
            if (geometry is Curve) return "Curve";
            if (geometry is Brep || geometry is Surface) return "Surface";
            if (geometry is Mesh) return "Mesh";
            if (geometry is SubD) return "SubD";
            if (geometry is TextDot) return "TextDot";
            if (geometry is TextEntity) return "Text";

            if (obj is AnnotationObjectBase annotationObj)
            {
                var annoGeom = annotationObj.Geometry;
                if (annoGeom is TextEntity) return "Text";
                if (annoGeom is Leader) return "Leader";
                if (annoGeom is LinearDimension) return "LinearDimension";
                if (annoGeom is AngularDimension) return "AngularDimension";
                if (annoGeom is RadialDimension) return "RadialDimension";
                return "Annotation";
            }

            return "Other";
        }

        #endregion

        #region 时钟类型（锁天分计时器）

        /// <summary>
        /// 时钟显示配置
        /// </summary>
        public class ClockDisplayConfig
        {
            /// <summary>
            /// Size and corner radius are in the same units as the RectangleF passed to
            /// CreateRoundedRectanglePath; the TimeFormat default equals the fallback in
            /// GetCurrentTime.
            /// </summary>
            public float Width { get; set; } = 100f;
            public float Height { get; set; } = 24f;
            public float CornerRadius { get; set; } = 5f;
            public Color BackgroundColor { get; set; } = Color.FromArgb(255, 230, 230, 230);
            public Color SelectedBackgroundColor { get; set; } = Color.FromArgb(255, 150, 200, 150);
            public Color BorderColor { get; set; } = Color.Black;
            public Color TextColor { get; set; } = Color.Black;
            public string FontName { get; set; } = "Consolas";
            public float FontSize { get; set; } = 9f;
            public string TimeFormat { get; set; } = "HH:mm:ss";
        }

        /// <summary>
        /// 获取当前时间字符串
        /// </summary>
        public static string GetCurrentTime()
        {
            // Uses local time on a 24-hour clock, so 2:05:09 PM becomes 14:05:09.
            return DateTime.Now.ToString("HH:mm:ss");
        }

        /// <summary>
        /// 获取当前时间字符串（自定义格式）
        /// </summary>
        public static string GetCurrentTime(string format)
        {
            // A null or empty format falls back to HH:mm:ss; a malformed format makes
            // DateTime.ToString throw FormatException.
            if (string.IsNullOrEmpty(format))
                format = "HH:mm:ss";
            return DateTime.Now.ToString(format);
        }

        /// <summary>
        /// 获取当前日期时间字符串
        /// </summary>
        public static string GetCurrentDateTime()
        {
            // Date first with the year leading, then a space and the 24-hour time.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 获取当前日期字符串
        /// </summary>
        public static string GetCurrentDate()
        {
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 创建圆角矩形路径
        /// </summary>
        public static GraphicsPath CreateRoundedRectanglePath(RectangleF bounds, float radius)
        {
            // Four quarter arcs run clockwise from the top-left corner; AddArc joins each arc to
            // the previous one with a straight edge and CloseFigure adds the last edge. With
            // bounds (0,0,100,24) and radius 5, the arcs sit in 10×10 squares at (0,0), (90,0),
            // (90,14) and (0,14). The caller must dispose the returned GraphicsPath.
            var path = new GraphicsPath();
            path.AddArc(bounds.X, bounds.Y, radius * 2, radius * 2, 180, 90);
            path.AddArc(bounds.Right - radius * 2, bounds.Y, radius * 2, radius * 2, 270, 90);
            path.AddArc(bounds.Right - radius * 2, bounds.Bottom - radius * 2, radius * 2, radius * 2, 0, 90);
            path.AddArc(bounds.X, bounds.Bottom - radius * 2, radius * 2, radius * 2, 90, 90);
            path.CloseFigure();
            return path;
        }

        #endregion

        #region 随机颜色生成

        /// <summary>
        /// 随机颜色生成结果
        /// </summary>
        public class RandomColorResult
        {
            /// <summary>
            /// Colors is the palette; AssignedColors has one palette entry per object and may
            /// repeat colours.
            /// </summary>
            public List<Color> Colors { get; set; } = new List<Color>();
            public List<Color> AssignedColors { get; set; } = new List<Color>();
        }

        /// <summary>
        /// 生成随机颜色（使用指定随机数生成器）
        /// </summary>
        public static Color GenerateRandomColor(Random random, int minBrightness = 100, int maxBrightness = 256)
        {
            // Random.Next excludes its upper bound, so the defaults give channels from 100 to 255
            // inclusive; the bounds must satisfy 0 ≤ min ≤ max ≤ 256, or Next or FromArgb will
            // throw. Alpha is always 255.
            int r = random.Next(minBrightness, maxBrightness);
            int g = random.Next(minBrightness, maxBrightness);
            int b = random.Next(minBrightness, maxBrightness);
            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// 生成随机颜色列表
        /// </summary>
        public static List<Color> GenerateRandomColors(int count, int minBrightness = 100, int maxBrightness = 256)
        {
            var colors = new List<Color>();
            // The generator is unseeded, so results differ between runs; a count of zero or less
            // returns an empty list.
            var random = new Random();
            for (int i = 0; i < count; i++)
            {
                colors.Add(GenerateRandomColor(random, minBrightness, maxBrightness));
            }
            return colors;
        }

        /// <summary>
        /// 生成随机颜色列表（使用种子）
        /// </summary>
        public static List<Color> GenerateRandomColors(int count, int seed, int minBrightness = 100, int maxBrightness = 256)
        {
            var colors = new List<Color>();
            // The same seed and bounds reproduce exactly the same list.
            var random = new Random(seed);
            for (int i = 0; i < count; i++)
            {
                colors.Add(GenerateRandomColor(random, minBrightness, maxBrightness));
            }
            return colors;
        }

        /// <summary>
        /// 为对象列表分配随机颜色
        /// </summary>
        public static RandomColorResult AssignRandomColors(int objectCount, int colorCount)
        {
            // The seed comes from the tick count at call time, so the result is repeatable only
            // through the seeded overload.
            return AssignRandomColors(objectCount, colorCount, Environment.TickCount);
        }

        /// <summary>
        /// 为对象列表分配随机颜色（使用种子）
        /// </summary>
        public static RandomColorResult AssignRandomColors(int objectCount, int colorCount, int seed)
        {
            var result = new RandomColorResult();
            // One generator serves both the palette and the assignments, so a fixed seed
            // reproduces both.
            var random = new Random(seed);

            // 生成颜色列表
            colorCount = Math.Max(1, colorCount);
            // colorCount has been clamped to at least 1 so that random.Next(colorCount) always has
            // an entry to index. The palette always uses the default brightness range of 100 to
            // 255.
            result.Colors = new List<Color>();
            for (int i = 0; i < colorCount; i++)
            {
                result.Colors.Add(GenerateRandomColor(random));
            }

            // 为每个对象分配颜色
            for (int i = 0; i < objectCount; i++)
            {
                // Next(colorCount) returns 0 to colorCount-1, which is always a valid palette
                // index. Some palette colours may never be picked. An objectCount of zero or less
                // leaves AssignedColors empty.
                result.AssignedColors.Add(result.Colors[random.Next(colorCount)]);
            }

            return result;
        }

        /// <summary>
        /// 生成彩虹色序列
        /// </summary>
        public static List<Color> GenerateRainbowColors(int count)
        {
            var colors = new List<Color>();
            for (int i = 0; i < count; i++)
            {
                // Hues are spaced evenly over [0,1), so the last one never wraps back to red. For
                // count 4, hues 0, 0.25, 0.5 and 0.75 give (255,0,0), (127,255,0), (0,255,255) and
                // (127,0,255). A count of 0 skips the loop, so there is no division by zero.
                double hue = (double)i / count;
                var color = ColorFromHSV(hue, 1.0, 1.0);
                colors.Add(color);
            }
            return colors;
        }

        /// <summary>
        /// 生成渐变色序列
        /// </summary>
        public static List<Color> GenerateGradientColors(Color startColor, Color endColor, int count)
        {
            var colors = new List<Color>();
            for (int i = 0; i < count; i++)
            {
                // t runs from 0 to 1 inclusive, so the first colour equals startColor and the last
                // equals endColor; a count of 1 yields startColor only. With red going from 0 to
                // 255 over count 3, the values are 0, 127 (127.5 truncated) and 255. Alpha is not
                // interpolated and every result is opaque.
                double t = count > 1 ? (double)i / (count - 1) : 0.0;
                int r = (int)(startColor.R + (endColor.R - startColor.R) * t);
                int g = (int)(startColor.G + (endColor.G - startColor.G) * t);
                int b = (int)(startColor.B + (endColor.B - startColor.B) * t);
                colors.Add(Color.FromArgb(r, g, b));
            }
            return colors;
        }

        /// <summary>
        /// HSV转RGB颜色
        /// </summary>
        public static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // hue×6 picks one of six sectors and f is the position inside that sector; the % 6
            // maps a hue of exactly 1.0 to sector 0, the same as hue 0.
            int hi = (int)(hue * 6) % 6;
            double f = hue * 6 - (int)(hue * 6);
            // p, q and t are the low, falling and rising channel levels for the sector. For hue
            // 0.5, saturation 0.5 and value 1, hi is 3 and f is 0, giving p 0.5, q 1 and t 0.5.
            double p = value * (1 - saturation);
            double q = value * (1 - f * saturation);
            double t = value * (1 - (1 - f) * saturation);

            double r, g, b;
            switch (hi)
            {
                case 0: r = value; g = t; b = p; break;
                case 1: r = q; g = value; b = p; break;
                case 2: r = p; g = value; b = t; break;
                case 3: r = p; g = q; b = value; break;
                case 4: r = t; g = p; b = value; break;
                default: r = value; g = p; b = q; break;
            }

            // Channels are truncated rather than rounded, so 0.5 becomes 127; hue, saturation and
            // value should stay within [0,1], because a result outside 0–255 makes FromArgb throw.
            return Color.FromArgb(
                (int)(r * 255),
                (int)(g * 255),
                (int)(b * 255)
            );
        }

        #endregion
    }
}
