/*
 * Lists the objects that refer to a selected managed instance or resource instance, for display in
 * an expandable view. SetTypeInstance or SetResourceInstance stores the target in x and the flag
 * in agh, then UpdateEntries builds the top-level items and passes them to J.VI. For a type
 * instance, BuildReferrerEntries either derives direct referrers from the root paths, leaving out
 * paths through instances already on the expanded chain, or lists direct referrers plus identified
 * root referrers, capped at 2000. For a resource, the items are its wrapper instances. The
 * show-details handlers navigate through C.JI to the selected referrer or GC handle instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.UI;

namespace ProfilerUi
{
	internal sealed partial class ReferersPresenter : BrowserBase, j.IReferrerPresenter, j.IBrowserPresenter, IDisposable
	{
		#region Static logger

		static private GaltaVan.Diagnostics.Logging.ILogger logger =
			LoggerManager.GetLogger( "GaltaVan.NetMemProfiler.Presenters.ReferersPresenter" );

		#endregion // Static logger

		#region Public events
		public event EventHandler ItemsChanged;
		public event EventHandler StateChanged;

		#endregion // Public events

		#region Public methods

		/// <summary>
		/// Gets the current state of the view.
		/// </summary>
		/// <returns>Returns the state instance.</returns>
		public override j.ViewState GetItemView()
		{
			return J.AJ();
		}

		/// <summary>
		/// Restores all view values from the supplied state object.
		/// </summary>
		/// <param name="state">A state instance previously allocated by this instance.</param>
		public override void SetItemView( j.ViewState state )
		{
			J.tW( state as RootPathItemView );
		}

		public ReferrerItem[] GetSelectedEntries()
		{
			return J.AI();
		}

		public ReferrerItem SelectedEntry
		{
			get
			{
				return J.P;
			}
		}

		public override void Dispose()
		{
			base.Dispose();

			J.Qz( new UpdateUICommandEventHandler( view_UpdateUICommand ) );
			J.Qx( new ProcessUICommandEventHandler( view_ProcessUICommand ) );
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Gets the root path entries for the specified instance.
		/// </summary>
		/// <returns>The root path entries to be displayed.
		/// If no referrers are available, then an empty list is returned.</returns>
		internal System.Collections.Generic.IList<ReferrerItem> BuildReferrerEntries( ReferrerItem parentItem )
		{
			List<ReferrerItem> entries = new List<ReferrerItem>();

			// An item without an instance yields an empty list.
			GaltaVan.Profiler.Memory.TypeInstance instance = parentItem.l;
			if( instance != null )
			{
				if( R.OnlyIncludeRootReferers )
				{
					try
					{
						InstanceRootPath[] rootPaths = base.N.GetRootPaths(
							instance.InstanceId, false, true );

						Dictionary<TypeInstanceId, bool> addedReferrers = new Dictionary<TypeInstanceId, bool>();

						var pathInstanceIds = GetPathInstanceIds( parentItem );

						// Each path's last entry is taken as a direct referrer of the instance.
						foreach( InstanceRootPath rootPath in rootPaths )
						{
							int entryCount = rootPath.Entries.Count;
							if( entryCount > 0 )
							{
								RootPathEntry<TypeInstanceId> lastEntry =
									rootPath.Entries[entryCount - 1];

								// Paths that end at the same referrer produce only one item, keyed
								// by the referrer's id.
								if( !addedReferrers.ContainsKey( lastEntry.Value ) )
								{
									bool include = true;

									if( pathInstanceIds != null )
									{
										// A path is dropped if any of its entries is an instance
										// already on the chain from this item up to the top, this
										// item included. This keeps expanded items from looping
										// back.
										foreach( var pathEntry in rootPath.Entries )
										{
											if( pathInstanceIds.ContainsKey( pathEntry.Value ) )
											{
												include = false;
												break;
											}
										}
									}

									if( include )
									{
										entries.Add( new ReferrerItem( this, parentItem, base.N.GetTypeInstance(
											lastEntry.Value ), lastEntry.ReferenceFields, lastEntry.ReferenceFieldsTruncated ) );
										addedReferrers.Add( lastEntry.Value, true );

									}
								}
							}
							else if( rootPath.RootReferrer != null )
							{
								RootPathItemInfo rootInfo = NameFormatter.N( this.e, rootPath.RootReferrer, base.N, this.f.EnableGCHandleIdentification );
								
								entries.Add( new ReferrerItem( this,
									rootPath.RootReferrer, rootInfo ) );
							}
							else
							{
								entries.Add( new ReferrerItem( this, null,
									new RootPathItemInfo()));
							}
						}
					}
					catch( Exception failure )
					{
						// Fatal exceptions propagate. Other failures are logged, and whatever
						// entries were collected before the failure are returned.
						if( ExceptionManager.IsFatalException( failure ) )
							throw;

						logger.Error( "Failed to GetRootPaths", failure );
					}
				}
				else
				{
					Dictionary<TypeInstanceId, bool> addedReferrers = new Dictionary<TypeInstanceId, bool>();

					bool truncated;
					// Fetches at most 2000 referrer ids. truncated reports whether more exist.
					TypeInstanceId[] referrerIds = instance.GetReferrers( 2000, D.Mq(), out truncated );

					foreach( TypeInstanceId referrerId in referrerIds )
					{
						if( !addedReferrers.ContainsKey( referrerId ) )
						{
							TypeInstance referrer = base.N.GetTypeInstance(
								referrerId );
							StructuredField[] fields =
								referrer.GetReferenceFieldsTo( instance.InstanceId );
							entries.Add( new ReferrerItem( this, parentItem, referrer, new ReadOnlyCollection<StructuredField>( fields ), false ) );
							addedReferrers.Add( referrerId, true );
						}
					}
					var rootReferrers = instance.GetIdentifiedRootReferrers();
					int rootCount = rootReferrers.Length;
					// Example, truncated: 2000 referrers and 1500 roots give rootCount 1000. The
					// total of 3000 is then trimmed below. Not truncated: 500 referrers and 3000
					// roots give min(3000, max(1000, 1500)) = 1500, for 2000 in total. With 1800
					// referrers and 500 roots, all 500 roots are kept.
					if( entries.Count + rootReferrers.Length > 2000 )
					{
						if( truncated )
						{
							rootCount = Math.Min( rootCount, 1000 );
						}
						else
						{
							// Always show at least 1000 root referrers, then keep showing root referrers
							// until the total length reaches 2000
							rootCount = Math.Min( rootCount, Math.Max( 1000, 2000 - entries.Count ) );
						}

						truncated = true;
					}

					for( int i = 0; i < rootCount; i++ )
					{
						RootReferrer rootReferrer = rootReferrers[i];
						RootPathItemInfo rootInfo = NameFormatter.N( this.e, rootReferrer, base.N,
							this.f.EnableGCHandleIdentification );
						entries.Add( new ReferrerItem( this, rootReferrer, rootInfo ) );
					}

					// Trimming removes from the front, so direct referrers are dropped and root
					// referrers are kept. For 2000 plus 1000, the first 1000 referrers go.
					if( entries.Count > 2000 )
					{
						// Make sure to never show more than 2000 entries
						entries.RemoveRange( 0, entries.Count - 2000 );
					}

					// The extra item is appended after the cap, so a truncated list can hold 2001
					// items.
					if( truncated )
						entries.Add( new ReferrerItem( this ) );
				}
			}

			return entries;
		}

		internal bool HasReferrers( ReferrerItem item )
		{
			// An item with V set is never reported as having referrers.
			if( item.V )
				return false;

			GaltaVan.Profiler.Memory.TypeInstance instance = item.l;

			// An instance has children to expand if it has reachable referrers or identified root
			// referrers.
			return ( instance != null
				&& ( instance.HasReachableReferrers
					|| instance.IdentifiedRootReferrersCount > 0 ) );
		}

		static Dictionary<TypeInstanceId, bool> GetPathInstanceIds( ReferrerItem item )
		{
			Dictionary<TypeInstanceId, bool> instanceIds = new Dictionary<TypeInstanceId, bool>();

			// Walks the W links up to the top item. Each item on the chain needs an instance with
			// a distinct id, because Add throws on a duplicate key.
			for( ReferrerItem current = item; current != null; current = current.W )
			{
				instanceIds.Add( current.l.InstanceId, true );
			}

			return instanceIds;
		}

		private void view_ProcessUICommand( object sender, ProcessUICommandEventArgs e )
		{
			if( e.Command == ProfilerCommands.ShowDetailsCommand )
			{
				ReferrerItem item = J.P;
				if( item != null )
				{
					// Navigation prefers the item's instance. If there is none, it falls back to
					// the GC handle instance, but only when identification is enabled and the id
					// is not empty.
					if( item.l != null )
					C.JI( item.l.InstanceId, true, true );
					else if( item.d is GCHandleRootReferrer && this.f.EnableGCHandleIdentification )
					{
						TypeInstanceId handleInstanceId = ((GCHandleRootReferrer)item.d).GcHandleInstanceId;
						if( handleInstanceId != TypeInstanceId.Empty )
						{
							C.JI( handleInstanceId, true, true );
						}
					}

				}
				// The command is marked handled even when nothing is selected.
				e.Handled = true;
			}
		}

		private void view_UpdateUICommand( object sender, UpdateUICommandEventArgs e )
		{
			if( e.Command == ProfilerCommands.ShowDetailsCommand  )
			{
				// Enablement here mirrors the cases view_ProcessUICommand can navigate from. The
				// command is not explicitly disabled otherwise.
				if( J.P != null && ( !J.P.V || ( J.P.d is GCHandleRootReferrer && this.f.EnableGCHandleIdentification ) ) )
					e.CommandUpdater.enable();
				e.Handled = true;
			}
		}

		#endregion

		#region Event Handlers

		private void settings_PropertyChanged( object sender,
			System.ComponentModel.PropertyChangedEventArgs e )
		{
			// Rebuilds only when the current target is still usable. Passing true tells the view
			// the instance has not changed.
			if( ( x is TypeInstance && ( (TypeInstance)x ).IsValid)
				|| x is ResourceInstanceBase)
			{
				UpdateEntries( true );
			}
		}

		#endregion

		#region Public Properties

		public GaltaVan.NetMemProfiler.Presenters.ReferersPresenterSettings PresenterSettings
		{
			get
			{
				return R;
			}
		}

		#endregion


		private void view_ItemsChanged( object sender, EventArgs e )
		{
			if( ItemsChanged != null ) ItemsChanged( this, e );
		}

		private void view_StateChanged( object sender, EventArgs e )
		{
			if( StateChanged != null ) StateChanged( this, e );
		}

		public void SetTypeInstance(GaltaVan.Profiler.Memory.TypeInstance instance, bool flag)
		{
			// Nothing is rebuilt when both the target and the flag are unchanged.
			if (x != instance || agh != flag)
			{
				// Compared before x is overwritten, so it is true when only the flag changed.
				bool sameInstance = instance == x;
				x = (Object)instance;
				agh = flag;

				UpdateEntries(sameInstance);
			}
		}

		public void SetResourceInstance(GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase instance, bool flag)
		{
			if (x != instance || agh != flag)
			{
				bool sameInstance = instance == x;
				x = (Object)instance;
				agh = flag;
				UpdateEntries(sameInstance);
			}
		}

		private void UpdateEntries(bool sameInstance)
		{
			if (x is TypeInstance)
			{
				TypeInstance instance = (TypeInstance)x;
				// The top item has no parent and no reference fields, so BuildReferrerEntries
				// expands it as the starting instance.
				ReferrerItem rootItem = new ReferrerItem(this, null, instance, (System.Collections.ObjectModel.ReadOnlyCollection<StructuredField>)null, false);
				System.Collections.Generic.IList<ReferrerItem> entries = BuildReferrerEntries(rootItem);
				J.VI(entries, sameInstance);
			}
			else if (x is ResourceInstanceBase)
			{
				ResourceInstanceBase resourceInstance = (ResourceInstanceBase)x;

				var wrapperInstances = resourceInstance.WrapperInstances;
				List<ReferrerItem> entries = new List<ReferrerItem>();
				foreach (var wrapperInstance in wrapperInstances)
				{
					// Each wrapper becomes a top-level item, together with the fields it uses to
					// hold the resource.
					var wrapper = base.N.GetTypeInstance(wrapperInstance.TypeInstanceId);
					StructuredField[] fields = wrapper.GetResourceWrapperFields(resourceInstance.InstanceId);
					entries.Add(new ReferrerItem(this, null, wrapper,
						new ReadOnlyCollection<StructuredField>(fields), false));
				}
				J.VI(entries, sameInstance);
			}
			else
			{
				// With no usable target, the view receives a null list.
				J.VI(null, sameInstance);
			}
		}
	}
}
