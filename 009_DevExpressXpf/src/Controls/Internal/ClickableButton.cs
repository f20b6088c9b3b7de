/*
 * Base control that turns left-button mouse input into a bubbling Click routed event. A left press
 * captures the mouse and sets IsPressed. While the button is held and the mouse captured, moving
 * the pointer sets IsPressed according to whether the pointer is inside the control's bounds.
 * Releasing the button gives up the capture, clears IsPressed and raises Click only if IsPressed
 * was still true, so a press dragged off the control and released outside does not click. Losing
 * the capture any other way also clears IsPressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;

namespace DevExpress.Xpf.Controls.Internal {
    public abstract class ClickableButton : Control {
        public static readonly RoutedEvent ClickEvent;
        public static readonly DependencyProperty IsPressedProperty;
        static readonly DependencyPropertyKey IsPressedPropertyKey;

        static ClickableButton() {
            DependencyPropertyRegistrator<ClickableButton>.New()
                .RegisterReadOnly(d => d.IsPressed, out IsPressedPropertyKey, out IsPressedProperty, false);

            // The Click event bubbles, so ancestors can handle clicks from any ClickableButton
            // below them.
            ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(BreadcrumbButton));
        }

        public event RoutedEventHandler Click {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public bool IsPressed {
            get { return (bool)GetValue(IsPressedProperty); }
            private set { SetValue(IsPressedPropertyKey, value); }
        }
        protected override void OnLostMouseCapture(MouseEventArgs e) {
            SetIsPressed(false);
            base.OnLostMouseCapture(e);
        }
        /// <summary>
        /// The press and the release are both marked handled, so parent elements do not also react
        /// to this button's mouse clicks.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            e.Handled = true;
            ProcessMouseLeftButtonDown(() => GetIsMousePressed(e));
            base.OnMouseLeftButtonDown(e);
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            e.Handled = true;
            ProcessMouseLeftButtonUp();
            base.OnMouseLeftButtonUp(e);
        }
        protected override void OnMouseMove(MouseEventArgs e) {
            ProcessMouseMove(e);
            base.OnMouseMove(e);
        }
        /// <summary>
        /// Hit-tests the mouse position against a rectangle with this control's RenderSize, and
        /// writes IsPressed only when its value actually changes.
        /// </summary>
        protected virtual void UpdateIsPressed() {
            Rect contentRect = new Rect(new Point(), RenderSize);
            if(contentRect.Contains(Mouse.GetPosition(this))) {
                if(!IsPressed)
                    SetIsPressed(true);
            } else {
                if(IsPressed)
                    SetIsPressed(false);
            }
        }
        /// <summary>
        /// When the arguments carry button state, that state is used; otherwise, as for plain mouse
        /// moves, the global left-button state is read.
        /// </summary>
        bool GetIsMousePressed(MouseEventArgs e) {
            return (e as MouseButtonEventArgs).Return(
                x => x.ButtonState == MouseButtonState.Pressed,
                () => Mouse.LeftButton == MouseButtonState.Pressed);
        }
        /// <summary>
        /// The press state is read once before capturing and again after it. If the button is no
        /// longer down by the time the capture succeeds, the capture is released at once and
        /// IsPressed stays false.
        /// </summary>
        void ProcessMouseLeftButtonDown(Func<bool> getIsPressed) {
            if(!getIsPressed())
                return;
            CaptureMouse();
            if(IsMouseCaptured) {
                bool isPressed = getIsPressed();
                if(isPressed && !IsPressed)
                    SetIsPressed(true);
                if(!isPressed)
                    ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// IsPressed is saved before it is cleared, because that saved value decides whether Click
        /// is raised.
        /// </summary>
        void ProcessMouseLeftButtonUp() {
            bool isPressed = IsPressed;
            if(IsMouseCaptured)
                ReleaseMouseCapture();
            SetIsPressed(false);
            if(isPressed)
                RaiseClickEvent();
        }
        /// <summary>
        /// Marks the move handled and updates IsPressed only while the button is held and this
        /// control owns the capture.
        /// </summary>
        void ProcessMouseMove(MouseEventArgs e) {
            if(GetIsMousePressed(e) && IsMouseCaptured) {
                e.Handled = true;
                UpdateIsPressed();
            }
        }
        private void RaiseClickEvent() {
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
        /// <summary>
        /// Releasing clears the local value instead of writing false, so IsPressed returns to its
        /// registered default of false.
        /// </summary>
        private void SetIsPressed(bool pressed = true) {
            if(pressed) {
                SetValue(IsPressedPropertyKey, pressed);
            } else {
                ClearValue(IsPressedPropertyKey);
            }
        }
    }
}
