// Stand-in for yFiles' geometry values (yWorks.yFiles.Algorithms.Geometry and yWorks.yFiles.Util.Geom).
namespace yWorks.yFiles.Algorithms.Geometry
{
    public struct YPoint
    {
        public YPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
    }

    public struct YDimension
    {
        public YDimension(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public class YRectangle
    {
        public YRectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    /// <summary>An upright rectangle given by its lower-left anchor, as a label box is.</summary>
    public class YOrientedRectangle
    {
        public YOrientedRectangle(double anchorX, double anchorY, double width, double height)
        {
            AnchorX = anchorX;
            AnchorY = anchorY;
            Width = width;
            Height = height;
        }

        public double AnchorX { get; }
        public double AnchorY { get; }
        public double Width { get; }
        public double Height { get; }

        /// <summary>
        /// With no up vector, this box is always upright; a rotated yFiles oriented rectangle gives
        /// a larger bounding box.
        /// </summary>
        public YRectangle BoundingBox => new YRectangle(AnchorX, AnchorY - Height, Width, Height);
    }
}

namespace yWorks.yFiles.Util.Geom
{
    public class Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public class Insets
    {
        public Insets(double top, double left, double bottom, double right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public double Top { get; }
        public double Left { get; }
        public double Bottom { get; }
        public double Right { get; }
    }
}
