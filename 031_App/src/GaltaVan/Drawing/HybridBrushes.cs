namespace GaltaVan.Drawing
{
    /// <summary>
    /// Holds one shared solid brush per named colour, created on first access.
    /// </summary>
    public sealed class HybridBrushes
    {
        static HybridBrush black;
        static HybridBrush white;
        static HybridBrush cyan;

        private HybridBrushes() { }

        public static HybridBrush Black
        {
            get
            {
                // The brush is created on the first read and then shared by every caller; the
                // field is never reset.
                if (black == null)
                    black = new HybridSolidBrush(System.Drawing.Color.Black);
                return black;
            }
        }

        public static HybridBrush White
        {
            get
            {
                if (white == null)
                    white = new HybridSolidBrush(System.Drawing.Color.White);
                return white;
            }
        }

        public static HybridBrush Cyan
        {
            get
            {
                if (cyan == null)
                    cyan = new HybridSolidBrush(System.Drawing.Color.Cyan);
                return cyan;
            }
        }
    }
}
