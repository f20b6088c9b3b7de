/*
 * Defines a templated control for one submenu level: a header, an optional back button with
 * BackCommand, and a panel of items from ItemsSource. OnApplyTemplate caches the PART_BackButton
 * and PART_Panel template parts. OnGotFocus then uses them to move focus into the pane, trying the
 * panel's items first and falling back to the back button.
 */
namespace DevExpress.Xpf.WindowsUI.Internal {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DevExpress.Mvvm.Native;
    using DevExpress.Mvvm.UI.Native;
    using DevExpress.Xpf.WindowsUI.Automation;

    [TemplatePart(Name = PART_BackButton, Type = typeof(Button))]
    public class HamburgerSubMenuPane : Control {
        const string PART_BackButton = "PART_BackButton";
        const string PART_Panel = "PART_Panel";

        public static readonly DependencyProperty ItemsSourceProperty;
        public static readonly DependencyProperty HeaderProperty;
        public static readonly DependencyProperty HeaderTemplateProperty;
        public static readonly DependencyProperty HeaderPaddingProperty;
        public static readonly DependencyProperty HeaderHeightProperty;
        public static readonly DependencyProperty HeaderFontSizeProperty;

        public static readonly DependencyProperty BackCommandProperty;
        public static readonly DependencyProperty IsBackButtonVisibleProperty;

        static HamburgerSubMenuPane() {
            // HeaderHeight starts as NaN, HeaderFontSize as 16, and the back button is visible by
            // default.
            DependencyPropertyRegistrator<HamburgerSubMenuPane>.New()
                .OverrideDefaultStyleKey()
                .Register(d => d.ItemsSource, out ItemsSourceProperty, (object)null)
                .Register(d => d.Header, out HeaderProperty, (string)null)
                .Register(d => d.HeaderTemplate, out HeaderTemplateProperty, (DataTemplate)null)
                .Register(d => d.HeaderPadding, out HeaderPaddingProperty, new Thickness())
                .Register(d => d.HeaderHeight, out HeaderHeightProperty, double.NaN)
                .Register(d => d.HeaderFontSize, out HeaderFontSizeProperty, 16.0)
                .Register(d => d.BackCommand, out BackCommandProperty, (ICommand)null)
                .Register(d => d.IsBackButtonVisible, out IsBackButtonVisibleProperty, true);
        }
        public object ItemsSource {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public string Header {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public DataTemplate HeaderTemplate {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }
        public Thickness HeaderPadding {
            get { return (Thickness)GetValue(HeaderPaddingProperty); }
            set { SetValue(HeaderPaddingProperty, value); }
        }
        public double HeaderHeight {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }
        public double HeaderFontSize {
            get { return (double)GetValue(HeaderFontSizeProperty); }
            set { SetValue(HeaderFontSizeProperty, value); }
        }

        public ICommand BackCommand {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }
        public bool IsBackButtonVisible {
            get { return (bool)GetValue(IsBackButtonVisibleProperty); }
            set { SetValue(IsBackButtonVisibleProperty, value); }
        }

        /// <summary>
        /// Stays null until a template is applied, or when the template has no Button named
        /// PART_BackButton.
        /// </summary>
        protected internal Button BackButton { get; private set; }
        /// <summary>
        /// Stays null until a template is applied, or when PART_Panel is missing or is not an
        /// ItemsSourcePanel.
        /// </summary>
        protected ItemsSourcePanel ContentPanel { get; private set; }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            BackButton = GetTemplateChild(PART_BackButton) as Button;
            ContentPanel = GetTemplateChild(PART_Panel) as ItemsSourcePanel;
        }
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer() {
            // Exposes the pane to UI automation through its own peer type.
            return new HamburgerSubMenuPaneAutomationPeer(this);
        }
        protected override void OnGotFocus(RoutedEventArgs e) {
            base.OnGotFocus(e);
            // The panel gets the first chance to take focus, and its argument is true exactly when
            // the back button is hidden. When the panel reports success, or when there is no panel
            // and the fallback gives false, the result decides whether the back button is tried
            // next.
            if(ContentPanel.Return(x => x.FocusSelectedItemOrDefault(!IsBackButtonVisible), () => false))
                return;
            // With the back button hidden there is no other focus target.
            if(!IsBackButtonVisible) return;
            // Do skips the call when the template supplied no back button.
            BackButton.Do(x => x.Focus());
        }
    }
}
