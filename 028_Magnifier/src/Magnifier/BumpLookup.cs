/*
 * Precomputes a smooth 0-to-1 step curve. The constructor samples the bump function at precision+1
 * evenly spaced points on [-1, 1], keeps running sums of the samples, and rescales them so the
 * last entry is 1. Evaluate then linearly interpolates that table, returning 0 for inputs up to 0
 * and 1 for inputs from 1.
 */
using System;

namespace Magnifier
{
    internal sealed class BumpLookup
    {
        private readonly int precision;
        private readonly double[] scaledIntegrals;


        internal BumpLookup(int precision)
        {
            this.precision = precision;
            double[] integralSamples = Integrator(precision);
            this.scaledIntegrals = ScaleIntegral(integralSamples);
        }


        /// <summary>
        /// Zero outside the open interval (-1, 1). A NaN input fails both comparisons, produces NaN
        /// from Exp, and is turned into 0 by the NaN check.
        /// </summary>
        internal static double Bump(double z)
        {
            if (z <= -1 || z >= 1)
                return 0;

            double c = Math.Exp(-1 / (1 - z * z));
            if (double.IsNaN(c))
                return 0;

            return c;
        }

        private double[] Integrator(int precision)
        {
            double[] result = new double[precision + 1];
            double currentOutput = 0;
            for (int i = 0; i <= precision; i++)
            {
                // The sum is stored before the current sample is added, so entry i holds samples 0
                // to i-1 and entry 0 is 0.
                result[i] = currentOutput;
                double at = -1 + 2.0 * i / precision;
                double zValue = Bump(at);
                currentOutput += zValue;
            }

            return result;
        }

        private double[] ScaleIntegral(double[] integrals)
        {
            double[] result = new double[integrals.Length];

            double scale = 1 / integrals[integrals.Length - 1];

            for (int i = 0; i < result.Length; i++)
            {
                result[i] = integrals[i] * scale;
            }

            return result;
        }

        internal double Evaluate(double t)
        {
            if (t <= 0)
                return 0;

            if (t >= 1)
                return 1;

            // With precision 4 and t 0.3, selection is 1.2, so entries 1 and 2 are blended with
            // weight 0.2 on entry 2.
            double selection = t * precision;
            int floor = (int)selection;
            int ceiling = floor + 1;
            double remainder = selection - floor;

            double outputLeft = scaledIntegrals[floor];
            double outputRight = scaledIntegrals[ceiling];
            double result = outputLeft + (remainder) * (outputRight - outputLeft);
            return result;
        }
    }
}
