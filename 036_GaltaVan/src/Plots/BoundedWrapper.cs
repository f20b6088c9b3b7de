/*
 * Defines a behavior type that adds nothing to its base class.
 */
namespace Plots
{
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public class BoundedWrapper : ItemBehaviorBase
    {
        /// <summary>
        /// Internal, so only this assembly can construct one.
        /// </summary>
        internal BoundedWrapper(PlotElement element, int index) : base(element, index)
        {
        }
    }
}
