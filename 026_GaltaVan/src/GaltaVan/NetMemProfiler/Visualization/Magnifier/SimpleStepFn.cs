/*
 * Clamps a value to the range 0 to 1: -0.3 gives 0, 1.7 gives 1, 0.4 stays 0.4.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
    class SimpleStepFn
    {
        public SimpleStepFn()
        {
        }

        internal double EvaluateStep(double x)
        {
            if (x < 0)
                return 0;
            if (x > 1)
                return 1;
            else
                return x;
        }
    }
}
