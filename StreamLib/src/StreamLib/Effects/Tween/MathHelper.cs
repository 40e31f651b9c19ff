using System;

namespace StreamLib.Effects.Tween
{
    public static class MathHelper
    {
        /// <summary>
        /// Represents the mathematical constant π (pi),
        /// expressed here as a double, the value of which is π.
        /// </summary>
        public const double Pi = Math.PI;

        /// <summary>
        /// Represents the mathematical constant π (pi),
        /// expressed here as a double, the value of which is half of π
        /// </summary>
        public const double HalfPi = Math.PI / 2.0;

        /// <summary>
        /// Step 0 gives from and step 1 gives to. From 10 to 20 at step 0.25 gives 12.5. Step is
        /// not clamped.
        /// </summary>
        public static double Lerp(double from, double to, double step)
        {
            return (to - from) * step + from;
        }
    }
}
