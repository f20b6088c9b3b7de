using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    /// <summary>
    /// Places each child at its left margin, with its vertical center at the attached Position. The
    /// panel asks for the width of its widest child including margins, and for no height.
    /// </summary>
    public class LayerNavigationPanel : Panel
    {
        #region Fields

        /// <summary>
        /// Identifies the <see cref="Position"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.RegisterAttached(
            "Position",
            typeof(double),
            typeof(LayerNavigationPanel),
            new FrameworkPropertyMetadata(0.0, //default value
                                          FrameworkPropertyMetadataOptions.AffectsParentMeasure)); //causes MeasureOverride() to be invoked
        #endregion

        #region Constructors


        public LayerNavigationPanel()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the value of the <see cref="Position"/> attached property for a specified <see cref="DependencyObject"/>.
        /// </summary>
        /// <param name="obj">The object from which the property value is read.</param>
        /// <returns>The vertical center position for the object.</returns>
        public static double GetPosition(DependencyObject obj)
        {
            return (double)obj.GetValue(LayerNavigationPanel.PositionProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="Position"/> attached property to a specified <see cref="DependencyObject"/>.
        /// </summary>
        /// <param name="obj">The object to which the attached property is written.</param>
        /// <param name="value">The required vertical center position.</param>
        public static void SetPosition(DependencyObject obj, double value)
        {
            obj.SetValue(LayerNavigationPanel.PositionProperty, value);
        }

        /// <summary>
        /// Provides the behavior for the Measure pass of layout. Classes can override this method to
        /// define their own Measure pass behavior.
        /// </summary>
        /// <param name="availableSize">The available size that was given by the parent during the parent's
        /// measure pass.</param>
        /// <returns>The desired size of this element in layout.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            var maxWidth = 0.0;
            // Each child gets the full available size. Position does not limit how children
            // measure.
            foreach (UIElement child in InternalChildren)
            {
                // Have the child measure itself
                child.Measure(availableSize);

                // Child should now know its DesiredSize, so include its width and horizontal margins
                double width = child.DesiredSize.Width;
                FrameworkElement fe = child as FrameworkElement;
                if (fe != null)
                {
                    width += fe.Margin.Left + fe.Margin.Right;
                }

                maxWidth = Math.Max(width, maxWidth);
            }

            // Zero height means the panel claims no vertical space. Children placed by Position
            // can extend beyond its bounds.
            return new Size(maxWidth, 0);            
        }

        /// <summary>
        /// When overridden in a derived class,
        /// positions child elements and determines a size for a <see cref="FrameworkElement"/> derived class.
        /// </summary>
        /// <param name="finalSize">The final area within the parent that this object
        /// should use to arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Arranged each of the children in our list
            foreach (UIElement child in this.Children)
            {
                // Get central position
                double position = LayerNavigationPanel.GetPosition(child);

                // Get child desired size
                Size childSize = child.DesiredSize;

                // The desired size holds the child's margins, and the child applies them itself when
                // it arranges, so the rectangle starts at 0 and the child lands at its left margin.
                // Have the child arrange itself centered at its position
                child.Arrange(new Rect(0, position - childSize.Height / 2, childSize.Width, childSize.Height));
            }

            // The full final size is always taken, whatever the children need.
            return finalSize;
        }
        #endregion

    }
}
