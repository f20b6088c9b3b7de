/*
 * Holds one tick step value for a standard axis and compares it exactly with others.
 */
namespace Plots
{
    public class TickSpacing : EquatableValue
    {
        private double step;

        public TickSpacing(double step)
        {
            this.step = step;
        }

        public override AxisKind Key
        {
            get { return AxisKind.Standard; }
        }

        public double Step
        {
            get { return step; }
        }

        public override bool Equals(EquatableValue eq)
        {
            // Equal only when the runtime types match exactly and the steps compare equal as
            // doubles.
            return ((eq.GetType()==this.GetType()) && ((TickSpacing) eq).step==this.step);
        }
    }
}
