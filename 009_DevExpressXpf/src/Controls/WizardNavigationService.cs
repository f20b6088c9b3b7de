/*
 * Implements INavigationService for a Wizard. Navigation requests become journal entries handled
 * by the nested journal. The journal keeps back and forward stacks and gets each page from a cache
 * or by having the owner create a view. It tells the outgoing and incoming view models through
 * ISupportNavigation. When BackwardNavigation is not Default, both stacks are rebuilt from the
 * wizard's prefetching strategy after every navigation. A splash screen is shown before content
 * that differs from the current page is created, and hidden when the wizard raises
 * ContentRendered. Navigation requested off the UI thread is queued to the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;

using DevExpress.Data.Internal;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.WindowsUI;
using DevExpress.Xpf.WindowsUI.Animation;
using DevExpress.Xpf.WindowsUI.Navigation;

using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Mvvm.Native;

using DevExpress.Mvvm;

namespace DevExpress.Xpf.Controls {
    class WizardNavigationService : ViewServiceBase, INavigationService
    {
        /// <summary>
        /// Owns the back and forward stacks, the page cache and the current entry. In Default mode
        /// the entry on top of the back stack is always Current, so going back needs at least two
        /// entries.
        /// </summary>
        class WizardServiceJournal
        {
            /// <summary>
            /// Holds history with Current on top in Default mode; a count change across 1↔2 raises
            /// CanGoBackChanged on the owner.
            /// </summary>
            readonly JournalEntryStack _BackStack = new JournalEntryStack();
            /// <summary>
            /// Keyed by an entry's Source, or by its ViewModel when Source is null; reused pages
            /// are reinitialized rather than recreated.
            /// </summary>
            readonly CacheQueue _Cache = new CacheQueue();
            readonly JournalEntryStack _ForwardStack = new JournalEntryStack();

            BackwardNavigation backwardNavigation;
            JournalEntry current;

            public WizardServiceJournal() {
                _BackStack.CountChanged += OnBackStackCountChanged;
                _ForwardStack.CountChanged += OnForwardStackCountChanged;
            }

            public event EventHandler CurrentChanged;

            public BackwardNavigation BackwardNavigation {
                get { return backwardNavigation; }
                set {
                    if(backwardNavigation == value)
                        return;
                    backwardNavigation = value;
                    OnPropertyChanged("BackwardNavigation");
                }
            }

            /// <summary>
            /// The count must exceed one because the top entry is the current page itself, e.g. [A,
            /// B] with B current allows going back to A.
            /// </summary>
            public bool CanGoBack { get { return PrefetchingStrategy.CanGoBack || (_BackStack.Count > 1); } }
            public bool CanGoForward { get { return PrefetchingStrategy.CanGoForward || (_ForwardStack.Count > 0); } }

            public JournalEntry Current {
                get { return current; }
                // Also tells the prefetching strategy which Source is current (null when the entry
                // is null), then raises CurrentChanged, which the owner uses to move its
                // ContentChanged subscription.
                protected set {
                    if(current == value) return;
                    current = value;
                    PrefetchingStrategy.Current = value.With(x => x.Source);
                    if(CurrentChanged != null) CurrentChanged(this, EventArgs.Empty);
                }
            }

            public bool NavigationInProgress { get; private set; }

            public INavigationFrame Navigator { get; set; }
            public WizardNavigationService Owner { get; set; }

            IPrefetchingStrategy PrefetchingStrategy {
                get { return Owner.Wizard.PrefetchingStrategy; }
            }

            public void ClearNavigationCache() {
                ClearCache();
            }

            public void ClearNavigationHistory() {
                ClearNavigationHistoryOverride();
            }

            /// <summary>
            /// In Default mode, history comes from the stacks; otherwise the prefetching strategy
            /// decides the previous page, and nothing happens when it cannot go back.
            /// </summary>
            public void GoBack(object param) {
                if(BackwardNavigation == BackwardNavigation.Default) {
                    if(_BackStack.Count <= 1) return;
                    // Example: back stack [A, B] with B current. B is popped and A becomes the
                    // target, while Current is still B, so UpdateJournal pushes B onto the forward
                    // stack.
                    JournalEntry backPage = _BackStack.Pop();
                    JournalEntry newCurrent = _BackStack.Peek();
                    if(param != null)
                        newCurrent.Parameter = param;
                    // Restores the popped entry on failure so the back stack again ends with the
                    // page still shown.
                    if(!NavigateCore(newCurrent, NavigationMode.Back, param))
                        _BackStack.Push(backPage);
                } else {
                    bool prefetch = PrefetchingStrategy.CanGoBack;
                    JournalEntry newEntry = null;
                    NavigationMode newEntryNavMode = NavigationMode.Back;
                    if(prefetch) {
                        // Prefetched items are wrapped in new entries, so Back mode here pushes
                        // the old Current onto the forward stack.
                        newEntry = CreateJournalEntry(PrefetchingStrategy.GoBack());
                    }
                    if(newEntry != null)
                        NavigateCore(newEntry, newEntryNavMode, param);
                }
            }

            /// <summary>
            /// The prefetching strategy takes precedence; its entry navigates as New, which clears
            /// the forward stack. Only when it supplies nothing is the forward stack's top used, in
            /// Forward mode, where UpdateJournal moves that entry onto the back stack.
            /// </summary>
            public void GoForward(object param) {
                bool prefetch = PrefetchingStrategy.CanGoForward;
                JournalEntry newEntry = null;
                NavigationMode newEntryNavMode = NavigationMode.New;
                if(prefetch)
                    newEntry = CreateJournalEntry(PrefetchingStrategy.GoForward());
                if(newEntry == null && (_ForwardStack.Count > 0)) {
                    newEntry = _ForwardStack.Peek();
                    newEntryNavMode = NavigationMode.Forward;
                }
                if(newEntry != null)
                    NavigateCore(newEntry, newEntryNavMode, param);
            }

            /// <summary>
            /// SaveToHistory decides whether UpdateJournal pushes the entry onto the back stack; in
            /// Default mode an unsaved entry lends its content to the current top entry instead.
            /// </summary>
            public void Navigate(string viewType, object viewModel, object parameter, object parentViewModel, bool saveToJournal) {
                WizardServiceJournalEntry entry = new WizardServiceJournalEntry(viewType) {
                    ViewModel = viewModel,
                    Parameter = parameter,
                    ParentViewModel = parentViewModel,
                    SaveToHistory = saveToJournal
                };
                NavigateCore(entry, NavigationMode.New, entry.Parameter);
            }
            /// <summary>
            /// Only for non-Default modes: replaces both stacks with the prefetching strategy's
            /// stacks. Existing entries with a reference-equal Source are reused so their content
            /// and parameters survive; the rest get fresh entries.
            /// </summary>
            internal virtual void UpdateJournalStack() {
                if(this.BackwardNavigation == BackwardNavigation.Default)
                    return;
                IEnumerable<object> pBackStack = PrefetchingStrategy.BackStack;
                IEnumerable<object> pForwardStack = PrefetchingStrategy.ForwardStack;
                List<JournalEntry> storage = new List<JournalEntry>();
                // Collects the entries of both stacks so they can be matched by Source below,
                // before the stacks are refilled.
                while(_BackStack.Any())
                    storage.Add(_BackStack.Pop());
                foreach(object item in pBackStack) {
                    JournalEntry OldJournalEntry = storage.FirstOrDefault((JournalEntry x) => (x.Source == item));
                    // Items are pushed in enumeration order, so the strategy's last back item ends
                    // up on top, below Current.
                    _BackStack.Push(OldJournalEntry ?? CreateJournalEntry(item));
                }
                if(Current != null)
                    _BackStack.Push(Current);
                while(_ForwardStack.Any())
                    storage.Add(_ForwardStack.Pop());
                foreach(object item in pForwardStack) {
                    JournalEntry OldJournalEntry = storage.FirstOrDefault((JournalEntry x) => (x.Source == item));
                    _ForwardStack.Push(OldJournalEntry ?? CreateJournalEntry(item));
                }
            }

            /// <summary>
            /// Keeps only Current on the back stack, so in Default mode CanGoBack becomes false
            /// while the page shown stays put.
            /// </summary>
            protected virtual void ClearNavigationHistoryOverride() {
                _ForwardStack.Clear();
                _BackStack.Clear();
                if(Current != null)
                    _BackStack.Push(Current);
                UpdateProperties();
            }
            protected virtual JournalEntry CreateJournalEntry(object content, object navigationState = null) {
                return new WizardServiceJournalEntry(content);
            }
            /// <summary>
            /// NavigationInProgress is true only for the duration of this synchronous call and is
            /// reset even when an exception escapes.
            /// </summary>
            protected virtual bool NavigateCore(JournalEntry entry, NavigationMode mode, object navigationState = null) {
                NavigationInProgress = true;
                try {
                    return NavigateCoreOverride(entry, mode, navigationState);
                } finally {
                    NavigationInProgress = false;
                }
            }
            /// <summary>
            /// Order matters: the old view model's OnNavigatedFrom runs before the journal changes,
            /// and the new view model's OnNavigatedTo runs after Current and the stacks are
            /// updated. Every exception is reported to Navigator, wrapped in NavigationException
            /// unless it already is one, and yields false. Navigator may be null, in which case the
            /// failure is silently dropped.
            /// </summary>
            protected virtual bool NavigateCoreOverride(JournalEntry entry, NavigationMode mode, object navigationState) {
                Owner.OnNavigating();
                try {
                    object oldContent = Owner.GetCurrentContent();
                    if(oldContent != null) {
                        object oldPageModel = ViewHelper.GetViewModelFromView(oldContent);
                        ISupportNavigation navigation = oldPageModel as ISupportNavigation;
                        if(navigation != null) navigation.OnNavigatedFrom();
                    }
                    UpdateJournal(entry, mode);
                    JournalEntry oldCurrent = Current;
                    // In Default mode Current is the back stack's top. For an entry pushed as New,
                    // that is the entry itself. For an unsaved entry, the existing top stays
                    // Current and receives the new content on the next line. Otherwise the entry
                    // is used, or null if it is not a WizardServiceJournalEntry.
                    Current = ((this.BackwardNavigation == BackwardNavigation.Default) && (_BackStack.Count > 0)) ? (JournalEntry)_BackStack.Peek() : ( entry as WizardServiceJournalEntry);
                    Current.Do(x => x.SetContent(entry.Content));
                    // Releases the replaced page's content unless it is marked KeepAlive; entries
                    // that remain current are left untouched.
                    if(oldCurrent != null && oldCurrent != Current && !oldCurrent.KeepAlive)
                        oldCurrent.ClearContent();
                    UpdateProperties();
                    // Reads the content again, now the new page's content, to call its view
                    // model's OnNavigatedTo.
                    oldContent = Owner.GetCurrentContent();
                    if(oldContent != null) {
                        ISupportNavigation oldNavigation = ViewHelper.GetViewModelFromView(oldContent) as ISupportNavigation;
                        if(oldNavigation != null)
                            oldNavigation.OnNavigatedTo();
                    }
                } catch(NavigationException ex) {
                    Navigator.Do(x => x.NavigationFailed(entry.Source, ex));
                    return false;
                } catch(Exception ex) {
                    Navigator.Do(x => x.NavigationFailed(entry.Source, new NavigationException(entry.Source, ex)));
                    return false;
                }
                return true;
            }
            /// <summary>
            /// Raises the owner's explicitly implemented INavigationService event with the owner as
            /// sender.
            /// </summary>
            protected virtual void OnCanGoBackChanged() {
                if(Owner.canGoBackChanged != null) Owner.canGoBackChanged(Owner, EventArgs.Empty);
            }
            protected virtual void OnCanGoForwardChanged() {
                if(Owner.canGoForwardChanged != null) Owner.canGoForwardChanged(Owner, EventArgs.Empty);
            }

            /// <summary>
            /// Rebuilds the stacks (non-Default modes) before announcing CanGoBack and
            /// CanGoForward, so listeners read the new values.
            /// </summary>
            protected virtual void UpdateProperties() {
                UpdateJournalStack();
                OnPropertyChanged("CanGoBack");
                OnPropertyChanged("CanGoForward");
            }

            void ClearCache() {
                _Cache.Clear();
            }

            FrameworkElement CreatePage(WizardServiceJournalEntry entry) {
                return CreateView(entry);
            }

            FrameworkElement CreateView(WizardServiceJournalEntry entry) {
                // Uses the Source's string form as the view type name; a created view that is not
                // a FrameworkElement yields null.
                return Owner.CreateAndInitializeView(entry.Source.With(x => x.ToString()), entry.ViewModel, entry.Parameter, entry.ParentViewModel, null) as FrameworkElement;
            }

            /// <summary>
            /// Runs only when the entry still has no content after the cache lookup. A Source or
            /// ViewModel that is itself a FrameworkElement is used directly as the page. Otherwise
            /// a new view is created and cached under that key.
            /// </summary>
            void EnsureEntryContent(WizardServiceJournalEntry entry) {
                if(entry == null || entry.Content != null)
                    return;
                object pageModel = entry.Source ?? entry.ViewModel;
                if(TryRestoreEntryContent(entry))
                    return;
                FrameworkElement element = pageModel as FrameworkElement ?? CreatePage(entry);
                if(pageModel != null)
                    _Cache.InsertPage(pageModel, element, false);
                entry.SetContent(element);
            }

            /// <summary>
            /// Fires only when crossing between one and two entries, the boundary of the stack part
            /// of CanGoBack; changes in the prefetching strategy do not raise it here.
            /// </summary>
            void OnBackStackCountChanged(object sender, JournalEntryStackCountChangedEventArgs e) {
                if((e.OldValue == 1 && _BackStack.Count == 2)
                    || (e.OldValue == 2 && _BackStack.Count == 1))
                    OnCanGoBackChanged();
            }

            /// <summary>
            /// Fires only when the forward stack becomes empty or non-empty.
            /// </summary>
            void OnForwardStackCountChanged(object sender, JournalEntryStackCountChangedEventArgs e) {
                if((e.OldValue == 0 && _ForwardStack.Count == 1)
                    || (e.OldValue == 1 && _ForwardStack.Count == 0))
                    OnCanGoForwardChanged();
            }

            void ReInitializePage(object page, WizardServiceJournalEntry entry) {
                ViewHelper.InitializeView(page, entry.ViewModel, entry.Parameter, entry.ParentViewModel, null);
            }

            /// <summary>
            /// On a cache hit, the cached page is given this entry's view model, parameter and
            /// parent view model before becoming its content. Returns false when the entry already
            /// has content or has no key.
            /// </summary>
            bool TryRestoreEntryContent(WizardServiceJournalEntry entry) {
                if(entry == null || entry.Content != null)
                    return false;
                object pageModel = entry.Source ?? entry.ViewModel;
                object page;
                if(pageModel != null && _Cache.TryGetPageAndClearOnDropHook(pageModel, out page)) {
                    ReInitializePage(page, entry);
                    entry.SetContent(page);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Restoring from the cache happens before StartNavigation, so a page that matches the
            /// current content shows no splash screen. New views are created only after the splash
            /// screen is shown.
            /// </summary>
            void UpdateJournal(JournalEntry entry, NavigationMode mode) {
                WizardServiceJournalEntry pageEntry = entry as WizardServiceJournalEntry;
                TryRestoreEntryContent(pageEntry);
                Owner.StartNavigation(entry);
                EnsureEntryContent(pageEntry);
                switch(mode) {
                    case NavigationMode.New:
                        // New mode needs a wizard entry; this exception is caught in
                        // NavigateCoreOverride and reported as a failed navigation.
                        if(pageEntry == null) throw new InvalidOperationException();
                        if(pageEntry.SaveToHistory) _BackStack.Push(pageEntry);
                        _ForwardStack.Clear();
                        break;
                    case NavigationMode.Back:
                        // Current is still the page being left, since NavigateCoreOverride assigns
                        // the new Current only after this call.
                        _ForwardStack.Push(Current);
                        break;
                    case NavigationMode.Forward:
                        _BackStack.Push(_ForwardStack.Pop());
                        break;
                }
            }

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string propertyName) {
                if(PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

        }
        /// <summary>
        /// Adds the view models passed to view creation and reinitialization; Parameter and
        /// SaveToHistory come from JournalEntry.
        /// </summary>
        internal class WizardServiceJournalEntry : JournalEntry {
            public WizardServiceJournalEntry(object source)
                : base(source, null) {
            }
            public object ParentViewModel { get; set; }
            public object ViewModel { get; set; }
        }

        /// <summary>
        /// Changing this value switches the journal's mode and discards history and cached pages.
        /// </summary>
        [IgnoreDependencyPropertiesConsistencyChecker]
        internal static readonly DependencyProperty BackwardNavigationProperty =
            DependencyProperty.Register("BackwardNavigation", typeof(BackwardNavigation), typeof(WizardNavigationService),
                new PropertyMetadata(BackwardNavigation.Default, OnBackwardNavigationChanged));

        static void OnBackwardNavigationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            WizardNavigationService nav = o as WizardNavigationService;
            if(nav != null)
                nav.OnBackwardStrategyChanged((BackwardNavigation)e.OldValue, (BackwardNavigation)e.NewValue);
        }

        public static readonly DependencyProperty SplashScreenServiceProperty
            = DependencyProperty.Register("SplashScreenService", typeof(object), typeof(WizardNavigationService),
                new FrameworkPropertyMetadata(null, OnSplashScreenServiceChanged)
            );
        public static readonly DependencyProperty ShowSplashScreenProperty
            = DependencyProperty.Register("ShowSplashScreen", typeof(bool), typeof(WizardNavigationService),
                new PropertyMetadata(true)
            );
        /// <summary>
        /// Rejects at assignment any value that is neither a splash screen service nor a splash
        /// screen manager service; null is allowed and means the service is looked up.
        /// </summary>
        static void OnSplashScreenServiceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if(e.NewValue == null || (e.NewValue is ISplashScreenService || e.NewValue is ISplashScreenManagerService))
                return;
            throw new ArgumentException("The SplashScreenService must implement either the ISplashScreenService or ISplashScreenManagerService interface.");
        }

        public WizardNavigationService() {
            // The journal reaches the wizard, the view creation and the event fields through
            // Owner, so Owner is set here before any navigation.
            NavigationJournal = new WizardServiceJournal() { Owner = this };
            NavigationJournal.CurrentChanged += OnNavigationJournalCurrentChanged;
        }
        /// <summary>
        /// Handlers live in private fields because the nested journal raises them directly through
        /// Owner.
        /// </summary>
        event EventHandler INavigationService.CanGoBackChanged {
            add { canGoBackChanged += value; }
            remove { canGoBackChanged -= value; }
        }
        event EventHandler INavigationService.CanGoForwardChanged {
            add { canGoForwardChanged += value; }
            remove { canGoForwardChanged -= value; }
        }
        event EventHandler INavigationService.CurrentChanged {
            add { currentChanged += value; }
            remove { currentChanged -= value; }
        }
        public bool CanGoBack { get { return NavigationJournal.CanGoBack; } }
        public bool CanGoForward { get { return NavigationJournal.CanGoForward; } }
        public bool CanNavigate { get { return true; } }
        /// <summary>
        /// Exposes the current entry's content (the page element), not the entry itself; null when
        /// there is no current entry.
        /// </summary>
        public object Current { get { return NavigationJournal.With(x => x.Current).With(y => y.Content); } }

        public bool ShowSplashScreen {
            get { return (bool)GetValue(ShowSplashScreenProperty); }
            set { SetValue(ShowSplashScreenProperty, value); }
        }
        public object SplashScreenService {
            get { return GetValue(SplashScreenServiceProperty); }
            set { SetValue(SplashScreenServiceProperty, value); }
        }


        readonly WizardServiceJournal NavigationJournal;
        EventHandler canGoBackChanged;
        EventHandler canGoForwardChanged;
        EventHandler currentChanged;
        /// <summary>
        /// Remembers which entry this service subscribed to for ContentChanged so the handler can
        /// be detached when Current changes.
        /// </summary>
        JournalEntry savedCurrent;

        Wizard wizard;
        /// <summary>
        /// Hides the splash screen when the wizard raises ContentRendered, so each shown splash
        /// screen stays until new content is drawn.
        /// </summary>
        public Wizard Wizard {
            get { return wizard; }
            set {
                if(wizard == value)
                    return;
                if(wizard != null)
                    wizard.ContentRendered -= OnWizardContentRendered;
                wizard = value;
                if(wizard != null)
                    wizard.ContentRendered += OnWizardContentRendered;
            }
        }

        internal BackwardNavigation BackwardNavigation {
            get { return (BackwardNavigation)GetValue(BackwardNavigationProperty); }
            set { SetValue(BackwardNavigationProperty, value); }
        }
        protected bool NavigationInProgress { get { return NavigationJournal.NavigationInProgress; } }
        object INavigationService.Current { get { return Current; } }

        WizardServiceJournal Journal {
            get { return NavigationJournal; }
        }
        public void ClearCache() {
            Journal.ClearNavigationCache();
        }
        public void ClearNavigationHistory() {
            Journal.ClearNavigationHistory();
        }

        public void GoBack() {
            GoBack(null);
        }
        public void GoBack(object param) {
            NavigationJournal.GoBack(param);
        }
        public void GoForward() {
            GoForward(null);
        }
        public void GoForward(object param) {
            NavigationJournal.GoForward(param);
        }
        public void Navigate(string viewType, object param = null, object parentViewModel = null) {
            Navigate(viewType, null, param, parentViewModel, true);
        }
        public virtual void Navigate(string viewType, object param, object parentViewModel, bool saveToJournal) {
            Navigate(viewType, null, param, parentViewModel, saveToJournal);
        }
        /// <summary>
        /// Every Navigate overload ends here; the request runs through InvokeNavigation so the
        /// journal is only touched on the dispatcher thread.
        /// </summary>
        public void Navigate(string viewType, object viewModel, object param, object parentViewModel, bool saveToJournal) {
            Action Navigation = () =>
            {
                NavigationJournal.Navigate(viewType, viewModel, param, parentViewModel, saveToJournal);
            };
            InvokeNavigation(Navigation);

        }
        internal virtual void OnFrameNavigated(object sender, NavigationEventArgs e) {
        }
        protected internal virtual void OnNavigating() {
        }
        protected object GetCurrentContent() {
            return Journal.Current.With(x => x.Content);
        }
        /// <summary>
        /// From another thread the navigation is queued at Loaded priority and the call returns
        /// before it has run; on the UI thread it runs immediately.
        /// </summary>
        protected virtual void InvokeNavigation(Action navigationAction) {
            if(!CheckAccess())
                Dispatcher.BeginInvoke(navigationAction, DispatcherPriority.Loaded);
            else
                navigationAction();
        }

        protected bool IsContentEquals(JournalEntry journalEntry) {
            object content = NavigationJournal.With(x => x.Current).With(y => y.Content);
            // False when either side is null, so an entry without content always counts as
            // different and triggers the splash screen.
            return journalEntry != null && content != null && journalEntry.Content == content;
        }
        /// <summary>
        /// Old history and cached pages are cleared because entries built for one mode do not match
        /// the other mode's stack rules.
        /// </summary>
        protected virtual void OnBackwardStrategyChanged(BackwardNavigation oldValue, BackwardNavigation newValue) {
            NavigationJournal.BackwardNavigation = newValue;
            ClearNavigationHistory();
            ClearCache();
        }

        /// <summary>
        /// Called by the journal after the cache lookup and before any view is created.
        /// </summary>
        protected virtual void StartNavigation(JournalEntry entry) {
            if(!IsContentEquals(entry))
                TryShowSplashScreen();
        }

        /// <summary>
        /// An explicitly assigned service wins; otherwise it is looked up in the services client's
        /// container preferring local registrations, yielding null when there is no client.
        /// </summary>
        ISplashScreenService GetSplashScreenService() {
            ISplashScreenService service = SplashScreenService as ISplashScreenService;
            if(service != null)
                return service;
            return GetServicesClient()
                ?.ServiceContainer.GetService<ISplashScreenService>(ServiceSearchMode.PreferLocal);
        }
        ISplashScreenManagerService GetSplashScreenManagerService() {
            ISplashScreenManagerService service = SplashScreenService as ISplashScreenManagerService;
            if(service != null)
                return service;
            return GetServicesClient()
                ?.ServiceContainer.GetService<ISplashScreenManagerService>(ServiceSearchMode.PreferLocal);
        }

        void OnCurrentContentChanged(object sender, EventArgs e) {
            if(currentChanged != null)
                currentChanged(this, EventArgs.Empty);
        }
        void OnWizardContentRendered(object sender, EventArgs e) {
            TryHideSplashScreen();
        }
        /// <summary>
        /// Moves the ContentChanged subscription to the new current entry and raises CurrentChanged
        /// once right away, so listeners see both entry switches and later content replacements.
        /// </summary>
        void OnNavigationJournalCurrentChanged(object sender, EventArgs e) {
            if(savedCurrent != null)
                savedCurrent.ContentChanged -= OnCurrentContentChanged;
            savedCurrent = NavigationJournal.Current;
            if(savedCurrent != null)
                savedCurrent.ContentChanged += OnCurrentContentChanged;
            OnCurrentContentChanged(null, null);
        }
        /// <summary>
        /// Does nothing when ShowSplashScreen is false. A manager service, if found, is closed and
        /// the plain service is not consulted; either call is routed through the control's
        /// Dispatcher.
        /// </summary>
        void TryHideSplashScreen() {
            if(!ShowSplashScreen) return;
            ISplashScreenManagerService service = GetSplashScreenManagerService();
            if(service != null) {
                BackgroundHelper.DoWithDispatcher(Dispatcher, () => service.Close());
                return;
            }
            GetSplashScreenService().Do(
                s => BackgroundHelper.DoWithDispatcher(Dispatcher, () => s.HideSplashScreen())
            );
        }
        /// <summary>
        /// Same precedence as hiding, so the same kind of service that showed the splash screen is
        /// the one closed; the manager service is shown with fixed arguments.
        /// </summary>
        void TryShowSplashScreen() {
            if(!ShowSplashScreen) return;
            ISplashScreenManagerService service = GetSplashScreenManagerService();
            if(service != null) {
                service.Show(null, 700);
                return;
            }
            GetSplashScreenService().Do(
                s => s.ShowSplashScreen()
            );
        }
    }
}
