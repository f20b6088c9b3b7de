/*
 * Copies the values of a MouseEventArgs into a new object whose X and Y are floats, so code
 * receiving it can work with fractional coordinates.
 */
namespace GaltaVan.UI
{
    using System.Windows.Forms;

    public class FloatMouseEventArgs
    {
        float x;
        float y;
        int clicks;
        MouseButtons button;
        int delta;

        /// <summary>
        /// A snapshot taken at construction: the integer X and Y are widened to float, while
        /// button, click count and wheel delta are stored unchanged.
        /// </summary>
        public FloatMouseEventArgs(MouseEventArgs e)
        {
            x = e.X;
            y = e.Y;
            clicks = e.Clicks;
            button = e.Button;
            delta = e.Delta;
        }

        public float X
        {
            get
            {
                return x;
            }
        }

        public float Y
        {
            get
            {
                return y;
            }
        }

        public int Clicks
        {
            get
            {
                return clicks;
            }
        }

        public MouseButtons Button
        {
            get
            {
                return button;
            }
        }

        public int Delta
        {
            get
            {
                return delta;
            }
        }
    }
}
