/*
 * Defines a wizard page that holds its own button, header, title and side-content settings as
 * dependency properties for the hosting wizard to read. The four Show flags feed one coerced
 * internal ActualButtons value, so the footer reads a single flag set. Any change to the title or
 * header inputs recomputes the read-only IsHeaderVisible. The host is expected to call
 * OnNavigatedTo and OnNavigatedFrom in pairs. Between those calls a page that is not Visible is
 * shown, and its own visibility is put back afterwards.
 */
namespace DevExpress.Xpf.Controls {
    using DevExpress.Mvvm.UI.Native;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Core.Native;
    using DevExpress.Xpf.Core.Serialization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// The base class ties each page to a Wizard owner. The static constructor must register every
    /// property before any instance is created, because the instance constructor coerces
    /// ActualButtons at once.
    /// </summary>
    public class WizardPage : HeaderedSelectorItemBase<Wizard, WizardPage> {
        public static readonly DependencyProperty AllowBackProperty;
        public static readonly DependencyProperty AllowCancelProperty;
        public static readonly DependencyProperty AllowFinishProperty;
        public static readonly DependencyProperty AllowNextProperty;
        /// <summary>
        /// Internal and only ever derived from the Show flags, so it is left out of the consistency
        /// checker that the attribute names.
        /// </summary>
        [IgnoreDependencyPropertiesConsistencyChecker]
        internal static readonly DependencyProperty ActualButtonsProperty;
        public static readonly DependencyProperty IsHeaderVisibleProperty;
        /// <summary>
        /// Only the private setter holds this key, so callers outside the class can read
        /// IsHeaderVisible but cannot set it.
        /// </summary>
        static readonly DependencyPropertyKey IsHeaderVisiblePropertyKey;
        public static readonly DependencyProperty HeaderBackgroundProperty;
        public static readonly DependencyProperty NextPageProperty;
        public static readonly DependencyProperty PreviousPageProperty;
        public static readonly DependencyProperty ShowBackProperty;
        public static readonly DependencyProperty ShowCancelProperty;
        public static readonly DependencyProperty ShowFinishProperty;
        public static readonly DependencyProperty ShowFooterProperty;
        public static readonly DependencyProperty ShowNextProperty;
        public static readonly DependencyProperty ShowSideContentProperty;
        public static readonly DependencyProperty SideContentProperty;
        public static readonly DependencyProperty SideContentTemplateProperty;
        public static readonly DependencyProperty SideContentTemplateSelectorProperty;
        public static readonly DependencyProperty TitleProperty;
        /// <summary>
        /// Stores the visibility a page had before navigation forced it to Visible. Null means
        /// there is nothing to restore.
        /// </summary>
        Visibility? visibilityCache;
        static WizardPage() {
            DependencyPropertyRegistrator<WizardPage>.New()
                .OverrideDefaultStyleKey()
                .Register(d => d.AllowCancel, out AllowCancelProperty, true)
                .Register(d => d.AllowBack, out AllowBackProperty, true)
                .Register(d => d.AllowFinish, out AllowFinishProperty, false)
                .Register(d => d.AllowNext, out AllowNextProperty, true)
                .Register(d => d.ActualButtons, out ActualButtonsProperty, WizardButtons.None, (d, value) => d.CoerceActualButtons(value))
                .Register(d => d.HeaderBackground, out HeaderBackgroundProperty)
                .RegisterReadOnly(d => d.IsHeaderVisible, out IsHeaderVisiblePropertyKey, out IsHeaderVisibleProperty, false)
                .Register(d => d.NextPage, out NextPageProperty)
                .Register(d => d.PreviousPage, out PreviousPageProperty)
                .Register(d => d.ShowBack, out ShowBackProperty, true, d => d.OnShowPropertyChanged())
                .Register(d => d.ShowCancel, out ShowCancelProperty, true, d => d.OnShowPropertyChanged())
                .Register(d => d.ShowFinish, out ShowFinishProperty, false, d => d.OnShowPropertyChanged())
                .Register(d => d.ShowFooter, out ShowFooterProperty, true)
                .Register(d => d.ShowNext, out ShowNextProperty, true, d => d.OnShowPropertyChanged())
                .Register(d => d.ShowSideContent, out ShowSideContentProperty, true)
                .Register(d => d.SideContent, out SideContentProperty)
                .Register(d => d.SideContentTemplate, out SideContentTemplateProperty)
                .Register(d => d.SideContentTemplateSelector, out SideContentTemplateSelectorProperty)
                .Register(d => d.Title, out TitleProperty, null, (d, oldValue, newValue) => d.OnTitleChanged(oldValue, newValue));
        }
        /// <summary>
        /// Held while this class forces or restores Visibility itself. OnVisibilityChanged uses it
        /// to tell those changes apart from visibility changes made from outside.
        /// </summary>
        readonly Locker visibilityLocker = new Locker();
        public WizardPage() {
            ViewModel = new WizardPageViewModel(this);
            // Without this call ActualButtons would keep its registered default, None, until some
            // Show flag changed. On a plain page this coercion gives Back, Cancel and Next.
            this.CoerceValue(ActualButtonsProperty);
        }
        public bool AllowBack {
            get { return (bool)GetValue(AllowBackProperty); }
            set { SetValue(AllowBackProperty, value); }
        }
        public bool AllowCancel {
            get { return (bool)GetValue(AllowCancelProperty); }
            set { SetValue(AllowCancelProperty, value); }
        }
        public bool AllowFinish {
            get { return (bool)GetValue(AllowFinishProperty); }
            set { SetValue(AllowFinishProperty, value); }
        }
        public bool AllowNext {
            get { return (bool)GetValue(AllowNextProperty); }
            set { SetValue(AllowNextProperty, value); }
        }
        public Brush HeaderBackground {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }
        /// <summary>
        /// Only UpdateIsHeaderVisible sets this, through the read-only key.
        /// </summary>
        public bool IsHeaderVisible {
            get { return (bool)GetValue(IsHeaderVisibleProperty); }
            private set { SetValue(IsHeaderVisiblePropertyKey, value); }
        }
        public object NextPage {
            get { return GetValue(NextPageProperty); }
            set { SetValue(NextPageProperty, value); }
        }
        public object PreviousPage {
            get { return GetValue(PreviousPageProperty); }
            set { SetValue(PreviousPageProperty, value); }
        }
        public bool ShowBack {
            get { return (bool)GetValue(ShowBackProperty); }
            set { SetValue(ShowBackProperty, value); }
        }
        public bool ShowCancel {
            get { return (bool)GetValue(ShowCancelProperty); }
            set { SetValue(ShowCancelProperty, value); }
        }
        public bool ShowFinish {
            get { return (bool)GetValue(ShowFinishProperty); }
            set { SetValue(ShowFinishProperty, value); }
        }
        public bool ShowFooter {
            get { return (bool)GetValue(ShowFooterProperty); }
            set { SetValue(ShowFooterProperty, value); }
        }
        public bool ShowNext {
            get { return (bool)GetValue(ShowNextProperty); }
            set { SetValue(ShowNextProperty, value); }
        }
        public bool ShowSideContent {
            get { return (bool)GetValue(ShowSideContentProperty); }
            set { SetValue(ShowSideContentProperty, value); }
        }
        public object SideContent {
            get { return GetValue(SideContentProperty); }
            set { SetValue(SideContentProperty, value); }
        }
        public DataTemplate SideContentTemplate {
            get { return (DataTemplate)GetValue(SideContentTemplateProperty); }
            set { SetValue(SideContentTemplateProperty, value); }
        }
        public DataTemplateSelector SideContentTemplateSelector {
            get { return (DataTemplateSelector)GetValue(SideContentTemplateSelectorProperty); }
            set { SetValue(SideContentTemplateSelectorProperty, value); }
        }
        public string Title {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// A combination of WizardButtons flags, one for each Show property that is true.
        /// </summary>
        internal WizardButtons ActualButtons {
            get { return (WizardButtons)GetValue(ActualButtonsProperty); }
            private set { SetValue(ActualButtonsProperty, value); }
        }
        internal bool IsAutoGenerated { get; set; }
        internal WizardPageViewModel ViewModel { get; private set; }

        /// <summary>
        /// Puts back the visibility recorded on arrival, or the latest one requested from outside
        /// while the page was current. Changing it under the locker keeps OnVisibilityChanged from
        /// recording this restore as a new value to keep. The cache is then cleared so a later call
        /// does nothing.
        /// </summary>
        internal void OnNavigatedFrom() {
            if(visibilityCache.HasValue) {
                visibilityLocker.DoLockedAction(() => this.SetCurrentValue(VisibilityProperty, visibilityCache.Value));
                visibilityCache = null;
            }
        }
        /// <summary>
        /// A Collapsed or Hidden page is still shown while it is current, and its prior value is
        /// cached first. SetCurrentValue changes the effective value without replacing a binding or
        /// local value. Setting it under the locker stops OnVisibilityChanged from overwriting the
        /// cache with Visible.
        /// </summary>
        internal void OnNavigatedTo() {
            if(Visibility != Visibility.Visible) {
                visibilityCache = Visibility;
                visibilityLocker.DoLockedAction(() => this.SetCurrentValue(VisibilityProperty, Visibility.Visible));
            }
        }
        /// <summary>
        /// Header, HeaderTemplate, HeaderTemplateSelector and Title each feed IsHeaderVisible, so
        /// each change hook recomputes it.
        /// </summary>
        protected override void OnHeaderChanged(object oldValue, object newValue) {
            base.OnHeaderChanged(oldValue, newValue);
            UpdateIsHeaderVisible();
        }
        protected override void OnHeaderTemplateChanged(DataTemplate oldValue, DataTemplate newValue) {
            base.OnHeaderTemplateChanged(oldValue, newValue);
            UpdateIsHeaderVisible();
        }
        protected override void OnHeaderTemplateSelectorChanged(DataTemplateSelector oldValue, DataTemplateSelector newValue) {
            base.OnHeaderTemplateSelectorChanged(oldValue, newValue);
            UpdateIsHeaderVisible();
        }
        /// <summary>
        /// Derived classes that override this should call the base method, or ActualButtons stops
        /// following the Show flags.
        /// </summary>
        protected virtual void OnShowPropertyChanged() {
            this.CoerceValue(ActualButtonsProperty);
        }
        protected virtual void OnTitleChanged(string oldValue, string newValue) {
            UpdateIsHeaderVisible();
        }
        /// <summary>
        /// A change that did not come from this class is stored as the value to restore. For
        /// example, setting Collapsed while the page is current caches Collapsed, and
        /// OnNavigatedFrom applies it later. A change made when no navigation is pending also lands
        /// in the cache, but it matches the current value.
        /// </summary>
        protected override void OnVisibilityChanged(Visibility oldValue, Visibility newValue) {
            base.OnVisibilityChanged(oldValue, newValue);
            if(!visibilityLocker)
                visibilityCache = newValue;
        }

        /// <summary>
        /// Example: CompletionWizardPage defaults give ShowBack, ShowCancel and ShowFinish true and
        /// ShowNext false, so the result is Back | Cancel | Finish. With all four flags false the
        /// result is None.
        /// </summary>
        WizardButtons CoerceActualButtons(WizardButtons value) {
            var buttons = WizardButtons.None;
            if(ShowBack)
                buttons |= WizardButtons.Back;
            if(ShowCancel)
                buttons |= WizardButtons.Cancel;
            if(ShowFinish)
                buttons |= WizardButtons.Finish;
            if(ShowNext)
                buttons |= WizardButtons.Next;
            return buttons;
        }
        /// <summary>
        /// The header counts as visible if any header input is non-null or the title is non-empty.
        /// A Title of "" with no header, template or selector gives false, and a title of "A" gives
        /// true.
        /// </summary>
        void UpdateIsHeaderVisible() {
            IsHeaderVisible = (Header != null
                || HeaderTemplate != null
                || HeaderTemplateSelector != null
                || !string.IsNullOrEmpty(Title));
        }
    }
}
