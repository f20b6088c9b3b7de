/*
 * Keeps per-type memory comparison counters in one of several subtypes, picked by which kinds of
 * data (allocations, live instances, disposal, generations, collections, instance states) have
 * been recorded. Each Add method works out the flags the result will need, and CreateInfo switches
 * to a richer subtype built from the current one when those flags grow. It then calls the matching
 * virtual Core method on the result. Callers must keep the returned object, since it may be a new
 * instance rather than the receiver. The comparison helpers (Equals, AlmostEquals,
 * IsInsignificant, GetHashCode) read only the counter properties, so two subtypes holding the same
 * counts compare equal.
 */
using System;
using System.Diagnostics;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The base type records nothing: every counter reads zero, Flags is None and the Core methods
    /// throw, so any object that takes data is a subtype built by CreateInfo.
    /// </summary>
    public class CompactComparedInfo : IEquatable<CompactComparedInfo>
    {
        /// <summary>
        /// Shared instance with Flags None, returned by CreateInfo for ComparedInfoFlags.None;
        /// IsEmpty is true for it.
        /// </summary>
        public static readonly CompactComparedInfo Empty = new CompactComparedInfo();

        /// <summary>
        /// The pool is given CreatePartialInfo as its factory, so the value it produces for an
        /// object has the subtype chosen by that object's RepFlags.
        /// </summary>
        internal static readonly InterningPool<CompactComparedInfo> s_internPool = new InterningPool<CompactComparedInfo>(o => o.CreatePartialInfo());

        /// <summary>
        /// Protected so that instances come only from Empty or from subtypes.
        /// </summary>
        protected CompactComparedInfo() { }

        /// <summary>
        /// Maps a flag combination to the subtype able to hold it and builds that subtype from
        /// other. With clone false, other is returned as is when it already has exactly that type;
        /// with clone true a new object is always built. Several combinations share one subtype,
        /// and any combination not listed throws ArgumentException.
        /// </summary>
        internal static CompactComparedInfo CreateInfo( ComparedInfoFlags flags, CompactComparedInfo other, bool clone=false )
        {
            // Exact type match only, so an instance of a type derived from the target still gets a
            // new object.
            Type type = other.GetType();
            switch( flags )
            {
                case ComparedInfoFlags.None:
                    // None ignores other and returns the shared Empty instance.
                    return Empty;
                case ComparedInfoFlags.Alloc:
                    if( !clone && type == typeof( A.AllocatedComparedInfo ) )
                        return other;
                    return new A.AllocatedComparedInfo( other );
                case ComparedInfoFlags.Instance:
                    if( !clone && type == typeof( A.LiveComparedInfo ) )
                        return other;
                    return new A.LiveComparedInfo( other );
                // Disposal with or without Alloc maps to the same allocated-disposal subtype.
                case ComparedInfoFlags.Disposal:
                case ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc:
                    if( !clone && type == typeof( A.AllocatedDisposalComparedInfo ) )
                        return other;
                    return new A.AllocatedDisposalComparedInfo( other );
                case ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Alloc | ComparedInfoFlags.Generation:
                    if( !clone && type == typeof( A.AllocatedGenerationComparedInfo) )
                        return other;
                    return new A.AllocatedGenerationComparedInfo( other );
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc:
                    if( !clone && type == typeof( A.LiveAllocatedComparedInfo ) )
                        return other;
                    return new A.LiveAllocatedComparedInfo( other );
                // Collected with or without Instance maps to the live-collected subtype.
                case ComparedInfoFlags.Collected:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Collected:
                    if( !clone && type == typeof( A.LiveCollectedComparedInfo ) )
                        return other;
                    return new A.LiveCollectedComparedInfo( other );
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Generation:
                    if( !clone && type == typeof( A.LiveGenerationComparedInfo ) )
                        return other;
                    return new A.LiveGenerationComparedInfo( other );
                // Instance plus InstanceStates, set by AddInstance for unreachable, disposed or
                // leaked instances, maps to the live-unreachable subtype.
                case ComparedInfoFlags.Instance | ComparedInfoFlags.InstanceStates:
                    if( !clone && type == typeof( A.LiveUnreachableComparedInfo ) )
                        return other;
                    return new A.LiveUnreachableComparedInfo( other );
                case ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected:
                    if( !clone && type == typeof( A.LiveCollectedAllocatedComparedInfo ) )
                        return other;
                    return new A.LiveCollectedAllocatedComparedInfo( other );
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc | ComparedInfoFlags.Generation:
                    if( !clone && type == typeof( A.LiveAllocatedGenerationComparedInfo ) )
                        return other;
                    return new A.LiveAllocatedGenerationComparedInfo( other );
                case ComparedInfoFlags.Collected | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation:
                    if( !clone && type == typeof( A.LiveCollectedGenerationComparedInfo ) )
                        return other;
                    return new A.LiveCollectedGenerationComparedInfo( other );

                // These five combinations of Instance, Disposal, Alloc and InstanceStates all
                // share the live-unreachable-allocated subtype.
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.InstanceStates:
                    if( !clone && type == typeof( A.LiveUnreachableAllocatedComparedInfo ) )
                        return other;
                    return new A.LiveUnreachableAllocatedComparedInfo( other );

                // Every listed combination here includes Generation together with Disposal or
                // InstanceStates, and none has Collected; all map to one subtype.
                case ComparedInfoFlags.Disposal | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates:
                    if( !clone && type == typeof( A.LiveUnreachableAllocatedGenerationComparedInfo ) )
                        return other;
                    return new A.LiveUnreachableAllocatedGenerationComparedInfo( other );

                // Every listed combination with Collected plus at least one of Disposal,
                // Alloc+Generation, Generation+Disposal or InstanceStates falls to the full
                // subtype.
                case ComparedInfoFlags.Disposal | ComparedInfoFlags.Collected:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Collected:
                case ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected:
                case ComparedInfoFlags.Disposal | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Collected | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Collected | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates:
                case ComparedInfoFlags.Instance | ComparedInfoFlags.Disposal | ComparedInfoFlags.Alloc | ComparedInfoFlags.Collected | ComparedInfoFlags.Generation | ComparedInfoFlags.InstanceStates:
                    if ( !clone && type == typeof( A.FullComparedInfo ) )
                        return other;
                    return new A.FullComparedInfo( other );

                // Reached by combinations with no case above, such as a value with bits outside
                // the listed ones.
                default:
                    throw new ArgumentException( "flags" );
            }
        }

        /// <summary>
        /// Rebuilds this object at the subtype chosen by RepFlags; when this already has that type,
        /// CreateInfo returns this itself.
        /// </summary>
        public CompactComparedInfo CreatePartialInfo()
        {
            return CreateInfo( RepFlags, this, false );
        }

        /// <summary>
        /// Counter defaults are zero so that a subtype overrides only what it tracks, and a counter
        /// whose flag was never set reads as zero.
        /// </summary>
        public virtual int LiveInstancesCount
        {
            get { return 0; }
        }
        public virtual long LiveBytesCount
        {
            get { return 0; }
        }

        public virtual int NewLiveInstancesCount
        {
            get { return 0; }
        }

        public virtual long NewLiveBytesCount
        {
            get { return 0; }
        }

        public virtual int DisposedInstancesCount { get { return 0; } }

        public virtual int MemoryLeakInstancesCount { get { return 0; } }

        public virtual int AllocatedInstancesCount { get { return 0; } }

        public virtual long AllocatedBytesCount { get { return 0; } }

        public virtual int UndisposedInstancesCount { get { return 0; } }

        public virtual int DeltaUndisposedInstancesCount { get { return 0; } }

        public virtual int FinalizedInstancesCount { get { return 0; } }

        public virtual int DeltaFinalizedInstancesCount { get { return 0; } }

        public virtual int Gen0AllocsCount { get { return 0; } }

        public virtual int Gen1AllocsCount { get { return 0; } }

        public virtual int Gen2AllocsCount { get { return 0; } }

        public virtual int LargeAllocsCount { get { return 0; } }

        public virtual int UnreachableInstancesCount { get { return 0; } }

        public virtual long UnreachableBytesCount { get { return 0; } }

        public virtual int CollectedInstancesCount { get { return 0; } }

        public virtual long CollectedBytesCount { get { return 0; } }

        /// <summary>
        /// Sum of live, collected and unreachable instances; for example 5 live, 3 collected and 2
        /// unreachable give 10.
        /// </summary>
        public int PeakInstancesCount
        {
            get { return LiveInstancesCount + CollectedInstancesCount + UnreachableInstancesCount; }
        }

        /// <summary>
        /// Same sum as PeakInstancesCount, over the byte counters.
        /// </summary>
        public long PeakBytesCount
        {
            get { return LiveBytesCount + CollectedBytesCount + UnreachableBytesCount; }
        }

        /// <summary>
        /// Tells which kinds of data this object holds; Add methods compare it with the flags they
        /// need to decide whether a new subtype is required.
        /// </summary>
        internal virtual ComparedInfoFlags Flags
        {
            get { return ComparedInfoFlags.None; }
        }

        /// <summary>
        /// Flags used when this object is the source of an Add or of CreatePartialInfo; it equals
        /// Flags unless a subtype overrides it.
        /// </summary>
        internal virtual ComparedInfoFlags RepFlags
        {
            get { return this.Flags; }
        }

        /// <summary>
        /// True for the base type and Empty, whose Flags is None.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.Flags == ComparedInfoFlags.None; }
        }

        /// <summary>
        /// Records one instance; the result always has the Instance flag, and AddInstanceCore runs
        /// on the returned object.
        /// </summary>
        internal CompactComparedInfo AddInstance( InstanceState state, long size )
        {
            ComparedInfoFlags flags = this.Flags;
            // InstanceStates is added when the instance is not reachable, or when it is reachable
            // but disposed or flagged as a leak. For example, from Flags Alloc, a reachable
            // instance with neither state gives Alloc|Instance (live-allocated subtype); an
            // unreachable one gives Alloc|Instance|InstanceStates (live-unreachable-allocated
            // subtype).
            ComparedInfoFlags resFlags = flags | ComparedInfoFlags.Instance;
            if( (state & InstanceState.Reachable) == 0 )
                resFlags |= ComparedInfoFlags.InstanceStates;
            else if( (state & ( InstanceState.Disposed | InstanceState.MemoryLeak ) ) != 0 )
                resFlags |= ComparedInfoFlags.InstanceStates;

            // If the flags already cover the new data, this object is updated in place; otherwise
            // the counts are copied into a new subtype and this object is left as it was.
            var ccInfo = this;
            if( resFlags != flags )
                ccInfo = CreateInfo( resFlags, this, false);

            // Must run on ccInfo, not this: on the base type the Core method throws.
            ccInfo.AddInstanceCore( state, size );
            return ccInfo;
        }

        protected virtual void AddInstanceCore( InstanceState state, long size )
        {
            throw new NotImplementedException("Add method must be implemented by derived class.");
        }

        /// <summary>
        /// Records one instance's generation, adding the Generation flag and moving to a subtype
        /// that holds it if needed.
        /// </summary>
        internal CompactComparedInfo AddGenerationInstance( int generation )
        {
            var flags = this.Flags;
            var resFlags = flags | ComparedInfoFlags.Generation;
            var ccInfo = this;
            if( resFlags != flags )
                ccInfo = CreateInfo( resFlags, this, false );

            ccInfo.AddGenerationInstanceCore( generation);
            return ccInfo;
        }

        protected virtual void AddGenerationInstanceCore( int generation )
        {
            throw new NotImplementedException("Add method must be implemented by derived class.");
        }

        /// <summary>
        /// Adds per-generation allocation counts; the Generation flag is added only when at least
        /// one count is positive.
        /// </summary>
        internal CompactComparedInfo AddGenAllocs(int nGen0, int nGen1, int nGen2, int nLarge)
        {
            // With every count zero or negative nothing is recorded and no new subtype is made, so
            // Empty stays Empty.
            if( nGen0 <= 0 && nGen1 <= 0 && nGen2 <= 0 && nLarge <= 0)
                return this;

            var flags = this.Flags;
            var resFlags = flags | ComparedInfoFlags.Generation;
            var ccInfo = this;
            if( resFlags != flags )
                ccInfo = CreateInfo( resFlags, this, false );

            ccInfo.AddGenAllocsCore( nGen0, nGen1, nGen2, nLarge  );
            return ccInfo;
        }

        protected virtual void AddGenAllocsCore( int nGen0, int nGen1, int nGen2, int nLarge )
        {
            throw new NotImplementedException("Add method must be implemented by derived class.");
        }

        /// <summary>
        /// Adds allocated instance and byte counts under the Alloc flag; when both are zero or
        /// negative, this is returned unchanged.
        /// </summary>
        internal CompactComparedInfo AddAllocatedInstances(int nAllocatedInstances, long nAllocatedBytes)
        {
            if( nAllocatedInstances <= 0 && nAllocatedBytes <= 0 )
                return this;

            ComparedInfoFlags flags = this.Flags;
            ComparedInfoFlags resFlags = flags | ComparedInfoFlags.Alloc;
            CompactComparedInfo ccInfo = this;
            if( resFlags != flags )
                ccInfo = CreateInfo( resFlags, this, false);

            ccInfo.AddAllocatedInstancesCore( nAllocatedInstances, nAllocatedBytes);
            return ccInfo;
        }

        protected virtual void AddAllocatedInstancesCore( int nAllocatedInstances, long nAllocatedBytes )
        {
            throw new NotImplementedException("Add method must be implemented by derived class.");
        }

        /// <summary>
        /// Adds allocation counts and disposal/finalization counts in one step, each group only
        /// when one of its values is positive. Alloc and Disposal are set before one CreateInfo
        /// call, so at most one new object is built. For example, allocations 10 and undisposed 2
        /// from Empty give Alloc|Disposal, the allocated-disposal subtype.
        /// </summary>
        internal CompactComparedInfo AddAllocatedInstances(
            int nAllocatedInstances,
            long nAllocatedBytes,
            int nUndisposedInstances,
            int nDeltaUndisposedInstances,
            int nFinalizedInstances,
            int nDeltaFinalizedInstances
        )
        {
            // If neither group has a positive value, resFlags equals flags and this is returned
            // with nothing added.
            ComparedInfoFlags flags = this.Flags;
            ComparedInfoFlags resFlags = flags;
            if( nAllocatedInstances > 0 || nAllocatedBytes > 0 )
                resFlags |= ComparedInfoFlags.Alloc;

            if( nUndisposedInstances > 0 || nDeltaUndisposedInstances > 0 || nFinalizedInstances > 0 || nDeltaFinalizedInstances > 0 )
                resFlags |= ComparedInfoFlags.Disposal;

            var ccInfo = this;
            if( resFlags != flags )
                ccInfo = CreateInfo( resFlags, this, false);

            // The same conditions as above decide which Core overloads run, so a Core method is
            // only called on a subtype whose flags include its group.
            if( nAllocatedInstances > 0 || nAllocatedBytes > 0 )
                ccInfo.AddAllocatedInstancesCore( nAllocatedInstances, nAllocatedBytes);

            if( nUndisposedInstances > 0 || nDeltaUndisposedInstances > 0 || nFinalizedInstances > 0 || nDeltaFinalizedInstances > 0 )
                ccInfo.AddAllocatedInstancesCore(nUndisposedInstances, nDeltaUndisposedInstances, nFinalizedInstances, nDeltaFinalizedInstances );

            return ccInfo;
        }

        protected virtual void AddAllocatedInstancesCore(
            int nUndisposedInstances,
            int nDeltaUndisposedInstances,
            int nFinalizedInstances,
            int nDeltaFinalizedInstances
        )
        {
            throw new NotImplementedException("Add method must be implemented by derived class.");
        }

        /// <summary>
        /// Records one collected instance of the given size, moving to a subtype with the Collected
        /// flag if needed.
        /// </summary>
        internal CompactComparedInfo AddCollectedInstance( long size )
        {
            ComparedInfoFlags flags = this.Flags;
            ComparedInfoFlags resFlags = flags | ComparedInfoFlags.Collected;
            CompactComparedInfo ccInfo = this;
            if( resFlags != flags )
                ccInfo = CreateInfo( resFlags, this, false);

            ccInfo.AddCollectedInstanceCore( size );
            return ccInfo;
        }

        protected virtual void AddCollectedInstanceCore( long size )
        {
            throw new NotImplementedException("Add method must be implemented by derived class.");
        }


        /// <summary>
        /// Sum of this and other as a new object; clone true makes CreateInfo build a copy even
        /// when this already has the target type, so neither operand is changed.
        /// </summary>
        public CompactComparedInfo AddToNew( CompactComparedInfo other )
        {
            ComparedInfoFlags resFlags = other.RepFlags;
            // Union of this object's Flags and other's RepFlags, so the copy can hold every
            // counter either side has.
            var newCI = CreateInfo( this.Flags | resFlags, this, true );

            // Only other's flags are passed, telling AddCore which of other's counters to read.
            newCI.AddCore( other, resFlags );

            return newCI;
        }

        /// <summary>
        /// In-place sum: this object is changed and returned when its flags already cover other's;
        /// otherwise a new subtype built from this receives the sum.
        /// </summary>
        public CompactComparedInfo Add( CompactComparedInfo other )
        {
            ComparedInfoFlags resFlags = other.RepFlags;
            var currFlags = this.Flags;
            var newFlags = currFlags | resFlags;
            var newCI = this;
            // clone defaults to false here, so an object already of the target type is reused.
            if( newFlags != currFlags )
                newCI = CreateInfo( newFlags, this );

            newCI.AddCore( other, resFlags );

            return newCI;
        }


        /// <summary>
        /// The base can only add a source with no flags; adding Empty to Empty is a no-op, while
        /// any other flags here throw.
        /// </summary>
        internal virtual void AddCore(CompactComparedInfo rhs, ComparedInfoFlags rFlags)
        {
            if( rFlags != ComparedInfoFlags.None )
            {
                throw new NotImplementedException("Add method must be implemented by derived class.");
            }
        }

        /// <summary>
        /// True when seventeen counters each differ from this object's value by less than fraction
        /// of it; UndisposedInstancesCount, FinalizedInstancesCount and
        /// DeltaFinalizedInstancesCount are not compared. Stops at the first counter outside the
        /// bound.
        /// </summary>
        public bool AlmostEquals( CompactComparedInfo other, double fraction )
        {
            // For example, with this value 100, other 104 and fraction 0.05, the relative
            // difference 4/100 = 0.04 is below 0.05, so this counter passes.
            if( !EqualsAlmost( o => o.AllocatedInstancesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.AllocatedBytesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.LiveInstancesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.LiveBytesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.NewLiveInstancesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.NewLiveBytesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.MemoryLeakInstancesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.DisposedInstancesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.DeltaUndisposedInstancesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.UnreachableInstancesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.UnreachableBytesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.Gen0AllocsCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.Gen1AllocsCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.Gen2AllocsCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.LargeAllocsCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.CollectedInstancesCount, other, fraction ) )
                return false;

            if( !EqualsAlmost( o => o.CollectedBytesCount, other, fraction ) )
                return false;

            return true;
        }


        /// <summary>
        /// True when, for the same seventeen counters as AlmostEquals, other's magnitude is below
        /// fraction of this object's value, that is, other is small next to this.
        /// </summary>
        public bool IsInsignificant( CompactComparedInfo other, double fraction )
        {
            // A zero or negative fraction is never met, so the result is false without reading any
            // counter.
            if( fraction <= 0.0 )
                return false;

            if( !IsInsignificant( o => o.AllocatedInstancesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.AllocatedBytesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.LiveInstancesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.LiveBytesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.NewLiveInstancesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.NewLiveBytesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.MemoryLeakInstancesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.DisposedInstancesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.DeltaUndisposedInstancesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.UnreachableInstancesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.UnreachableBytesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.Gen0AllocsCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.Gen1AllocsCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.Gen2AllocsCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.LargeAllocsCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.CollectedInstancesCount, other, fraction ) )
                return false;

            if( !IsInsignificant( o => o.CollectedBytesCount, other, fraction ) )
                return false;
        
            return true;
        }

        /// <summary>
        /// Per-counter test for IsInsignificant; a counter that is zero in this object always
        /// counts as insignificant, whatever other holds.
        /// </summary>
        bool IsInsignificant( Func<CompactComparedInfo, int> getter, CompactComparedInfo other, double fraction )
        {
            int otherValue = getter.Invoke(other);
            int value = getter.Invoke(this);
            if( value == 0 )
                return true;

            // Ratio of other's absolute value to this value; with this 1000, other 8 and fraction
            // 0.01, 8/1000 = 0.008 is below 0.01, so it is insignificant.
            return (double)Math.Abs(otherValue) / value < fraction;
        }

        bool IsInsignificant(Func<CompactComparedInfo, long> getter, CompactComparedInfo other, double fraction)
        {
            long otherValue = getter.Invoke(other);
            long value = getter.Invoke(this);
            if( value == 0 )
                return true;

            return (double)Math.Abs(otherValue) / value < fraction;
        }

        /// <summary>
        /// Per-counter test for AlmostEquals, measured relative to this object's value, so swapping
        /// the operands can change the result.
        /// </summary>
        bool EqualsAlmost(
            Func<CompactComparedInfo, int> getter,
            CompactComparedInfo other,
            double fraction )
        {
            int otherValue = getter.Invoke( other );
            int value = getter.Invoke( this );
            // Zero in this object has no relative scale, so only an exact zero in other matches.
            if( value == 0 )
                return otherValue == 0;

            // Division is done in double, so the ratio keeps its fraction instead of being
            // truncated by integer division.
            return (double) Math.Abs( otherValue-value ) / value < fraction;
        }

        bool EqualsAlmost(
            Func<CompactComparedInfo, long> getter,
            CompactComparedInfo other,
            double fraction)
        {
            long otherValue = getter.Invoke(other);
            long value = getter.Invoke(this);
            if( value == 0 )
                return otherValue == 0;

            return (double)Math.Abs(otherValue-value) / value < fraction;
        }

        /// <summary>
        /// Compares by counter values, not by subtype, so Empty equals any subtype whose counters
        /// are all zero; null gives false.
        /// </summary>
        public virtual bool Equals(CompactComparedInfo other)
        {
            // When other is a MutableCompactComparedInfo, the comparison is handed to that type's
            // Equals with this as the argument.
            var mci = other as MutableCompactComparedInfo;
            if( mci != null )
                return mci.Equals( this );

            // All twenty counters are compared exactly, including the undisposed and finalized
            // counts that AlmostEquals skips.
            return other != null &&
                   LiveBytesCount == other.LiveBytesCount &&
                   AllocatedBytesCount == other.AllocatedBytesCount &&
                   LiveInstancesCount == other.LiveInstancesCount &&
                   NewLiveInstancesCount == other.NewLiveInstancesCount &&
                   NewLiveBytesCount == other.NewLiveBytesCount &&
                   DisposedInstancesCount == other.DisposedInstancesCount &&
                   MemoryLeakInstancesCount == other.MemoryLeakInstancesCount &&
                   AllocatedInstancesCount == other.AllocatedInstancesCount &&
                   UndisposedInstancesCount == other.UndisposedInstancesCount &&
                   DeltaUndisposedInstancesCount == other.DeltaUndisposedInstancesCount &&
                   FinalizedInstancesCount == other.FinalizedInstancesCount &&
                   DeltaFinalizedInstancesCount == other.DeltaFinalizedInstancesCount &&
                   Gen0AllocsCount == other.Gen0AllocsCount &&
                   Gen1AllocsCount == other.Gen1AllocsCount &&
                   Gen2AllocsCount == other.Gen2AllocsCount &&
                   LargeAllocsCount == other.LargeAllocsCount &&
                   UnreachableInstancesCount == other.UnreachableInstancesCount &&
                   UnreachableBytesCount == other.UnreachableBytesCount &&
                   CollectedInstancesCount == other.CollectedInstancesCount &&
                   CollectedBytesCount == other.CollectedBytesCount;
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to these methods from builds without the DEBUG
        /// symbol; their bodies are empty here.
        /// </summary>
        [Conditional("DEBUG")]
        internal void CheckAllocFlags()
        {
        }

        [Conditional("DEBUG")]
        internal void CheckReferenceFlags()
        {
        }

        /// <summary>
        /// A non-CompactComparedInfo argument becomes null through the as cast, so the result is
        /// false.
        /// </summary>
        public override bool Equals( object obj )
        {
            return Equals( obj as CompactComparedInfo );
        }

        /// <summary>
        /// Built only from counters that Equals also compares, so objects that are equal under
        /// Equals get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            // The XOR is computed in long because of the byte counters and then truncated to int.
            // Shift binds tighter than XOR in C#, so each shifted term is shifted alone, and the
            // allocated bytes are cast to int before the shift by 3.
            return (int) ( LiveBytesCount ^
                           ( NewLiveBytesCount << 8 ) ^
                           this.DisposedInstancesCount ^
                           this.MemoryLeakInstancesCount ^
                            ( (int) this.AllocatedBytesCount >> 3 ) ^
                           this.UndisposedInstancesCount ^ this.DeltaUndisposedInstancesCount ^
                           this.FinalizedInstancesCount ^ this.DeltaFinalizedInstancesCount ^
                          this.Gen0AllocsCount ^ this.Gen1AllocsCount << 4 ^ this.Gen2AllocsCount << 8 ^ this.LargeAllocsCount << 12 ^
                           (int) this.UnreachableBytesCount ^
                           (int) this.CollectedBytesCount );
        }
    }
}
