using System.Drawing;

namespace GaltaVan.UI
{
    /// <summary>
    /// Test whether an element exists at a certain pixel in a image.
    /// </summary>
    public interface IImageElementHitTester
    {
        /// <summary>
        /// Test whether an element exists at a pixel in the image.
        /// </summary>
        /// <param name="x">The x coordinate of the pixel (according to the underlying
        /// rendering system, as defined by the transform of the underlying rendering
        /// system).</param>
        /// <param name="y">The y coordinate of the pixel (according to the underlying
        /// rendering system, as defined by the transform of the underlying rendering
        /// system).</param>
        /// <returns>The unique identifier of the element at the pixel, or -1 if no
        /// element was present.</returns>
        int elementAt(int x, int y);

        /// <summary>
        /// Returns the identifiers of all elements inside the rectangle, in the same coordinates as
        /// elementAt.
        /// </summary>
        int[] elementsInRect(Rectangle rect);
    }
}
