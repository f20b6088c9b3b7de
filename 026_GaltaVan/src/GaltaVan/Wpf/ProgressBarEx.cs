using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace GaltaVan.Wpf
{
    /// <summary>
    /// Helper class for styling progress bar.
    /// </summary>
    public class ProgressBarEx : ProgressBar
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressBarEx"/> class.
        /// </summary>
        public ProgressBarEx()
        {
        }
        /// <summary>
        /// This is assigned from the PART_Indicator template part in OnApplyTemplate. The layout
        /// overrides rely on that having happened before the first measure.
        /// </summary>
        private FrameworkElement _indicator = null;

        /// <summary>
        /// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the <see cref="T:System.Windows.FrameworkElement"/>-derived class.
        /// </summary>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its calculations of child element sizes.
        /// </returns>
        /// <param name="constraint">An upper limit <see cref="T:System.Windows.Size"/> that should not be exceeded.</param>
        protected override Size MeasureOverride(Size constraint)
        {
            if (_indicator != null)
            {
                double width = _indicator.Width;
                // The indicator stays hidden from the measure pass until the base arrange has sized
                // it. This way it is only shown at its arranged size.
                _indicator.Visibility = Visibility.Hidden;
            }
            return base.MeasureOverride(constraint);
        }

        /// <summary>
        /// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:System.Windows.FrameworkElement"/> derived class.
        /// </summary>
        /// <returns>
        /// The actual size that is used after the element is arranged in layout.
        /// </returns>
        /// <param name="arrangeBounds">The final area within the parent that this object should use to arrange itself and its children.</param>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size size = base.ArrangeOverride(arrangeBounds);
            // Visibility is restored only after the base arrange, and this pairs with the hide in
            // MeasureOverride.
            if (_indicator != null)
            {
                _indicator.Visibility = Visibility.Visible;
            }
            return size;
        }
        
        /// <summary>
        /// Apply a template to an element.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as-cast yields null when the template has no PART_Indicator or that part is not
            // a FrameworkElement.
            _indicator = GetTemplateChild("PART_Indicator") as FrameworkElement;
        }
    }
}
