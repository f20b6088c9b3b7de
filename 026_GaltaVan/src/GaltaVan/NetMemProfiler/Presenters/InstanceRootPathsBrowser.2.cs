/*
 * Shows the reference paths that lead to one instance from its root, one selected path at a time.
 * UpdateRootPaths stores the path array and calls RetrieveAndUpdateEntries, which reads the array
 * back synchronously through RetrieveEntries. UpdateEntry turns one path into view items in
 * reverse order, with the root referrer last, and hands them to the item view. The show-details
 * command handlers use the selected view item to navigate to an instance on the path or to a GC
 * handle instance.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Profiler.Memory;
using GaltaVan.UI;
using ProfilerUi;

namespace GaltaVan.NetMemProfiler.Presenters
{
	/// <summary>
	/// Used to present all root paths from management GCHandles or static fields to an instance.
	/// </summary>
	public partial class InstanceRootPathsBrowser : ProfilerBrowser<InstanceRootPath>
	{
		#region Constructor

		/// <summary>
		/// Registers the command handlers with the item view, so the view routes its show-details
		/// command and update queries to this browser.
		/// </summary>
		public InstanceRootPathsBrowser( IMainPresenter mainPresenter,
			IBrowserView<TypeInstanceId> browserView )
			: base( mainPresenter, browserView, null )
		{
			m_itemView = browserView.J;
			m_itemView.Qo( new ProcessUICommandEventHandler( itemView_ProcessUICommand ) );
			m_itemView.Qg( new UpdateUICommandEventHandler( itemView_UpdateUICommand ) );
		}

		private void itemView_ProcessUICommand( Object source,
			ProcessUICommandEventArgs e )
		{
			if( e.Command == ProfilerCommands.ShowDetailsCommand)
			{
				if( this.SnapshotNavigator != null )
				{
					// The command is marked handled whenever a navigator exists, even if nothing
					// is selected or the root type has nothing to open.
					e.Handled = true;

					RootPathViewItem< TypeInstanceId> viewItem =
						m_itemView.l;
					if( viewItem != null )
					{
						if( viewItem.ItemType == RootPathViewItemType.RootReferrer )
						{
							if( viewItem.RootReferer != null )
							{
								switch( viewItem.RootReferer.RootType )
								{
									// Only handle roots carry an instance to navigate to. Every
									// other root type falls through without action.
									case RootType.ExplicitRoot:
									case RootType.FinalizerRoot:
									case RootType.FrozenSegment:
									case RootType.StackRoot:
									case RootType.StaticVariableRoot:
										break;
									case RootType.HandleRoot:
										var handleReferrer = (GCHandleRootReferrer)viewItem.RootReferer;
										// An empty handle id means there is no handle instance to
										// show, so navigation is skipped.
										if(handleReferrer.GcHandleInstanceId != TypeInstanceId.Empty)
										{
											this.SnapshotNavigator.JI( handleReferrer.GcHandleInstanceId, true, true );
										}
										break;
								}
							}
						}
						else if( viewItem.ItemType == RootPathViewItemType.PathEntry )
						{
							RootPathEntry<TypeInstanceId> entry =
								m_itemView.l.Entry;
							if( entry != null)
							{
								TypeInstanceId instanceId = entry.Value;
								this.SnapshotNavigator.JI( instanceId, true, true );
							}
						}
					}
				}
			}
		}

		private void itemView_UpdateUICommand( Object source,
			UpdateUICommandEventArgs e )
		{
			if( e.Command == ProfilerCommands.ShowDetailsCommand )
			{
				e.Handled = true;
				// The command is enabled only for a selected path entry or a GC handle root
				// referrer. These are the two cases the process handler can navigate from.
				e.CommandUpdater.Enabled = m_itemView.l != null
					&& ( m_itemView.l.ItemType == RootPathViewItemType.PathEntry
					|| m_itemView.l.RootReferer is GCHandleRootReferrer);
				e.CommandUpdater.Text = ButtonImages.nl;
			}
		}
		#endregion // Constructor

		#region Private Fields
		private bool GcHandleIdentificationEnabled
		{
			get
			{
				return this.f.EnableGCHandleIdentification;
			}
		}
		#endregion // Private Fields

		#region Base class overrides

		protected internal override void PreferencesChanged()
		{
			base.PreferencesChanged();

			// Rebuilds the selected path's items, so name formatting picks up changed preferences
			// such as GC handle identification.
			this.UpdateEntry( this.SelectedEntry );
		}

		#endregion
		
		#region Public methods
		public void UpdateRootPaths( InstanceRootPath[] rootPaths,
			InstanceRootPathLevel[] rootPathLevels, TypeInstanceId toInstance)
		{
			m_currentRootPaths = rootPaths;
			this.RetrieveAndUpdateEntries();
		}

		public override void Reset()
		{
			base.Reset();
			m_currentRootPaths = null;
		}
		#endregion

		#region Protected Methods
		protected override bool UseAsyncRetrieve
		{
			get { return false; }
		}

		protected override IList<InstanceRootPath> RetrieveEntries()
		{
			return m_currentRootPaths;
		}

		protected override void UpdateEntry( InstanceRootPath entry )
		{
			if( m_itemView == null )
				return;

			RootPathViewItem<TypeInstanceId>[] endItems;
			if( entry != null )
			{
				// Skip the end item, and add the normal browse items separately
				var path = entry.Entries;
				// Reserves one slot per path entry plus a final slot for the root referrer.
				// Entries fill the slots backwards: with 3 entries, j starts at 2, so path[0] goes
				// to index 2, path[1] to 1 and path[2] to 0, and the root takes index 3.
				int totalViewItems = path.Count + 1;
				int j = totalViewItems - 2;
				endItems = new RootPathViewItem<TypeInstanceId>[totalViewItems];
				for( int i = 0; i < path.Count; i++ )
				{
					RootPathEntry<TypeInstanceId> pathEntry = (RootPathEntry<TypeInstanceId>)path[i];
					endItems[j] = new RootPathViewItem<TypeInstanceId>(pathEntry,
						NameFormatter.b( e, pathEntry, N ) );
					j--;
				}

				if( entry.RootReferrer != null )
				{
					endItems[totalViewItems - 1] = new RootPathViewItem<TypeInstanceId>( entry.RootReferrer,
						NameFormatter.N( e, entry.RootReferrer, N, GcHandleIdentificationEnabled ) );
				}
				else
				{
					// Without a root referrer, the last slot still gets an item with empty info,
					// so the array has no null holes.
					endItems[totalViewItems - 1] = new RootPathViewItem<TypeInstanceId>( null,
						new RootPathItemInfo() );
				}
			}
			else
			{
				// A null entry produces an empty array, which clears the view.
				endItems = new RootPathViewItem<TypeInstanceId>[0];
			}

			m_itemView.Yt( endItems );

		}
		#endregion
	}
}
