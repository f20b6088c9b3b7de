using System;
using System.Drawing;
using System.Collections.Generic;
using DevExpress.Utils;





namespace GaltaVan.UI{
	/// <summary>
	/// Builds an image collection, adding each distinct image only once.
	/// </summary>
	public sealed class ImageListBuilder
	{
		// store of images that already has been added to imageList -- caching is needed since fileIcon.ToBitmap will return slightly different bitmaps every time it is called 
		Dictionary<Image, int> m_addedImages = new Dictionary<Image, int>();
		/// <summary>
		/// Null only after InitInitialImages is given null; the constructors always create a
		/// collection.
		/// </summary>
		DevExpress.Utils.ImageCollection imageList;

        public DevExpress.Utils.ImageCollection getImageList()
        {
            return imageList;
        }

		/// <summary>
		/// The method adds an image to the list, and returns the earlier image-index if the same image
		/// has been added before, and otherwise the image is added, and the image-index is returned.
		/// </summary>
		public int addImage(Image image)
		{
			if ( image==null )
			{ throw new ArgumentNullException("image", "image cannot be null"); }
			// return result if image is already in cache
			int index;
			// The cache lookup uses the Image instance's equality, so the same object added twice
			// returns its first index.
			if ( m_addedImages.TryGetValue(image, out index) )
			{ return index; }
			
			// add image to list, cache and return result
			imageList.Images.Add(image);
			
			// The new image is assumed to be last in the collection; if the collection was changed
			// elsewhere, the cached indices may not match.
			index = imageList.Images.Count - 1;
			m_addedImages.Add(image, index);
			return index;
		}

		/// <summary>
		/// Creates an empty list with a transparent color set.
		/// </summary>
		public ImageListBuilder(Size size, Color backColor)
		{
			imageList = new DevExpress.Utils.ImageCollection();
            imageList.ImageSize = size;
            imageList.TransparentColor = backColor;
		}

		/// <summary>
		/// Overload
		/// </summary>
		public ImageListBuilder(int width, int height, Color backColor) : this( new Size(width, height), backColor)
		{}

		/// <summary>
		/// Use a predetermined list instead of the internal list
		/// Useful when reusing the builder for more than one list, instead 
		/// of making a builder for each list.
		/// </summary>
		/// <param name="initialImages"></param>
		internal void InitInitialImages(DevExpress.Utils.ImageCollection initialImages)
		{
			imageList = initialImages;
			// Cached indices refer to the old collection, so they are dropped when the collection
			// is swapped.
			m_addedImages.Clear();
		}
	}
}
