/*
 * Hosts a progress bar whose width and horizontal alignment follow two dependency properties.
 * UpdateAlignment copies both onto the bar after construction and on every change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public partial class ProgressControl : UserControl
    {
        public ProgressControl()
        {
            InitializeComponent();
            UpdateAlignment();
        }

        /// <summary>
        /// Defaults to 200 pixels. NaN means no fixed width, and the bar then stretches.
        /// </summary>
        public static readonly DependencyProperty ProgressWidthProperty = DependencyProperty.Register("ProgressWidth",
            typeof(double), typeof(ProgressControl), new PropertyMetadata(200.0, (s, e) => { ((ProgressControl)s).UpdateAlignment(); }));

        public static readonly DependencyProperty ProgressAlignmentProperty = DependencyProperty.Register("ProgressAlignment",
            typeof(HorizontalAlignment), typeof(ProgressControl), new PropertyMetadata(HorizontalAlignment.Center, (s, e) => { ((ProgressControl)s).UpdateAlignment(); }));

        public double ProgressWidth
        {
            get { return (double)GetValue(ProgressWidthProperty); }
            set { SetValue(ProgressWidthProperty, value); }
        }

        public HorizontalAlignment ProgressAlignment
        {
            get { return (HorizontalAlignment)GetValue(ProgressAlignmentProperty); }
            set { SetValue(ProgressAlignmentProperty, value); }
        }


        /// <summary>
        /// Example: ProgressWidth NaN with alignment Center gives Width NaN and Stretch; 150 with
        /// Right gives a 150-pixel bar at the right. The null check skips the update while
        /// progressBar is unassigned.
        /// </summary>
        private void UpdateAlignment()
        {
            double progW = this.ProgressWidth;
            if (this.progressBar != null)
            {
                this.progressBar.Width = progW;
                this.progressBar.HorizontalAlignment = double.IsNaN(progW) ? HorizontalAlignment.Stretch : this.ProgressAlignment;
            }
        }
    }
}
