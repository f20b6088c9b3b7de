/*
 * Holds four integer edge distances. Horizontal and Vertical add opposite edges, so left 4 and
 * right 6 give a Horizontal of 10.
 */
namespace GaltaVan.UI
{
    public struct Margins
    {
        /// <summary>
        /// The fields are public and are also wrapped by properties, so both routes change the same
        /// value. A default Margins has all four edges at zero.
        /// </summary>
        public int left;
        public int right;
        public int top;
        public int bottom;

        public Margins(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        public int Right
        {
            get { return right;}
            set { right = value; }
        }

        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        public int Horizontal
        {
            get { return left + right; }
        }

        public int Vertical
        {
            get { return top + bottom; }
        }
    }      
}
