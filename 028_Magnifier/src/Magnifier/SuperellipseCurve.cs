/*
 * Maps an angle to a point on the curve |x|^n + |y|^n = 1, with n = tanTheta, by dividing (cos,
 * sin) by its n-norm. In looped mode, MapPoint first searches for the curve parameter whose
 * tangent is perpendicular to the direction of the given angle, and maps that parameter instead.
 * The search is a coarse scan over a quarter turn followed by RootFinder.A.
 */
using System;
using System.Windows;

namespace Magnifier
{
    internal sealed class SuperellipseCurve : IPointMapper
    {
        private readonly double tanTheta;
        private readonly bool isLooped;


        internal SuperellipseCurve(double tanTheta, bool isLooped)
        {
            this.tanTheta = tanTheta;
            this.isLooped = isLooped;
        }

        private double CosNorm(double cos, double sin)
        {
            double sum = Math.Pow(Math.Abs(cos), tanTheta) + Math.Pow(Math.Abs(sin), tanTheta);
            double norm = Math.Pow(sum, 1.0 / tanTheta);
            return norm;
        }

        private Point CosTransform(double theta)
        {
            double cos = Math.Cos(theta);
            double sin = Math.Sin(theta);

            // For n = 2 the norm of (cos, sin) is already 1. For n = 4 at 45 degrees, the norm is
            // 0.5^0.25, about 0.841, giving the point (0.841, 0.841), whose fourth powers sum to
            // 1.
            if (tanTheta != 2)
            {
                double invNorm = 1 / CosNorm(cos, sin);
                cos *= invNorm;
                sin *= invNorm;
            }

            return new Point(cos, sin);
        }

        private double CosInverseOf(double theta)
        {
            AngleProbe f = new AngleProbe(this, theta);
            // Scans 10 angles from the start of theta's quarter turn to its end, both ends
            // included, and keeps the one with the smallest absolute NormalComponent. For theta
            // 2.0 the scan runs from pi/2 to pi in steps of pi/18.
            int sample = (int)Math.Floor(theta / (Math.PI / 2));
            double sampleAngle = sample * Math.PI / 2;

            int sampleCount = 10;
            double bestAngle = 0;
            double bestDelta = Double.PositiveInfinity;

            for (int i = 0; i < sampleCount; i++)
            {
                double sampleAt = sampleAngle + i * Math.PI / (2 * (sampleCount - 1));
                double delta = Math.Abs(f.NormalComponent(sampleAt));
                if (delta < bestDelta)
                {
                    bestDelta = delta;
                    bestAngle = sampleAt;
                }
            }


            return bestAngle;
        }

        private double CosInverse(double theta)
        {
            AngleProbe f = new AngleProbe(this, theta);
            double start = CosInverseOf(theta);
            double signedDelta = f.NormalComponent(start);
            // A coarse result already within 1e-6 of zero skips the refinement.
            if (Math.Abs(signedDelta) < 0.000001)
                return start;

            double f1 = RootFinder.A(new ScaleFunction(f.NormalComponent), 0, start, 0.0001, 20);
            return f1;
        }

        private sealed class AngleProbe
        {
            private readonly SuperellipseCurve outer;
            private readonly double theta;
            private readonly double costheta;
            private readonly double sintheta;

            internal AngleProbe(SuperellipseCurve outer, double theta)
            {
                this.outer = outer;
                this.theta = theta;
                costheta = Math.Cos(theta);
                sintheta = Math.Sin(theta);
            }

            private Point GradCosTransform(double t)
            {
                double delta = 0.00001;
                Point p1 = outer.CosTransform(t - delta);
                Point p2 = outer.CosTransform(t + delta);

                double dx = p2.X - p1.X;
                double dy = p2.Y - p1.Y;
                // Takes a central difference with step 1e-5 and scales it to unit length.
                // NormalComponent's dot product is then the cosine of the angle between the
                // tangent and the direction, which is zero where they are perpendicular.
                double n = Math.Sqrt(dx * dx + dy * dy);
                double inverseN = 1 / n;
                return new Point(dx * inverseN, dy * inverseN);
            }

            internal double NormalComponent(double t)
            {
                Point p1 = GradCosTransform(t);

                double dot = p1.X * costheta + p1.Y * sintheta;
                return dot;
            }
        }

        public Point MapPoint(double theta)
        {
            if (isLooped)
            {
                double theta1 = CosInverse(theta);
                return CosTransform(theta1);
            }

            return CosTransform(theta);
        }
    }
}
