using GaltaVan.UI.Plots;
using GaltaVan.Util;

namespace GaltaVan.UI.Plots
{
    /// <summary>
    /// Fast vector only creates entries
    /// when needed, this is handy when creating a lot of objects that
    /// the application creats and clears often
    /// The actual code for clearing is in withe fastVector
    /// </summary>
    public sealed class FastRectVector : FastVector
    {

        protected override object createObject()
        {
            return new Rect();
        }

        /// <summary>
        /// Fills a pooled Rect in place, so no allocation happens once the pool is large enough.
        /// </summary>
        public void addRectangle(int x, int y, int width, int height)
        {
            Rect rect = (Rect)getNewObject();
            rect.setBounds(x, y, width, height);
        }

        /// <summary>
        /// Copies the bounds into a pooled Rect instead of storing the caller's instance.
        /// </summary>
        public void addRectangle(Rect rect)
        {
            Rect newRect = (Rect)getNewObject();
            newRect.setBounds(rect);
        }

        public Rect rectangleAt(int index)
        {
            return (Rect)this[index];
        }
    }
}
