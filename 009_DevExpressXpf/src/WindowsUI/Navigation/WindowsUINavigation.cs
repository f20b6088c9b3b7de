/*
 * Keeps navigation history for a WPF navigation frame and steps through ordered item sequences,
 * and it also supplies type-keyed factories and the event argument types used around navigation. A
 * Navigate, GoBack, GoForward or GoHome call builds or picks a JournalEntry and passes it to
 * NavigateCore. That asks the Navigator whether to proceed, then takes the content from the page
 * cache, from an asynchronous content provider, or uses null when there is no source. ApplyContent
 * then updates the back and forward stacks, replaces Current, and reports completion to the
 * Navigator. Setting Journal.Current also sets the prefetching strategy's Current, so forward
 * moves can follow registered sequences instead of history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.WindowsUI.Navigation {
    /// <summary>
    /// Treats a list of enumerables as one ordered path. Current is located by reference equality,
    /// and PrefetchedEntry remembers the last Current that was actually found in a source.
    /// </summary>
    class StackedPrefetchingStrategy : IPrefetchingStrategy {
        /// <summary>
        /// Sources are searched in the order they were added and are enumerated again on every
        /// query, so later changes to the underlying collections show up immediately.
        /// </summary>
        readonly List<IEnumerable> PrefetchedSources = new List<IEnumerable>();
        object _current;
        object _prefetchedEntry;
        /// <summary>
        /// Concatenates all sources and stops at the first occurrence of Current. With sources
        /// [A,B] and [C,D] and Current C, the result is [A,B]. If Current is in no source, every
        /// entry is returned.
        /// </summary>
        public IEnumerable<object> BackStack {
            get {
                var result = new List<object>();
                foreach(IEnumerable sources in PrefetchedSources) {
                    foreach(object entry in sources) {
                        if(entry == Current)
                            return result;
                        result.Add(entry);
                    }
                }
                return result;
            }
        }
        public bool CanGoBack { get { return CanGoBackCore(); } }
        public bool CanGoForward { get { return CanGoForwardCore(); } }
        public object Current {
            get {
                return _current;
            }
            // PrefetchedEntry moves only when the new value is found in a source. Setting a value
            // that is absent, or null, leaves it on the last found item, so GoForward and GoBack
            // keep stepping from there.
            set {
                if(_current == value)
                    return;
                _current = value;
                var prefetchedEntry = FindPrefetchedEntry(value);
                if(prefetchedEntry != null)
                    PrefetchedEntry = prefetchedEntry;
            }
        }
        /// <summary>
        /// Collects the entries after the first occurrence of Current across all sources, and
        /// yields an empty list when Current is absent. A later repeat of Current is not added,
        /// because matching Current only sets the flag.
        /// </summary>
        public IEnumerable<object> ForwardStack {
            get {
                var forwardStack = new List<object>();
                var startAdding = false;
                foreach(IEnumerable sources in PrefetchedSources) {
                    foreach(object entry in sources) {
                        if(entry == Current) startAdding = true;
                        else if(startAdding) forwardStack.Add(entry);
                    }
                }
                return forwardStack;
            }
        }
        object PrefetchedEntry {
            get { return _prefetchedEntry; }
            set {
                if(_prefetchedEntry == value)
                    return;
                _prefetchedEntry = value;
            }
        }
        public void AddSource(IEnumerable source) {
            PrefetchedSources.Add(source);
        }
        public object GoBack() { return GetPreviousEntry(); }
        public object GoForward() { return GetNextEntry(); }
        public void RemoveSource(IEnumerable source) {
            PrefetchedSources.Remove(source);
        }
        /// <summary>
        /// An empty source ends the search with false, even if later sources have items. For a
        /// source [A,B,C], Current B gives true because B is not the first item, while Current A
        /// gives false for that source. A set PrefetchedEntry with an unfound Current skips the
        /// source. Nothing prefetched and no Current gives true.
        /// </summary>
        protected virtual bool CanGoBackCore() {
            foreach(IEnumerable currentSource in PrefetchedSources) {
                var curSource = currentSource.Cast<object>();
                if(!curSource.Any()) return false;
                var curPrefPage = FindPrefetchedEntry(Current);
                var currentIsPrefetched = curPrefPage != null;
                if(PrefetchedEntry == null || currentIsPrefetched) {
                    if((PrefetchedEntry == null && Current == null) || curPrefPage != curSource.First())
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Mirrors CanGoBackCore but compares against the last item of the source. With [A,B,C],
        /// Current C gives false for that source and Current B gives true.
        /// </summary>
        protected virtual bool CanGoForwardCore() {
            foreach(IEnumerable currentSource in PrefetchedSources) {
                var curSource = currentSource.Cast<object>();
                if(!curSource.Any()) return false;
                var curPrefPage = FindPrefetchedEntry(Current);
                var currentIsPrefetched = curPrefPage != null;
                if(PrefetchedEntry == null || currentIsPrefetched) {
                    if((PrefetchedEntry == null && Current == null) || curPrefPage != curSource.Last())
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Hook for derived strategies. GetNextEntry and GetPreviousEntry skip any entry for which
        /// this returns false.
        /// </summary>
        protected virtual bool CanNavigateTo(object entry) { return true; }
        /// <summary>
        /// With nothing prefetched, returns the first item of the first source, or null if that
        /// source is empty. Otherwise it uses the first source that contains PrefetchedEntry and
        /// returns the next non-null, navigable item after it. With [A,B,C] and A prefetched this
        /// gives B; with C prefetched it gives null. PrefetchedEntry itself changes only later,
        /// when Current is set.
        /// </summary>
        protected virtual object GetNextEntry() {
            foreach(IEnumerable currentSource in PrefetchedSources) {
                var curSource = currentSource.Cast<object>();
                if(PrefetchedEntry == null) return curSource.FirstOrDefault();
                if(curSource.Contains(PrefetchedEntry))
                    return curSource.SkipWhile(x => x != PrefetchedEntry).Skip(1).FirstOrDefault(x => x != null && CanNavigateTo(x));
            }
            return null;
        }
        /// <summary>
        /// Takes the items before the first occurrence of PrefetchedEntry and returns the last
        /// non-null, navigable one, so [A,B,C] with C prefetched gives B. As in GetNextEntry,
        /// nothing prefetched yields the first item.
        /// </summary>
        protected virtual object GetPreviousEntry() {
            foreach(IEnumerable currentSource in PrefetchedSources) {
                var curSource = currentSource.Cast<object>();
                if(PrefetchedEntry == null) return curSource.FirstOrDefault();
                if(curSource.Contains(PrefetchedEntry))
                    return curSource.TakeWhile(x => x != PrefetchedEntry).LastOrDefault(x => x != null && CanNavigateTo(x));
            }
            return null;
        }
        /// <summary>
        /// Returns the matching object itself rather than a flag. Null sources are skipped, and a
        /// null or absent entry yields null.
        /// </summary>
        object FindPrefetchedEntry(object entry) {
            foreach(var v in PrefetchedSources) {
                if(v != null) {
                    var casted = v.Cast<object>().FirstOrDefault(x => x == entry);
                    if(casted != null)
                        return casted;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Wraps the object produced by a content provider's EndLoad. OnContentLoaded treats a missing
    /// LoadResult as a failed load.
    /// </summary>
    public class LoadResult {
        public LoadResult(object loadedContent) {
            LoadedContent = loadedContent;
        }
        public object LoadedContent { get; private set; }
    }
    /// <summary>
    /// Derived classes fill Initializers inside InitializeFactory, which runs from this base
    /// constructor. A derived constructor body has therefore not run yet when registration happens.
    /// </summary>
    public abstract class NavigationElementFactory<T> {
        protected abstract void InitializeFactory();
        readonly IDictionary<Type, CreateInstance> initializers;
        protected IDictionary<Type, CreateInstance> Initializers { get { return initializers; } }
        public NavigationElementFactory() {
            initializers = new Dictionary<Type, CreateInstance>();
            InitializeFactory();
        }
        Type GetInitializerType(Type elementType) {
            // Picks the first registered key type that the sender's type can be assigned to, so an
            // interface or base-class key matches every implementer or subclass.
            var result = initializers.Keys.FirstOrDefault(x => x.IsAssignableFrom(elementType));
            return result;
        }
        /// <summary>
        /// Creates a new instance on every call through the registered delegate. Calling GetType
        /// requires a non-null sender. When no key matches, type is null and the exception message
        /// names the sender instead.
        /// </summary>
        public T Resolve(object sender) {
            CreateInstance createInstance = null;
            var type = GetInitializerType(sender.GetType());
            if(type != null && initializers.TryGetValue(type, out createInstance)) return createInstance();
            throw new NotSupportedException(string.Format("Could not resolve element for {0}.", type ?? sender));
        }
        protected delegate T CreateInstance();
    }
    /// <summary>
    /// Maps journal-aware objects, navigation containers, Frames and plain ContentControls to their
    /// navigation target adapters.
    /// </summary>
    public class NavigationTargetFactory : NavigationElementFactory<INavigationTarget> {
        protected override void InitializeFactory() {
            Initializers[typeof(ISupportNavigationJournal)] = () => new SupportNavigationJournalTarget();
            Initializers[typeof(INavigationContainer)] = () => new NavigationContainerTarget();
            Initializers[typeof(System.Windows.Controls.Frame)] = () => new FrameNavigationTarget();
            Initializers[typeof(System.Windows.Controls.ContentControl)] = () => new ContentControlNavigationTarget();
        }
    }
    /// <summary>
    /// Maps clickable objects, buttons and bar items to handlers that start navigation from them.
    /// </summary>
    public class NavigationHandlerFactory : NavigationElementFactory<INavigationHandler> {
        protected override void InitializeFactory() {
            Initializers[typeof(DevExpress.Mvvm.Native.IClickable)] = () => new ClickableNavigationHandler();
            Initializers[typeof(System.Windows.Controls.Primitives.ButtonBase)] = () => new ButtonNavigationHandler();
            Initializers[typeof(DevExpress.Xpf.Bars.BarItem)] = () => new BarItemNavigationHandler();
        }
    }
    /// <summary>
    /// Shared base for the navigation event arguments. It carries the navigation source and the
    /// caller's parameter and cannot be changed after construction.
    /// </summary>
    public abstract class NavigationBaseEventArgs : EventArgs {
        public NavigationBaseEventArgs(object source, object parameter) {
            Source = source;
            Parameter = parameter;
        }
        public object Source { get; private set; }
        public object Parameter { get; private set; }
    }
    public class NavigationEventArgs : NavigationBaseEventArgs {
        public NavigationEventArgs(object source, object content, object parameter)
            : base(source, parameter) {
            Content = content;
        }
        public object Content { get; private set; }
    }
    public class NavigatingEventArgs : NavigationBaseEventArgs {
        public NavigatingEventArgs(object source, NavigationMode mode, object parameter)
            : base(source, parameter) {
            NavigationMode = mode;
        }
        public NavigationMode NavigationMode { get; private set; }
        public bool Cancel { get; set; }
    }
    /// <summary>
    /// A failure has no navigation parameter, so the base receives null.
    /// </summary>
    public class NavigationFailedEventArgs : NavigationBaseEventArgs {
        public NavigationFailedEventArgs(object source, Exception ex)
            : base(source, null) {
            Exception = ex;
        }
        public Exception Exception { get; private set; }
    }
    public class NavigationCanceledEventArgs : NavigationBaseEventArgs {
        /// <summary>
        /// The internal constructor limits creation of this type to this assembly.
        /// </summary>
        internal NavigationCanceledEventArgs(object source, object parameter) : base(source, parameter) { }
    }
    public static class IJournalExtensions {
        /// <summary>
        /// When the journal implements IJournalEx, the parent view model is passed on. Otherwise it
        /// is dropped and only source, parameter and the history flag are used.
        /// </summary>
        internal static void Navigate(this IJournal journal, object source, object param, object parentViewModel, bool saveToJournal) {
            var journalEx = journal as IJournalEx;
            if(journalEx != null) journalEx.Navigate(source, param, parentViewModel, saveToJournal);
            else journal.Navigate(source, param, saveToJournal);
        }
        public static void Navigate(this IJournal journal, object source) {
            Navigate(journal, source, (object)null);
        }
        public static void Navigate(this IJournal journal, object source, object param) {
            // Calls the journal's own three-argument Navigate with saveToJournal true, so the
            // target is recorded in the back stack.
            journal.Navigate(source, param, true);
        }
        /// <summary>
        /// Passes a null parameter, so the journal reuses whatever parameter the target entry
        /// already holds.
        /// </summary>
        public static void GoBack(this IJournal journal) {
            journal.GoBack(null);
        }
        public static void GoHome(this IJournal journal) {
            journal.GoHome(null);
        }
        public static void GoForward(this IJournal journal) {
            journal.GoForward(null);
        }
    }
    /// <summary>
    /// The top of _BackStack is the current entry whenever that entry was saved to history, which
    /// is why going back needs at least two entries.
    /// </summary>
    public class Journal : IJournal, INotifyPropertyChanged, IJournalEx, ISupportNavigationCache {
        internal JournalEntryStack _BackStack;
        internal CacheQueue _Cache;
        /// <summary>
        /// Holds entries that were left by going back. It is emptied by every new navigation.
        /// </summary>
        internal JournalEntryStack _ForwardStack;
        /// <summary>
        /// Holds only the latest operation. ApplyContent and the asynchronous OnContentLoaded read
        /// it, so starting a new navigation before a load completes replaces the target they use.
        /// </summary>
        NavigationOperation _CurrentNavigation;
        INavigationContentProvider _DefaultContentProvider;
        INavigationContentProvider _NavigationContentProvider;
        /// <summary>
        /// Marks a history-clear request that arrived while the Navigator was executing.
        /// OnContentLoaded performs the clearing after the loaded content is applied and then
        /// unlocks the marker.
        /// </summary>
        readonly DevExpress.Xpf.Core.Locker clearHistoryLocker = new DevExpress.Xpf.Core.Locker();
        /// <summary>
        /// Used only when the Navigator supplies no strategy of its own.
        /// </summary>
        readonly IPrefetchingStrategy DefaultPrefetchingStrategy = new StackedPrefetchingStrategy();
        public Journal()
            : this(null) {
        }
        /// <summary>
        /// A null provider is allowed. NavigationContentProvider then falls back to the lazily
        /// created default.
        /// </summary>
        public Journal(INavigationContentProvider contentProvider) {
            NavigationContentProvider = contentProvider;
            _BackStack = new JournalEntryStack();
            _BackStack.CountChanged += OnBackStackCountChanged;
            _ForwardStack = new JournalEntryStack();
            _ForwardStack.CountChanged += OnForwardStackCountChanged;
            _Cache = new CacheQueue();
        }
        public event EventHandler CanGoBackChanged;
        public event EventHandler CanGoForwardChanged;
        public event EventHandler CurrentChanged;
        public IEnumerable<JournalEntry> BackStack { get { return _BackStack; } }
        public bool CanGoBack {
            // Example: stack [Home, A] with Current A gives true. Stack [Home] with Current Home
            // gives false. Stack [Home] with a current entry that is not saved to history gives
            // true, because going back returns to Home.
            get { return _BackStack.Count > 1 || (_BackStack.Count == 1 && CurrentNotInStack); }
        }
        public bool CanGoForward {
            get { return PrefetchingStrategy.CanGoForward || _ForwardStack.Count > 0; }
        }
        public JournalEntry Current {
            get { return current; }
            // Before CurrentChanged is raised, the strategy's Current is set to the entry's
            // source, or to null when the entry is null.
            protected set {
                if(current == value)
                    return;
                current = value;
                PrefetchingStrategy.Current = value.With(x => x.Source);
                if(CurrentChanged != null)
                    CurrentChanged(this, EventArgs.Empty);
            }
        }
        public INavigationContentProvider DefaultContentProvider {
            get { return _DefaultContentProvider ?? (_DefaultContentProvider = ResolveContentProvider()); }
        }
        public IEnumerable<JournalEntry> ForwardStack { get { return _ForwardStack; } }
        public INavigationContentProvider NavigationContentProvider {
            // An explicitly set provider wins. Setting it back to null restores the default
            // provider.
            get { return _NavigationContentProvider ?? DefaultContentProvider; }
            set { _NavigationContentProvider = value; }
        }
        public INavigationFrame Navigator { get; set; }
        protected bool NavigationInProgress { get; private set; }
        /// <summary>
        /// When a subclass returns true, GoBack with closeLastPage can leave the only entry for an
        /// empty NoneJournalEntry.
        /// </summary>
        protected virtual bool SupportNoneJournalEntry { get { return false; } }
        internal IPrefetchingStrategy PrefetchingStrategy {
            // Evaluated on every access, so replacing the Navigator switches strategies
            // immediately.
            get { return (Navigator as ISupportPrefetchingStrategy).Return(x => x.PrefetchingStrategy, () => DefaultPrefetchingStrategy); }
        }
        /// <summary>
        /// True when the shown entry was navigated without being saved, so it is not on top of
        /// _BackStack.
        /// </summary>
        bool CurrentNotInStack { get { return Current != null && !Current.SaveToHistory; } }
        JournalEntry current;
        public void ClearNavigationCache() {
            ClearCache();
        }
        public void ClearNavigationHistory() {
            // Reset discards any earlier pending request before deciding whether to clear now or
            // defer the clearing until the running load completes.
            clearHistoryLocker.Reset();
            if(Navigator.Status == NavigationStatus.Executing) {
                clearHistoryLocker.Lock();
                return;
            }
            ClearNavigationHistoryOverride();
        }
        public void GoBack() {
            GoBack(false, null);
        }
        public void GoBack(object param) {
            GoBack(false, param);
        }
        /// <summary>
        /// A next item from the strategy wins and is navigated as New, which clears the forward
        /// stack. Otherwise the top of the forward stack is only peeked here; ApplyContent pops it
        /// in Forward mode once the content arrives.
        /// </summary>
        public void GoForward(object param) {
            bool canGoAhead = PrefetchingStrategy.CanGoForward;
            JournalEntry entry = null;
            NavigationMode mode = NavigationMode.New;
            if(canGoAhead)
                entry = CreateJournalEntry(PrefetchingStrategy.GoForward(), null);
            if(entry == null && _ForwardStack.Count > 0) {
                entry = _ForwardStack.Peek();
                mode = NavigationMode.Forward;
            }
            if(entry != null)
                NavigateCore(entry, mode, param);
        }
        public void GoHome() {
            GoHome(null);
        }
        /// <summary>
        /// Moves every entry except the bottom one into a temporary stack and then navigates back
        /// to the bottom entry. With [Home,A,B], the temporary stack receives B and then A. If
        /// NavigateCore reports false, pushing A and then B restores [Home,A,B]. An accepted
        /// asynchronous load counts as success, so nothing is restored if that load later fails.
        /// </summary>
        public void GoHome(object param) {
            if(_BackStack.Count > 1) {
                var forwardStack = new JournalEntryStack();
                while(_BackStack.Count > 1) {
                    forwardStack.Push(_BackStack.Pop());
                }
                var entry = (JournalEntry)_BackStack.Peek();
                if(entry != null) {
                    if(param != null)
                        entry.Parameter = param;
                    if(!NavigateCore(entry, NavigationMode.Back, param))
                        while(forwardStack.Count > 0)
                            _BackStack.Push(forwardStack.Pop());
                }
            }
        }
        public void Navigate(object content, object navigationState = null) {
            Navigate(content, navigationState, true);
        }
        public void Navigate(object content, object navigationState, bool saveToJournal) {
            var entry = CreateJournalEntry(content, navigationState);
            entry.SaveToHistory = saveToJournal;
            NavigateCore(entry, NavigationMode.New, navigationState);
        }
        /// <summary>
        /// A plain JournalEntry is copied into a JournalEntryEx so it can carry the parent view
        /// model. The exact type test leaves entries from overridden CreateJournalEntry untouched;
        /// they receive a parent only if they implement ISupportParentViewModel. An existing parent
        /// view model is never overwritten.
        /// </summary>
        void IJournalEx.Navigate(object content, object navigationState, object parentViewModel, bool saveToJournal) {
            var entry = CreateJournalEntry(content, navigationState);
            entry.SaveToHistory = saveToJournal;
            if(entry.GetType() == typeof(JournalEntry) && parentViewModel != null) {
                var extEntry = new JournalEntryEx(entry.Source, entry.Name, entry.Parameter);
                if(entry.Content != null)
                    extEntry.SetContent(entry.Content);
                extEntry.KeepAlive = entry.KeepAlive;
                extEntry.SaveToHistory = entry.SaveToHistory;
                entry = extEntry;
            }
            if(parentViewModel != null) {
                (entry as ISupportParentViewModel).Do(x => {
                    if(x.ParentViewModel == null)
                        x.ParentViewModel = parentViewModel;
                });
            }
            NavigateCore(entry, NavigationMode.New, navigationState);
        }
        public void PushInForwardStack(object obj) {
            _ForwardStack.Push(CreateJournalEntry(obj, null));
        }
        /// <summary>
        /// Refuses when history is empty, or when the only entry is the current one, unless
        /// NoneJournalEntry is supported and closeLastPage is set. With [Home, A] and Current A, A
        /// is popped and Home becomes the target. An unsaved current page is left without popping,
        /// and if the stack empties the target is a NoneJournalEntry. On failure the popped entry
        /// is pushed back. A supplied parameter is stored on the target entry so it stays with that
        /// entry.
        /// </summary>
        internal void GoBack(bool closeLastPage, object param) {
            if(_BackStack.Count == 0 ||
              ((!SupportNoneJournalEntry || !closeLastPage) && (_BackStack.Count == 1 && !CurrentNotInStack))
            ) return;
            var entry1 = CurrentNotInStack ? Current : _BackStack.Pop();
            var entry = _BackStack.Count != 0 ? (JournalEntry)_BackStack.Peek() : new NoneJournalEntry();
            if(param != null)
                entry.Parameter = param;
            if(!NavigateCore(entry, NavigationMode.Back, param) && !CurrentNotInStack)
                _BackStack.Push(entry1);
        }
        internal virtual void UpdateJournalStack() { }
        /// <summary>
        /// Re-pushes the current entry so the stack again has the current entry on top. That leaves
        /// at most one entry, so CanGoBack becomes false unless the current entry is unsaved.
        /// </summary>
        protected virtual void ClearNavigationHistoryOverride() {
            _ForwardStack.Clear();
            _BackStack.Clear();
            if(Current != null && Current.SaveToHistory)
                _BackStack.Push(Current);
            UpdateProperties();
        }
        protected virtual JournalEntry CreateJournalEntry(object content, object navigationState) {
            // Entries keep their content after being left whenever the page cache is not disabled.
            return new JournalEntry(content, navigationState) { KeepAlive = _Cache.CacheMode != NavigationCacheMode.Disabled };
        }
        protected virtual bool NavigateCore(JournalEntry entry, NavigationMode mode, object navigationState = null) {
            // The flag covers only the synchronous part of a navigation. An asynchronous load
            // finishes after it has been reset.
            NavigationInProgress = true;
            try {
                return NavigateCoreOverride(entry, mode, navigationState);
            } finally {
                NavigationInProgress = false;
            }
        }
        /// <summary>
        /// If the Navigator vetoes, it receives NavigationStopped. A cache hit is applied at once,
        /// a non-null source starts an asynchronous load completed by OnContentLoaded, and a null
        /// source applies empty content. True means the navigation was accepted, even while a load
        /// is still pending. Any exception is reported through NavigationFailed, and non-navigation
        /// exceptions are first wrapped in a NavigationException.
        /// </summary>
        protected virtual bool NavigateCoreOverride(JournalEntry entry, NavigationMode mode, object navigationState) {
            var param = navigationState ?? entry.Parameter;
            _CurrentNavigation = new NavigationOperation() { TargetEntry = entry, NavigationMode = mode, NavigationState = param };
            try {
                if(Navigator.Navigating(entry.Source, mode, _CurrentNavigation.NavigationState)) {
                    if(_Cache.Contains(entry.Source))
                        ApplyContent(_Cache.GetPage(entry.Source));
                    else if(entry.Source != null)
                        _CurrentNavigation.AsyncResult = NavigationContentProvider.BeginLoad(entry.Source, OnContentLoaded, _CurrentNavigation);
                    else ApplyContent(null);
                    return true;
                }
                Navigator.NavigationStopped(entry.Source, mode, _CurrentNavigation.NavigationState);
            } catch(NavigationException ex) {
                Navigator.NavigationFailed(entry.Source, ex);
            } catch(Exception ex) {
                Navigator.NavigationFailed(entry.Source, new NavigationException(entry.Source, ex));
            }
            return false;
        }
        protected virtual void OnCanGoBackChanged() {
            if(CanGoBackChanged != null)
                CanGoBackChanged(this, EventArgs.Empty);
        }
        protected virtual void OnCanGoForwardChanged() {
            if(CanGoForwardChanged != null)
                CanGoForwardChanged(this, EventArgs.Empty);
        }
        protected virtual INavigationContentProvider ResolveContentProvider() {
            return new NavigationContentProvider();
        }
        protected virtual void UpdateProperties() {
            UpdateJournalStack();
            OnPropertyChanged("CanGoBack");
            OnPropertyChanged("CanGoForward");
        }
        void ApplyContent(object content) {
            var targetEntry = _CurrentNavigation.TargetEntry;
            switch(_CurrentNavigation.NavigationMode) {
                case NavigationMode.New:
                    // In New mode, a current top entry that holds no content is removed before the
                    // target is pushed. History entries are cut off by clearing the forward stack.
                    if(_BackStack.Count > 0) {
                        var entry = _BackStack.Peek();
                        if(entry != null && entry == Current && entry.Content == null)
                            _BackStack.Pop();
                    }
                    if(targetEntry.SaveToHistory)
                        _BackStack.Push(targetEntry);
                    _ForwardStack.Clear();
                    break;
                // GoBack has already popped the stack. Here the page being left moves to the
                // forward stack, but only if it has content and was saved to history.
                case NavigationMode.Back:
                    if(Current.Content != null && Current.SaveToHistory)
                        _ForwardStack.Push(Current);
                    break;
                case NavigationMode.Forward:
                    // The forward entry moves onto the back stack only when the page being left
                    // has content. The entry on top of the back stack becomes the target either
                    // way.
                    if(Current.Content != null) _BackStack.Push(_ForwardStack.Pop());
                    targetEntry = _BackStack.Peek();
                    break;
            }
            // Releases the old page's content before switching, unless KeepAlive is set. The page
            // cache keeps its own copy regardless.
            if(Current != null && !Current.KeepAlive)
                Current.ClearContent();
            Current = targetEntry;
            var castedContent = content as DependencyObject;
            if(castedContent != null) {
                // The parent view model is attached before the content is stored, so the content
                // already has it when ContentChanged fires.
                var parent = (targetEntry as ISupportParentViewModel).With(x => x.ParentViewModel);
                if(parent != null)
                    ViewModelExtensions.SetParentViewModel(castedContent, parent);
            }
            Current.SetContent(content);
            UpdateProperties();
            Navigator.NavigationComplete(Current.Source, Current.Content, _CurrentNavigation.NavigationState);
        }
        void ClearCache() {
            _Cache.Clear();
        }
        /// <summary>
        /// Only a change between one and two entries flips the stack-count part of CanGoBack. For
        /// example, going from 2 to 1 raises the event, while going from 3 to 2 does not.
        /// </summary>
        void OnBackStackCountChanged(object sender, JournalEntryStackCountChangedEventArgs e) {
            if((e.OldValue == 1 && _BackStack.Count == 2) || (e.OldValue == 2 && _BackStack.Count == 1))
                OnCanGoBackChanged();
        }
        /// <summary>
        /// Runs when the content provider completes. A null load result is turned into a
        /// NavigationException. The content is cached and applied, and a deferred history clear is
        /// performed afterwards. Unlocking in finally drops a pending clear even when loading
        /// fails.
        /// </summary>
        void OnContentLoaded(IAsyncResult result) {
            try {
                var loadedContent = NavigationContentProvider.EndLoad(result);
                if(loadedContent == null)
                    throw new NavigationException(_CurrentNavigation.TargetEntry.Source, null);
                var content = loadedContent.LoadedContent;
                _Cache.InsertPage(_CurrentNavigation.TargetEntry.Source, content, false);
                ApplyContent(content);
                if(clearHistoryLocker) {
                    ClearNavigationHistoryOverride();
                }
            } catch(NavigationException ex) {
                Navigator.NavigationFailed(Current != null ? Current.Source : null, ex);
            } catch(Exception ex) {
                // If no entry has been shown yet, the failure is reported against the source that
                // was being loaded.
                var source = Current != null ? Current.Source : _CurrentNavigation.TargetEntry.Source;
                Navigator.NavigationFailed(source, new NavigationException(source, ex));
            } finally {
                clearHistoryLocker.Unlock();
            }
        }
        /// <summary>
        /// CanGoForward's stack-count part changes only when the forward stack becomes non-empty or
        /// becomes empty.
        /// </summary>
        void OnForwardStackCountChanged(object sender, JournalEntryStackCountChangedEventArgs e) {
            if((e.OldValue == 0 && _ForwardStack.Count == 1) || (e.OldValue == 1 && _ForwardStack.Count == 0))
                OnCanGoForwardChanged();
        }
        /// <summary>
        /// The cache size and cache mode are stored on the CacheQueue. The mode also decides
        /// KeepAlive for entries created later.
        /// </summary>
        int ISupportNavigationCache.NavigationCacheMaxSize {
            get { return _Cache.MaxSize; }
            set { _Cache.MaxSize = value; }
        }
        NavigationCacheMode ISupportNavigationCache.NavigationCacheMode {
            get { return _Cache.CacheMode; }
            set { _Cache.CacheMode = value; }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Tracks the target entry, mode and effective parameter of a navigation, and stores the
        /// provider's async handle.
        /// </summary>
        internal class NavigationOperation {
            public IAsyncResult AsyncResult { get; set; }
            public JournalEntry TargetEntry { get; set; }
            public NavigationMode NavigationMode { get; set; }
            public object NavigationState { get; set; }
        }
        /// <summary>
        /// Stands for the empty state after the last entry is closed. Non-null content is rejected,
        /// so only a navigation that applies null content can land on it. Its Source is null, so
        /// NavigateCoreOverride applies null content.
        /// </summary>
        protected class NoneJournalEntry : JournalEntry {
            protected internal override void SetContent(object content) {
                if(content != null)
                    throw new NotSupportedException();
            }
        }
    }
    public class JournalEntry {
        object content;
        /// <summary>
        /// Entries created through these constructors are saved to history by default. The
        /// parameterless constructor leaves SaveToHistory false, so a NoneJournalEntry counts as
        /// not being in the stack.
        /// </summary>
        public JournalEntry(object source, string name, object parameter = null) {
            Source = source;
            Name = name;
            Parameter = parameter;
            SaveToHistory = true;
        }
        public JournalEntry(object source, object parameter = null)
            : this(source, string.Empty, parameter) {
        }
        public JournalEntry() {
        }
        public string Name { get; private set; }
        public object Source { get; private set; }
        public bool SaveToHistory { get; set; }
        public object Content {
            get { return content; }
            // ContentChanged is raised only when the reference actually changes.
            private set {
                if(content == value)
                    return;
                content = value;
                if(ContentChanged != null) ContentChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler ContentChanged;
        /// <summary>
        /// GoBack and GoHome overwrite this when they are given a parameter, so a later revisit
        /// reuses that value.
        /// </summary>
        public object Parameter { get; internal set; }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public object NavigationParameter { get { return Parameter; } }
        public bool KeepAlive { get; set; }
        /// <summary>
        /// Does nothing for kept-alive entries. ApplyContent calls it on the page being left.
        /// </summary>
        internal void ClearContent() {
            if(Content != null && !KeepAlive)
                SetContent(null);
        }
        protected internal virtual void SetContent(object content) {
            Content = content;
        }
    }
    /// <summary>
    /// Carries a parent view model that ApplyContent attaches to DependencyObject content.
    /// </summary>
    class JournalEntryEx : JournalEntry, DevExpress.Mvvm.ISupportParentViewModel {
        public object ParentViewModel { get; set; }
        public JournalEntryEx(object source, string name, object parameter = null) : base(source, name, parameter) { }
    }
    /// <summary>
    /// Holds the count before the change. Handlers read the new count directly from the stack.
    /// </summary>
    class JournalEntryStackCountChangedEventArgs : EventArgs {
        readonly int oldValue;
        public JournalEntryStackCountChangedEventArgs(int oldValue) {
            this.oldValue = oldValue;
        }
        public int OldValue { get { return oldValue; } }
    }
}
