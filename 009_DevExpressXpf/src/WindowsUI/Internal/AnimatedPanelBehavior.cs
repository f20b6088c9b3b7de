/*
 * Keeps the attached element's Width in step with this behavior's own Width dependency property.
 * Each change to the property is copied to the element once one is attached. Attaching copies the
 * current value a single time, so a value set before attachment still reaches the element.
 */
using DevExpress.Xpf.WindowsUI.Base;
using DevExpress.Mvvm.UI.Interactivity;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI.Internal {
    public class AnimatedPanelBehavior : Behavior<FrameworkElement> {
        public static readonly DependencyProperty WidthProperty;

        static AnimatedPanelBehavior() {
            var registrator = new DependencyPropertyRegistrator<AnimatedPanelBehavior>();
            // The default is NaN, which WPF treats as automatic width, so a behavior whose Width
            // is never set leaves the element sized by layout.
            registrator.Register("Width", ref WidthProperty, double.NaN, (d, e) => ((AnimatedPanelBehavior)d).OnWidthChanged((double)e.OldValue, (double)e.NewValue));
        }

        public double Width {
            get { return (double)GetValue(AnimatedPanelBehavior.WidthProperty); }
            set { base.SetValue(AnimatedPanelBehavior.WidthProperty, value); }
        }

        private void OnWidthChanged(double oldValue, double newValue) {
            if (base.AssociatedObject != null)
                base.AssociatedObject.Width = newValue;
        }

        protected override void OnAttached() {
            base.OnAttached();
            if (base.AssociatedObject != null)
                base.AssociatedObject.Width = Width;
        }
    }
}
