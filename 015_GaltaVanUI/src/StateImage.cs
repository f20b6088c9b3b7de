using System;
using System.Drawing;

namespace GaltaVan.UI
{
	/// <summary>
	/// An overlay image drawn at an offset (X, Y) inside an element's frame.
	/// </summary>
	public class StateImage
	{
		private readonly int x;
		private readonly int y;
		private readonly Image image;

		public StateImage(int x, int y, Image image)
		{
			this.x = x;
			this.y = y;
			this.image = image;
		}

		public int X
		{
			get { return x; }
		}

		public int Y
		{
			get { return y; }
		}

		public Image Image
		{
			get { return image; }
		}
	}
}
