/*
 * Builds the comparison between two snapshots of a profiled process by folding allocation deltas,
 * heap utilization, peak instances, held bytes and resource data into the shared
 * ProfilerComparison and into each compared filter. PreprocessData registers child operations
 * under the same conditions that later decide which phases run, so it should get the same
 * arguments as CompareMemory. CompareMemory finds or creates filter objects, hands the new ones to
 * MarkFilters, and then attaches them to the comparison under its lock. MarkFilters runs the
 * phases in a fixed order: type and call-stack data build up in allCompSF, resource data in
 * newCompRF and remCompRF, and these are converted and stored on the comparison before the working
 * dictionaries are dropped. Instance scans run either through the ForEachTypeInstance iterator or
 * through TypeInstanceVisitor, whose local results are merged under locks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace A
{
	class HET
	{
		/// <summary>
		/// Union of the four per-generation allocation-count flags. Code tests "(flags &amp;
		/// AllocsCountMask) != 0" together with "flags != All" to find filters whose allocation
		/// criteria select only some generations. Such filters must have counts attributed one
		/// generation at a time.
		/// </summary>
		private const GaltaVan.Profiler.Memory.PartialTypeCallStackFlags AllocsCountMask = GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.Gen0AllocsCount | GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.Gen1AllocsCount | GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.Gen2AllocsCount | GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.LargeAllocsCount;

		/// <summary>
		/// Taken from the comparison in the constructor. The lock on comparison.SyncRoot guards
		/// every lookup and registration of compared filters.
		/// </summary>
		private readonly                 GaltaVan.Profiler.Memory.ProfilerComparison       comparison;
		private readonly                 GaltaVan.Profiler.ProfilerSession session;
		private readonly                 GaltaVan.Profiler.ProfiledProcess process;
		private readonly                 DNT data;
		private readonly                 PBT    resourceData;
		private readonly                 GaltaVan.Profiler.ManagedExecutionContextFilter                    executionContextFilter;
		/// <summary>
		/// compStart is the baseline side and compEnd the current side. Values read from compStart
		/// are subtracted from those of compEnd, and the heap-utilization loop walks the slots
		/// between their MX values.
		/// </summary>
		private readonly                 XA compStart, compEnd;
		private readonly                 GaltaVan.Threading.OpInfoToken                                                    opInfoToken;
		/// <summary>
		/// Working totals keyed by managed type id and call stack. CollectComparedData,
		/// UpdateFilterComparedData, MarkNewAndRemovedCompsAsOld and UpdatePeakInstanceComparedData
		/// all add to it. MarkFilters converts it into comparison.OJ and then sets it to null, so
		/// any step that reads it must run before that conversion.
		/// </summary>
		private                          Dictionary<GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey, GaltaVan.Profiler.Memory.CompactComparedInfo> allCompSF;
		/// <summary>
		/// Per-resource working totals keyed by JET. They are filled by
		/// UpdateResourceCallStackComparedData and UpdateResourceComparedData, written out by
		/// StoreResourceComparedData and then set to null.
		/// </summary>
		private                          Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo>        newCompRF;
		/// <summary>
		/// Companion of newCompRF for the same keys. It receives associated counts and sizes, while
		/// newCompRF receives instance counts and sizes.
		/// </summary>
		private                          Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo>        remCompRF;
		private                          const           int                                                          progressProgressInterval = 10000;
		/// <summary>
		/// Guards merges into allCompSF from the merge callback of the type-instance scan.
		/// </summary>
		private readonly                 Object                      syncRoot                            = new Object();
		/// <summary>
		/// Its indexer maps each working CompactComparedInfo to the value stored on the comparison.
		/// StoreResourceComparedData compares two results of this lookup by reference. MarkFilters
		/// clears it once both conversions are done.
		/// </summary>
		private readonly                 QPT<GaltaVan.Profiler.Memory.CompactComparedInfo> compactRFInfoCache      = new QPT<GaltaVan.Profiler.Memory.CompactComparedInfo>( GaltaVan.Profiler.Memory.CompactComparedInfo.M );

		/// <summary>
		/// Only caches references from the comparison and presizes the working dictionaries. The
		/// capacity of 1000 affects growth only and puts no limit on entries.
		/// </summary>
		internal HET( GaltaVan.Profiler.Memory.ProfilerComparison comparison, GaltaVan.Threading.OpInfoToken opInfoToken )
		{
			this.comparison   = comparison;
			this.session      = comparison.PrimarySession;
			this.process      = comparison.PrimaryProcess;
			this.compEnd      = comparison.JX;
			this.compStart    = comparison.VJ;
			this.executionContextFilter = comparison.ExecutionContextFilter;
			this.data         = comparison.DX;
			this.resourceData = comparison.QX;
			this.allCompSF    = new Dictionary<GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey, GaltaVan.Profiler.Memory.CompactComparedInfo>( 1000 );
			this.newCompRF    = new Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo>( 1000 );
			this.remCompRF    = new Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo>( 1000 );
			this.opInfoToken  = opInfoToken;
		}

		private static readonly          GaltaVan.Diagnostics.ILogger logger                              = GaltaVan.Diagnostics.LoggerManager.GetLogger( "A.HET" );
		/// <summary>
		/// Turns a compact info into its partial form by casting through object to WZT. The cast
		/// throws InvalidCastException for any instance that is not a WZT.
		/// </summary>
		private static readonly          NPT<GaltaVan.Profiler.Memory.CompactComparedInfo> partialInfoCreator = new NPT<GaltaVan.Profiler.Memory.CompactComparedInfo>( info => ( (WZT) (object) info ).CreatePartialInfo() );

		/// <summary>
		/// Each id names one child operation. PreprocessData registers it ahead of time with
		/// AddChildOp, and StartChildOp with the same id later begins it, so both sides must use
		/// the same id.
		/// </summary>
		private static readonly GaltaVan.Threading.OpId CallStacksOpId     = new GaltaVan.Threading.OpId( "CallStacksOpId" );
		private static readonly GaltaVan.Threading.OpId ComparedTypesOpId  = new GaltaVan.Threading.OpId( "ComparedTypesOpId" );
		private static readonly GaltaVan.Threading.OpId TypesHeldBytesOpId = new GaltaVan.Threading.OpId( "TypesHeldBytesOpId" );
		private static readonly GaltaVan.Threading.OpId HeapUtilizationOpId = new GaltaVan.Threading.OpId( "HeapUtilizationOpId" );
		private static readonly GaltaVan.Threading.OpId FilterWithHeldBytesOpId = new GaltaVan.Threading.OpId( "FilterWithHeldBytesOpId" );
		private static readonly GaltaVan.Threading.OpId FilterOpId         = new GaltaVan.Threading.OpId( "FilterOpId" );
		private static readonly GaltaVan.Threading.OpId FiltersOpId        = new GaltaVan.Threading.OpId( "FiltersOpId" );
		private static readonly GaltaVan.Threading.OpId ResourcesOpId      = new GaltaVan.Threading.OpId( "ResourcesOpId" );
		private static readonly GaltaVan.Threading.OpId AnalyzeOpId        = new GaltaVan.Threading.OpId( "AnalyzeOpId" );
		private static readonly GaltaVan.Threading.OpId PeakInstancesOpId  = new GaltaVan.Threading.OpId( "PeakInstancesOpId" );

		/// <summary>
		/// Only announces the expected child operations to opInfoToken; it computes nothing. The
		/// conditions below repeat those in UpdateFilterComparedData, CompareMemory,
		/// UpdatePeakInstanceComparedData, UpdateResourceComparedData and MarkFilters, so any
		/// change to one side must be made on the other too.
		/// </summary>
		internal void PreprocessData( Boolean compareTypes, IList<GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition> filterDefs, Boolean filterWithHeldBytes )
		{
			// Registered unconditionally, because MarkFilters always starts the call-stack
			// operation when a session exists.
			this.opInfoToken.AddChildOp( CallStacksOpId );

			// Same four-level gate as UpdateFilterComparedData: tracking must be on, the session
			// detached, a single session used, and compEnd.MX greater than zero. If compEnd.MX is
			// 0, the utilization loop there would have no slots to walk.
			if( this.session.TrackHeapUtilization )
			{
				if( !this.session.IsAttached )
				{
					if( !this.comparison.DualSessions )
					{
						if( this.compEnd.MX > 0 )
						{
							this.opInfoToken.AddChildOp( HeapUtilizationOpId );
						}
					}
				}
			}

			if( compareTypes )
			{
				this.opInfoToken.AddChildOp( ComparedTypesOpId );
				if( filterWithHeldBytes )
				{
					this.opInfoToken.AddChildOp( TypesHeldBytesOpId );
				}
			}

			// Same filter lookup as the first pass of CompareMemory, done under the same lock so
			// that both see a consistent set of compared filters.
			lock( this.comparison.SyncRoot )
			{
				Boolean hasExpensiveFilter = false;
				for( Int32 i = 0; i < filterDefs.Count; ++i )
				{
					GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition filterDef = filterDefs[ i ];
					GaltaVan.Profiler.Memory.ComparedFilterInfo            comparedFilter = this.comparison.GetComparedFilter( filterDef );

					// A definition qualifies when types are being compared (every filter is
					// rebuilt) or when no compared filter exists for it yet. It must also be
					// allowed in compEnd's snapshot, and any analysis result it requires must be
					// present. For example, with compareTypes false and an existing compared
					// filter, the definition is skipped.
					if( compareTypes || comparedFilter == null )
					{
						if( filterDef.AllowInSnapshot( this.compEnd.KJ ) )
						{
							if( !filterDef.RequiresAnalysisResult || ( this.comparison.ActiveAnalysisResult != null ) )
							{
								// With held bytes, each qualifying filter gets its own pair of
								// operations, matching the per-filter StartChildOp calls in
								// FilterMemory.
								if( filterWithHeldBytes )
								{
									this.opInfoToken.AddChildOp( FilterOpId );
									this.opInfoToken.AddChildOp( FilterWithHeldBytesOpId );
								}
								else
								{
									// Without held bytes, one qualifying filter is enough, so the
									// loop stops and a single FiltersOpId is registered.
									hasExpensiveFilter = true;
									break;
								}
							}
						}
					}
				}
				if( hasExpensiveFilter )
				{
					this.opInfoToken.AddChildOp( FiltersOpId );
				}
			}

			// Mirrors the early return in UpdatePeakInstanceComparedData when data.GB is empty.
			if( this.data.GB.Count > 0 )
			{
				this.opInfoToken.AddChildOp( PeakInstancesOpId );
			}

			if( compareTypes )
			{
				// Mirrors the gate in UpdateResourceComparedData, which MarkFilters calls only
				// when compareTypes is true.
				if( this.resourceData.A.Count > 0 || this.resourceData.MT.Count > 0 )
				{
					this.opInfoToken.AddChildOp( ResourcesOpId );
				}
			}

			// Always registered, although MarkFilters starts the analysis operation only when
			// compareTypes is true.
			this.opInfoToken.AddChildOp( AnalyzeOpId );
		}

		/// <summary>
		/// Returns an array parallel to filterDefs. A slot holds the compared filter registered on
		/// the comparison, a newly built one, or null when none exists and none could be created.
		/// The lock is taken twice with unlocked work in between, so the comparison's filters may
		/// change between the first and last pass.
		/// </summary>
		internal GaltaVan.Profiler.Memory.ComparedFilterInfo[] CompareMemory( Boolean compareTypes, Boolean filterWithHeldBytes, IList<GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition> filterDefs )
		{
			GaltaVan.Profiler.Memory.ComparedFilterInfo[] comparedFilters = new GaltaVan.Profiler.Memory.ComparedFilterInfo[ filterDefs.Count ];

			if( compareTypes )
			{
				this.comparison.KX();
			}

			// Reference check against the XA.T instance. When compEnd is that instance nothing is
			// scanned, and every slot of the result stays null.
			if( !object.ReferenceEquals( this.compEnd, XA.T ) )
			{
				List<Int32>                            foundFilters  = new List<Int32>();
				List<GaltaVan.Profiler.Memory.ComparedFilterInfo> notFoundFilters = new List<GaltaVan.Profiler.Memory.ComparedFilterInfo>();
				// Find the filters that need to be (re)created
				lock( this.comparison.SyncRoot )
				{
					// First pass: records the indexes that need a filter built, using the same
					// qualification rule as PreprocessData. It also copies any existing compared
					// filter into the result.
					for( Int32 i = 0; i < filterDefs.Count; ++i )
					{
						GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition filterDef = filterDefs[ i ];
						GaltaVan.Profiler.Memory.ComparedFilterInfo            comparedFilter = this.comparison.GetComparedFilter( filterDef );

						if( compareTypes || comparedFilter == null )
						{
							if( filterDef.AllowInSnapshot( this.compEnd.KJ ) )
							{
								if( !filterDef.RequiresAnalysisResult || ( this.comparison.ActiveAnalysisResult != null ) )
								{
									foundFilters.Add( i );
								}
							}
						}
						comparedFilters[ i ] = comparedFilter;
					}
				}

				// Construct filters that does not exists in the comparison
				foreach( Int32 foundFilter in foundFilters )
				{
					GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition filterDef = filterDefs[ foundFilter ];
					GaltaVan.Profiler.Memory.ITypeInstancesFilter          filter = filterDef.CreateFilter( this.comparison, this.opInfoToken.StartChildOp( "Creating filter", GaltaVan.Threading.ProgressType.Unknown, false ) );

					GaltaVan.Profiler.Memory.ComparedFilterInfo comparedFilter = this.comparison.GetComparedFilter( filterDef );
					if( filter != null )
					{
						// New filters always get the flags with disposed and finalized deltas
						// included.
						GaltaVan.Profiler.Memory.ComparedDataFlag flags = this.GetComparedDataFlags( filter, true, true );
						comparedFilter = new GaltaVan.Profiler.Memory.ComparedFilterInfo( filterDef, filter, filterDef.Name, flags );
						notFoundFilters.Add( comparedFilter );
						comparedFilters[ foundFilter ] = comparedFilter;
					}
				}

				// When compareTypes is true, MarkFilters runs even with no new filters, because
				// the type-level data is rebuilt in that case. The array passed may then be empty.
				if( compareTypes || notFoundFilters.Count > 0 )
				{
					this.MarkFilters( compareTypes, filterWithHeldBytes, notFoundFilters.ToArray() );
				}

				// Initialize missing comparedFilters
				foreach( GaltaVan.Profiler.Memory.ComparedFilterInfo comparedFilter in notFoundFilters )
				{
					// Runs after MarkFilters has filled the counts, so filters implementing CNT
					// see complete totals when they update their info.
					if( comparedFilter.Filter is CNT filterUpdater )
					{
						filterUpdater.UpdateComparedFilterInfo( comparedFilter );
					}
				}

				// Checked after the filters are filled and before any of them is attached to the
				// comparison.
				this.EnsureOperationNotCancelled();

				// Associate the new filters with the comparison
				lock( this.comparison.SyncRoot )
				{
					// Last pass: if a compared filter was registered for a definition while the
					// lock was released, that one wins and replaces the new one in the result.
					// Otherwise any new filter is registered through FX.
					for( Int32 i = 0; i < filterDefs.Count; ++i )
					{
						GaltaVan.Profiler.Memory.TypeInstancesFilterDefinition filterDef = filterDefs[ i ];
						GaltaVan.Profiler.Memory.ComparedFilterInfo            existingFilter = this.comparison.GetComparedFilter( filterDef );
						if( existingFilter != null )
						{
							comparedFilters[ i ] = existingFilter;
						}
						else if( comparedFilters[ i ] != null )
						{
							this.comparison.FX( filterDef, comparedFilters[ i ] );
						}
					}
				}
			}

			return comparedFilters;
		}

		/// <summary>
		/// Every step runs only when a session exists. BeginFiltering is called on each filter
		/// before the scans, and EndFiltering is called in finally, so it also runs when a scan
		/// throws. The order matters: allCompSF must be complete before it is converted, and the
		/// resource dictionaries must be filled before they are stored.
		/// </summary>
		private void MarkFilters( Boolean compareTypes, Boolean filterWithHeldBytes, GaltaVan.Profiler.Memory.ComparedFilterInfo[] comparedFilters )
		{
			if( this.session != null )
			{
				foreach( GaltaVan.Profiler.Memory.ComparedFilterInfo comparedFilter in comparedFilters )
				{
					comparedFilter.Filter.BeginFiltering();
				}

				try
				{
					// The expected total equals the entries of compEnd.LJ plus, when types are
					// compared, those of compEnd.GJ. This matches the one IncreaseProgress per
					// entry in CollectComparedData and UpdateResourceCallStackComparedData.
					Dictionary<IA, IDT> comparedInfos = this.compEnd.LJ;
					GaltaVan.Threading.OpInfoToken callStacksOp = this.opInfoToken.StartChildOp( CallStacksOpId, "Investigating call stacks...", GaltaVan.Threading.ProgressType.Known, false );
					callStacksOp.AddToExpectedTotalProgress( comparedInfos.Count );
					if( compareTypes )
					{
						callStacksOp.AddToExpectedTotalProgress( this.compEnd.GJ.Count );
					}

					this.CollectComparedData( comparedFilters, compareTypes, comparedInfos, callStacksOp );
					if( compareTypes )
					{
						this.UpdateResourceCallStackComparedData( this.compEnd.GJ, callStacksOp );
					}

					this.UpdateFilterComparedData( comparedFilters, compareTypes );
					if( compareTypes )
					{
						this.MarkNewAndRemovedCompsAsOld();
						if( filterWithHeldBytes )
						{
							this.CalculateTypesHeldBytes();
						}
					}

					// Peak instances and held bytes come after the type pass but before the
					// conversion below, because peak instances still write to allCompSF.
					this.UpdatePeakInstanceComparedData( comparedFilters, compareTypes );
					this.CalculateHeldBytes( comparedFilters, compareTypes );

					if( compareTypes )
					{
						// After conversion, allCompSF is null, so GetCompactComparedInfo and
						// SetCompactComparedInfo on the field must not be called after this point.
						this.comparison.OJ = this.ToPartialCompactInfo( this.allCompSF );
						this.allCompSF = null;
					}

					// The filter scans come after the conversion and do not touch allCompSF.
					this.FilterMemory( comparedFilters, filterWithHeldBytes );

					if( compareTypes )
					{
						this.UpdateResourceComparedData();
						// Stores from newCompRF and remCompRF before they are released below. Both
						// use compactRFInfoCache, so the cache is cleared only afterwards.
						this.StoreResourceComparedData();
						this.newCompRF = null;
						this.remCompRF = null;
					}

					this.compactRFInfoCache.Clear();
				}
				finally
				{
					foreach( GaltaVan.Profiler.Memory.ComparedFilterInfo comparedFilter in comparedFilters )
					{
						comparedFilter.Filter.EndFiltering();
					}
				}
			}

			if( compareTypes )
			{
				// Clear previous results
				GaltaVan.Threading.OpProgress.lastAnalysisPercentage = null;

				// Analyse the comparison, typically long running
				GaltaVan.Threading.OpInfoToken analyzeOp = this.opInfoToken.StartChildOp( AnalyzeOpId, "Analysing comparison...", GaltaVan.Threading.ProgressType.Unknown, false );
				// Any non-fatal analysis failure is logged and swallowed, so the comparison data
				// gathered above stays in place. A fatal exception is rethrown, and then
				// analyzeOp.Finish is not reached.
				try
				{
					YLT analyzer = new YLT( this.comparison, GaltaVan.Collections.ArrayUtilities<GaltaVan.Profiler.Memory.ComparedFilterInfo>.Empty, null, null, null, analyzeOp );
					analyzer.CT( KYT.M );
				}
				catch( Exception exc )
				{
					if( GaltaVan.Diagnostics.ExceptionManager.IsFatalException( exc ) )
					{
						throw;
					}

					logger.Error( "Failed to analyse comparison issues", exc );
				}

				analyzeOp.Finish( null );
			}
		}

		/// <summary>
		/// Walks only the keys of newCompRF. For each key it stores the cached new info, then looks
		/// up the remCompRF entry (Empty when absent). That entry is stored only when the cache
		/// returns a different instance than for the new info. For example, a key whose two lookups
		/// give the same object gets no entry in remInfos.
		/// </summary>
		private void StoreResourceComparedData()
		{
			Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo> newInfos = new Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo>( this.newCompRF.Count );
			Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo> remInfos = new Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo>();
			foreach( KeyValuePair<JET, GaltaVan.Profiler.Memory.CompactComparedInfo> item in this.newCompRF )
			{
				GaltaVan.Profiler.Memory.CompactComparedInfo newInfo = this.compactRFInfoCache[ item.Value ];
				newInfos[ item.Key ] = newInfo;
				GaltaVan.Profiler.Memory.CompactComparedInfo remInfo = this.compactRFInfoCache[ GetResourceCompactComparedInfo( this.remCompRF, item.Key ) ];
				if( !object.ReferenceEquals( remInfo, newInfo ) )
				{
					remInfos[ item.Key ] = remInfo;
				}
			}

			this.comparison.PJ = newInfos;
			this.comparison.KJ = remInfos;
		}

		/// <summary>
		/// Builds a new dictionary with the same keys, with each value passed through
		/// compactRFInfoCache. The input dictionary is left unchanged.
		/// </summary>
		private Dictionary<TKey, GaltaVan.Profiler.Memory.CompactComparedInfo> ToPartialCompactInfo<TKey>( Dictionary<TKey, GaltaVan.Profiler.Memory.CompactComparedInfo> infos )
		{
			Dictionary<TKey, GaltaVan.Profiler.Memory.CompactComparedInfo> partialInfos = new Dictionary<TKey, GaltaVan.Profiler.Memory.CompactComparedInfo>( infos.Count );
			foreach( KeyValuePair<TKey, GaltaVan.Profiler.Memory.CompactComparedInfo> item in infos )
			{
				partialInfos[ item.Key ] = this.compactRFInfoCache[ item.Value ];
			}

			return partialInfos;
		}

		/// <summary>
		/// The StartChildOp result is ignored; only the start of the operation is reported. CET
		/// groups held sizes per managed type, using GetTypeId to map each instance to its type.
		/// </summary>
		private void CalculateTypesHeldBytes()
		{
			this.opInfoToken.StartChildOp( TypesHeldBytesOpId, "Calculating held bytes...", GaltaVan.Threading.ProgressType.Unknown, false );
			CET<GaltaVan.Metadata.Managed.ManagedTypeId> heldBytesCalculator = new CET<GaltaVan.Metadata.Managed.ManagedTypeId>( this.comparison, this.opInfoToken, new WET<GaltaVan.Metadata.Managed.ManagedTypeId>( this.GetTypeId ) );
			IDictionary<GaltaVan.Metadata.Managed.ManagedTypeId, GaltaVan.Profiler.Memory.ExtendedSize> heldSizes = heldBytesCalculator.R();
			// Types missing from heldSizes receive the counts of a default ExtendedSize, because
			// TryGetValue leaves heldSize at its default.
			foreach( GaltaVan.Profiler.Memory.ComparedSingleTypeInfo comparedType in this.comparison.GetComparedTypes() )
			{
				GaltaVan.Profiler.Memory.ExtendedSize heldSize;
				heldSizes.TryGetValue( comparedType.TypeInfo.Id, out heldSize );
				comparedType.JX( heldSize.InstancesCount, heldSize.BytesCount );
			}
		}

		/// <summary>
		/// Only heap-utilization data is processed here, and only under the same gate as in
		/// PreprocessData. Per-generation allocation counts go to type totals, to allCompSF keyed
		/// by type and call stack, and to matching filters.
		/// </summary>
		private void UpdateFilterComparedData( GaltaVan.Profiler.Memory.ComparedFilterInfo[] filterInfos, Boolean compareTypes )
		{
			GaltaVan.Profiler.Memory.ITypeInstancesFilter[] asArray  = filterInfos != null ? Array.ConvertAll( filterInfos, f => f.Filter ) : null;
			if( this.session.TrackHeapUtilization )
			{
				if( !this.session.IsAttached )
				{
					if( !this.comparison.DualSessions )
					{
						if( this.compEnd.MX > 0 )
						{
							this.opInfoToken.StartChildOp( HeapUtilizationOpId, "Updating heap utilization...", GaltaVan.Threading.ProgressType.Unknown, false );

							GaltaVan.Profiler.ProfiledProcess proc      = this.process;
							ZO[][]      heapUtilization = proc.PQ();
							// A null utilization table under these conditions is treated as an
							// error and throws InvalidOperationException.
							if( heapUtilization == null )
							{
								throw new InvalidOperationException( "heapUtilization should not be null when updating classes and callstacks." );
							}

							// One info object and one call stack are reused and overwritten for
							// every entry, so no objects are allocated inside the loop.
							GaltaVan.Profiler.Memory.MutableCompactComparedInfo utilizationInfo = new GaltaVan.Profiler.Memory.MutableCompactComparedInfo();
							GaltaVan.Profiler.CallStack                     csTemp = new GaltaVan.Profiler.CallStack( proc );
							// Walks slots from compEnd.MX down to compStart.MX + 1; the lower
							// bound is exclusive. For example, with start 3 and end 6 it visits
							// slots 6, 5 and 4. Null slots are skipped.
							for( Int32 minIndex = this.compStart.MX, i = this.compEnd.MX; i > minIndex; i-- )
							{
								ZO[] utilizationList = heapUtilization[ i ];
								if( utilizationList != null )
								{
									for( Int32 j = 0; j < utilizationList.Length; j++ )
									{
										ZO utilization = utilizationList[ j ];
										UInt32                 uTIDorCtxId = utilization.Z;
										// Called for every entry, before the B and context-filter
										// checks decide whether the entry counts.
										this.comparison.RX( uTIDorCtxId );

										// An entry counts only when its B is past the start index
										// and its context id passes the filter. The runtime of its
										// type must also pass the filter.
										if( utilization.B > minIndex && this.executionContextFilter.F( uTIDorCtxId ) )
										{
											GaltaVan.Metadata.Managed.RuntimeType   runtimeType  = proc.GetRuntimeType( utilization.E );
											if( this.executionContextFilter.Include( runtimeType.Runtime ) )
											{
												Int32 gen0Allocs = utilization.R;
												Int32 gen1Allocs = utilization.F;
												Int32 gen2Allocs = utilization.S;
												Int32 largeAllocs = utilization.L;

												GaltaVan.Metadata.Managed.ManagedType runtimeTypeManagedType = runtimeType.ManagedType;

												if( compareTypes )
												{
													this.comparison.HX( runtimeTypeManagedType.Id, runtimeTypeManagedType ).KJ( gen0Allocs, gen1Allocs, gen2Allocs, largeAllocs );

													GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey typeCallStackKey = new GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey( runtimeTypeManagedType.Id, utilization.P );
													// Copy-on-change update: JJ returns either the same
													// instance or a new one, and the dictionary is
													// written only for a new one. This way unchanged
													// keys are not stored.
													GaltaVan.Profiler.Memory.CompactComparedInfo                compInstanceCallstackOld = this.GetCompactComparedInfo( typeCallStackKey );
													GaltaVan.Profiler.Memory.CompactComparedInfo                compInstanceCallstackNew = compInstanceCallstackOld.JJ( gen0Allocs, gen1Allocs, gen2Allocs, largeAllocs );
													if( !object.ReferenceEquals( compInstanceCallstackNew, compInstanceCallstackOld ) )
													{
														this.SetCompactComparedInfo( typeCallStackKey, compInstanceCallstackNew );
													}
												}

												if( asArray != null )
												{
													utilizationInfo.S = gen0Allocs;
													utilizationInfo.L = gen1Allocs;
													utilizationInfo.P = gen2Allocs;
													utilizationInfo.K = largeAllocs;

													// The call stack is loaded once per entry and shared
													// by all filters checked below.
													csTemp.E( utilization.P );
													proc.DJ( utilization.P );
													for( Int32 k = 0; k < asArray.Length; ++k )
													{
														// A result of 0 excludes the entry, and All takes
														// all four counts along with the type. Any other
														// value adds only the selected generations, plus
														// their sum through FJ. For example,
														// Gen0AllocsCount|LargeAllocsCount with gen0 5 and
														// large 2 calls OJ(5), HJ(2) and FJ(7), without RJ.
														GaltaVan.Profiler.Memory.PartialTypeCallStackFlags              included       = asArray[ k ].IsAllocationIncluded( runtimeTypeManagedType, csTemp, utilizationInfo );
														if( included != 0 )
														{
															GaltaVan.Profiler.Memory.ComparedFilterInfo comparedFilterInfo = filterInfos[ k ];
															if( included == GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.All )
															{
																comparedFilterInfo.RJ( runtimeTypeManagedType );
																comparedFilterInfo.KJ( gen0Allocs, gen1Allocs, gen2Allocs, largeAllocs );
															}
															else
															{
																Int32 totalAllocs = 0;
																if( ( included & GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.Gen0AllocsCount ) != 0 )
																{
																	totalAllocs += gen0Allocs;
																	comparedFilterInfo.OJ( gen0Allocs );
																}
																if( ( included & GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.Gen1AllocsCount ) != 0 )
																{
																	totalAllocs += gen1Allocs;
																	comparedFilterInfo.VJ( gen1Allocs );
																}
																if( ( included & GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.Gen2AllocsCount ) != 0 )
																{
																	totalAllocs += gen2Allocs;
																	comparedFilterInfo.GJ( gen2Allocs );
																}
																if( ( included & GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.LargeAllocsCount ) != 0 )
																{
																	totalAllocs += largeAllocs;
																	comparedFilterInfo.HJ( largeAllocs );
																}
																comparedFilterInfo.FJ( totalAllocs );
															}
														}
													}
												}
											}
										}
									}
								}
								// Cancellation is checked once per slot rather than once per
								// entry.
								this.opInfoToken.CheckCancelled();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles live resource instances (resourceData.A) and old resource summaries
		/// (resourceData.MT). The progress total is their combined count. Compact infos are written
		/// copy-on-change into newCompRF and remCompRF under keys built from the resource id and
		/// the instance's L.
		/// </summary>
		private void UpdateResourceComparedData()
		{
			if( this.resourceData.A.Count > 0 || this.resourceData.MT.Count > 0 )
			{
				GaltaVan.Threading.OpInfoToken resourcesOp = this.opInfoToken.StartChildOp( ResourcesOpId, "Updating compared resources information...", GaltaVan.Threading.ProgressType.Known, false );
				resourcesOp.SetExpectedTotalProgress( this.resourceData.A.Count + this.resourceData.MT.Count );
				// Local copies of the field references; writes through them change the same
				// dictionaries.
				Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo> newCompRF = this.newCompRF;
				Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo> remCompRF = this.remCompRF;

				foreach( GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase resourceInstance in this.resourceData.A )
				{
					resourcesOp.IncreaseProgress();
					this.opInfoToken.CheckCancelled();

					UInt32 uTidOrCtxId = resourceInstance.P;
					// Called for every instance, before the context filter decides whether it
					// counts.
					this.comparison.RX( uTidOrCtxId );
					if( this.executionContextFilter.F( uTidOrCtxId ) )
					{
						Boolean isOuterNested = false;
						GaltaVan.Profiler.Memory.ResourceTracker.MemoryResourceInstance memoryInstance = resourceInstance as GaltaVan.Profiler.Memory.ResourceTracker.MemoryResourceInstance;
						if( memoryInstance != null )
						{
							// Nested memory instances are skipped entirely, so they add nothing to
							// either dictionary.
							if( memoryInstance.IsNestedMemory )
							{
								continue;
							}
							// A memory instance with a non-empty OuterInstanceId counts toward the
							// new-side totals only. Below, NX is skipped for it and its remCompRF
							// entry is left unchanged.
							isOuterNested = resourceInstance.OuterInstanceId != GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId.Empty;
						}

						UInt32  resourceId = resourceInstance.Resource.E;
						Boolean isNew      = resourceInstance.IsNew;
						// New instances carry New | Reachable, and all other instances carry only
						// Reachable.
						GaltaVan.Profiler.Memory.InstanceState state = isNew ? GaltaVan.Profiler.Memory.InstanceState.New | GaltaVan.Profiler.Memory.InstanceState.Reachable : GaltaVan.Profiler.Memory.InstanceState.Reachable;
						GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo comparedResource = this.comparison.GX( resourceId );
						JET key = new JET( resourceId, resourceInstance.L );
						GaltaVan.Profiler.Memory.CompactComparedInfo newInfoOld = GetResourceCompactComparedInfo( newCompRF, key );
						GaltaVan.Profiler.Memory.CompactComparedInfo remInfoOld = GetResourceCompactComparedInfo( remCompRF, key );
						GaltaVan.Profiler.Memory.CompactComparedInfo newInfoNew, remInfoNew;
						Int64 size = resourceInstance.Size;
						if( memoryInstance != null )
						{
							comparedResource.XX( isNew, size, true );
							newInfoNew = newInfoOld.MJ( state, size );
							if( !isOuterNested )
							{
								comparedResource.NX( isNew, size );
								remInfoNew = remInfoOld.MJ( state, size );
							}
							else
							{
								remInfoNew = remInfoOld;
							}
						}
						else
						{
							// Non-memory instances add size 0 to the new side and their size to
							// the rem side. NX gets the size only when it is positive; for
							// example, a size of 0 calls NX(isNew) and MJ(state, 0).
							comparedResource.XX( isNew );
							newInfoNew = newInfoOld.MJ( state, 0L );
							if( size > 0L )
							{
								comparedResource.NX( isNew, size );
							}
							else
							{
								comparedResource.NX( isNew );
							}
							remInfoNew = remInfoOld.MJ( state, size );
						}

						// Dictionaries are written only when MJ returned a different instance.
						if( !object.ReferenceEquals( newInfoOld, newInfoNew ) )
						{
							newCompRF[ key ] = newInfoNew;
						}
						if( !object.ReferenceEquals( remInfoOld, remInfoNew ) )
						{
							remCompRF[ key ] = remInfoNew;
						}
					}
				}

				// Old resource summaries only add their totals to the comparison's per-resource
				// info. They create no compact-info entries.
				foreach( GaltaVan.Profiler.Memory.ResourceTracker.OldResourceInfo oldResource in this.resourceData.MT )
				{
					resourcesOp.IncreaseProgress();
					this.opInfoToken.CheckCancelled();

					UInt32 uTidOrCtxId = oldResource.AppDomainThreadId;
					this.comparison.RX( uTidOrCtxId );
					if( this.executionContextFilter.F( uTidOrCtxId ) )
					{
						this.comparison.GX( oldResource.ResourceId, oldResource.Resource ).PJ( oldResource.InstancesCount, oldResource.TotalSize, oldResource.AssociatedLiveInstancesCount, oldResource.AssociatedSize );
					}
				}
			}
		}

		/// <summary>
		/// Returns CompactComparedInfo.Empty for a missing key, so callers can apply an update to
		/// the result without a null check.
		/// </summary>
		private static GaltaVan.Profiler.Memory.CompactComparedInfo GetResourceCompactComparedInfo( Dictionary<JET, GaltaVan.Profiler.Memory.CompactComparedInfo> dict, JET key )
		{
			GaltaVan.Profiler.Memory.CompactComparedInfo info;
			if( !dict.TryGetValue( key, out info ) )
			{
				info = GaltaVan.Profiler.Memory.CompactComparedInfo.Empty;
			}

			return info;
		}

		/// <summary>
		/// For each resource, call stack and context entry of compEnd.GJ, finds the matching
		/// compStart entry. Counts are deltas when that entry exists and absolute values otherwise.
		/// For example, current F 10 and old F 4 give 6 instances. Keys here combine the resource
		/// id with the call stack id.
		/// </summary>
		private void UpdateResourceCallStackComparedData( IDictionary<CA, SBT> resourceInfos, GaltaVan.Threading.OpInfoToken op )
		{
			foreach( KeyValuePair<CA, SBT> item in resourceInfos )
			{
				SBT                          resourceInfo = item.Value;
				UInt32                       resourceId   = item.Key.D;
				GaltaVan.Profiler.CallStackId stackId      = item.Key.W;
				UInt32                       uTidOrCtxId  = item.Key.C;
				SBT                          oldResourceInfo = this.compStart.VJ( resourceId, stackId, uTidOrCtxId );
				// With no baseline entry, or one whose B differs, RX receives the key's context
				// id. Otherwise RX is not called, and the filter check below uses resourceInfo.R
				// as the context id.
				if( oldResourceInfo == null || oldResourceInfo.B != resourceInfo.B )
				{
					this.comparison.RX( uTidOrCtxId );
				}
				else
				{
					uTidOrCtxId = resourceInfo.R;
				}

				if( this.executionContextFilter.F( uTidOrCtxId ) )
				{
					GaltaVan.Profiler.Memory.ResourceTracker.ComparedResourceInfo comparedResource = this.comparison.GX( resourceId, (GaltaVan.Metadata.Native.UnmanagedResource) null );
					Int32 instancesCount;
					Int64 size;
					Int32 associatedCount;
					Int64 associatedSize;
					if( oldResourceInfo != null )
					{
						instancesCount  = resourceInfo.F - oldResourceInfo.F;
						size            = resourceInfo.S - oldResourceInfo.S;
						associatedCount = resourceInfo.L - oldResourceInfo.L;
						associatedSize  = resourceInfo.P - oldResourceInfo.P;
					}
					else
					{
						instancesCount  = resourceInfo.F;
						size            = resourceInfo.S;
						associatedCount = resourceInfo.L;
						associatedSize  = resourceInfo.P;
					}

					// The resource totals get the deltas even when none of them is positive. The
					// compact infos below are updated only when at least one delta is positive.
					comparedResource.FJ( instancesCount, size, associatedCount, associatedSize );
					if( instancesCount > 0 || size > 0L || associatedCount > 0 || associatedSize > 0L )
					{
						JET key = new JET( resourceId, stackId );
						GaltaVan.Profiler.Memory.CompactComparedInfo newInfoOld = GetResourceCompactComparedInfo( this.newCompRF, key );
						// newCompRF receives the instance count and size, while remCompRF receives
						// the associated count and size.
						GaltaVan.Profiler.Memory.CompactComparedInfo newInfoNew = newInfoOld.XJ( instancesCount, size );
						if( !object.ReferenceEquals( newInfoOld, newInfoNew ) )
						{
							this.newCompRF[ key ] = newInfoNew;
						}

						GaltaVan.Profiler.Memory.CompactComparedInfo remInfoOld = GetResourceCompactComparedInfo( this.remCompRF, key );
						GaltaVan.Profiler.Memory.CompactComparedInfo remInfoNew = remInfoOld.XJ( associatedCount, associatedSize );
						if( !object.ReferenceEquals( remInfoOld, remInfoNew ) )
						{
							this.remCompRF[ key ] = remInfoNew;
						}
					}
				}

				// Operation can be aborted
				op.CheckCancelled();
				op.IncreaseProgress();
			}
		}

		/// <summary>
		/// For each runtime type, call stack and context entry of compEnd.LJ, computes counts
		/// against the matching compStart entry. The counts go to the type totals, to allCompSF and
		/// to every filter that includes the allocation. One MutableCompactComparedInfo and one
		/// CallStack are reused for all entries.
		/// </summary>
		private void CollectComparedData( GaltaVan.Profiler.Memory.ComparedFilterInfo[] filters, Boolean compareTypes, IDictionary<IA, IDT> comparedFilterInfos, GaltaVan.Threading.OpInfoToken O )
		{
			GaltaVan.Profiler.Memory.ITypeInstancesFilter[] filterInstances = filters != null ? Array.ConvertAll( filters, f => f.Filter ) : null;

			GaltaVan.Profiler.Memory.MutableCompactComparedInfo tempCompactComparedInfo = new GaltaVan.Profiler.Memory.MutableCompactComparedInfo();
			GaltaVan.Profiler.CallStack                  cs              = new GaltaVan.Profiler.CallStack( this.process );
			// Both properties are read once before the loop with their values discarded, so any
			// work their getters do happens before iteration rather than inside it.
			_ = this.process.LT;
			_ = this.process.PT;

			foreach( KeyValuePair<IA, IDT> it_comp_rf in comparedFilterInfos )
			{
				GaltaVan.Metadata.Managed.RuntimeTypeId typeId   = it_comp_rf.Key.Q;
				GaltaVan.Profiler.CallStackId           stackId  = it_comp_rf.Key.N;
				UInt32                                 appDomainThreadId   = it_comp_rf.Key.D;
				IDT                                 comparedInfo = it_comp_rf.Value;
				IDT                                 oldComparedInfo = this.compStart.SJ( typeId, stackId, appDomainThreadId );

				// RX is called when there is no baseline entry or its D differs. Unlike the
				// resource pass, the filter check always uses the key's context id.
				if( ( oldComparedInfo == null ) || ( oldComparedInfo.D != comparedInfo.D ) )
				{
					this.comparison.RX( appDomainThreadId );
				}

				if( this.executionContextFilter.F( appDomainThreadId ) )
				{
					// Type has passed
					GaltaVan.Metadata.Managed.RuntimeType runtimeType = this.process.GetRuntimeType( typeId );
					if( this.executionContextFilter.Include( runtimeType.Runtime ) )
					{
						GaltaVan.Metadata.Managed.ManagedType managedType = runtimeType.ManagedType;

						// Z and R hold current absolute values of B and Z, while C, B, E and F
						// hold deltas. For example, current B 8 and old B 3 give Z 8 and E 5.
						// Without a baseline entry, every field takes the current value, so E
						// equals Z and F equals R.
						if( oldComparedInfo != null )
						{
							tempCompactComparedInfo.C = comparedInfo.W - oldComparedInfo.W;
							tempCompactComparedInfo.B = comparedInfo.C- oldComparedInfo.C;
							tempCompactComparedInfo.Z = comparedInfo.B;
							tempCompactComparedInfo.E = comparedInfo.B - oldComparedInfo.B;
							tempCompactComparedInfo.R = comparedInfo.Z;
							tempCompactComparedInfo.F = comparedInfo.Z - oldComparedInfo.Z;
						}
						else
						{
							tempCompactComparedInfo.C = comparedInfo.W;
							tempCompactComparedInfo.B = comparedInfo.C;
							tempCompactComparedInfo.Z = tempCompactComparedInfo.E = comparedInfo.B;
							tempCompactComparedInfo.R = tempCompactComparedInfo.F = comparedInfo.Z;
						}

						if( compareTypes )
						{
							this.comparison.HX( managedType.Id, managedType ).FJ( tempCompactComparedInfo.C, tempCompactComparedInfo.B, tempCompactComparedInfo.Z, tempCompactComparedInfo.E, tempCompactComparedInfo.R, tempCompactComparedInfo.F );

							// Now add for callstack-type filter
							if( (tempCompactComparedInfo.C > 0) || ( tempCompactComparedInfo.Z > 0 ) || ( tempCompactComparedInfo.R > 0 ) )
							{
								GaltaVan.Profiler.CallStackId csId = this.process.NJ( stackId );
								GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey typeCallStackKey = new GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey( managedType.Id, csId );

								GaltaVan.Profiler.Memory.CompactComparedInfo  allCompInstanceCallstackOld = this.GetCompactComparedInfo( typeCallStackKey );
								GaltaVan.Profiler.Memory.CompactComparedInfo  allCompInstanceCallstackNew = allCompInstanceCallstackOld.XJ( tempCompactComparedInfo.C, tempCompactComparedInfo.B, tempCompactComparedInfo.Z, tempCompactComparedInfo.E, tempCompactComparedInfo.R, tempCompactComparedInfo.F );
								if( !object.ReferenceEquals( allCompInstanceCallstackNew, allCompInstanceCallstackOld ) )
								{
									this.SetCompactComparedInfo( typeCallStackKey, allCompInstanceCallstackNew );
								}
							}
						}

						if( filterInstances != null )
						{
							// The filters see the untranslated stack id. The included flags are
							// passed on to FJ so that a filter's totals take only the selected
							// parts.
							cs.E( stackId );
							for( Int32 j = 0; j < filterInstances.Length; ++j )
							{
								GaltaVan.Metadata.Managed.ManagedType         filterType = runtimeType.ManagedType;
								GaltaVan.Profiler.Memory.PartialTypeCallStackFlags included = filterInstances[ j ].IsAllocationIncluded( filterType, cs, tempCompactComparedInfo );
								if( included != 0 )
								{
									GaltaVan.Profiler.Memory.ComparedFilterInfo comparedFilterInfo = filters[ j ];
									comparedFilterInfo.RJ( managedType );
									comparedFilterInfo.FJ( tempCompactComparedInfo.C, tempCompactComparedInfo.B, tempCompactComparedInfo.Z, tempCompactComparedInfo.E, tempCompactComparedInfo.R, tempCompactComparedInfo.F, included );
								}
							}
						}
					}
				}
				// Operation can be aborted
				O.CheckCancelled();
				// One progress step per entry, matching the expected total set in MarkFilters.
				O.IncreaseProgress();
			}
		}

		/// <summary>
		/// Adds peak instance counts (Q) to the type totals, to allCompSF under the entry's call
		/// stack J, and to filters that include the type. Only type-level filter inclusion is
		/// checked here; call stacks are not. The early return matches PreprocessData, which skips
		/// registering the operation when data.GB is empty.
		/// </summary>
		private void UpdatePeakInstanceComparedData( GaltaVan.Profiler.Memory.ComparedFilterInfo[] filterInfos, Boolean compareTypes )
		{
			if( this.data.GB.Count == 0 )
			{
				return;
			}

			GaltaVan.Threading.OpInfoToken op = this.opInfoToken.StartChildOp( PeakInstancesOpId, "Updating peak instances information...", GaltaVan.Threading.ProgressType.Known, false );
			op.SetExpectedTotalProgress( this.data.GB.Count );

			GaltaVan.Profiler.Memory.ITypeInstancesFilter[] asArray  = filterInfos != null ? Array.ConvertAll( filterInfos, f => f.Filter ) : null;

			foreach( UCT typeInstanceCallStack in this.data.GB )
			{
				UInt32 uTidOrCtxId = typeInstanceCallStack.T;
				// Called for every entry, even those whose type cannot be resolved.
				this.comparison.RX( uTidOrCtxId );

				GaltaVan.Metadata.Managed.RuntimeTypeId typeId = typeInstanceCallStack.M;
				GaltaVan.Metadata.Managed.RuntimeType runtimeType = this.process.GetRuntimeType( typeId );
				// Entries with an unresolved runtime type are logged and skipped without advancing
				// progress or checking cancellation.
				if( runtimeType == null )
				{
					logger.Error( string.Format( "Type ({0}) of instance is not available when updating peak instances", typeId ) );
				}
				else
				{
					// Z checks the runtime and the context id together, unlike the separate F and
					// Include calls in other passes.
					if( this.executionContextFilter.Z( runtimeType.Runtime, uTidOrCtxId ) )
					{
						// Type has passed
						GaltaVan.Metadata.Managed.ManagedType rTypeInfo = runtimeType.ManagedType;
						if( compareTypes )
						{
							this.comparison.HX( rTypeInfo.Id, rTypeInfo ).MX( typeInstanceCallStack.Q );

							GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey typeCallStackKey = new GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey( rTypeInfo.Id, typeInstanceCallStack.J );
							GaltaVan.Profiler.Memory.CompactComparedInfo                compInstanceCallstackOld = this.GetCompactComparedInfo( typeCallStackKey );
							GaltaVan.Profiler.Memory.CompactComparedInfo                compInstanceCallstackNew = compInstanceCallstackOld.QJ( typeInstanceCallStack.Q );
							if( !object.ReferenceEquals( compInstanceCallstackNew, compInstanceCallstackOld ) )
							{
								this.SetCompactComparedInfo( typeCallStackKey, compInstanceCallstackNew );
							}
						}

						if( asArray != null )
						{
							for( Int32 j = 0; j < asArray.Length; ++j )
							{
								if( asArray[ j ].IsTypeIncluded( runtimeType.ManagedType ) )
								{
									filterInfos[ j ].MX( typeInstanceCallStack.Q );
								}
							}
						}
					}
					op.IncreaseProgress();
					op.CheckCancelled();
				}
			}
		}

		/// <summary>
		/// Reads the allCompSF field and returns Empty for a missing key, never a missing-key
		/// exception. Must not be called once MarkFilters has set the field to null.
		/// </summary>
		private GaltaVan.Profiler.Memory.CompactComparedInfo GetCompactComparedInfo( GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey key )
		{
			if( this.allCompSF.TryGetValue( key, out GaltaVan.Profiler.Memory.CompactComparedInfo info ) )
			{
				return info;
			}

			return GaltaVan.Profiler.Memory.CompactComparedInfo.Empty;
		}

		/// <summary>
		/// Overload for a caller-supplied dictionary, used for the local TypeCallStacks of the type
		/// scan so that each local result is updated without the shared field.
		/// </summary>
		private static GaltaVan.Profiler.Memory.CompactComparedInfo GetCompactComparedInfo( Dictionary<GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey, GaltaVan.Profiler.Memory.CompactComparedInfo> dict, GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey key )
		{
			if( dict.TryGetValue( key, out GaltaVan.Profiler.Memory.CompactComparedInfo info ) )
			{
				return info;
			}

			return GaltaVan.Profiler.Memory.CompactComparedInfo.Empty;
		}

		private static void SetCompactComparedInfo( Dictionary<GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey, GaltaVan.Profiler.Memory.CompactComparedInfo> dict, GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey key, GaltaVan.Profiler.Memory.CompactComparedInfo info )
		{
			dict[ key ] = info;
		}

		private void SetCompactComparedInfo( GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey key, GaltaVan.Profiler.Memory.CompactComparedInfo info )
		{
			this.allCompSF[ key ] = info;
		}

		/// <summary>
		/// Sequential iterator over the instances in data.AY. The same TypeInstanceData object is
		/// yielded on every step and overwritten on the next, so callers must read its fields
		/// before advancing. ArrayUsage is assigned only for arrays and GcIndex only when
		/// includeGcIndex is true, so otherwise they keep earlier values.
		/// </summary>
		private IEnumerable<TypeInstanceData> ForEachTypeInstance( Boolean markExecutionContexts, Boolean includeGcIndex, GaltaVan.Threading.OpInfoToken op )
		{
			GaltaVan.Profiler.Memory.ProfilerComparison comparison = this.comparison;
			GaltaVan.Profiler.ProfiledProcess process       = this.process;
			DNT     data          = this.data;
			GaltaVan.Profiler.ManagedExecutionContextFilter executionContextFilter = this.executionContextFilter;
			TypeInstanceData newData = new TypeInstanceData();

			op.SetExpectedTotalProgress( data.GE );
			foreach( DNT.OQT x in data.AY )
			{
				// Progress advances for every instance, including those skipped below, so the
				// total matches data.GE.
				op.IncreaseProgress();
				op.CheckCancelled(); // Check if operation should be aborted

				GaltaVan.Profiler.Memory.TypeInstanceAccessor typeInstanceAccessor = new GaltaVan.Profiler.Memory.TypeInstanceAccessor( data, x.M, x.T );

				GaltaVan.Profiler.Memory.InstanceState         typeInstanceState = typeInstanceAccessor.State;
				// Hidden or obscured instances are never yielded.
				if( ( typeInstanceState & GaltaVan.Profiler.Memory.InstanceState.HiddenOrObscured ) != 0 )
				{
					continue;
				}

				UInt32                       uTidOrCtxId  = typeInstanceAccessor.B;
				if( markExecutionContexts )
				{
					comparison.RX( uTidOrCtxId );
				}

				GaltaVan.Metadata.Managed.RuntimeTypeId             typeId       = typeInstanceAccessor.TypeId;
				GaltaVan.Metadata.Managed.RuntimeType               runtimeType  = process.GetRuntimeType( typeId );
				GaltaVan.Profiler.Runtime.ManagedRuntime            runtime      = runtimeType.Runtime;

				// Check if execution context has been filtered out
				if( !executionContextFilter.Z( runtime, uTidOrCtxId ) )
				{
					continue;
				}

				// Type has passed
				newData.InstanceId                 = x.M;
				newData.State                      = typeInstanceState;
				newData.ManagedType                = runtimeType.ManagedType;
				newData.CallStackId                = typeInstanceAccessor.W;
				newData.Size                       = typeInstanceAccessor.Size;
				newData.IsArray                    = runtimeType.IsArray;
				if( newData.IsArray )
				{
					newData.ArrayUsage = typeInstanceAccessor.GetArrayUsage();
				}

				if( includeGcIndex )
				{
					// When comparison.HJ is set, the GC index comes from the instance state alone.
					// Otherwise it is computed by YQ from the runtime's B, the state and the
					// instance's GC count.
					if( comparison.HJ )
					{
						newData.GcIndex = GaltaVan.Profiler.Memory.TypeInstance.D( typeInstanceState );
					}
					else
					{
						newData.GcIndex = comparison.YQ( runtime.B, typeInstanceState, typeInstanceAccessor.GcCount );
					}
				}

				yield return newData;
			}
		}

		/// <summary>
		/// Wires the callbacks into a TypeInstanceVisitor and hands its three methods to data.JW.
		/// The expected progress is data.GE, as in ForEachTypeInstance.
		/// </summary>
		private void ForEachTypeInstanceFiltered<TData>( Boolean compareTypes, Boolean includeGcIndex, Func<TData> createData, Func<TypeInstanceData, TData, TData> processInstance, Action<TData> mergeData, GaltaVan.Threading.OpInfoToken op )
		{
			TypeInstanceVisitor<TData> visitor = new TypeInstanceVisitor<TData>();
			visitor.CreateData             = createData;
			visitor.OpInfoToken            = op;
			visitor.IncludeGcIndex         = includeGcIndex;
			visitor.ProcessInstance        = processInstance;
			visitor.MergeData              = mergeData;
			visitor.Comparison             = this.comparison;
			visitor.Process                = this.process;
			visitor.Data                   = this.data;
			visitor.ExecutionContextFilter = this.executionContextFilter;

			visitor.OpInfoToken.SetExpectedTotalProgress( visitor.Data.GE );
			visitor.Data.JW<LocalData<TData>>( visitor.CreateLocalData, visitor.VisitInstance, visitor.Finish );
		}

		/// <summary>
		/// Rebuilds the type-level totals from instances. Each local ComparedTypesData builds up
		/// per-type infos and per-type-and-call-stack infos without locks. The merge step then
		/// folds the types into the comparison under comparison.SyncRoot and the call stacks into
		/// allCompSF under syncRoot. The GC index is computed only when heap utilization is
		/// tracked.
		/// </summary>
		private void MarkNewAndRemovedCompsAsOld()
		{
			GaltaVan.Threading.OpInfoToken comparedTypesOp = this.opInfoToken.StartChildOp( ComparedTypesOpId, "Updating compared type information...", GaltaVan.Threading.ProgressType.Known, false );
			Boolean fullInstanceTracking                  = this.session.InstanceTracking == GaltaVan.Profiler.InstanceTracking.Full;
			Boolean trackHeapUtilization                  = this.session.TrackHeapUtilization;
			GaltaVan.Profiler.Memory.ProfilerComparison comparison = this.comparison;
			try
			{
				this.ForEachTypeInstanceFiltered<ComparedTypesData>( true, trackHeapUtilization, () => new ComparedTypesData(), ( typeInstance, typesData ) =>
				{
					GaltaVan.Profiler.Memory.ComparedSingleTypeInfo compComparedSingleType;
					if( !typesData.Types.TryGetValue( typeInstance.ManagedType.Id, out compComparedSingleType ) )
					{
						compComparedSingleType = new GaltaVan.Profiler.Memory.ComparedSingleTypeInfo( typeInstance.ManagedType );
						typesData.Types.Add( typeInstance.ManagedType.Id, compComparedSingleType );
					}

					GaltaVan.Profiler.Memory.InstanceState typeInstanceState = typeInstance.State;
					compComparedSingleType.SJ( typeInstanceState, typeInstance.Size, fullInstanceTracking );
					if( typeInstance.IsArray )
					{
						compComparedSingleType.LJ( typeInstance.ArrayUsage );
					}

					// Update type callstack instances
					GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey typeCallStackKey           = new GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey( typeInstance.ManagedType.Id, typeInstance.CallStackId );
					GaltaVan.Profiler.Memory.CompactComparedInfo                compInstanceCallstackOld = GetCompactComparedInfo( typesData.TypeCallStacks, typeCallStackKey );
					GaltaVan.Profiler.Memory.CompactComparedInfo                compInstanceCallstackNew = compInstanceCallstackOld.MJ( typeInstanceState, typeInstance.Size );
					// GC indexes are recorded only for new instances and only when heap
					// utilization is tracked, the same condition used to request them from the
					// scan.
					if( trackHeapUtilization && ( ( typeInstanceState & GaltaVan.Profiler.Memory.InstanceState.New ) != 0 ) )
					{
						compComparedSingleType.AJ( typeInstance.GcIndex );
						compInstanceCallstackNew = compInstanceCallstackNew.TJ( typeInstance.GcIndex );
					}
					if( !object.ReferenceEquals( compInstanceCallstackNew, compInstanceCallstackOld ) )
					{
						SetCompactComparedInfo( typesData.TypeCallStacks, typeCallStackKey, compInstanceCallstackNew );
					}

					return typesData;
				}, typesData =>
				{
					lock( comparison.SyncRoot )
					{
						foreach( KeyValuePair<GaltaVan.Metadata.Managed.ManagedTypeId, GaltaVan.Profiler.Memory.ComparedSingleTypeInfo> item in typesData.Types )
						{
							GaltaVan.Metadata.Managed.ManagedType key = item.Value.TypeInfo;
							// Merge new data into old data
							comparison.HX( key.Id, key ).TX( item.Value );
						}
					}
					this.UpdateTypeCallStackComparedInfo( typesData.TypeCallStacks );
				}, comparedTypesOp );
			}
			catch
			{
				this.EnsureOperationNotCancelled();
				throw;
			}
		}

		/// <summary>
		/// Merges one local result into allCompSF under syncRoot. A key already present becomes
		/// existing.AddToNew(local), and a new key takes the local value as is.
		/// </summary>
		private void UpdateTypeCallStackComparedInfo( Dictionary<GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey, GaltaVan.Profiler.Memory.CompactComparedInfo> newCompairedTypeSales )
		{
			lock( this.syncRoot )
			{
				foreach( KeyValuePair<GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey, GaltaVan.Profiler.Memory.CompactComparedInfo> item in newCompairedTypeSales )
				{
					GaltaVan.Profiler.Memory.CompactComparedInfo compactComparedInfo;
					if( this.allCompSF.TryGetValue( item.Key, out GaltaVan.Profiler.Memory.CompactComparedInfo existingInfo ) )
					{
						compactComparedInfo = existingInfo.AddToNew( item.Value );
					}
					else
					{
						compactComparedInfo = item.Value;
					}

					this.allCompSF[ item.Key ] = compactComparedInfo; // Merge new info with the already added information
				}
			}
		}

		/// <summary>
		/// With held bytes, each filter is scanned on its own: UpdateComparedFilterInfo fills
		/// tempSet with the filter's reachable instances, RET.W derives heldSet from it, and the
		/// sizes in heldSet are summed into JX. The two sets are reused across filters. Without
		/// held bytes, a single scan serves all filters.
		/// </summary>
		private void FilterMemory( GaltaVan.Profiler.Memory.ComparedFilterInfo[] comparedFilters, Boolean includeHeldBytes )
		{
			DNT data = this.comparison.DX;
			if( includeHeldBytes )
			{
				RET heldBytesCalculator = new RET( this.comparison, this.opInfoToken );
				GaltaVan.Profiler.Memory.InstanceSet tempSet     = includeHeldBytes ? this.comparison.CreateInstanceSet() : null;
				GaltaVan.Profiler.Memory.InstanceSet heldSet     = this.comparison.CreateInstanceSet();
				foreach( GaltaVan.Profiler.Memory.ComparedFilterInfo comparedFilter in comparedFilters )
				{
					GaltaVan.Threading.OpInfoToken instanceOp = this.opInfoToken.StartChildOp( FilterOpId, string.Format( CultureInfo.InvariantCulture, "Updating information for filter '{0}'...", comparedFilter.FullName ), GaltaVan.Threading.ProgressType.Unknown, false );
					this.UpdateComparedFilterInfo( comparedFilter, tempSet, instanceOp );

					if( includeHeldBytes )
					{
						// Calculate held bytes
						this.opInfoToken.StartChildOp( FilterWithHeldBytesOpId, string.Format( CultureInfo.InvariantCulture, "Calculating held bytes for filter '{0}'...", comparedFilter.FullName ), GaltaVan.Threading.ProgressType.Unknown, false );
						heldBytesCalculator.W( tempSet, heldSet );
						Int32 instanceCount = heldSet.Count;

						// Update number of held bytes using the heldSet
						Int64 heldBytesCount = 0;
						// Each instance size is read again from data through a
						// TypeInstanceAccessor, and the sizes are summed as Int64.
						foreach( GaltaVan.Profiler.Memory.TypeInstanceId instanceId in heldSet )
						{
							GaltaVan.Profiler.Memory.TypeInstanceAccessor instanceAccessor = new GaltaVan.Profiler.Memory.TypeInstanceAccessor( data, instanceId.ToValue() );
							heldBytesCount += instanceAccessor.Size;
						}

						comparedFilter.JX( instanceCount, heldBytesCount );
					}
				}
			}
			else
			{
				GaltaVan.Threading.OpInfoToken filterOp = this.opInfoToken.StartChildOp( FilterOpId, "Updating information for filters...", GaltaVan.Threading.ProgressType.Unknown, false );
				this.FilterMemory( comparedFilters, filterOp );
			}
		}

		/// <summary>
		/// Scans all instances once for all filters. Each local FilterData holds fresh copies of
		/// the compared filters, which are merged into the shared ones through TX under mergeLock,
		/// so matching runs without locking. GC indexes are always requested because the partial
		/// allocation check needs them.
		/// </summary>
		private void FilterMemory( GaltaVan.Profiler.Memory.ComparedFilterInfo[] comparedFilters, GaltaVan.Threading.OpInfoToken filterOp )
		{
			GaltaVan.Profiler.ProfiledProcess process = this.process;
			Boolean fullInstanceTracking             = this.session.InstanceTracking == GaltaVan.Profiler.InstanceTracking.Full;
			Boolean trackHeapUtilization             = this.session.TrackHeapUtilization;
			Object  mergeLock                        = new Object();
			try
			{
				this.ForEachTypeInstanceFiltered<FilterData>( false, true, () => MarkFilterData( process, comparedFilters ), ( typeInstance, filterData ) =>
				{
					GaltaVan.Profiler.CallStack callStack = filterData.CallStack;
					callStack.E( typeInstance.CallStackId );
					GaltaVan.Metadata.Managed.ManagedType managedType = typeInstance.ManagedType;
					GaltaVan.Profiler.Memory.TypeInstanceId tid = new GaltaVan.Profiler.Memory.TypeInstanceId( typeInstance.InstanceId );
					for( Int32 i = 0; i < comparedFilters.Length; i++ )
					{
						GaltaVan.Profiler.Memory.ComparedFilterInfo filterInfo = filterData.Filters[ i ];
						GaltaVan.Profiler.Memory.ITypeInstancesFilter filter = filterInfo.Filter;
						// Instance inclusion adds the type, the state and size, array usage, and,
						// when utilization is tracked, the GC index of new instances.
						if( filter.IsInstanceIncluded( tid, managedType, callStack, typeInstance.GcIndex ) )
						{
							filterInfo.RJ( managedType );
							GaltaVan.Profiler.Memory.InstanceState state = typeInstance.State;
							filterInfo.SJ( state, typeInstance.Size, fullInstanceTracking );
							if( typeInstance.IsArray )
							{
								filterInfo.LJ( typeInstance.ArrayUsage );
							}
							if( trackHeapUtilization && ( state & GaltaVan.Profiler.Memory.InstanceState.New ) != 0 )
							{
								filterInfo.AJ( typeInstance.GcIndex );
							}
						}

						GaltaVan.Profiler.Memory.PartialTypeCallStackFlags allocationsIncluded = filter.AllocationsIncluded;
						// Runs for every instance, whether or not it was included above, when the
						// filter selects only some generations. A one-hot vector is built from
						// GcIndex: 0 sets S (gen0), 1 sets L, 2 sets P and 3 sets K (large). Any
						// other index leaves all four at zero. For example, GcIndex 2 sets P to 1.
						if( allocationsIncluded != GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.All && ( allocationsIncluded & AllocsCountMask ) != 0 )
						{
							GaltaVan.Profiler.Memory.MutableCompactComparedInfo tempInfo = filterData.TempInfo;
							tempInfo.S = tempInfo.L = tempInfo.P = tempInfo.K = 0;
							switch( typeInstance.GcIndex )
							{
							case 0:
								tempInfo.S = 1;
								break;

							case 1:
								tempInfo.L = 1;
								break;

							case 2:
								tempInfo.P = 1;
								break;

							case 3:
								tempInfo.K = 1;
								break;
							}

							// Each instance counts as one allocation, through FJ(1), when the
							// filter accepts part of it in a per-generation field.
							GaltaVan.Profiler.Memory.PartialTypeCallStackFlags allocations = filter.IsAllocationIncluded( managedType, callStack, tempInfo );
							if( allocations != GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.All && ( allocations & AllocsCountMask ) != 0 )
							{
								filterInfo.FJ( 1 );
							}
						}
					}

					return filterData;
				}, filterData =>
				{
					lock( mergeLock )
					{
						GaltaVan.Profiler.Memory.ComparedFilterInfo[] localFilters = filterData.Filters;
						for( Int32 i = 0; i < localFilters.Length; i++ )
						{
							comparedFilters[ i ].TX( localFilters[ i ] );
						}
					}
				}, filterOp );
			}
			catch
			{
				filterOp.CheckCancelled();
				throw;
			}
		}

		/// <summary>
		/// Gives each local scan its own ComparedFilterInfo per slot, with the same definition,
		/// filter and name but flags 0, so local totals start empty. The ITypeInstancesFilter
		/// instances themselves are shared by all local copies.
		/// </summary>
		private static FilterData MarkFilterData( GaltaVan.Profiler.ProfiledProcess process, GaltaVan.Profiler.Memory.ComparedFilterInfo[] comparedFilters )
		{
			GaltaVan.Profiler.Memory.ComparedFilterInfo[] list = new GaltaVan.Profiler.Memory.ComparedFilterInfo[ comparedFilters.Length ];
			for( Int32 i = 0; i < comparedFilters.Length; i++ )
			{
				GaltaVan.Profiler.Memory.ComparedFilterInfo comparedFilterInfo = comparedFilters[ i ];
				list[ i ] = new GaltaVan.Profiler.Memory.ComparedFilterInfo( comparedFilterInfo.ComparisonFilter, comparedFilterInfo.Filter, comparedFilterInfo.FullName, 0 );
			}

			return new FilterData( process, list );
		}

		/// <summary>
		/// Sequential, single-filter form of the filter scan. It adds the same totals as the
		/// parallel version and also collects included reachable instances into foundInstances,
		/// which is cleared first when given. A null foundInstances skips the collection.
		/// </summary>
		private void UpdateComparedFilterInfo( GaltaVan.Profiler.Memory.ComparedFilterInfo filterInfo, GaltaVan.Profiler.Memory.InstanceSet foundInstances, GaltaVan.Threading.OpInfoToken t )
		{
			GaltaVan.Profiler.Memory.ITypeInstancesFilter filter = filterInfo.Filter;
			GaltaVan.Profiler.ProfiledProcess                process = this.process;

			GaltaVan.Profiler.Memory.MutableCompactComparedInfo tempInfo = new GaltaVan.Profiler.Memory.MutableCompactComparedInfo();

			Boolean criteriaIncludeCallStack = false;
			GaltaVan.Profiler.Memory.PartialTypeCallStackFlags allocationsIncluded = filter.AllocationsIncluded;
			if( allocationsIncluded != GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.All && ( allocationsIncluded & AllocsCountMask ) != 0 )
			{
				criteriaIncludeCallStack = true;
			}

			Boolean fullInstanceTracking = this.session.InstanceTracking == GaltaVan.Profiler.InstanceTracking.Full;
			// Despite its name, this takes TrackHeapUtilization and only decides whether GC
			// indexes of new instances are added.
			Boolean includeHeldBytes     = this.session.TrackHeapUtilization;
			if( foundInstances != null )
			{
				foundInstances.Clear();
			}

			GaltaVan.Profiler.CallStack tempCallStack = new GaltaVan.Profiler.CallStack( process );
			// Each yielded item is read in full within the same step, before the iterator
			// overwrites it.
			foreach( TypeInstanceData tuple in this.ForEachTypeInstance( false, true, t ) )
			{
				tempCallStack.E( tuple.CallStackId );
				GaltaVan.Metadata.Managed.ManagedType managedType = tuple.ManagedType;

				GaltaVan.Profiler.Memory.TypeInstanceId tid = new GaltaVan.Profiler.Memory.TypeInstanceId( tuple.InstanceId );
				if( filter.IsInstanceIncluded( tid, managedType, tempCallStack, tuple.GcIndex ) )
				{
					filterInfo.RJ( managedType );

					GaltaVan.Profiler.Memory.InstanceState state = tuple.State;

					if( foundInstances != null && ( ( state & GaltaVan.Profiler.Memory.InstanceState.Reachable ) != 0 ) )
					{
						foundInstances.K( tuple.InstanceId );
					}

					filterInfo.SJ( state, tuple.Size, fullInstanceTracking );

					if( tuple.IsArray )
					{
						filterInfo.LJ( tuple.ArrayUsage );
					}

					if( includeHeldBytes && ( ( state & GaltaVan.Profiler.Memory.InstanceState.New ) != 0 ) )
					{
						filterInfo.AJ( tuple.GcIndex );
					}
				}

				if( criteriaIncludeCallStack )
				{
					tempInfo.S = tempInfo.L = tempInfo.P = tempInfo.K = 0;
					switch( tuple.GcIndex )
					{
					case 0:
						tempInfo.S = 1;
						break;

					case 1:
						tempInfo.L = 1;
						break;

					case 2:
						tempInfo.P = 1;
						break;

					case 3:
						tempInfo.K = 1;
						break;
					}

					GaltaVan.Profiler.Memory.PartialTypeCallStackFlags allocations = filter.IsAllocationIncluded( managedType, tempCallStack, tempInfo );
					if( allocations != GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.All && ( allocations & AllocsCountMask ) != 0 )
					{
						filterInfo.FJ( 1 );
					}
				}
			}
		}

		/// <summary>
		/// Builds the set of data columns a filter can fill. Instance flags need
		/// IsAnyInstanceIncluded, and delta and removed flags also need IsAnyTypeIncluded.
		/// Allocation flags depend on whether the filter takes all allocations or only some.
		/// Without a session, no generation or undisposed flags can be set.
		/// </summary>
		private GaltaVan.Profiler.Memory.ComparedDataFlag GetComparedDataFlags( GaltaVan.Profiler.Memory.ITypeInstancesFilter filter, Boolean includeDeltaDisposed, Boolean includeDeltaFinalized )
		{
			GaltaVan.Profiler.Memory.ComparedDataFlag flag = 0;

			if( filter.IsAnyInstanceIncluded )
			{
				flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.LiveInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.LiveBytes | GaltaVan.Profiler.Memory.ComparedDataFlag.MaxSize | GaltaVan.Profiler.Memory.ComparedDataFlag.MinSize | GaltaVan.Profiler.Memory.ComparedDataFlag.MemoryLeakInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.UnreachableInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.UnreachableBytes;

				if( filter.IsAnyTypeIncluded )
				{
					flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaLiveInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaLiveBytes | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaMemoryLeakInstances;
				}

				if( this.comparison.HasNewAndRemovedData )
				{
					flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.NewLiveInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.NewLiveBytes;

					if( filter.IsAnyTypeIncluded )
					{
						flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.RemovedLiveInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.RemovedLiveBytes;
					}
				}

				if( includeDeltaDisposed )
				{
					flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.DisposedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.DisposedBytes;

					if( filter.IsAnyTypeIncluded )
					{
						flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaDisposedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaDisposedBytes;
					}

					if( this.comparison.HasNewAndRemovedData )
					{
						flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.NewDisposedInstances;

						if( filter.IsAnyTypeIncluded )
						{
							flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.RemovedDisposedInstances;
						}
					}
				}
			}

			Boolean composable = this.session != null ? this.session.TrackHeapUtilization : false;
			Boolean trackCollections = this.session != null ? this.session.DisposeTrackerEnabled : false;

			GaltaVan.Profiler.Memory.PartialTypeCallStackFlags includesAllAllocations = filter.AllocationsIncluded;
			if( includesAllAllocations == GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.All )
			{
				if( this.comparison.HasAllocations )
				{
					flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedBytes;
					if( composable )
					{
						flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.Gen0Allocs | GaltaVan.Profiler.Memory.ComparedDataFlag.Gen1Allocs | GaltaVan.Profiler.Memory.ComparedDataFlag.Gen2Allocs | GaltaVan.Profiler.Memory.ComparedDataFlag.LargeAllocs;
					}

					if( trackCollections & includeDeltaDisposed)
					{
						flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.UndisposedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaUndisposedInstances;
					}

					if( includeDeltaFinalized )
					{
						flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.FinalizedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaFinalizedInstances;
					}

					if( this.comparison.IsPeakComparison )
					{
						flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.CollectedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.CollectedBytes;
					}
				}
			}
			else if( includesAllAllocations != 0 && this.comparison.HasAllocations )
			{
				flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedInstances;
				Boolean allocatedBytesIncluded = true;
				if( composable && ( includesAllAllocations & AllocsCountMask ) != 0)
				{
					flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.Gen0Allocs | GaltaVan.Profiler.Memory.ComparedDataFlag.Gen1Allocs | GaltaVan.Profiler.Memory.ComparedDataFlag.Gen2Allocs | GaltaVan.Profiler.Memory.ComparedDataFlag.LargeAllocs;
					allocatedBytesIncluded = false;
				}

				if( trackCollections & includeDeltaDisposed && ( includesAllAllocations & GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.UndisposedInstances ) != 0 )
				{
					flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.UndisposedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaUndisposedInstances;
					allocatedBytesIncluded = false;
				}

				if( includeDeltaFinalized && ( includesAllAllocations & GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.FinalizedInstances ) != 0 )
				{
					flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.FinalizedInstances | GaltaVan.Profiler.Memory.ComparedDataFlag.DeltaFinalizedInstances;
					allocatedBytesIncluded = false;
				}

				if( this.comparison.IsPeakComparison && ( includesAllAllocations & GaltaVan.Profiler.Memory.PartialTypeCallStackFlags.CollectedInstances ) != 0 )
				{
					flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.CollectedInstances;
				}

				if( allocatedBytesIncluded )
				{
					flag |= GaltaVan.Profiler.Memory.ComparedDataFlag.AllocatedBytes;
				}
			}

			return flag;
		}

		/// <summary>
		/// Adds the six held-byte values of each data.OY entry to the type totals, when
		/// compareTypes is true, and to every filter that includes the type. RX is called for every
		/// entry before the context filter.
		/// </summary>
		private void CalculateHeldBytes( GaltaVan.Profiler.Memory.ComparedFilterInfo[] filterInfos, Boolean compareTypes )
		{
			GaltaVan.Profiler.Memory.ITypeInstancesFilter[] filters = filterInfos != null ? Array.ConvertAll( filterInfos, f => f.Filter ) : null;

			foreach( ACT typeInstanceHeldBytes in this.data.OY )
			{
				UInt32 uTidOrCtxId = typeInstanceHeldBytes.L;
				this.comparison.RX( uTidOrCtxId );

				if( this.executionContextFilter.F( uTidOrCtxId ) )
				{
					// Type has passed
					GaltaVan.Metadata.Managed.RuntimeType runtimeType = this.process.GetRuntimeType( typeInstanceHeldBytes.S );
					// The managed type stored on the entry is preferred, with a lookup by F as
					// fallback. Entries still without a type are skipped. A missing runtime type
					// passes null to Include rather than being skipped.
					GaltaVan.Metadata.Managed.ManagedType managedType = typeInstanceHeldBytes.R;
					if( managedType == null )
					{
						managedType = this.process.GetManagedType( typeInstanceHeldBytes.F );
					}

					if( managedType != null )
					{
						if( this.executionContextFilter.Include( runtimeType != null ? runtimeType.Runtime : null ) )
						{
							if( compareTypes )
							{
								this.comparison.HX( typeInstanceHeldBytes.F, managedType ).PJ( typeInstanceHeldBytes.P, typeInstanceHeldBytes.K, typeInstanceHeldBytes.O, typeInstanceHeldBytes.V, typeInstanceHeldBytes.G, typeInstanceHeldBytes.H );
							}

							if( filters != null )
							{
								// Check all filters
								for( Int32 i = 0; i < filters.Length; ++i )
								{
									if( filters[ i ].IsTypeIncluded( managedType ) )
									{
										filterInfos[ i ].PJ( typeInstanceHeldBytes.P, typeInstanceHeldBytes.K, typeInstanceHeldBytes.O, typeInstanceHeldBytes.V, typeInstanceHeldBytes.G, typeInstanceHeldBytes.H );
									}
								}
							}
						}
					}
				}
			}
		}

		private void EnsureOperationNotCancelled()
		{
			this.opInfoToken.CheckCancelled();
		}

		/// <summary>
		/// Callback for the held-bytes calculator. It assumes the instance's runtime type resolves,
		/// since ManagedType is read from the result without a null check.
		/// </summary>
		private GaltaVan.Metadata.Managed.ManagedTypeId GetTypeId( GaltaVan.Profiler.Memory.TypeInstanceId instanceId )
		{
			GaltaVan.Profiler.Memory.TypeInstanceAccessor info = new GaltaVan.Profiler.Memory.TypeInstanceAccessor( this.data, instanceId.ToValue() );
			return this.process.GetRuntimeType( info.TypeId ).ManagedType.Id;
		}

		/// <summary>
		/// Mutable carrier for one instance. Both scans reuse one object and overwrite it per
		/// instance.
		/// </summary>
		private class TypeInstanceData
		{
			internal UInt32                                   InstanceId;
			internal GaltaVan.Profiler.Memory.InstanceState    State;
			internal GaltaVan.Metadata.Managed.ManagedType     ManagedType;
			internal GaltaVan.Profiler.CallStackId             CallStackId;
			internal Int64                                    Size;
			internal Boolean                                  IsArray;
			internal GaltaVan.Metadata.Managed.ArrayUsage?     ArrayUsage;
			internal Int32                                    GcIndex;
		}

		/// <summary>
		/// State for one local scan: the accumulated data, its own progress token, and one reused
		/// TypeInstanceData.
		/// </summary>
		private class LocalData<TData>
		{
			internal          TData                               Data;
			internal readonly GaltaVan.Threading.OpProgressToken   Progress;
			internal readonly TypeInstanceData                    Instance = new TypeInstanceData();
			internal LocalData( TData data, GaltaVan.Threading.OpProgressToken progress )
			{
				this.Data     = data;
				this.Progress = progress;
			}
		}

		/// <summary>
		/// Local accumulators for MarkNewAndRemovedCompsAsOld, merged into shared state only in the
		/// merge callback.
		/// </summary>
		private class ComparedTypesData
		{
			internal readonly Dictionary<GaltaVan.Metadata.Managed.ManagedTypeId, GaltaVan.Profiler.Memory.ComparedSingleTypeInfo>        Types = new Dictionary<GaltaVan.Metadata.Managed.ManagedTypeId, GaltaVan.Profiler.Memory.ComparedSingleTypeInfo>();
			internal readonly Dictionary<GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey, GaltaVan.Profiler.Memory.CompactComparedInfo> TypeCallStacks = new Dictionary<GaltaVan.Profiler.Memory.ComparisonHelpers.TypeCallStackKey, GaltaVan.Profiler.Memory.CompactComparedInfo>();
		}

		/// <summary>
		/// Local state for the combined filter scan, holding private filter copies plus a call
		/// stack and temporary info reused for every instance.
		/// </summary>
		private class FilterData
		{
			internal readonly GaltaVan.Profiler.Memory.ComparedFilterInfo[]       Filters;
			internal readonly GaltaVan.Profiler.CallStack                         CallStack;
			internal readonly GaltaVan.Profiler.Memory.MutableCompactComparedInfo TempInfo = new GaltaVan.Profiler.Memory.MutableCompactComparedInfo();
			internal FilterData( GaltaVan.Profiler.ProfiledProcess process, GaltaVan.Profiler.Memory.ComparedFilterInfo[] filters )
			{
				this.CallStack = new GaltaVan.Profiler.CallStack( process );
				this.Filters   = filters;
			}
		}

		/// <summary>
		/// Adapts the callbacks to data.JW. CreateLocalData starts a local result, VisitInstance
		/// filters and describes each instance before passing it to ProcessInstance, and Finish
		/// merges the result and applies its progress. Unlike ForEachTypeInstance, it never calls
		/// RX.
		/// </summary>
		private sealed class TypeInstanceVisitor<TData>
		{
			internal Func<TData>                                      CreateData;
			internal GaltaVan.Threading.OpInfoToken                    OpInfoToken;
			internal DNT                                              Data;
			internal GaltaVan.Profiler.ProfiledProcess                 Process;
			internal GaltaVan.Profiler.ManagedExecutionContextFilter   ExecutionContextFilter;
			internal Boolean                                          IncludeGcIndex;
			internal GaltaVan.Profiler.Memory.ProfilerComparison       Comparison;
			internal Func<TypeInstanceData, TData, TData>             ProcessInstance;
			internal Action<TData>                                    MergeData;

			internal LocalData<TData> CreateLocalData()
			{
				return new LocalData<TData>( this.CreateData(), this.OpInfoToken.CreateLocalProgress() );
			}

			internal LocalData<TData> VisitInstance( DNT.OQT instance, LocalData<TData> localData )
			{
				// Progress is counted on the local token, while cancellation is checked on the
				// shared token for each instance.
				localData.Progress.IncreaseProgress();
				this.OpInfoToken.CheckCancelled();

				GaltaVan.Profiler.Memory.TypeInstanceAccessor typeInstanceAccessor = new GaltaVan.Profiler.Memory.TypeInstanceAccessor( this.Data, instance.M, instance.T );

				GaltaVan.Profiler.Memory.InstanceState         typeInstanceState = typeInstanceAccessor.State;
				if( ( typeInstanceState & GaltaVan.Profiler.Memory.InstanceState.HiddenOrObscured ) != 0 )
				{
					return localData;
				}

				UInt32                       uTidOrCtxId  = typeInstanceAccessor.B;
				GaltaVan.Metadata.Managed.RuntimeTypeId             typeId       = typeInstanceAccessor.TypeId;
				GaltaVan.Metadata.Managed.RuntimeType               runtimeType  = this.Process.GetRuntimeType( typeId );
				GaltaVan.Profiler.Runtime.ManagedRuntime            runtime      = runtimeType.Runtime;

				// Check if execution context has been filtered out
				if( !this.ExecutionContextFilter.Z( runtime, uTidOrCtxId ) )
				{
					return localData;
				}

				// Type has passed
				TypeInstanceData newData = localData.Instance;
				newData.InstanceId                 = instance.M;
				newData.State                      = typeInstanceState;
				newData.ManagedType                = runtimeType.ManagedType;
				newData.CallStackId                = typeInstanceAccessor.W;
				newData.Size                       = typeInstanceAccessor.Size;
				newData.IsArray                    = runtimeType.IsArray;
				if( newData.IsArray )
				{
					newData.ArrayUsage = typeInstanceAccessor.GetArrayUsage();
				}
				if( this.IncludeGcIndex )
				{
					if( this.Comparison.HJ )
					{
						newData.GcIndex = GaltaVan.Profiler.Memory.TypeInstance.D( typeInstanceState );
					}
					else
					{
						newData.GcIndex = this.Comparison.YQ( runtime.B, typeInstanceState, typeInstanceAccessor.GcCount );
					}
				}
				// The value ProcessInstance returns replaces the local data, so a callback may
				// return a new object instead of changing the one it received.
				localData.Data = this.ProcessInstance( newData, localData.Data );
				return localData;
			}

			internal void Finish( LocalData<TData> localData )
			{
				// The merge runs before the local progress is applied to the shared operation.
				this.MergeData( localData.Data );
				localData.Progress.ApplyProgress();
			}
		}
	}
}
