/*
 * Adapts hamburger menu navigation requests to either a NavigationFrame or an INavigationService,
 * chosen by CreateInstance. The base class tracks one request at a time. Navigate stores the
 * request in NavigatingInfo, defers it while the target is busy, asks the owner for permission,
 * locks NavigatingLocker and calls the subclass's NavigateCore. Subclasses listen to their
 * target's events and report where navigation ended by setting NavigationPoint. That setter's
 * change handler runs any pending request, replaces stub views, unlocks, and raises
 * NavigationPointChanged and CanGoBackChanged. Failures and cancellations go through
 * CurrentNavigationCanceled, which restores the earlier request.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.WindowsUI.Navigation;
using NavigationStatus = DevExpress.Xpf.WindowsUI.Navigation.NavigationStatus;
using System.ComponentModel;

namespace DevExpress.Xpf.WindowsUI.Internal {
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public abstract class HamburgerNavigationTargetBase {
		NavigationPoint navigationPoint;
		/// <summary>
		/// The request that was current before the latest Navigate call. CurrentNavigationCanceled
		/// restores it when the new request does not go through.
		/// </summary>
		ISupportNavigationTarget previousNavigationInfo;
		/// <summary>
		/// Last CanGoBack value reported, so CanGoBackChanged fires only when the value actually
		/// flips.
		/// </summary>
		bool canGoBack = false;

		public abstract bool CanGoBack { get; }
		public abstract bool CanGoForward { get; }
		public abstract void GoBack(object parameter);
		public abstract void GoForward();
		public abstract NavigationResult NavigateCore(ISupportNavigationTarget navigationInfo, object parentViewModel);
		protected abstract NavigationPoint CreateNavigationPoint();
		protected abstract void SubscribeNavigationEvents();
		protected abstract void UnsubscribeNavigationEvents();

		/// <summary>
		/// Any other object gives null. An object that is already a target is returned as is rather
		/// than wrapped.
		/// </summary>
		public static HamburgerNavigationTargetBase CreateInstance(object navigationObject, INavigationOwner owner) {
			if (navigationObject is NavigationFrame)
				return new FrameNavigationTarget(navigationObject as NavigationFrame, owner);
			if (navigationObject is INavigationService)
				return new ServiceNavigationTarget(navigationObject as INavigationService, owner);
			if (navigationObject is HamburgerNavigationTargetBase)
				return navigationObject as HamburgerNavigationTargetBase;
			return null;
		}

		public bool IsReleased { get; private set; }
		public NavigationPoint NavigationPoint {
			get { return navigationPoint; }
			protected set { PropertySetterHelper.SetProperty(ref navigationPoint, value, OnNavigationPointChanged); }
		}
		protected object NavigationObject { get; private set; }
		protected virtual bool IsNavigating {
			get {
				// By default the target counts as busy only when the object supports async
				// navigation and its Status is Executing.
				return (NavigationObject as ISupportAsyncNavigation).Return(x => x.Status == NavigationStatus.Executing, () => false);
			}
		}
		protected bool IsPendingNavigation { get; set; }
		protected ISupportNavigationTarget NavigatingInfo { get; set; }
		protected object NavigatingParentVM { get; set; }
		protected Locker NavigatingLocker { get; set; }
		INavigationOwner Owner { get; set; }
		/// <summary>
		/// The abstract overrides run from this base constructor, before any derived constructor
		/// body. They can rely only on Owner and NavigationObject, which are assigned first. Events
		/// are subscribed before the first point is read.
		/// </summary>
		public HamburgerNavigationTargetBase(object navigationObject, INavigationOwner owner) {
			if (navigationObject == null)
				throw new ArgumentNullException("NavigationObject");
			Owner = owner;
			NavigationObject = navigationObject;
			this.NavigatingLocker = new Locker();
			SubscribeNavigationEvents();
			this.NavigationPoint = CreateNavigationPoint();
		}
		public event EventHandler NavigationPointChanged;
		public event EventHandler CanGoBackChanged;
		public NavigationResult Navigate(ISupportNavigationTarget navigationInfo, object parentViewModel) {
			if (navigationInfo.IsEmpty())
				return NavigationResult.Failed;
			// A repeat of the request in flight, or of the last one started here and kept, returns
			// Completed without navigating again.
			if (navigationInfo.EqualsTo(NavigatingInfo))
				return NavigationResult.Completed;
			this.previousNavigationInfo = this.NavigatingInfo;
			this.NavigatingInfo = new NavigationTargetInfo(navigationInfo);
			// While busy, only the newest request is kept, and a later call overwrites the earlier
			// one. It runs when the current navigation ends, from OnNavigationPointChanged or
			// CurrentNavigationCanceled.
			if (IsNavigating) {
				this.IsPendingNavigation = true;
				this.NavigatingParentVM = parentViewModel;
				return NavigationResult.Pending;
			}
			// A refusal passes false so that no pending request is started, and NavigatingInfo
			// rolls back to the previous request.
			if (!CanNavigate(this.NavigatingInfo, parentViewModel)) {
				CurrentNavigationCanceled(false);
				return NavigationResult.Canceled;
			}
			// While locked, OnNavigationPointChanged treats the arrival as the result of this
			// request: it keeps NavigatingInfo and may replace a stub view. A Failed result
			// unlocks at once.
			this.NavigatingLocker.Lock();
			var ret = NavigateCore(navigationInfo, parentViewModel);
			if (ret == NavigationResult.Failed)
				this.NavigatingLocker.Unlock();
			return ret;
		}
		/// <summary>
		/// After release, OnNavigationPointChanged no longer raises NavigationPointChanged, though
		/// CanGoBackChanged can still fire.
		/// </summary>
		public virtual void Release() {
			IsReleased = true;
			UnsubscribeNavigationEvents();
		}
		public bool IsNavigationObject(object navigationObject) { return NavigationObject == navigationObject; }
		public virtual void GoBack() {
			GoBack(null);
		}
		protected virtual void OnNavigationPointChanged(NavigationPoint oldValue) {
			ValidateNavigationPoint(this.navigationPoint);
			bool raiseNavigationPointChanged = true;
			// If a request is pending and points somewhere other than where navigation just
			// landed, it runs now. The intermediate change is then not announced. If the owner
			// refuses, the request is canceled instead.
			if (IsPendingNavigation && this.NavigatingInfo != null && !this.NavigatingInfo.IsSameNavigationPoint(this.navigationPoint)) {
				if (CanNavigate(this.NavigatingInfo, this.NavigatingParentVM)) {
					NavigateCore(this.NavigatingInfo, this.NavigatingParentVM);
					raiseNavigationPointChanged = false;
				}
				else {
					this.NavigatingLocker.Lock();
					CurrentNavigationCanceled(false);
				}
			}
			// When a request started here lands on the stub view, the point is rebuilt from the
			// requested info. The field is written directly, so this handler is not entered again.
			if (this.navigationPoint != null && this.NavigatingLocker && this.navigationPoint.IsStubView && this.NavigatingInfo != null) {
				this.navigationPoint = new NavigationPoint(this.NavigatingInfo);
				ValidateNavigationPoint(this.navigationPoint);
			}
			this.IsPendingNavigation = false;
			this.NavigatingParentVM = null;
			this.previousNavigationInfo = null;
			// A navigation started by Navigate keeps NavigatingInfo, so a repeat call is
			// recognized. An arrival not started here, such as GoBack, clears it.
			if (this.NavigatingLocker)
				this.NavigatingLocker.Unlock();
			else
				this.NavigatingInfo = null;
			if (!IsReleased && raiseNavigationPointChanged)
				RaiseNavigationPointChanged();
			RaiseCanGoBackChangedIfNeeded();
		}
		/// <summary>
		/// Event handlers pass true, so a pending request to a different point that the owner
		/// allows is started. In every other case NavigatingInfo goes back to the previous request.
		/// Either way the pending state is cleared.
		/// </summary>
		protected void CurrentNavigationCanceled(bool checkForPendingNavigation) {
			if (NavigatingLocker)
				NavigatingLocker.Unlock();
			if (checkForPendingNavigation && IsPendingNavigation && this.NavigatingInfo != null && !this.NavigatingInfo.IsSameNavigationPoint(this.navigationPoint) && CanNavigate(this.NavigatingInfo, this.NavigatingParentVM))
				NavigateCore(this.NavigatingInfo, this.NavigatingParentVM);
			else {
				this.NavigatingInfo = this.previousNavigationInfo;
				this.previousNavigationInfo = null;
			}
			IsPendingNavigation = false;
			NavigatingParentVM = null;
		}
		protected void RaiseNavigationPointChanged() {
			NavigationPointChanged.Do(x => x(this, EventArgs.Empty));
		}
		protected void RaiseCanGoBackChangedIfNeeded() {
			bool canGoBackNew = CanGoBack;
			if (canGoBack == canGoBackNew) return;
			canGoBack = canGoBackNew;
			CanGoBackChanged.Do(x => x(this, EventArgs.Empty));
		}
		protected void ValidateNavigationPoint(NavigationPoint point) {
			if (point == null)
				return;
			// Marks a point whose target is the view locator's FallbackView.
			// OnNavigationPointChanged replaces such points.
			point.IsStubView = IsStubView(point.TargetType);
		}
		protected virtual bool IsStubView(Type type) {
			return type == typeof(ViewLocatorExtensions.FallbackView);
		}
		protected bool CanNavigate(ISupportNavigationTarget target, object parentVm) {
			// With no owner, every request is allowed.
			return Owner == null || Owner.CanNavigate(target, parentVm);
		}

		/// <summary>
		/// Pending means the request was stored and will run after the current navigation finishes.
		/// </summary>
		public enum NavigationResult { Completed, Canceled, Failed, Pending };
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public abstract class HamburgerNavigationTargetBase<T> : HamburgerNavigationTargetBase where T : class {
		/// <summary>
		/// Hides the base property with a version typed as T. The cast is safe because the
		/// constructor accepts only a T.
		/// </summary>
		new protected T NavigationObject { get { return (T)base.NavigationObject; } }
		public HamburgerNavigationTargetBase(T navigationObject, INavigationOwner owner) : base(navigationObject, owner) { }
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public class FrameNavigationTarget : HamburgerNavigationTargetBase<NavigationFrame> {
		public override bool CanGoBack { get { return NavigationObject.CanGoBack; } }
		public override bool CanGoForward { get { return NavigationObject.CanGoForward; } }
		/// <summary>
		/// The frame also counts as busy while it reports NavigationInProgress.
		/// </summary>
		protected override bool IsNavigating {
			get { return NavigationObject.NavigationInProgress || base.IsNavigating; }
		}
		public FrameNavigationTarget(NavigationFrame frame, INavigationOwner owner) : base(frame, owner) { }
		public override NavigationResult NavigateCore(ISupportNavigationTarget navigationInfo, object parentViewModel) {
			// An explicit target type wins. Otherwise the type name is resolved through
			// ViewLocator.
			Type targetType = navigationInfo.NavigationTargetType ?? ResolveType(navigationInfo.NavigationTargetTypeName);
			if (navigationInfo.ClearNavigationHistory) {
				// The attached journal is preferred over the frame's own journal. History is
				// cleared before navigating.
				var journal = NavigationObject.AttachedJournal ?? NavigationObject.Journal;
				journal.ClearNavigationHistory();
			}
			// A name that does not resolve to a type is resolved to a view instance instead, and
			// the frame navigates to that instance.
			if (targetType == null && !string.IsNullOrEmpty(navigationInfo.NavigationTargetTypeName)) {
				var view = ViewLocator.Default.ResolveView(navigationInfo.NavigationTargetTypeName);
				NavigationObject.Navigate(view, navigationInfo.NavigationTargetParameter, parentViewModel, navigationInfo.SaveToNavigationJournal);
			}
			else NavigationObject.Navigate(targetType, navigationInfo.NavigationTargetParameter, parentViewModel, navigationInfo.SaveToNavigationJournal);
			// Always reports Completed. Success, failure or cancellation arrives later through the
			// frame's events.
			return NavigationResult.Completed;
		}
		public override void GoBack(object parameter) {
			NavigationObject.GoBack(parameter);
		}
		public override void GoForward() {
			NavigationObject.GoForward();
		}
		protected virtual Type ResolveType(string typeName) {
			return ViewLocator.Default.ResolveViewType(typeName);
		}
		protected override NavigationPoint CreateNavigationPoint() {
			// An empty frame yields a point with no type. Otherwise the journal's current entry is
			// used, or failing that the content's type with no parameter.
			if (NavigationObject == null || NavigationObject.Content == null) return new NavigationPoint(null, null);
			var journal = NavigationObject.AttachedJournal ?? NavigationObject.Journal;
			if (journal != null && journal.Current != null)
				return new NavigationPoint(journal.Current);
			else
				return new NavigationPoint(NavigationObject.Content.With(x => x.GetType()), null);
		}
		protected override void SubscribeNavigationEvents() {
			NavigationObject.Navigated += OnNavigated;
			NavigationObject.NavigationFailed += OnNavigationFailed;
			// Cancellation and failure share one handler.
			NavigationObject.NavigationCanceled += OnNavigationFailed;
		}
		protected override void UnsubscribeNavigationEvents() {
			NavigationObject.Navigated -= OnNavigated;
			NavigationObject.NavigationFailed -= OnNavigationFailed;
			NavigationObject.NavigationCanceled -= OnNavigationFailed;
		}
		void OnNavigationFailed(object sender, NavigationBaseEventArgs e) {
			// Passes true so that a request queued behind the failed one can still run.
			CurrentNavigationCanceled(true);
		}
		void OnNavigated(object sender, NavigationEventArgs e) {
			NavigationPoint currentPoint = new NavigationPoint(e.Content.With(x => x.GetType()), e.Parameter);
			NavigationPoint newNavigationTarget = CreateNavigationPoint();
			// Example: content of type X with the journal's current entry also of type X uses the
			// journal's point. A different type uses the event's content type and parameter.
			this.NavigationPoint = (currentPoint.TargetType == newNavigationTarget.TargetType) ? newNavigationTarget : currentPoint;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public class ServiceNavigationTarget : HamburgerNavigationTargetBase<INavigationService> {
		public override bool CanGoBack { get { return NavigationObject.CanGoBack; } }
		public override bool CanGoForward { get { return NavigationObject.CanGoForward; } }
		public ServiceNavigationTarget(INavigationService service, INavigationOwner owner) : base(service, owner) { }
		public override NavigationResult NavigateCore(ISupportNavigationTarget navigationInfo, object parentViewModel) {
			// Returns Failed without navigating when the service cannot navigate. Navigate then
			// unlocks.
			if (!NavigationObject.CanNavigate)
				return NavigationResult.Failed;
			if (navigationInfo.ClearNavigationHistory) {
				NavigationObject.ClearNavigationHistory();
			}
			// The service navigates by target name rather than by type.
			NavigationObject.Navigate(navigationInfo.GetNavigationTargetName(), navigationInfo.NavigationTargetParameter, parentViewModel, navigationInfo.SaveToNavigationJournal);
			return NavigationResult.Completed;
		}
		public override void GoBack(object parameter) {
			NavigationObject.GoBack(parameter);
		}
		public override void GoForward() {
			NavigationObject.GoForward();
		}
		protected override NavigationPoint CreateNavigationPoint() {
			return GetNavigationPoint();
		}
		protected override void SubscribeNavigationEvents() {
			NavigationObject.CurrentChanged += OnNavigated;
			NavigationObject.CanGoBackChanged += OnCanGoBackChanged;
			(NavigationObject as FrameNavigationService).Do(x => x.NavigationStopped += OnNavigationStopped);
		}
		protected override void UnsubscribeNavigationEvents() {
			NavigationObject.CurrentChanged -= OnNavigated;
			NavigationObject.CanGoBackChanged -= OnCanGoBackChanged;
			(NavigationObject as FrameNavigationService).Do(x => x.NavigationStopped -= OnNavigationStopped);
		}
		void OnNavigationStopped(object sender, EventArgs e) {
			CurrentNavigationCanceled(true);
		}
		void OnCanGoBackChanged(object sender, EventArgs e) {
			// Forwards the service's change, but events are raised only if the value differs from
			// the last one reported.
			RaiseCanGoBackChangedIfNeeded();
		}
		void OnNavigated(object sender, EventArgs e) {
			NavigationPoint np = GetNavigationPoint();
			// Points flagged IsClearContentPhase are ignored, so no change handler runs for them.
			if(!np.IsClearContentPhase)
				NavigationPoint = np;
		}
		private NavigationPoint GetNavigationPoint() {
			if (NavigationObject == null)
				return new NavigationPoint(null, null);
			// The service's CurrentNavigationPoint is preferred. Otherwise a point is built from
			// the type of Current with no parameter, and a null Current gives a null type.
			var point = (NavigationObject as NavigationServiceBase).With(x => x.CurrentNavigationPoint);
			if(point == null) 
				point = new NavigationPoint((NavigationObject.Current ).With(x=>x.GetType()), null);
			return point;
		}
	}
}
