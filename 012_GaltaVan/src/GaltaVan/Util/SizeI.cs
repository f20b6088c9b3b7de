using System;

namespace GaltaVan.Util
{
    /// <summary>
    /// Embodies an integer size
    /// </summary>
    [Serializable()]
    public struct SizeI
    {
        /// <summary>
        /// Gets the width of the size
        /// </summary>
        public readonly int Width;
        /// <summary>
        /// Gets the height of the size
        /// </summary>
        public readonly int Height;

        /// <summary>
        /// Creates a new size.
        /// </summary>
        /// <param name="width">Initial width</param>
        /// <param name="height">Initial height</param>
        public SizeI(int width, int height)
        {
            // The fields are readonly, so a size cannot change after construction. No range check
            // is made, so negative values are kept as given.
            this.Width = width;
            this.Height = height;
        }
    }
}
