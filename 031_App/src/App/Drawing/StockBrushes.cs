/*
 * Lazily creates one solid brush source each for black, white, cyan and red and hands out the same
 * instance on every later access; the private constructor keeps the class from being instantiated.
 */
using System.Drawing;



namespace App.Drawing
{
    public class StockBrushes
    {
        private static BrushSource black;

        private static BrushSource white;

        private static BrushSource cyan;

        private static BrushSource red;

        private StockBrushes()
		{
		}

        public static BrushSource Black
		{
			get
			{
				// The first access creates the source; later accesses return it, so all callers
				// share its cached brushes.
				if (StockBrushes.black == null)
				{
					StockBrushes.black = new SolidBrushSource(System.Drawing.Color.Black);
				}
				return StockBrushes.black;
			}
		}

        public static BrushSource White
		{
			get
			{
				if (StockBrushes.white == null)
				{
					StockBrushes.white = new SolidBrushSource(System.Drawing.Color.White);
				}
				return StockBrushes.white;
			}
		}

        public static BrushSource Cyan
		{
			get
			{
				if (StockBrushes.cyan == null)
				{
					StockBrushes.cyan = new SolidBrushSource(System.Drawing.Color.Cyan);
				}
				return StockBrushes.cyan;
			}
		}

        public static BrushSource Red
		{
			get
			{
				if (StockBrushes.red == null)
				{
					StockBrushes.red = new SolidBrushSource(System.Drawing.Color.Red);
				}
				return StockBrushes.red;
			}
		}
    }
}
