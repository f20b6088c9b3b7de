/*
 * Provides presenter parts for the resource tracker and a call-stack browser over a fixed set of
 * type instances. ResourceTrackerProxy forwards call-stack display, instance selection and state
 * save/restore to S.J. ResourceTrackerSession keeps the selected resource and instance, clears
 * both on a session change and raises the matching events. Every event accessor here adds or
 * removes handlers with a lock-free compare-and-swap loop on its backing field.
 * InstanceSetCallStackBrowser is built with the instance ids up front and retrieves synchronously.
 * Its layouts move dispose or leak counts into the header when those modes are active and fall
 * back to the standard layout otherwise.
 */
using j;
using GaltaVan;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Threading;
using u;
using GaltaVan.Metadata.Native;
using GaltaVan.Metadata.Managed;

namespace SharedPresentation
{
    public partial class ResourceTrackerProxy : ResourcePresenterBase, IResourceTracker, IDisposableComponent, IDisposable
    {
        /// <summary>
        /// Subscriptions stay correct when several threads subscribe at once: each pass reads the
        /// current delegate, builds the combined one, and publishes it only if the field still
        /// holds the value that was read, retrying otherwise. Remove works the same way with
        /// Delegate.Remove.
        /// </summary>
        public event EventHandler ComparedInfoChanged
        {
            add
            {
                EventHandler handler2;
                EventHandler sChangedPrivateEventHandler = ajl;
                do
                {
                    handler2 = sChangedPrivateEventHandler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    // CompareExchange returns the value the field held before the call, so the
                    // loop ends only when that value is the one this pass started from, which
                    // means nothing else replaced the delegate in between.
                    sChangedPrivateEventHandler = Interlocked.CompareExchange<EventHandler>(ref ajl, handler3, handler2);
                }
                while (sChangedPrivateEventHandler != handler2);
            }
            remove
            {
                EventHandler handler2;
                EventHandler sChangedPrivateEventHandler = ajl;
                do
                {
                    handler2 = sChangedPrivateEventHandler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    sChangedPrivateEventHandler = Interlocked.CompareExchange<EventHandler>(ref ajl, handler3, handler2);
                }
                while (sChangedPrivateEventHandler != handler2);
            }
        }

        /// <summary>
        /// Hands the current delegate in ajl to So together with the event data.
        /// </summary>
        private void OnComparedInfoChanged(EventArgs a)
        {
            So(ajl, a);
        }

        public ComparedResourceInfo ComparedResource
        {
            get
            {
                return W;
            }
            set
            {
                bM(value, null);
            }
        }

        public IResourceView ResourceView
        {
            get
            {
                return k;
            }
        }

        /// <summary>
        /// The stack and the integer are passed unchanged to S.J; this proxy keeps no state of its
        /// own for these calls.
        /// </summary>
        public void ShowCallStack(CallStack a, int b)
        {
            this.S.J.gl(a, b);
        }

        public void SelectInstances(ResourceInstanceId[] a)
        {
            this.S.J.gk(a);
        }

        public void SelectInstances(Predicate<ResourceInstanceBase> a)
        {
            this.S.J.gV(a);
        }

        /// <summary>
        /// State save and restore are both delegated to S.J, so state goes through the same object
        /// that handles selection.
        /// </summary>
        public override void SetState(IResourceState a)
        {
            this.S.J.Sg(a);
        }

        public override IResourceState GetState()
        {
            return this.S.J.DU();
        }
    }

    public partial class ResourceTrackerSession : ResourcePresenterBase, IResourceSession, IDisposableComponent, IDisposable
    {
        /// <summary>
        /// Uses the same compare-and-swap add/remove loop as ComparedInfoChanged, on the ajm field.
        /// </summary>
        public event EventHandler InstanceSelected
        {
            add
            {
                EventHandler handler2;
                EventHandler disposePrivateEventHandler = ajm;
                do
                {
                    handler2 = disposePrivateEventHandler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    disposePrivateEventHandler = Interlocked.CompareExchange<EventHandler>(ref ajm, handler3, handler2);
                }
                while (disposePrivateEventHandler != handler2);
            }
            remove
            {
                EventHandler handler2;
                EventHandler disposePrivateEventHandler = ajm;
                do
                {
                    handler2 = disposePrivateEventHandler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    disposePrivateEventHandler = Interlocked.CompareExchange<EventHandler>(ref ajm, handler3, handler2);
                }
                while (disposePrivateEventHandler != handler2);
            }
        }

