// Stand-in for RhinoCommon (Rhino's SDK, not served here): a parameter interval.
using System;

namespace Rhino.Geometry
{
    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; set; }
        public double T1 { get; set; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);

        /// <summary>
        /// T1 - T0, negative for a decreasing interval.
        /// </summary>
        public double Length => T1 - T0;

        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);

        public bool IncludesParameter(double t) => t >= Min && t <= Max;

        /// <summary>
        /// The parameter at a normalized position, 0 giving T0 and 1 giving T1.
        /// </summary>
        public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);

        /// <summary>
        /// The normalized position of a parameter, the inverse of ParameterAt.
        /// </summary>
        internal double NormalizedParameterAt(double t) => T1 == T0 ? 0 : (t - T0) / (T1 - T0);

        public override string ToString() => FormattableString.Invariant($"{T0},{T1}");
    }
}
