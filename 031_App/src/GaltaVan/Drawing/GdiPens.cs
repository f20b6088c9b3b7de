using System.Drawing;

namespace GaltaVan.Drawing
{
	/// <summary>
	/// Provides commonly used GdiPens.
	/// </summary>
	public class GdiPens
	{
		/// <summary>
		/// The constructor is private because the class only hands out shared pens through its
		/// static properties.
		/// </summary>
		private GdiPens()
		{
		}

        private static GdiPen blackPen;

		/// <summary>
		/// Gets a black GdiPen.
		/// </summary>
		public static GdiPen Black
		{
			get
			{
                // Lazy creation without a lock: concurrent first access may build two pens and
                // keep one, and the shared pen is never disposed.
                if (blackPen == null)
                    blackPen = new GdiPen(Color.Black);

                return blackPen;
			}
		}

        private static GdiPen whitePen;

		/// <summary>
		/// Gets a white GdiPen.
		/// </summary>
		public static GdiPen White
		{
			get
			{
                if (whitePen == null)
                    whitePen = new GdiPen(Color.White);

                return whitePen;
			}
		}

        private static GdiPen cyanPen;

		/// <summary>
		/// Gets a cyan GdiPen.
		/// </summary>
		public static GdiPen Cyan
		{
			get
			{
                if (cyanPen == null)
                    cyanPen = new GdiPen(Color.Cyan);

                return cyanPen;
			}
		}

        private static GdiPen redPen;

		/// <summary>
		/// Gets a red GdiPen.
		/// </summary>
		public static GdiPen Red
		{
			get
			{
                if (redPen == null)
                    redPen = new GdiPen(Color.Red);

                return redPen;
			}
		}
	}
}
