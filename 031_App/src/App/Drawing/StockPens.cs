/*
 * Lazily creates one shared pen each for black, white, cyan and red and returns the same instance
 * afterward.
 */
using System.Drawing;



namespace App.Drawing
{
    public class StockPens
    {
        private static StrokePen black;

        private static StrokePen white;

        private static StrokePen red;

        private static StrokePen cyan;

        private StockPens()
		{
		}

        public static StrokePen Black
		{
			get
			{
				if (black == null)
				{
					// Interned with width 1, flat cap, miter join and solid dash, so it shares
					// state with any new StrokePen of the same color.
					black = new StrokePen(Color.Black);
				}
				return black;
			}
		}

        public static StrokePen White
		{
			get
			{
				if (white == null)
				{
					white = new StrokePen(Color.White);
				}
				return white;
			}
		}

        public static StrokePen Cyan
		{
			get
			{
				if (cyan == null)
				{
					cyan = new StrokePen(Color.Cyan);
				}
				return cyan;
			}
		}

        public static StrokePen Red
		{
			get
			{
				if (red == null)
				{
					red = new StrokePen(Color.Red);
				}
				return red;
			}
		}
    }
}