        /// <summary>
        /// Same lock-free accessor pattern, on the field named e.
        /// </summary>
        public event EventHandler SelectedInstanceChanged
        {
            add
            {
                EventHandler handler2;
                EventHandler curPrivateEventHandler = e;
                do
                {
                    handler2 = curPrivateEventHandler;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    curPrivateEventHandler = Interlocked.CompareExchange<EventHandler>(ref e, handler3, handler2);
                }
                while (curPrivateEventHandler != handler2);
            }
            remove
            {
                EventHandler handler2;
                EventHandler curPrivateEventHandler = e;
                do
                {
                    handler2 = curPrivateEventHandler;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    curPrivateEventHandler = Interlocked.CompareExchange<EventHandler>(ref e, handler3, handler2);
                }
                while (curPrivateEventHandler != handler2);
            }
        }

        /// <summary>
        /// Session state is read from and written to TrackerHost, not from this object's own
        /// fields.
        /// </summary>
        public override IResourceState GetState()
        {
            return TrackerHost.Kw();
        }

        public override void SetState(IResourceState a)
        {
            TrackerHost.Kv(a);
        }

        /// <summary>
        /// Invokes the handlers in e directly, and only when at least one handler is attached.
        /// </summary>
        private void OnSelectedInstanceChanged(EventArgs a)
        {
            if (e != null)
            {
                e(this, a);
            }
        }

        private void OnInstanceSelected(EventArgs a)
        {
            if (ajm != null)
            {
                ajm(this, a);
            }
        }

        /// <summary>
        /// Records which selections existed before clearing both, then raises events only for what
        /// was actually cleared. A cleared selected resource (T) raises the ajm event,
        /// InstanceSelected, and a cleared selected instance (c) raises the e event,
        /// SelectedInstanceChanged. With nothing selected, no event is raised. Both fields are
        /// cleared before either event, so handlers already see empty selections.
        /// </summary>
        protected internal override void SessionChanged()
        {
            bool onDispose = (T != null);
            bool onCur = (c != null);

            T = null;
            c = null;

            if (onDispose)
                So(ajm, EventArgs.Empty);

            if (onCur)
                So(e, EventArgs.Empty);
        }

        public ResourceInstanceBase SelectedInstance
        {
            get
            {
                return c;
            }
            // Assignment goes through be with a null second argument, not a direct write to c.
            set
            {
                be(value, null);
            }
        }

        public UnmanagedResource SelectedResource
        {
            get
            {
                return T;
            }
        }

        public ICallStackView CallStackView
        {
            get
            {
                return P;
            }
        }
    }
}


namespace SharedPresentation
{
    public partial class InstanceSetCallStackBrowser : InstanceSetBrowserBase
    {
        /// <summary>
        /// The instance ids are fixed when the object is built, and no progress view is passed to
        /// the base.
        /// </summary>
        public InstanceSetCallStackBrowser(MainPresenter mainPresenter, IBrowserView browserView, TypeInstanceId[] instanceIds) : base(mainPresenter, browserView, null)
        {
            b = instanceIds;
        }

        /// <summary>
        /// Returns false, unlike the asynchronous browsers in this document.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When dispose allocations are not included this falls back to the standard sort fields.
        /// Otherwise live and disposed counts lead the main list, but only when B is set, and all
        /// other fields go to the secondary list. The new-live fields are gated on T as seen
        /// through ResourcePresenterBase.
        /// </summary>
        protected override void AppendDisposeSortEntries(List<String> entries, List<String> secondaryEntries)
        {
            if (!IncludeDisposeAllocs)
            {
                AppendStandardSortEntries(entries, secondaryEntries, false);
            }
            else
            {
                if (B)
                {
                    entries.Add("LiveInstancesCount");
                    entries.Add("DisposedInstancesCount");
                    // The cast makes sure the T read here is the member as declared on
                    // ResourcePresenterBase, not any member of the same name declared lower in the
                    // hierarchy.
                    if (((ResourcePresenterBase)this).T)
                    {
                        secondaryEntries.Add("NewLiveInstancesCount");
                    }
                    secondaryEntries.Add("LiveBytesCount");
                    if (((ResourcePresenterBase)this).T)
                    {
                        secondaryEntries.Add("NewLiveBytesCount");
                    }
                    if (IncludeMemLeakAllocs)
                    {
                        secondaryEntries.Add("MemoryLeakInstancesCount");
                    }
                }
            }
        }

        protected override void AppendHeapUtilizationSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            AppendStandardSortEntries(entries, secondaryEntries, false);
        }

