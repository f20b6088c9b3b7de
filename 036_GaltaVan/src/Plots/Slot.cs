/*
 * Slot adds nothing itself and only passes its element and index to ItemBehaviorBase.
 */
namespace Plots
{
    public class Slot : ItemBehaviorBase {
        /// <summary>
        /// Internal, so only code in this assembly can create one.
        /// </summary>
        internal Slot(PlotElement element, int index): base(element,index) {

        }
    }
}
