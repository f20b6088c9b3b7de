// Stand-in for DevExpress WPF Editors flyout: a content control shown in a WPF popup at a placement target, with the
// window subscription hooks that a subclass can override.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DevExpress.Xpf.Editors.Flyout
{
    public enum FlyoutPlacement { Left, Top, Right, Bottom }

    public class FlyoutSettings
    {
        public FlyoutPlacement Placement { get; set; } = FlyoutPlacement.Top;
    }

    public class FlyoutControl : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(FlyoutControl),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((FlyoutControl)d).OnIsOpenChanged((bool)e.NewValue)));
        public static readonly DependencyProperty StaysOpenProperty =
            DependencyProperty.Register("StaysOpen", typeof(bool), typeof(FlyoutControl), new PropertyMetadata(false));
        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(FlyoutControl), new PropertyMetadata(null));

        Window window;

        public event EventHandler Closed;

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }

        public UIElement PlacementTarget
        {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        public bool FollowTarget { get; set; }

        public FlyoutSettings Settings { get; set; }

        public Duration AnimationDuration { get; set; }

        /// <summary>While open, the flyout follows its window (moves, deactivation); these hook and unhook it.</summary>
        protected virtual void SubscribeWindowCore()
        {
            window.Deactivated += OnWindowDeactivated;
        }

        protected virtual void UnsubscribeWindowCore()
        {
            window.Deactivated -= OnWindowDeactivated;
        }

        void OnWindowDeactivated(object sender, EventArgs e)
        {
            if (!StaysOpen)
                IsOpen = false;
        }

        /// <summary>
        /// Opening only hooks the window's deactivation in this stub and the content is shown
        /// nowhere, unlike DevExpress, which shows it in a popup by the placement target.
        /// </summary>
        void OnIsOpenChanged(bool open)
        {
            if (open)
            {
                window = Window.GetWindow(PlacementTarget ?? this);
                if (window != null)
                    SubscribeWindowCore();
            }
            else
            {
                if (window != null)
                    UnsubscribeWindowCore();
                window = null;
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
