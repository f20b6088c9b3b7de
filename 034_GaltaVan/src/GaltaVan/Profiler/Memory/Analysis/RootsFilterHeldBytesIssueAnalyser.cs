/*
 * Computes held instance counts and bytes for the filters of a profiler comparison and stores them
 * back on it. Analyse runs FillAnalysis only when compared filter infos exist. For each filter
 * with live instances and no stored value, its instances go into a reused set,
 * CalculateHeldInstances fills a second set, and the sizes in that set are summed. ComputeHeldSize
 * holds a separate reachability-based calculation that uses the walker and root set FillAnalysis
 * creates lazily.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
	using GaltaVan.IO;
	using GaltaVan.Profiler.Memory;
	using GaltaVan.Threading;
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	/// <summary>
	/// Works out held instance counts and bytes for each active filter (handed on by the
	/// presenter that starts the analysis) that has live instances.
	/// </summary>
	class RootsFilterHeldBytesIssueAnalyser : IssueAnalyser
	{
		/// <summary>
		/// Created on the first FillAnalysis call and kept for later runs.
		/// </summary>
		private ReferenceWalker referenceWalker;

		/// <summary>
		/// Holds all strongly rooted instances; ComputeHeldSize stops its walk at these.
		/// </summary>
		private InstanceSet rootInstances;

		public RootsFilterHeldBytesIssueAnalyser()
			: base( "Filters held bytes", -10 )
		{
		}

		public override void Analyse()
		{
			// The filter infos are compared before they are handed on, so their live instance
			// counts are current; without filters there is nothing to do.
			if( this.Analyser.ComparedFilterInfos != null )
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
			// Both sets are reused across filters: filterInstances is cleared for each filter, and
			// heldInstances is handed to CalculateHeldInstances each time.
			InstanceSet filterInstances = comparison.CreateInstanceSet();
			InstanceSet heldInstances = comparison.CreateInstanceSet();

			int filterCount = this.Analyser.ComparedFilterInfos.Count;
			int filterIndex = 0;

			foreach( ComparedFilterInfo filterInfo in this.Analyser.ComparedFilterInfos )
			{
				this.CheckCancelled();

				if( filterInfo.LiveInstancesCount > 0 )
				{
					TypeInstancesFilterDefinition definition = filterInfo.Filter.Definition;
					// Filters that already have stored held bytes are skipped, so repeated runs
					// compute only new ones.
					if( !comparison.HasHeldBytes( definition ) )
					{
						OpInfoToken opInfo = this.CreateOpInfo( definition, filterIndex++, filterCount );

						filterInstances.Clear();
						foreach( TypeInstanceId instanceId in comparison.EnumInstances( filterInfo.Filter, true ) )
							filterInstances.Add( instanceId );
						comparison.CalculateHeldInstances( filterInstances, heldInstances, opInfo );

						int heldCount = heldInstances.Count;
						// Bytes are summed as a long to allow large totals; for example, held
						// sizes of 24 and 40 give ExtendedSize(2, 64).
						long heldBytes = 0;
						foreach( TypeInstanceId instanceId in heldInstances )
						{
							TypeInstanceAccessor instance = this.GetTypeInstanceAccessor( instanceId );
							heldBytes += instance.Size;
						}

						comparison.SetHeldBytes( definition, new ExtendedSize( heldCount, heldBytes ) );
					}
				}
			}
		}

		private OpInfoToken CreateOpInfo( TypeInstancesFilterDefinition definition, int filterIndex, int filterCount )
		{
			return this.CreateOp( string.Format( CultureInfo.CurrentCulture, "Held bytes for filter '{0}'", definition.Name ), false );
		}

		private ExtendedSize ComputeHeldSize( ITypeInstancesFilter filter )
		{
			IEnumerable<TypeInstanceId> filterInstances = this.Comparison.EnumInstances( filter, true );
			InstanceSnapshot snapshot = this.Comparison.PrimaryInstances;

			InstanceSet reachedInstances = this.Comparison.CreateInstanceSet();
			// Walks out from the filter instances and collects every reached instance that is not
			// a strong root. Roots are not followed, so anything reachable only through them is
			// left out.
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
					// An instance counts as externally referenced when some reachable referrer
					// lies outside both the filter instances and the reached set.
					foreach( TypeInstanceId referrerId in snapshot.GetReferrers( instanceId ) )
					{
						TypeInstanceAccessor referrer = this.GetTypeInstanceAccessor( referrerId );
						if( referrer.IsReachable && !filterInstanceSet.Contains( referrerId ) && !reachedInstances.Contains( referrerId ) )
						{
							isReferencedExternally = true;
							break;
						}
					}

					if( isReferencedExternally )
					{
						// Marks this instance and the reached instances below it as externally
						// held. The walk follows only instances that are in the reached set and
						// newly added, so each one is visited once.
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

			// The held total is the reached instances plus the filter instances that are not
			// externally held. For example, with filter F, F->A->B and a reachable outside R->B, B
			// is external, so F and A are counted.
			int heldCount = 0;
			long heldBytes = 0;
			foreach( TypeInstanceId instanceId in reachedInstances )
			{
				if( !externallyHeldInstances.Contains( instanceId ) )
				{
					TypeInstanceAccessor instance = this.GetTypeInstanceAccessor( instanceId );
					heldCount++;
					heldBytes += instance.Size;
				}
			}

			foreach( TypeInstanceId instanceId in filterInstances )
			{
				if( !externallyHeldInstances.Contains( instanceId ) )
				{
					TypeInstanceAccessor instance = this.GetTypeInstanceAccessor( instanceId );
					heldCount++;
					heldBytes += instance.Size;
				}
			}

			return new ExtendedSize( heldCount, heldBytes );
		}
	}
}
