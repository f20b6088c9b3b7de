/*
 * Groups animations requested inside nested BeginAnimations/EndAnimations pairs into one
 * CombinedTimeline per outermost pair, and starts them as one WPF clock tree when the outermost
 * EndAnimations runs. CombinedTimeline collects AnimationTimelines, merges them into a
 * ParallelTimeline and records which child clock each animated property should receive;
 * BeginPendingAnimations turns that into a CombinedClock. WpfCanvasAnimationClock adds a 0-to-1
 * DoubleAnimation to the current timeline and reports its progress and completion. When a
 * CombinedClock stops, by finishing or through StopAnimation, it notifies its timeline and then
 * the controller. The controller runs the finished callbacks inside a new Begin/End pair, so
 * follow-up animations start together as one batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GaltaVan.Collections;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    internal class WpfAnimationController : AnimationController
    {
        private CombinedTimeline m_animationTimeLine = new CombinedTimeline();
        /// <summary>
        /// Timeline being filled by the open outermost Begin/End pair; null outside such a pair,
        /// and replaced by a new instance whenever the nesting depth rises from zero.
        /// </summary>
        private CombinedTimeline m_currentTimeline;
        /// <summary>
        /// Depth of BeginAnimations calls not yet matched by EndAnimations; the batch starts only
        /// when this returns to zero.
        /// </summary>
        private int m_nNestedAnimations;

        /// <summary>
        /// Callbacks combined from every EndAnimations call in the current batch; handed to the
        /// batch's clock handler and reset when the batch starts.
        /// </summary>
        private AnimationFinishedCallback m_animationFinishedCallback;

        /// <summary>
        /// Clocks of started batches that have not completed; each clock's Completed handler
        /// removes it, so IsAnimating is true while any remains.
        /// </summary>
        private List<CombinedClock> m_activeClocks = new List<CombinedClock>();
        /// <summary>
        /// True only while StopAnimation runs; it keeps the nested Begin/End calls made by
        /// completion handlers from re-entering StopAnimation and from starting new batches.
        /// </summary>
        private bool m_stoppingAnimation;

        public WpfAnimationController()
        {
        }

        /// <summary>
        /// Stops every running batch before collecting new animations, unless called from a
        /// completion handler during StopAnimation. Each call must be matched by one EndAnimations
        /// call.
        /// </summary>
        public override void BeginAnimations()
        {
            if( !m_stoppingAnimation )
            {
                // There should be no active animation
                StopAnimation();
            }

            if( m_nNestedAnimations == 0 )
            {
                m_currentTimeline = new CombinedTimeline();
            }

            m_nNestedAnimations++;
        }

        /// <summary>
        /// Closes one nesting level and starts the collected batch at depth zero. Example: Begin,
        /// Begin, End(a), End(b) combines a and b. Both run once the single clock completes, or
        /// immediately if the batch had no timelines or a stop is in progress.
        /// </summary>
        public override void EndAnimations( AnimationFinishedCallback finishedCallback )
        {
            if( finishedCallback != null )
                m_animationFinishedCallback += finishedCallback;

            --m_nNestedAnimations;
            
            if ( m_nNestedAnimations == 0 )
            {
                OnAnimationStarting( EventArgs.Empty );

                // Batch state is captured and cleared first, so a callback that opens a new
                // Begin/End pair gets a fresh timeline instead of changing this one.
                AnimationFinishedCallback callback = m_animationFinishedCallback;
                CombinedTimeline timeline = m_currentTimeline;
                m_currentTimeline = null;
                m_animationFinishedCallback = null;

                // During StopAnimation the collected timeline is dropped without being started,
                // and the callbacks run immediately.
                if( !m_stoppingAnimation )
                {
                    CombinedClock clock = timeline.BeginPendingAnimations();

                    if( clock != null )
                    {
                        m_activeClocks.Add( clock );

                        // Add on completed handler after adding to list to possibility that complete is called synchronously
                        clock.Completed += delegate( object o, EventArgs s )
                            {
                                if( clock != null )
                                {
                                    m_activeClocks.Remove( clock );
                                }

                                // The handler runs inside its own Begin/End pair, so animations
                                // requested by the callback join one new batch, which starts in
                                // the finally block. OnAnimationFinished is raised only when no
                                // other batch is still active.
                                BeginAnimations();
                                try
                                {
                                    if( callback != null )
                                        callback();

                                    if( m_activeClocks.Count == 0 )
                                        this.OnAnimationFinished( EventArgs.Empty );
                                }
                                finally
                                {
                                    EndAnimations( null );
                                }
                            };
                    }
                    else if( callback != null )
                    {
                        // A batch with no timelines produces no clock, so its callbacks run
                        // synchronously here.
                        callback();
                    }
                }
                else if( callback != null )
                {
                    callback();
                }
            }
        }

        #region AnimationController Members


        public override bool IsAnimating
        {
            get
            {
                return m_activeClocks.Count > 0;
            }
        }

        /// <summary>
        /// The batch timeline that WPF animation code adds to; null outside a Begin/End pair and
        /// must not be read while stopping.
        /// </summary>
        internal CombinedTimeline CurrentTimeline
        {
            get
            {
                Debug.Assert( !this.m_stoppingAnimation );
                return this.m_currentTimeline;
            }
        }

        /// <summary>
        /// The Begin/End pair guarantees a timeline to register on. If no outer pair is open,
        /// EndAnimations starts the clock's animation before this method returns.
        /// </summary>
        public override IGraphAnimationClock CreateAnimationClock( TimeSpan duration )
        {
            BeginAnimations();
            // The new animation clock is started when added to the calling timeline.
            try
            {
                return new WpfCanvasAnimationClock( duration, this.m_currentTimeline );
            }
            finally
            {
                EndAnimations( null );
            }
        }

        /// <summary>
        /// Clocks are stopped from last to first because each Stop raises Completed, and that
        /// handler removes the clock from m_activeClocks while the loop is running.
        /// </summary>
        public override void StopAnimation()
        {
            if( m_stoppingAnimation )
            {
                return;
            }

            this.m_stoppingAnimation = true;
            for( int i = m_activeClocks.Count - 1; i >= 0; i-- )
            {
                m_activeClocks[i].Stop();
            }
            this.m_stoppingAnimation = false;
        }

        #endregion
    }

    /// <summary>
    /// Collects the animations of one batch. Indexes returned by AddTimeline refer to children of
    /// the clock created from m_timeline; they stay valid because children are only appended.
    /// </summary>
    internal class CombinedTimeline
    {
        private List<PendingAnimation> m_pendingAnimations = new List<PendingAnimation>();

        public event EventHandler Completed;

        /// <summary>
        /// Null while empty, the single AnimationTimeline after one add, and a ParallelTimeline
        /// wrapping all of them after two or more.
        /// </summary>
        private Timeline m_timeline;

        public CombinedTimeline()
        {
        }

        /// <summary>
        /// Returns the position of the added timeline's clock in the array CreateClocks builds.
        /// Example: the first add returns 0; the second wraps both in a ParallelTimeline and
        /// returns 1; a third returns the prior child count, 2.
        /// </summary>
        internal int AddTimeline( AnimationTimeline timeline )
        {
            if( m_timeline == null )
            {
                m_timeline = timeline;
                return 0;
            }
            else if( m_timeline is ParallelTimeline )
            {
                ParallelTimeline parallelt = (ParallelTimeline)m_timeline;
                int result = parallelt.Children.Count;
                parallelt.Children.Add( timeline );
                return result;
            }
            else
            {
                ParallelTimeline parallelt = new ParallelTimeline();
                parallelt.Children.Add( m_timeline );
                parallelt.Children.Add( timeline );
                m_timeline = parallelt;
                return 1;
            }
        }

        /// <summary>
        /// Called from CombinedClock.Stop; WpfCanvasAnimationClock instances on this timeline
        /// listen here to report their own completion.
        /// </summary>
        internal void NotifyCompleted()
        {
            if( Completed != null )
            {
                Completed( this, EventArgs.Empty );
            }
        }

        /// <summary>
        /// Records which property of which object receives the clock at the returned index once the
        /// batch begins.
        /// </summary>
        internal void AddAnimation( IAnimatable animatable, DependencyProperty depProperty, AnimationTimeline timeline )
        {
            int clockIndex = AddTimeline( timeline );

            m_pendingAnimations.Add( new PendingAnimation( animatable, depProperty, clockIndex ) );
        }

        /// <summary>
        /// Deferred assignment of a clock to a property, because the clock does not exist until
        /// BeginPendingAnimations.
        /// </summary>
        private struct PendingAnimation
        {
            internal IAnimatable m_animatable;
            internal DependencyProperty m_depProperty;
            internal int m_clockIndex;

            internal PendingAnimation( IAnimatable animatable, DependencyProperty depProperty, int clockIndex )
            {
                m_animatable = animatable;
                m_depProperty = depProperty;
                this.m_clockIndex = clockIndex;
            }
        }

        /// <summary>
        /// Adds a timeline with no target; BeginPendingAnimations skips such entries, so the
        /// animation only runs as part of the batch clock.
        /// </summary>
        internal void AddAnimation( AnimationTimeline timeline )
        {
            AddAnimation( null, null, timeline );
        }

        

        /// <summary>
        /// Returns the animation clocks in child order and the root through parentClock. A
        /// ClockGroup's children follow the ParallelTimeline's children. A single timeline is its
        /// own root at index 0. An empty timeline gives a null root and an empty array.
        /// </summary>
        private AnimationClock[] CreateClocks( out Clock parentClock )
        {
            if( m_timeline != null )
            {
                if( m_timeline is ParallelTimeline )
                {
                    ParallelTimeline parallelt = (ParallelTimeline)m_timeline;
                    ClockGroup clockGroup = parallelt.CreateClock();
                    parentClock = clockGroup;
                    AnimationClock[] result = new AnimationClock[clockGroup.Children.Count];
                    for( int i = 0; i < result.Length; i++ )
                    {
                        result[i] = (AnimationClock)clockGroup.Children[i];
                    }
                    return result;
                }
                else
                {
                    AnimationClock clock = (AnimationClock)m_timeline.CreateClock();
                    parentClock = clock; 
                    AnimationClock[] result = new AnimationClock[] { clock };
                    return result;
                }
            }
            else
            {
                parentClock = null;

                return ArrayUtilities<AnimationClock>.Empty;
            }
        }

        internal CombinedClock BeginPendingAnimations()
        {
            if( m_timeline != null )
            {
                // Set on the root only, so the whole batch eases in over its first half and eases
                // out over its second half.
                m_timeline.AccelerationRatio = 0.5;
                m_timeline.DecelerationRatio = 0.5;
            }

            Clock parentClock;
            AnimationClock[] clocks = CreateClocks( out parentClock );

            // No root means nothing was added; the null result tells the controller to call the
            // callbacks directly.
            if( parentClock != null )
            {
                foreach( PendingAnimation pendingAnimation in m_pendingAnimations )
                {
                    if( pendingAnimation.m_animatable != null )
                    {
                        AnimationClock clock = clocks[pendingAnimation.m_clockIndex];
                        pendingAnimation.m_animatable.ApplyAnimationClock( pendingAnimation.m_depProperty, clock );
                    }
                }

                return new CombinedClock( this, parentClock );
            }
            return null;
        }
    }

    /// <summary>
    /// Exposes the progress of one 0-to-1 DoubleAnimation added to a batch timeline. It has no
    /// target property; progress comes from the clock WPF creates for it.
    /// </summary>
    internal class WpfCanvasAnimationClock : IGraphAnimationClock
    {
        private DoubleAnimation m_animation;
        private bool m_stopped;
        private CombinedTimeline m_timeline;
        /// <summary>
        /// Null until the animation's clock first ticks, then that clock's CurrentProgress.
        /// </summary>
        private double? m_progress;
        private TimeSpan m_duration;

        internal WpfCanvasAnimationClock( TimeSpan duration, CombinedTimeline timeline )
        {
            this.m_timeline = timeline;
            m_duration = duration;
            this.m_animation = new DoubleAnimation( 0.0, 1.0, new Duration( duration ) );

            m_timeline.AddTimeline( m_animation );

            // The batch finishing or being stopped ends this clock; m_stopped ensures Completed is
            // raised once and that later ticks stop updating progress.
            this.m_timeline.Completed += delegate( object o, EventArgs s )
                {
                    if( !this.m_stopped )
                    {
                        this.m_stopped = true;

                        if( Completed != null )
                        {
                            Completed( this, EventArgs.Empty );
                        }
                    }
                };

            this.m_animation.CurrentTimeInvalidated += delegate( object o, EventArgs s )
                {
                    if( !this.m_stopped )
                    {
                        // The event's sender is the AnimationClock created for m_animation, so
                        // progress is read from it.
                        this.m_progress = ((AnimationClock)o).CurrentProgress;
                        if( ProgressChanged != null )
                        {
                            ProgressChanged( this, EventArgs.Empty );
                        }
                    }
                };
        }

        #region IGraphAnimationClock Members

        public double? CurrentProgress
        {
            get { return m_progress; }
        }

        public event EventHandler ProgressChanged;
        public event EventHandler Completed;

        #endregion
    }

    /// <summary>
    /// Wraps the root clock of a started batch and turns both natural completion and an explicit
    /// Stop into one Completed notification.
    /// </summary>
    internal class CombinedClock
    {
        private CombinedTimeline m_timeline;
        private Clock m_clock;
        private bool m_stopped;

        internal CombinedClock( CombinedTimeline timeline, Clock clock )
        {
            this.m_timeline = timeline;
            this.m_clock = clock;
            this.m_clock.Completed += new EventHandler( clock_Completed );
        }

        private void clock_Completed( object sender, EventArgs e )
        {
            Stop();
        }

        /// <summary>
        /// Only the first call acts: it detaches from the root clock, stops it through its
        /// controller, notifies the timeline's animation clocks, then raises Completed.
        /// </summary>
        internal void Stop()
        {
            if( !m_stopped )
            {
                this.m_stopped = true;
                // A new delegate with the same target and method compares equal, so this removes
                // the handler added in the constructor.
                this.m_clock.Completed -= new EventHandler( clock_Completed );
                this.m_clock.Controller.Stop();
                this.m_timeline.NotifyCompleted();
                if( completed != null )
                    this.completed( this, EventArgs.Empty );
            }

        }

        private EventHandler completed;

        /// <summary>
        /// Handlers added after the clock stopped are invoked at once instead of stored, so a
        /// completion that happens before subscription is not lost.
        /// </summary>
        internal event EventHandler Completed
        {
            add
            {
                if( this.m_stopped )
                {
                    if( value != null )
                        value( this, EventArgs.Empty );
                }
                else
                {
                    this.completed += value;
                }
            }
            remove
            {
                this.completed -= value;
            }
        }

        public bool IsCompleted
        {
            get
            {
                // Filling means the clock reached its end and holds its final value; Stopped means
                // it was stopped.
                return this.m_clock.CurrentState == ClockState.Filling || this.m_clock.CurrentState == ClockState.Stopped;
            }
        }
    }
}