        /// <summary>
        /// Mirrors the dispose variant for leak assertion: live and leak counts lead the main list,
        /// and the disposed count is appended last when dispose allocations are included. Unlike
        /// the dispose variant, there is no check on B.
        /// </summary>
        protected override void AppendLeakAssertionSortEntries(List<string> entries, List<string> secondaryEntries)
        {
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardSortEntries(entries, secondaryEntries, false);
            }
            else
            {
                entries.Add("LiveInstancesCount");
                entries.Add("MemoryLeakInstancesCount");
                if (((ResourcePresenterBase)this).T)
                {
                    secondaryEntries.Add("NewLiveInstancesCount");
                }
                secondaryEntries.Add("LiveBytesCount");
                if (((ResourcePresenterBase)this).T)
                {
                    secondaryEntries.Add("NewLiveBytesCount");
                }
                if (IncludeDisposeAllocs)
                {
                    secondaryEntries.Add("DisposedInstancesCount");
                }
            }
        }

        /// <summary>
        /// Live instance counts always head the header. The byte fields follow isSingleFieldSet,
        /// and a dv call always separates them from the optional disposed and leak counts. The dv
        /// call after the header's live fields is made only when NarrowDetailsInfo is set.
        /// </summary>
        protected override void AppendStandardViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder, bool isSingleFieldSet)
        {
            headerBuilder.Wi("LiveInstancesCount");
            if (((ResourcePresenterBase)this).T)
            {
                headerBuilder.Wi("NewLiveInstancesCount");
            }
            if (NarrowDetailsInfo)
            {
                headerBuilder.dv();
            }

            InfoBuilder secondaryHeaderBuilder = isSingleFieldSet ? headerBuilder : contentsBuilder;
            secondaryHeaderBuilder.Wi("LiveBytesCount");
            if (((ResourcePresenterBase)this).T)
            {
                secondaryHeaderBuilder.Wi("NewLiveBytesCount");
            }

            secondaryHeaderBuilder.dv();
            if (IncludeDisposeAllocs)
            {
                secondaryHeaderBuilder.Wi("DisposedInstancesCount");
                secondaryHeaderBuilder.dv();
            }
            if (IncludeMemLeakAllocs) secondaryHeaderBuilder.Wi("MemoryLeakInstancesCount");
        }

        /// <summary>
        /// With dispose allocations included, the header holds live and disposed counts and every
        /// other field goes into contentsBuilder, whatever the single-field setting is.
        /// </summary>
        protected override void AppendDisposeViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeDisposeAllocs)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
            else
            {
                headerBuilder.Wi("LiveInstancesCount");
                headerBuilder.Wi("DisposedInstancesCount");
                if (NarrowDetailsInfo)
                {
                    headerBuilder.dv();
                }

                if (((ResourcePresenterBase)this).T) contentsBuilder.Wi("NewLiveInstancesCount");
                contentsBuilder.Wi("LiveBytesCount");
                if (((ResourcePresenterBase)this).T) contentsBuilder.Wi("NewLiveBytesCount");
                contentsBuilder.dv();
                if (IncludeMemLeakAllocs) contentsBuilder.Wi("MemoryLeakInstancesCount");
            }
        }

        protected override void AppendHeapUtilizationViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
        }

        /// <summary>
        /// Leak-assertion counterpart of the dispose view, with live and leak counts in the header;
        /// here no dv call follows the header pair, whatever NarrowDetailsInfo is.
        /// </summary>
        protected override void AppendLeakAssertionViewInfo(InfoBuilder headerBuilder, InfoBuilder contentsBuilder)
        {
            if (!IncludeMemLeakAllocs)
            {
                AppendStandardViewInfo(headerBuilder, contentsBuilder, false);
            }
            else
            {
                headerBuilder.Wi("LiveInstancesCount");
                headerBuilder.Wi("MemoryLeakInstancesCount");

                if (((ResourcePresenterBase)this).T) contentsBuilder.Wi("NewLiveInstancesCount");
                contentsBuilder.Wi("LiveBytesCount");
                if (((ResourcePresenterBase)this).T) contentsBuilder.Wi("NewLiveBytesCount");
                contentsBuilder.dv();
                if (IncludeDisposeAllocs)
                {
                    contentsBuilder.Wi("DisposedInstancesCount");
                    contentsBuilder.dv();
                }
            }
        }

        /// <summary>
        /// Every entry must be a ComparedTypeCallStack, or the cast throws InvalidCastException.
        /// </summary>
        protected override InfoBuilder CreateInfoBuilder(ComparedInstanceSetCallStack callStack, TimeSpan timeBetweenSnapshots, bool showPerSec, bool showUtilPercent)
        {
            return new InstanceSetInfoBuilder((ComparedTypeCallStack)callStack, timeBetweenSnapshots, showPerSec, showUtilPercent);
        }
    }
}
