// Stand-in for RhinoCommon (Rhino's SDK, not served here): angle conversion and the unset value.
using System;

namespace Rhino
{
    public static class RhinoMath
    {
        /// <summary>
        /// The value that marks a coordinate or number as not set.
        /// </summary>
        public const double UnsetValue = -1.23432101234321e+308;

        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        internal static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }
}
