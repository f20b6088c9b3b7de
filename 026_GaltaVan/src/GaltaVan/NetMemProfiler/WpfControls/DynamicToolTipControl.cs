/*
 * Fetches a tooltip when the mouse enters the control and shows it in a popup that this control
 * opens and closes itself. On mouse enter, UpdateToolTip asks ToolTipCommand for content, then the
 * bubbling GetToolTip event, and stores the result in ActiveToolTip. The coerced ToolTip property
 * then returns that content. When WPF is about to open the tooltip, OnToolTipOpening cancels it
 * and shows the same content in a HoverWindow. Leaving the control or the popup runs CheckClose,
 * which closes after a short grace period; ClearToolTip then restores the plain ToolTip value.
 */
using System; using System.Diagnostics; 
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GaltaVan.NetMemProfiler.Core.UI;
using GaltaVan.NetMemProfiler.Mvvm;
using GaltaVan.Wpf;
using GaltaVan.NetMemProfiler.Core;
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    /// <summary>
    /// Decorator whose Child, when it is a TextBlock, is checked for trimmed text, so the tooltip
    /// source can tell whether the full text is hidden.
    /// </summary>
    public class DynamicToolTipControl : Decorator
    {
        /// <summary>
        /// Default value of ToolTipCommand. Static field initializers run before the static
        /// constructor body, so this instance already exists when ToolTipCommandProperty is
        /// registered with it.
        /// </summary>
        public static RoutedCommand GetToolTipCommand = new RoutedCommand();
        public static RoutedEvent GetToolTipEvent;

        /// <summary>
        /// Holds the content fetched on mouse enter. The key is private, so only this class can set
        /// it, and OnCoerceToolTip reads it to override ToolTip.
        /// </summary>
        private static readonly DependencyPropertyKey ActiveToolTipPropertyKey = DependencyProperty.RegisterReadOnly(
            "ActiveToolTip", typeof(object), typeof(DynamicToolTipControl), new PropertyMetadata());

        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness",
            typeof(Thickness), typeof(DynamicToolTipControl));

        public static readonly DependencyProperty BorderForegroundProperty = DependencyProperty.Register("BorderForeground",
            typeof(Brush), typeof(DynamicToolTipControl));

        public static readonly DependencyProperty BorderPaddingProperty = DependencyProperty.Register("BorderPadding",
            typeof(Thickness), typeof(DynamicToolTipControl));

        public static readonly DependencyProperty BorderBackgroundProperty = DependencyProperty.Register("BorderBackground",
            typeof(Brush), typeof(DynamicToolTipControl));

        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush",
            typeof(Brush), typeof(DynamicToolTipControl));
        
        /// <summary>
        /// Assigned in the static constructor so its default can be GetToolTipCommand. A handler
        /// receives a DynamicToolTipCommandParameter and may set its ToolTip.
        /// </summary>
        public static readonly DependencyProperty ToolTipCommandProperty;
        
        public static readonly DependencyProperty ToolTipCommandParameterProperty = DependencyProperty.Register("ToolTipCommandParameter", typeof(object), typeof(DynamicToolTipControl));

        /// <summary>
        /// Executed with a null parameter by ClearToolTip, while the active tooltip is still set.
        /// </summary>
        public static readonly DependencyProperty ToolTipCloseCommandProperty = DependencyProperty.Register("ToolTipCloseCommand",
            typeof(ICommand), typeof(DynamicToolTipControl));

        /// <summary>
        /// Set while the custom popup is shown. It stops UpdateToolTip from refetching and stops
        /// the MouseLeave class handler from clearing content.
        /// </summary>
        private HoverWindow popup;
        /// <summary>
        /// The Border inside the popup; its MouseLeave and IsMouseOver decide, together with this
        /// control's, when the popup closes.
        /// </summary>
        private FrameworkElement popupChild;

        /// <summary>
        /// The pending delayed close, or null when none is scheduled, so at most one timer runs.
        /// </summary>
        private DispatcherTimer closeTimer;
        /// <summary>
        /// One delegate instance is kept so ImmediateClose can remove the same handler from both
        /// MouseLeave events; a fresh lambda would not unsubscribe.
        /// </summary>
        private MouseEventHandler mouseHandler;

        public DynamicToolTipControl()
        {
            this.mouseHandler = (s, me) =>
            {
                this.CheckClose();
            };
        }

        static DynamicToolTipControl()
        {
            Type ownerType = typeof(DynamicToolTipControl);

            // ToolTip is coerced so fetched content takes precedence over any ToolTip set from
            // outside. The CoerceValue calls elsewhere re-run this callback.
            FrameworkElement.ToolTipProperty.OverrideMetadata(ownerType,
                new FrameworkPropertyMetadata(null, OnCoerceToolTip));

            // handledEventsToo is true, so fetching and clearing still run when the mouse event
            // was already marked handled.
            EventManager.RegisterClassHandler(ownerType, UIElement.MouseEnterEvent, new MouseEventHandler(OnDynamicToolTipControlMouseEnter), true);
            EventManager.RegisterClassHandler(ownerType, UIElement.MouseLeaveEvent, new MouseEventHandler(OnDynamicToolTipControlMouseLeave), true);

            // Bubbles from this control, so an ancestor can supply content when the command yields
            // none.
            GetToolTipEvent = EventManager.RegisterRoutedEvent(
                "GetToolTip", RoutingStrategy.Bubble, typeof(DynamicToolTipEventHandler), ownerType);

            ToolTipCommandProperty = DependencyProperty.Register(
                "ToolTipCommand", typeof(ICommand), ownerType, new PropertyMetadata(GetToolTipCommand));
        }

        public Thickness BorderThickness
        {
            get
            {
                return (Thickness)GetValue(BorderThicknessProperty);
            }
            set
            {
                SetValue(BorderThicknessProperty, value);
            }
        }

        public Brush BorderBackground
        {
            get
            {
                return (Brush)GetValue(BorderBackgroundProperty);
            }
            set
            {
                SetValue(BorderBackgroundProperty, value);
            }
        }

        public Brush BorderForeground
        {
            get
            {
                return (Brush)GetValue(BorderForegroundProperty);
            }
            set
            {
                SetValue(BorderForegroundProperty, value);
            }
        }

        public Thickness BorderPadding
        {
            get
            {
                return (Thickness)GetValue(BorderPaddingProperty);
            }
            set
            {
                SetValue(BorderPaddingProperty, value);
            }
        }

        public Brush BorderBrush
        {
            get
            {
                return (Brush)GetValue(BorderBrushProperty);
            }
            set
            {
                SetValue(BorderBrushProperty, value);
            }
        }
        
        public ICommand ToolTipCommand
        {
            get { return (ICommand)GetValue(ToolTipCommandProperty); }
            set { SetValue(ToolTipCommandProperty, value); }
        }

        public object ToolTipCommandParameter
        {
            get { return GetValue(ToolTipCommandParameterProperty); }
            set { SetValue(ToolTipCommandParameterProperty, value); }
        }

        public ICommand ToolTipCloseCommand
        {
            get { return (ICommand)GetValue(ToolTipCloseCommandProperty); }
            set { SetValue(ToolTipCloseCommandProperty, value); }
        }
        
        /// <summary>
        /// Example: if ActiveToolTip holds a view model, ToolTip reads as that model even when XAML
        /// set a string; once ActiveToolTip is cleared and ToolTip is recoerced, the string
        /// returns.
        /// </summary>
        private static object OnCoerceToolTip(DependencyObject d, object baseValue)
        {
            object activeToolTip = ((DynamicToolTipControl)d).ActiveToolTip;
            if (activeToolTip != null)
            {
                return activeToolTip;
            }
            else
            {
                return baseValue;
            }
        }

        private object ActiveToolTip
        {
            get { return GetValue(ActiveToolTipPropertyKey.DependencyProperty); }
            set { SetValue(ActiveToolTipPropertyKey, value); }
        }

        /// <summary>
        /// While the popup is open, the pointer may be moving onto it, so clearing is left to
        /// CheckClose through mouseHandler.
        /// </summary>
        private static void OnDynamicToolTipControlMouseLeave(Object sender, MouseEventArgs e)
        {
            DynamicToolTipControl ctrl = (DynamicToolTipControl) sender;
            if(ctrl.popup == null)
                ctrl.ClearToolTip();
        }

        private static void OnDynamicToolTipControlMouseEnter(Object sender, MouseEventArgs e)
        {
            DynamicToolTipControl ctrl = (DynamicToolTipControl)sender;
            ctrl.UpdateToolTip();
        }
        

        public event RoutedEventHandler GetToolTip
        {
            add { AddHandler(DynamicToolTipControl.GetToolTipEvent, value); }
            remove { RemoveHandler(DynamicToolTipControl.GetToolTipEvent, value); }
        }

        /// <summary>
        /// WPF raises this when its tooltip service is about to show a non-null ToolTip. Marking
        /// the event handled cancels the standard tooltip, so only the HoverWindow appears.
        /// </summary>
        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            base.OnToolTipOpening(e);

            // Any earlier popup is closed first, so its handlers, timer and content do not linger
            // alongside the new ones.
            this.ImmediateClose();

            this.popup = new HoverWindow();
            Border border = new Border();
            this.popupChild = border;
            this.popup.HasContextMenuChanged += this.Popup_HasContextMenuChanged;

            // The popup border and this control both report leaving, so a move from one to the
            // other reaches CheckClose, which checks IsMouseOver on both.
            this.popupChild.MouseLeave += mouseHandler;
            this.MouseLeave += this.mouseHandler;

            // Content that implements IDynamicToolTip is initialised with the same command
            // parameter and trimming flag that UpdateToolTip gave the command.
            IDynamicToolTip dynamicToolTip = this.ToolTip as IDynamicToolTip;
            if(dynamicToolTip != null)
            {
                TextBlock textBlock = this.Child as TextBlock;
                bool isTextTrimmed = false;
                if(textBlock != null)
                {
                    isTextTrimmed = DevExpress.Xpf.Editors.Helpers.TextBlockService.CalcIsTextTrimmed(textBlock);
                }

                
                dynamicToolTip.Init(this.ToolTipCommandParameter, isTextTrimmed);
            }

            // Non-visual content, such as a view model or a string, is wrapped so a template or
            // ToString can render it inside the Border.
            UIElement toolTipElement = this.ToolTip as UIElement;
            if(toolTipElement == null)
            {
                toolTipElement = new ContentControl { Content = this.ToolTip};
            }

            border.Child = toolTipElement;
            this.popup.PlacementTarget = this;
            this.popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
            this.popup.Child = border;
            this.popup.StaysOpen = true; // Popup should be controlled by this class, not by WPF
            this.popup.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Deferred at Background priority, so it runs after pending higher-priority work such as
        /// input and layout, and the context menu state and IsMouseOver values are current.
        /// </summary>
        private void Popup_HasContextMenuChanged(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
            {
                this.CheckClose();
            }));
        }

        /// <summary>
        /// Reverses OnToolTipOpening and cancels any delayed close. It does nothing when neither a
        /// popup nor a timer exists.
        /// </summary>
        private void ImmediateClose()
        {
            if(this.popup != null)
            {
                // Handlers are removed before the fields are nulled. The tooltip element is then
                // detached from the Border, so a later OnToolTipOpening can parent the same
                // element again; a WPF element can have only one parent.
                this.MouseLeave -= this.mouseHandler;
                this.popupChild.MouseLeave -= this.mouseHandler;
                ((Border)this.popupChild).Child = null;

                this.popup.IsOpen = false;
                this.popup.HasContextMenuChanged -= this.Popup_HasContextMenuChanged;
                this.popup = null;
                this.popupChild = null;
            }

            if(this.closeTimer != null)
            {
                this.closeTimer.Stop();
                this.closeTimer = null;
            }            
        }

        /// <summary>
        /// Closing is decided in two passes. The first pass schedules a 100 ms timer; the tick
        /// calls back with immediateClose true, which closes only if the pointer is still off both
        /// elements and no context menu is open. Example: the pointer leaves the control at 0 ms
        /// and reaches the popup at 60 ms; at 100 ms the tick finds popupChild.IsMouseOver true and
        /// leaves the popup open.
        /// </summary>
        private void CheckClose(bool immediateClose = false)
        {
            bool shouldClose = false;
            if(this.popupChild != null)
            {
                // A hidden control closes at once, without the delay.
                if(!this.IsVisible)
                {
                    immediateClose = true;
                    shouldClose = true;
                }
                else
                {
                    shouldClose = !this.popupChild.IsMouseOver && !this.IsMouseOver && !this.popup.HasContextMenu;
                }
            }

            if(shouldClose)
            {
                if(!immediateClose)
                {
                    if(this.closeTimer == null)
                    {
                        this.closeTimer = new DispatcherTimer();
                        this.closeTimer.Tick += (s, e) =>
                        {
                            // The timer is one-shot: it stops and clears itself before
                            // re-checking, and the re-check cannot schedule another timer because
                            // immediateClose is true.
                            this.closeTimer.Stop();
                            this.closeTimer = null;
                            this.CheckClose(true);
                        };

                        this.closeTimer.Interval = TimeSpan.FromMilliseconds(100);
                        this.closeTimer.Start();
                    }
                }
                else
                {
                    // ImmediateClose runs first, so the popup is gone before ClearToolTip resets
                    // ToolTip and cleans up the content.
                    this.ImmediateClose();
                    this.ClearToolTip();
                }
            }
            else if(this.closeTimer != null)
            {
                // The pointer is over one of the elements again, so a pending delayed close is
                // cancelled.
                this.closeTimer.Stop();
                this.closeTimer = null;
            }
        }

        /// <summary>
        /// The command is tried first: if its handler sets ToolTip on the parameter, that content
        /// wins and the event is not raised. Otherwise the GetToolTip event supplies the content.
        /// If neither supplies any, ActiveToolTip is left unchanged.
        /// </summary>
        private void UpdateToolTip()
        {
            if(this.popup != null)
            {
                // Avoid updating twice (when hovering from current toottip to a child element)
                return;
            }
            
            // By default this is the shared RoutedCommand, which executes against the
            // keyboard-focused element's command bindings.
            ICommand getTooltipCommand = this.ToolTipCommand;
            if(getTooltipCommand != null)
            {
                TextBlock textBlock = this.Child as TextBlock;
                bool isTextTrimmed = false;
                if(textBlock != null)
                {
                    isTextTrimmed = DevExpress.Xpf.Editors.Helpers.TextBlockService.CalcIsTextTrimmed(textBlock);
                }

                // Carries ToolTipCommandParameter and the trimming flag to the handler, which
                // reports content back through the parameter's ToolTip property.
                DynamicToolTipCommandParameter closeParameter = new DynamicToolTipCommandParameter(this.ToolTipCommandParameter, isTextTrimmed);

                getTooltipCommand.Execute(closeParameter);

                if(closeParameter.ToolTip != null)
                {
                    this.ActiveToolTip = closeParameter.ToolTip;
                    // Recoerces so that ToolTip reads the fetched content before WPF's tooltip
                    // service opens it.
                    this.CoerceValue(ToolTipProperty);
                    return;
                }
            }

            DynamicToolTipEventArgs e = new DynamicToolTipEventArgs(GetToolTipEvent, this);
            this.RaiseEvent(e);
            if(e.ToolTip != null)
            {
                this.ActiveToolTip = e.ToolTip;
                this.CoerceValue(ToolTipProperty);
            }
        }

        /// <summary>
        /// Order matters. The close command runs while ActiveToolTip still holds the content;
        /// ToolTip is then recoerced to its base value, and only afterwards is Cleanup called on
        /// the removed IDynamicToolTip. Nothing happens when no content was fetched.
        /// </summary>
        private void ClearToolTip()
        {
            object activeToolTip = this.ActiveToolTip;
            if(activeToolTip != null)
            {
                if(this.ToolTipCloseCommand != null)
                {
                    this.ToolTipCloseCommand.Execute(null);
                }

                this.ClearValue(ActiveToolTipPropertyKey);
                this.CoerceValue(ToolTipProperty);

                IDynamicToolTip dynamicToolTip = activeToolTip as IDynamicToolTip;
                if (dynamicToolTip != null)
                {
                    dynamicToolTip.Cleanup();
                }
            }
        }        
    }
}
