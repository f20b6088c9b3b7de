namespace GaltaVan.Profiler.Memory.Analysis
{
	using GaltaVan.IO;
	using GaltaVan.Profiler.Memory;
	using GaltaVan.Threading;
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	/// <summary>
	/// Works out held instance counts and bytes for each filter that has live instances. Results
	/// are cached per filter hash so later runs can skip recalculating them.
	/// </summary>
	class RootsFilterHeldBytesIssueAnalyser : IssueAnalyser
	{
		private Dictionary<Hash128, ExtendedSize> heldSizesCache;

		private ReferenceWalker referenceWalker;

		private InstanceSet rootInstances;

		public RootsFilterHeldBytesIssueAnalyser()
			: base( "Filters held bytes", -10 )
		{
		}

		public override void Analyse()
		{
			// Filter infos are refreshed first because the loop below reads their live instance
			// counts.
			this.FilterInfoCollector.Update( true );
			this.FillAnalysis();
		}

		private void FillAnalysis()
		{
			if( this.referenceWalker == null )
			{
				this.referenceWalker = new ReferenceWalker( this.Comparison, null, this.OpToken );
			}

			if( this.rootInstances == null )
			{
				this.rootInstances = this.Comparison.CreateInstanceSet( (IEnumerable<TypeInstanceId>)this.Comparison.GetRootInstances( RootClassification.AllStrong, false ) );
			}

			ProfilerComparison comparison = this.Comparison;
			BitStream bitStream = comparison.BitStream;
			HeldInstancesCalculator calculator = new HeldInstancesCalculator( this.Comparison, this.ExceptionHandler );
			InstanceSet filterInstances = comparison.CreateInstanceSet();
			InstanceSet heldInstances = comparison.CreateInstanceSet();

			int filterCount = this.FilterInfoCollector.FilterInfos.Count;
			int filterIndex = 0;
			bool isCacheModified = false;

			foreach( ComparedFilterInfo filterInfo in this.FilterInfoCollector.FilterInfos )
			{
				this.CheckCancelled();

				// Filters with no live instances are skipped and never get held bytes set.
				if( filterInfo.LiveInstancesCount > 0 )
				{
					TypeInstancesFilterDefinition definition = filterInfo.Filter.Definition;
					// A definition that already has held bytes is left as it is, so no work is
					// repeated within one comparison.
					if( !comparison.HasHeldBytes( definition ) )
					{
						this.EnsureHeldSizesCache();
						// filterIndex only increases for filters that are actually processed.
						OpInfoToken opInfo = this.CreateOpInfo( definition, filterIndex++, filterCount );

						Hash128 filterHash;
						bool hasFilterHash = comparison.TryGetFilterHash( filterInfo.Filter, out filterHash );
						ExtendedSize heldSize;
						// A filter with no hash can be neither looked up nor stored, so it is
						// always recalculated.
						if( hasFilterHash && this.heldSizesCache.TryGetValue( filterHash, out heldSize ) )
						{
							comparison.SetHeldBytes( definition, heldSize );
						}
						else
						{
							// The two instance sets are reused across filters, so filterInstances
							// is cleared before each fill.
							filterInstances.Clear();
							comparison.FillFilterInstances( filterInfo.Filter, true, filterInstances, opInfo.AddChildOp() );
							calculator.CalculateHeldInstances( filterInstances, heldInstances );

							int heldCount = heldInstances.Count;
							long heldBytes = 0;
							foreach( TypeInstanceId instanceId in heldInstances )
							{
								TypeInstanceAccessor instance = new TypeInstanceAccessor( bitStream, instanceId.ToValue() );
								heldBytes += instance.Size;
							}

							heldSize = new ExtendedSize( heldCount, heldBytes );
							comparison.SetHeldBytes( definition, heldSize );
							// Only results with a hash are cached, and the cache is saved once
							// after the loop rather than once per filter.
							if( hasFilterHash )
							{
								this.heldSizesCache[filterHash] = heldSize;
								isCacheModified = true;
							}
						}
					}
				}
			}

			if( isCacheModified )
			{
				this.SaveHeldSizesCache();
			}
		}

		/// <summary>
		/// Loads the cache lazily. A failed load that is not fatal falls back to an empty
		/// dictionary, so the cache is never null after this call.
		/// </summary>
		private void EnsureHeldSizesCache()
		{
			if( this.heldSizesCache == null )
			{
				try
				{
					this.heldSizesCache = this.Comparison.BitStreamsCache.GetHeldFilterInfo( this.Comparison.ExecutionContextFilter, this.Session.CacheOptions.OldAccessibility );
				}
				catch( Exception ex )
				{
					if( GaltaVan.Diagnostics.ExceptionManager.IsFatalException( ex ) )
						throw;
				}
			}

			if( this.heldSizesCache == null )
			{
				this.heldSizesCache = new Dictionary<Hash128, ExtendedSize>();
			}
		}

		/// <summary>
		/// Save failures that are not fatal are swallowed, and the held sizes already set on the
		/// comparison stay in place.
		/// </summary>
		private void SaveHeldSizesCache()
		{
			try
			{
				this.Comparison.BitStreamsCache.SetHeldFilterInfo( this.heldSizesCache, this.Comparison.ExecutionContextFilter, this.Session.CacheOptions.OldAccessibility );
			}
			catch( Exception ex )
			{
				if( GaltaVan.Diagnostics.ExceptionManager.IsFatalException( ex ) )
					throw;
			}
		}

		private OpInfoToken CreateOpInfo( TypeInstancesFilterDefinition definition, int filterIndex, int filterCount )
		{
			string text = string.Format( CultureInfo.CurrentCulture, "Held bytes for filter '{0}'", definition.Name );
			return this.BeginOperation( text, false );
		}

		/// <summary>
		/// Collects instances reachable from the filter without passing through strong roots. It
		/// then removes those that are also referenced by reachable objects outside the filter,
		/// together with everything they reach. What remains, plus the filter instances not
		/// excluded, is what the filter holds.
		/// </summary>
		private ExtendedSize ComputeHeldSize( ITypeInstancesFilter filter )
		{
			IEnumerable<TypeInstanceId> filterInstances = this.Comparison.EnumInstances( filter, true );
			BitStream bitStream = this.Comparison.BitStream;
			ReferencesFilter referencesFilter = this.Comparison.ReferencesFilter;

			InstanceSet reachedInstances = this.Comparison.CreateInstanceSet();
			// Root instances stop the walk, so memory held by roots is not charged to the filter.
			this.referenceWalker.WalkReferences( filterInstances, false, instanceId =>
			{
				if( !this.rootInstances.Contains( instanceId ) )
				{
					reachedInstances.Add( instanceId );
					return ReferenceWalkerAction.Follow;
				}
				return ReferenceWalkerAction.NoFollow;
			} );

			InstanceSet externallyHeldInstances = this.Comparison.CreateInstanceSet();
			InstanceSet filterInstanceSet = this.Comparison.CreateInstanceSet( filterInstances );

			foreach( TypeInstanceId instanceId in reachedInstances )
			{
				if( !externallyHeldInstances.Contains( instanceId ) )
				{
					bool isReferencedExternally = false;
					foreach( TypeInstanceId referrerId in bitStream.GetReferrers( instanceId, referencesFilter ) )
					{
						TypeInstanceAccessor referrer = new TypeInstanceAccessor( bitStream, referrerId.ToValue() );
						if( referrer.IsReachable && !filterInstanceSet.Contains( referrerId ) && !reachedInstances.Contains( referrerId ) )
						{
							isReferencedExternally = true;
							break;
						}
					}

					if( isReferencedExternally )
					{
						// Everything reached from an externally referenced instance is excluded
						// too, but only inside reachedInstances. Add returning false stops repeat
						// visits.
						this.referenceWalker.WalkReferences( new TypeInstanceId[] { instanceId }, true, heldId =>
						{
							if( reachedInstances.Contains( heldId ) && externallyHeldInstances.Add( heldId ) )
							{
								return ReferenceWalkerAction.Follow;
							}
							return ReferenceWalkerAction.NoFollow;
						} );
					}
				}
			}

			int heldCount = 0;
			long heldBytes = 0;
			foreach( TypeInstanceId instanceId in reachedInstances )
			{
				if( !externallyHeldInstances.Contains( instanceId ) )
				{
					TypeInstanceAccessor instance = new TypeInstanceAccessor( bitStream, instanceId.ToValue() );
					heldCount++;
					heldBytes += instance.Size;
				}
			}

			// Filter instances are counted separately. If one was also reached from another filter
			// instance, it is counted twice.
			foreach( TypeInstanceId instanceId in filterInstances )
			{
				if( !externallyHeldInstances.Contains( instanceId ) )
				{
					TypeInstanceAccessor instance = new TypeInstanceAccessor( bitStream, instanceId.ToValue() );
					heldCount++;
					heldBytes += instance.Size;
				}
			}

			return new ExtendedSize( heldCount, heldBytes );
		}
	}
}
