/*
 * Presents the details of one type instance, with its references, the objects that reference it,
 * its allocation call stacks, its size and an instance graph. Refresh events from the sub-views
 * send control to the matching retrieval methods. While the graph presenter is busy, work is
 * recorded as pending. The graph's Idle event runs ProcessPendingUpdates, which performs a
 * deferred graph refresh and the retrievals recorded for the instance that is still selected.
 * Asynchronous call-stack and size operations are held in fields so CancelRetrieveCallStackEntries
 * and Dispose can stop them. Dispose then reports the timing loggers.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;

using X;
#endregion // Using Directives

namespace App.Views
{
    public partial class TypeInstanceDetailsPresenter : ComparisonPresenter, ITypeInstanceDetailsPresenter, IBrowserPresenter, IDisposable
    {
        /// <summary>
        /// Event raised when the displayed instance has changed.
        /// </summary>
        public event EventHandler InstanceChanged;

        public event ContentChangedEventHandler ContentChanged;

        #region Event Handlers
        private void ReferencesView_Refresh( object sender, EventArgs e )
        {
            RetrieveReferences();
        }

        private void CallStacksView_Refresh( object sender, EventArgs e )
        {
            RetrieveCallStackEntries();
        }

        /// <summary>
        /// The using block disposes the active stopwatch even if the retrieval throws, so the
        /// timing always ends.
        /// </summary>
        private void InstanceView_Refresh( object sender, EventArgs e )
        {
            using( StopwatchEx.ActiveStopwatch s = m_operationPerfLogger.Start() )
            {
                RetrieveCallStackEntries();
            }
        }

        /// <summary>
        /// Only structural graph changes trigger a refresh; other change flags are ignored.
        /// </summary>
        private void Graph_Changed( object sender, GraphChangedEventArgs e )
        {
            if( ( e.Changes & GraphChangeFlags.Structure ) != 0 )
                RefreshGraph();
        }

        private void GraphView_Refresh( object sender, EventArgs e )
        {
            RefreshGraph();
        }

        /// <summary>
        /// Clears the waiting flag and detaches itself, so each subscription handles one idle
        /// notification, and then runs the deferred work.
        /// </summary>
        private void Graph_Idle( object sender, EventArgs e )
        {
            IsWaitingForGraph = false;
            ((GraphPresenter<TypeInstanceId>)m_graphPresenter).Idle -= new EventHandler( Graph_Idle );
            ProcessPendingUpdates();
        }
        #endregion Event Handlers

        /// <summary>
        /// Deferred retrievals run only when the instance recorded with them is still the selected
        /// one, so requests for an earlier selection are dropped. If both the recorded and the
        /// selected instance are null, the retrieval still runs.
        /// </summary>
        private void ProcessPendingUpdates( )
        {
            if( m_graphRefreshPending )
            {
                m_graphRefreshPending = false;
                RefreshGraph();
            }
            if( m_pendingCallStacksInstance == m_selectedInstance )
            {
                m_pendingCallStacksInstance = null;
                RetrieveCallStackEntries();
            }
            if( m_pendingReferencesInstance == m_selectedInstance )
            {
                m_pendingReferencesInstance = null;
                RetrieveReferences();
            }
        }

        /// <summary>
        /// Records the instance, view mode, call-stack index, the nested view states of both
        /// reference presenters and a clone of the graph settings, so later edits do not change the
        /// saved state.
        /// </summary>
        public override ParentPresenter CreateViewState( )
        {
            var viewState = new InstanceViewState();

            viewState.Instance = Instance;
            viewState.ViewMode = ViewMode;
            viewState.SelectedCallStackIndex = m_callStacksBrowser.SelectedIndex;
            viewState.ReferencedByState = m_referencedByPresenter.CreateViewState();
            viewState.ReferencesState = m_referencesPresenter.CreateViewState();
            viewState.GraphSettings = m_mainView.Settings.GraphSettings.Clone();

            return viewState;
        }

        private void OnContentChanged( ContentChangedEventArgs e )
        {
            if( ContentChanged != null )
                ContentChanged( this, e );
        }

        #region Retrieve callstacks and sizes

        /// <summary>
        /// The size is looked up by the selected instance id through the dictionary indexer, which
        /// throws if the result has no entry for that id. The graph presenter is updated, if it
        /// exists, before the size display.
        /// </summary>
        private void RetrieveSnapshotSize_Callback( object sender, OperationCompletedEventArgs<IDictionary<TypeInstanceId, ExtendedSize>> e )
        {
            if( e.HasResult )
            {
                m_retrieveSnapshotSizeOp = null;
                m_instanceSize = e.Result[m_selectedInstance.InstanceId];

                if( m_graphPresenter != null )
                    m_graphPresenter.UpdateInstanceSize( m_selectedInstance.InstanceId, ComparisonSnapshot );

                UpdateSize();
            }
        }

        /// <summary>
        /// A running operation is cancelled. When no operation exists, an existing retriever is
        /// disposed directly instead. Either way the retriever field is cleared, and the size
        /// operation is cancelled on its own.
        /// </summary>
        private void CancelRetrieveCallStackEntries( )
        {
            if( m_retrieveCallStacksOp != null )
            {
                m_retrieveCallStacksOp.Cancel();
                m_retrieveCallStacksOp = null;
            }
            else if( m_callStacksRetriever != null )
            {
                m_callStacksRetriever.Dispose();
            }
            m_callStacksRetriever = null;

            if( m_retrieveSnapshotSizeOp != null )
            {
                m_retrieveSnapshotSizeOp.Cancel();
                m_retrieveSnapshotSizeOp = null;
            }
        }

        #endregion // Retrieve callstacks and sizes

        private void OnInstanceChanged( EventArgs e )
        {
            if( InstanceChanged != null )
                InstanceChanged( this, e );
        }

        public TypeInstance Instance
        {
            get { return m_selectedInstance; }
            set
            {
                SetSelectedInstance( value, null );
            }
        }

        /// <summary>
        /// Returns TypeInstanceId.Empty when no instance is selected.
        /// </summary>
        public TypeInstanceId InstanceId
        {
            get
            {
                if( m_selectedInstance == null )
                    return TypeInstanceId.Empty;

                return m_selectedInstance.InstanceId;
            }
        }

        public InstanceViewOptions ViewMode
        {
            get { return m_viewMode; }
        }

        public ManagedType InstanceType
        {
            get { return m_instanceType; }
        }

        /// <summary>
        /// Release the unmanaged and managed resources used by this class.
        /// </summary>
        public override void Dispose( )
        {
            base.Dispose();

            m_total.Dispose();
            m_valueSizeTotal.Dispose();

            if( m_graphPresenter != null )
                m_graphPresenter.Dispose();

            m_referencesPresenter.Dispose();
            m_referencedByPresenter.Dispose();

            CancelRetrieveCallStackEntries();
            m_asyncPerfLogger.Report( s_perfLogger );
            m_operationPerfLogger.Report( s_perfLogger );
        }

        private static readonly ILogger s_perfLogger = LoggerManager.GetLogger( "$Performance.TypeInstanceDetailsPresenter" );

        private sealed partial class InstanceViewState : ParentPresenter
        {
            /// <summary>
            /// A saved state is empty when it holds no instance.
            /// </summary>
            public override bool IsEmpty
            {
                get
                {
                    return Instance == null;
                }
            }

            internal InstanceViewState( )
            {
            }
        }
    }
}
