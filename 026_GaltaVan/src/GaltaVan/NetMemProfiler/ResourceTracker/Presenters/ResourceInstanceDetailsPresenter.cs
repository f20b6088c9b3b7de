/*
 * Backs the details pane for one tracked unmanaged resource instance, or for a resource chosen
 * with no instance. The selection lives in three fields: the resource, the instance and a
 * navigation list of instance ids; it changes through SetSelectedInstance, the SelectedResource
 * setter, ApplyPresenterState, ComparisonVersionChanged and ProcessChanged. Whenever the instance
 * changes, UpdateSelectedInstance rebuilds every part of the pane: header text, root paths, call
 * stack, creation call with its decoded arguments, referrers and related instances. After that
 * rebuild, SelectedResourceChanged and SelectedInstanceChanged are raised. RelatedInstanceEntry is
 * the read-only row type for the related instances grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GaltaVan.NetMemProfiler.Presenters;
using System.Linq;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Analysis;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Metadata.Native;
namespace GaltaVan.NetMemProfiler.ResourceTracker.Presenters
{
    /// <summary>
    /// Keeps the selection and passes it to three child presenters, each bound to one part of the
    /// view model. Each public path that changes the selection ends in UpdateSelectedInstance, so
    /// the pane is rebuilt from the stored fields rather than patched.
    /// </summary>
    public class ResourceInstanceDetailsPresenter : DetailsPresenterBase, IResourceInstanceDetailsPresenter
    {
        /// <summary>
        /// The resource of the selected instance, or a resource chosen on its own. When an instance
        /// is set through SetSelectedInstance, this is replaced by that instance's Resource.
        /// </summary>
        UnmanagedResource m_selectedResource;
        /// <summary>
        /// Null when nothing is selected. SetSelectedInstance and ComparisonVersionChanged look the
        /// instance up again by id, so what is stored is the object held by the current Comparison.
        /// </summary>
        ResourceInstanceBase m_selectedInstance;

        /// <summary>
        /// Starts as Empty rather than null. Each assignment in this class stores either Empty or a
        /// non-empty collection, and SetSelectedInstance relies on that when it reads Count without
        /// a null check.
        /// </summary>
        ResourceInstanceIdCollection m_navigationInstances = ResourceInstanceIdCollection.Empty;
        ReferrersPresenter referrersPresenter;
        ResourceInstanceRootGraphListPresenter rootPathBrowser;
        CallStackPresenter callStackPresenter;

        internal ResourceInstanceDetailsPresenter( ProfilerMainPresenter owner ) :
            base( owner, ResourceInstanceDetailsViewModel.Create() )
        {
            // The pane's view model uses the same MainProgress object as the owner's view model.
            ViewModel.MainProgress = owner.ViewModel.MainProgress;
            referrersPresenter = new ReferrersPresenter( owner, ViewModel.Referrers );
            rootPathBrowser = new ResourceInstanceRootGraphListPresenter( owner, ViewModel.RootGraphList );
            callStackPresenter = new CallStackPresenter( this.Comparison, owner, ViewModel.CallStackFrames, this.Application?.DecompilerService);
            // Binds the show-details command before the property handler is attached, so the
            // command exists as soon as the view model is usable.
            InitCommandBindings();
            // The "Only include identified roots" box rebuilds the referrers of the shown instance.
            ViewModel.PropertyChanged += ( s, e ) =>
            {
                // Passes the current SelectedInstance, which may be null; the referrers presenter
                // then receives no instance.
                if( e.PropertyName == nameof( ResourceInstanceDetailsViewModel.OnlyIncludeIdentifiedRoots ) )
                    referrersPresenter.SetSelectedInstance( SelectedInstance, ViewModel.OnlyIncludeIdentifiedRoots );
            };
        }

        public event EventHandler SelectedResourceChanged;

        public event EventHandler SelectedInstanceChanged;

        public event EventHandler BeforeStateKeyChange;



        /// <summary>
        /// A resource alone, with no instance, is enough for the pane to count as valid.
        /// </summary>
        public override Boolean HasValidState
        {
            get
            {
                return SelectedInstance != null || SelectedResource != null;
            }
        }

        /// <summary>
        /// Example: an instance whose ToString gives "X" and whose resource is named "Y" yields
        /// "Resource instance details - X (Y)". A resource alone yields "Resource instance details
        /// - (Y)".
        /// </summary>
        public String DetailsTitle
        {
            get
            {
                ResourceInstanceBase instance = SelectedInstance;

                if( instance != null )
                {
                    string resourceName = instance.Resource.ResourceName;
                    return String.Format( ProfilerCultureInfo.CurrentCulture,
                                          "Resource instance details - {0} ({1})",
                                          instance.ToString(), resourceName );
                }
                else if( SelectedResource != null )
                {
                    string resourceName = SelectedResource.ResourceName;
                    return String.Format( ProfilerCultureInfo.CurrentCulture,
                                          "Resource instance details - ({0})",
                                          resourceName );
                }
                else
                    return "Resource instance details";
            }
        }

        public string GetPresenterStateText()
        {
            return DetailsTitle;
        }

        /// <summary>
        /// Stores the instance as an id, not an object, so ApplyPresenterState can look it up again
        /// in whatever comparison is current then. No selection is saved as
        /// ResourceInstanceId.Empty. The selected root path index is saved as well.
        /// </summary>
        public override DetailsPresenterState GetPresenterState()
        {
            return new ResourceInstanceDetailsPresenterState()
            {
                m_selectedResource = this.SelectedResource,
                m_selectedInstance = SelectedInstance != null ? SelectedInstance.InstanceId : ResourceInstanceId.Empty,
                m_navigationInstances = NavigationInstances,
                m_selectedRootPath = this.rootPathBrowser.SelectedIndex,
                m_referrersState = referrersPresenter.GetPresenterState()
            };
        }

        /// <summary>
        /// Throws InvalidOperationException when given another presenter's state. If the saved id
        /// still resolves, it is selected with its saved navigation list, and the resource follows
        /// from the instance. Otherwise only the saved resource is restored. Referrers state is
        /// applied last, after SetSelectedInstance has already handed the referrers presenter its
        /// instance.
        /// </summary>
        public override void ApplyPresenterState( DetailsPresenterState viewState )
        {
            ResourceInstanceDetailsPresenterState state = viewState as ResourceInstanceDetailsPresenterState;

            if( state == null )
                throw new InvalidOperationException( "Invalid viewstate" );

            ResourceInstanceBase selectedInstance = Comparison.GetResourceInstance( state.m_selectedInstance );

            if( selectedInstance != null )
            {
                this.SetSelectedInstance( selectedInstance, state.m_navigationInstances );
            }
            else
            {
                // Passing null for the navigation list empties it as well. The SelectedResource
                // setter then throws ArgumentException if the saved resource is no longer returned
                // by the process for its guid.
                this.SetSelectedInstance( null, null );
                this.SelectedResource = state.m_selectedResource;
            }

            referrersPresenter.ApplyPresenterState( state.m_referrersState );
        }

        /// <summary>
        /// Snapshot created by GetPresenterState and read back by ApplyPresenterState.
        /// </summary>
        class ResourceInstanceDetailsPresenterState : DetailsPresenterState
        {
            internal UnmanagedResource m_selectedResource;
            internal ResourceInstanceId m_selectedInstance;
            internal ResourceInstanceIdCollection m_navigationInstances;
            internal int m_selectedRootPath;
            internal DetailsPresenterState m_referrersState;

            internal ResourceInstanceDetailsPresenterState()
            {

            }

            /// <summary>
            /// Looks only at the instance id, so a state that holds just a selected resource still
            /// reports itself as empty.
            /// </summary>
            public override bool IsEmpty
            {
                get
                {
                    return this.m_selectedInstance == ResourceInstanceId.Empty;
                }
            }
        }

        /// <summary>
        /// Opens the related instance chosen in the grid through the main presenter. Does nothing
        /// when no row is selected.
        /// </summary>
        void ShowDetails()
        {
            RelatedInstanceEntry relatedInstance = ViewModel.SelectedRelatedInstance;
            if( relatedInstance != null )
            {
                this.MainPresenter.ShowResourceInstanceDetails( relatedInstance.InstanceNo, true, true );
            }
        }

        /// <summary>
        /// Lets the command disable itself while no related instance row is selected.
        /// </summary>
        bool CanShowDetails()
        {
            return ViewModel.SelectedRelatedInstance != null;
        }

        void InitCommandBindings()
        {
            ViewModel.ShowDetailsCommand = 
                new DevExpress.Mvvm.DelegateCommand( ShowDetails, CanShowDetails );
        }

        /// <summary>
        /// Rebuilds every detail part from SelectedInstance. The header text comes first because it
        /// also handles null. For an instance, the order is: root paths, call stack, creation call,
        /// referrers, root path origin, then related instances. With no instance, every child is
        /// reset and the root path origins are cleared.
        /// </summary>
        void UpdateSelectedInstance()
        {
            UpdateInfoText();

            ResourceInstanceBase instance = SelectedInstance;

            if( instance != null )
            {
                RetreiveAndUpdateRootPaths();

                // GetCallStack can return null; the check below guards only the frame lookup.
                CallStack stack = instance.GetCallStack( Process );

                NativeFunction creationFunction = null;

                if( callStackPresenter != null )
                {
                    callStackPresenter.CallStack = ConstructedCallStack.Create( stack );
                }

                if( stack != null )
                {
                    ICallStackFrame[] frames = stack.GetCallStackFrames();
                    if( frames.Length > 0 )
                    {
                        // The first frame is taken as the creation function. A frame whose
                        // function is not a NativeFunction leaves this null, which produces the
                        // "no creation function information" text.
                        creationFunction = frames[0].Function as NativeFunction;
                    }
                }

                UpdateCreationFunction( creationFunction, instance );


                referrersPresenter.SetSelectedInstance( instance, ViewModel.OnlyIncludeIdentifiedRoots );

                // Sets the origin instance for the root path browser in addition to the wrapper
                // items set earlier by RetreiveAndUpdateRootPaths.
                rootPathBrowser.OriginResourceInstance = instance.InstanceId;

                UpdateNestedInstances( instance );
                

            }
            else
            {
                ClearInstanceDetails();   
                RetreiveAndUpdateRootPaths();
            }
        }

        /// <summary>
        /// Puts each child presenter and the creation text back to their no-selection state, using
        /// the current identified-roots setting for the referrers.
        /// </summary>
        void ClearInstanceDetails()
        {
            callStackPresenter.CallStack = null;
            referrersPresenter.SetSelectedInstance( (ResourceInstanceBase) null, ViewModel.OnlyIncludeIdentifiedRoots );
            rootPathBrowser.OriginResourceInstance = ResourceInstanceId.Empty;
            UpdateNestedInstances( null );
            ViewModel.CreationInfo = "Select an instance to view creation info.";
        }

        /// <summary>
        /// Builds the related-instances rows: first one row for each nested id that still resolves
        /// in the comparison, then one row for the outer instance if it is set and resolves. Ids
        /// that do not resolve are skipped silently. A null instance produces an empty list, which
        /// clears the grid.
        /// </summary>
        void UpdateNestedInstances( ResourceInstanceBase instance )
        {
            List<RelatedInstanceEntry> instanceItems = new List<RelatedInstanceEntry>();
            if( instance != null )
            {
                ResourceInstanceId[] nestedInstaceIds = instance.GetNestedInstances();

                if( nestedInstaceIds != null )
                    for( int i = 0; i < nestedInstaceIds.Length; i++ )
                    {
                        var innerInstance = Comparison.GetResourceInstance( nestedInstaceIds[i] );
                        if( innerInstance != null )
                        {
                            UnmanagedResource nestedResource = innerInstance.Resource;
                            // Marked as associated memory only when the AssociateMemory setting is
                            // on and the nested instance is a MemoryResourceInstance; the outer
                            // row is never marked.
                            bool isAssociatedMemory = this.PresenterSettings.AssociateMemory &&
                                innerInstance is MemoryResourceInstance;
                            instanceItems.Add( new RelatedInstanceEntry(
                                isNested: true,
                                system: nestedResource.SystemName,
                                resource: nestedResource.ResourceName,
                                instanceNo: innerInstance.InstanceId,
                                isAssociatedMemory: isAssociatedMemory ) );
                        }
                    }

                if( instance.OuterInstanceId != ResourceInstanceId.Empty )
                {
                    var innerInstance = Comparison.GetResourceInstance( instance.OuterInstanceId );
                    if( innerInstance != null )
                    {
                        UnmanagedResource nestedResource = innerInstance.Resource;
                        instanceItems.Add( new RelatedInstanceEntry(
                            isNested: false,
                            system: nestedResource.SystemName,
                            resource: nestedResource.ResourceName,
                            instanceNo: innerInstance.InstanceId,
                            isAssociatedMemory: false ) );
                    }
                }
            }

            ViewModel.RelatedInstances = instanceItems;
            // The grid service may not be set yet, for example before a view is attached, so the
            // call is skipped when it is null.
            ViewModel.RelatedInstancesGridService?.ExpandAllGroups();
        }

        /// <summary>
        /// Sets the root path origins to the typed instance ids of the instance's managed wrappers;
        /// null clears them.
        /// </summary>
        void RetreiveAndUpdateRootPaths()
        {
            ResourceInstanceBase instance = SelectedInstance;

            if( instance != null)
            {
                IEnumerable< TypeInstanceId> typedWrapperIds = instance.WrapperInstances.Select(
                    w => w.TypeInstanceId );
                rootPathBrowser.SetOriginItems( typedWrapperIds );
            }
            else
            {
                rootPathBrowser.SetOriginItems( null );
            }
        }

        /// <summary>
        /// Produces the creation text "Name:" followed by one tab-indented "name: value" line for
        /// each parameter marked StoreWithResource. The argument bytes are read in order, and only
        /// marked parameters read from them. Example: params a (Int32, stored), b (not stored), c
        /// (Bool, stored) read 4 bytes, then 1 byte, giving "Name:\n\ta: 5\n\tc: True".
        /// </summary>
        void UpdateCreationFunction( NativeFunction function, ResourceInstanceBase instance )
        {
            StringBuilder builder = new StringBuilder();
            if( function != null )
            {

                builder.Append( function.Name );
                builder.Append( ":" );

                NativeParameterInfo[] parameters = function.GetParameters();
                byte[] paramValues = instance.GetArgumentData();

                // When the function has no parameters or the instance has no argument bytes, a
                // placeholder line is shown instead of values.
                if( parameters.Length > 0 && paramValues.Length > 0 )
                {
                    // The UTF-16 encoding means ReadChar and ReadChars take two bytes per
                    // character, including for AnsiChar and AnsiString values.
                    BinaryReader reader = new BinaryReader( new System.IO.MemoryStream(
                        paramValues ), Encoding.Unicode );

                    foreach( NativeParameterInfo param in parameters )
                    {
                        if( param.StoreWithResource )
                        {
                            builder.Append( Environment.NewLine );
                            builder.Append( "\t" );
                            builder.Append( param.Name );
                            builder.Append( ": " );
                            builder.Append( GetArgumentValue( param.ParameterType.BaseType, reader ) );
                        }
                    }
                }
                else
                {
                    builder.Append( Environment.NewLine );
                    builder.Append( "\t(no argument information available)" );

                }

            }
            else
            {
                builder.Append( "(no creation function information available)" );
            }

            ViewModel.CreationInfo = builder.ToString();
        }

        /// <summary>
        /// Reads one value of the given type from the current position of the reader and advances
        /// it by that value's size. Successive calls therefore walk the argument bytes in order.
        /// Numbers are formatted with the profiler's current culture.
        /// </summary>
        static string GetArgumentValue( NativeBaseType argType, BinaryReader argReader )
        {
            switch( argType )
            {
                case NativeBaseType.Bool:
                    return argReader.ReadBoolean().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.VARIANT_BOOL:
                    // Read as a 16-bit value; any non-zero value shows as True.
                    return ( argReader.ReadInt16() != 0 ).ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.Byte:
                    return argReader.ReadByte().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.Sbyte:
                    return argReader.ReadSByte().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.Int16:
                    return argReader.ReadInt16().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.UInt16:
                    return argReader.ReadUInt16().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.Int32:
                    return argReader.ReadInt32().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.UInt32:
                    return argReader.ReadUInt32().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.Int64:
                    return argReader.ReadInt64().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.UInt64:
                    return argReader.ReadUInt64().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.Float:
                    return argReader.ReadSingle().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.Double:
                    return argReader.ReadDouble().ToString( ProfilerCultureInfo.CurrentCulture );
                // Reads 4 bytes and shows the value in decimal.
                case NativeBaseType.Pointer:
                    return argReader.ReadInt32().ToString( ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.UIntPtr:
                    // Also reads 4 bytes, shown in lowercase hex with a 0x prefix; 255 becomes
                    // "0xff".
                    return "0x" + argReader.ReadInt32().ToString( "x", ProfilerCultureInfo.CurrentCulture );
                case NativeBaseType.AnsiChar:
                case NativeBaseType.UnicodeChar:
                    // Shown in single quotes, for example 'A'.
                    return "'" + argReader.ReadChar().ToString() + "'";
                case NativeBaseType.Bstr:
                case NativeBaseType.AnsiString:
                    // Bstr and AnsiString values are stored as a signed 16-bit character count followed
                    // by the characters, read with the reader's UTF-16 encoding. A negative count
                    // marks a null string and is shown as NULL, so no characters follow it.
                    short length = argReader.ReadInt16();
                    // A count of 0 gives two quote marks, an empty string shown apart from NULL.
                    if( length < 0 )
                        return "NULL";
                    else
                        return "\"" + new string( argReader.ReadChars( length ) ) + "\"";

                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Builds the header: an image when the instance is new, a creation-context image, then the
        /// identifier text. It reads the field directly, so it shows whatever the caller has just
        /// stored.
        /// </summary>
        void UpdateInfoText()
        {
            ResourceInstanceBase instance = m_selectedInstance;

            if( instance != null )
            {
                FormattedTextBuilder textBuilder = new FormattedTextBuilder();

                if( instance.IsNew )
                    textBuilder.AppendResourcesImage( "NewInstanceSmall", "New instance" );

                UnmanagedResource resource = instance.Resource;

                // A missing call stack shows no creation context image.
                switch( instance.GetCallStack( Process )?.CallContext )
                {
                    case CallContext.UnmanagedInterop:
                        textBuilder.AppendResourcesImage( "UnmanagedInteropSmall", "Creation context: Unmanaged interop" );
                        break;
                    case CallContext.InternalCall:
                        textBuilder.AppendResourcesImage( "ManagedClassSmall", "Creation context: Managed runtime" );
                        break;
                    case CallContext.OtherUnmanaged:
                        textBuilder.AppendResourcesImage( "OtherUnmanagedSmall", "Creation context: Other unmanaged" );
                        break;
                }

                // Context values other than the three listed add no image. Memory resources always
                // show their size. Other resources show it only when it is positive and
                // AssociateMemory is on; it is then labelled "associated" and formatted with digit
                // grouping, so 4096 may read "4,096". Otherwise only the hex identifier is shown.
                if( resource.IsMemoryResource )
                {
                    textBuilder.AppendPlain( String.Format( ProfilerCultureInfo.CurrentCulture,
                                                            "Identifier: 0x{0:x}; Size: {1}", instance.UnmanagedInstanceId, instance.Size ) );
                    ViewModel.IssuesAndInfo.HeaderText = textBuilder.ToFormattedText();
                }
                else if( instance.Size > 0 && this.PresenterSettings.AssociateMemory )
                {
                    textBuilder.AppendPlain( String.Format( ProfilerCultureInfo.CurrentCulture,
                                                            "Identifier: 0x{0:x}; Size (associated): {1:N0}", instance.UnmanagedInstanceId, instance.Size ) );
                    ViewModel.IssuesAndInfo.HeaderText = textBuilder.ToFormattedText();
                }
                else
                {
                    textBuilder.AppendPlain( String.Format( ProfilerCultureInfo.CurrentCulture,
                                                            "Identifier: 0x{0:x}", instance.UnmanagedInstanceId ) );
                    ViewModel.IssuesAndInfo.HeaderText = textBuilder.ToFormattedText();
                }
            }
            else
            {
                // Placeholder header shown while no instance is selected.
                ViewModel.IssuesAndInfo.HeaderText = FormattedText.FromPlain( "Identifier: ?; Size: ?" );
            }
        }

        void OnSelectedInstanceChanged( EventArgs e )
        {
            if( this.SelectedInstanceChanged != null )
                this.SelectedInstanceChanged( this, e );
        }

        void OnSelectedResourceChanged( EventArgs e )
        {
            if( this.SelectedResourceChanged != null )
                this.SelectedResourceChanged( this, e );
        }

        /// <summary>
        /// Looks up the selection again in the current Comparison. The navigation list is filtered
        /// first, using the old instance id to place the capped window. A surviving instance is
        /// swapped for the new object and still counts as changed so the pane is rebuilt. A
        /// vanished instance is cleared, and its resource is dropped too if the process no longer
        /// returns the same object for its guid. The resource event is raised before the instance
        /// refresh and the instance event.
        /// </summary>
        protected internal override void ComparisonVersionChanged()
        {
            var selectedResourceChanged = false;
            var selectedInstanceChanged = false;
            var selectedInstanceValidated =
                this.ValidateNavigationInstances( m_selectedInstance != null ? m_selectedInstance.InstanceId :
                ResourceInstanceId.Empty );

            if( m_selectedInstance != null )
            {
                selectedInstanceChanged = true;

                ResourceInstanceBase instance = Comparison.GetResourceInstance( m_selectedInstance.InstanceId );
                if( instance != null )
                {
                    m_selectedInstance = instance;
                }
                else
                {
                    m_selectedInstance = null;
                    if( m_selectedResource != null &&
                        ( Process == null || Process.GetResource( m_selectedResource.ResourceGuid ) != m_selectedResource ) )
                    {
                        selectedResourceChanged = true;
                        m_selectedResource = null;
                    }
                }
            }
            else if( m_selectedResource != null )
            {
                // With only a resource selected, it is kept only while the process still returns
                // the identical object for its guid; a missing process drops it.
                if( Process == null || Process.GetResource( m_selectedResource.ResourceGuid ) != m_selectedResource )
                {
                    selectedResourceChanged = true;
                    m_selectedResource = null;
                }
            }

            if( selectedResourceChanged )
            {
                RaiseEvent( SelectedResourceChanged, EventArgs.Empty );
            }

            // A changed navigation list alone is enough to rebuild the pane, even when no instance
            // is selected.
            if( selectedInstanceChanged | selectedInstanceValidated )
            {
                UpdateSelectedInstance();
                RaiseEvent( SelectedInstanceChanged, EventArgs.Empty );
            }
        }

        /// <summary>
        /// The largest number of ids kept in the navigation list; ValidateNavigationInstances trims
        /// the list to this many.
        /// </summary>
        public int MaxNavigationInstances
        {
            get
            {
                return 1000;
            }
        }

        /// <summary>
        /// Removes ids no longer found in Comparison. If more than the cap remain, it keeps a
        /// window of the cap's size around instanceId. Returns true, and replaces the field, only
        /// when something was removed or trimmed. Example: 1500 survivors with the selection at
        /// index 1200 gives startIndex = max(min(500, 700), 0) = 500, so items 500..1499 remain.
        /// With the selection at index 100, the start is 0 and the tail past 999 is cut.
        /// </summary>
        bool ValidateNavigationInstances( ResourceInstanceId instanceId )
        {
            bool invalidChanged = false;

            // A null field is treated as an empty list.
            int navigationCount = this.m_navigationInstances != null ? this.m_navigationInstances.Count : 0;

            List<ResourceInstanceId> newInstances = new List<ResourceInstanceId>( navigationCount );

            for( int i = 0; i < navigationCount; i++ )
            {
                if( Comparison.GetResourceInstance( m_navigationInstances[i] ) != null )
                    newInstances.Add( m_navigationInstances[i] );
                else
                    invalidChanged = true;
            }

            int maxNavigationInstances = this.MaxNavigationInstances;
            if( newInstances.Count > maxNavigationInstances )
            {
                int startIndex = 0;
                // With no selection, or a selection not in the list, the window starts at 0.
                if( instanceId != ResourceInstanceId.Empty )
                {
                    int instanceIndex = newInstances.IndexOf( instanceId );
                    if( instanceIndex >= 0 )
                        startIndex = Math.Max( Math.Min( newInstances.Count - maxNavigationInstances,
                                                         instanceIndex - maxNavigationInstances / 2 ), 0 );
                }

                if( startIndex > 0 )
                    newInstances.RemoveRange( 0, startIndex );

                if( newInstances.Count > maxNavigationInstances )
                    newInstances.RemoveRange( maxNavigationInstances,
                                              newInstances.Count - maxNavigationInstances );
                // Trimming always counts as a change, even if no id was dropped as missing.
                invalidChanged = true;
            }

            if( invalidChanged )
            {
                // A list with nothing left is stored as the shared Empty collection rather than an
                // empty new one.
                if( newInstances.Count == 0 )
                    this.m_navigationInstances = ResourceInstanceIdCollection.Empty;
                else
                    this.m_navigationInstances = new ResourceInstanceIdCollection( newInstances );
            }

            return invalidChanged;
        }

        /// <summary>
        /// Same filtering against Comparison as the overload above, but with no cap and no window.
        /// </summary>
        bool ValidateNavigationInstances()
        {
            bool invalidChanged = false;

            List<ResourceInstanceId> newInstances = new List<ResourceInstanceId>(
                m_navigationInstances.Count );

            for( int i = 0; i < m_navigationInstances.Count; i++ )
            {
                if( Comparison.GetResourceInstance( m_navigationInstances[i] ) != null )
                    newInstances.Add( m_navigationInstances[i] );
                else
                    invalidChanged = true;
            }

            if( invalidChanged )
            {
                if( newInstances.Count == 0 )
                    this.m_navigationInstances = ResourceInstanceIdCollection.Empty;
                else
                    this.m_navigationInstances = new ResourceInstanceIdCollection( newInstances );
            }

            return invalidChanged;
        }

        /// <summary>
        /// Drops both selections without any lookup, since they belong to the previous process.
        /// Each event is raised only if that selection was set before.
        /// </summary>
        protected internal override void ProcessChanged()
        {
            var hadResource = m_selectedResource != null;
            var hadInstance = m_selectedInstance != null;
            m_selectedResource = null;
            m_selectedInstance = null;

            if( hadResource )
            {
                RaiseEvent( SelectedResourceChanged, EventArgs.Empty );
            }

            if( hadInstance )
            {
                RaiseEvent( SelectedInstanceChanged, EventArgs.Empty );
            }
        }

        /// <summary>
        /// The constructor gave the base the result of ResourceInstanceDetailsViewModel.Create(),
        /// which this cast expects.
        /// </summary>
        internal ResourceInstanceDetailsViewModel ViewModel
        {
            get
            {
                return (ResourceInstanceDetailsViewModel)base.ViewModel;
            }
        }

        /// <summary>
        /// Empty when no instance is selected.
        /// </summary>
        public ResourceInstanceId SelectedInstanceId
        {
            get
            {
                if( SelectedInstance == null )
                    return ResourceInstanceId.Empty;
                else
                    return SelectedInstance.InstanceId;
            }
        }

        /// <summary>
        /// Assigning here passes a null navigation list, which SetSelectedInstance treats like an
        /// empty one.
        /// </summary>
        public ResourceInstanceBase SelectedInstance
        {
            get
            {
                return m_selectedInstance;
            }
            set
            {
                SetSelectedInstance( value, null );
            }
        }

        /// <summary>
        /// BeforeStateKeyChange is raised first whenever a different instance object is passed,
        /// before any check that can throw. The lists are compared by reference, then by count,
        /// then item by item: [a,b] against [a,c] counts as changed, while null against Empty
        /// counts as unchanged. If neither the instance nor the list changed, nothing else happens.
        /// </summary>
        public void SetSelectedInstance( ResourceInstanceBase instance,
                                         ResourceInstanceIdCollection navigationInstances )
        {
            if( instance != m_selectedInstance )
                this.BeforeStateKeyChange?.Invoke( this, EventArgs.Empty );

            bool invalidChanged = false;

            int newCount = navigationInstances != null ? navigationInstances.Count : 0;

            if( navigationInstances != m_navigationInstances )
            {
                if( newCount == m_navigationInstances.Count )
                {
                    for( int i = 0; i < m_navigationInstances.Count; i++ )
                    {
                        if( navigationInstances[i] != m_navigationInstances[i] )
                            invalidChanged = true;
                    }
                }
                else
                {
                    invalidChanged = true;
                }
            }

            if( instance != m_selectedInstance || invalidChanged )
            {
                bool changed = false;

                if( instance != null )
                {
                    // Looked up again by id, so an instance from an earlier comparison is swapped
                    // for the current object. An id that is not found throws ArgumentException.
                    instance = Comparison.GetResourceInstance( instance.InstanceId );

                    if( instance == null )
                        throw new ArgumentException( "The specified resource instance does not exists in the current model.",
                            "value" );

                    // The resource follows the instance. Selecting null keeps the resource that
                    // was selected before.
                    if( instance.Resource != m_selectedResource )
                    {
                        m_selectedResource = instance.Resource;
                        changed = true;
                    }
                }

                m_selectedInstance = instance;

                if( invalidChanged )
                {
                    if( navigationInstances != null && navigationInstances.Count > 0 )
                        m_navigationInstances = navigationInstances;
                    else
                        m_navigationInstances = ResourceInstanceIdCollection.Empty;

                    // The new list is stored and then filtered and capped around the new
                    // selection.
                    ValidateNavigationInstances( m_selectedInstance != null ? m_selectedInstance.InstanceId :
                        ResourceInstanceId.Empty );
                }

                UpdateSelectedInstance();

                // The resource event, when needed, is raised before the instance event, and both
                // come after the pane has been rebuilt.
                if( changed )
                    this.OnSelectedResourceChanged( EventArgs.Empty );
                this.OnSelectedInstanceChanged( EventArgs.Empty );
            }
        }

        /// <summary>
        /// The setter accepts only the exact object the process returns for the resource's guid,
        /// and throws ArgumentException otherwise. Setting a different resource always clears the
        /// instance. The pane is rebuilt and the instance event raised only if an instance was
        /// selected before.
        /// </summary>
        public UnmanagedResource SelectedResource
        {
            get
            {
                return m_selectedResource;
            }
            set
            {
                if( value != m_selectedResource )
                {
                    if( value != null )
                    {
                        if( Process.GetResource( value.ResourceGuid ) != value )
                            throw new ArgumentException( "The specified resource does not exist in the current process." );
                    }

                    var selectedInstanceChanged = m_selectedInstance != null;

                    m_selectedResource = value;
                    m_selectedInstance = null;
                    OnSelectedResourceChanged( EventArgs.Empty );

                    if( selectedInstanceChanged )
                    {
                        UpdateSelectedInstance();
                        OnSelectedInstanceChanged( EventArgs.Empty );
                    }
                }
            }
        }

        /// <summary>
        /// The current list after filtering and capping; never null.
        /// </summary>
        public ResourceInstanceIdCollection NavigationInstances
        {
            get
            {
                return this.m_navigationInstances;
            }
        }
    }

    /// <summary>
    /// One read-only row of the related-instances grid, for either a nested instance or the outer
    /// instance.
    /// </summary>
    public class RelatedInstanceEntry
    {
        private bool isNested;
        private string system;
        private string resource;
        private GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId instanceNo;
        private bool isAssociatedMemory;

        internal RelatedInstanceEntry( bool isNested, string system, string resource,
                                               ResourceInstanceId instanceNo, bool isAssociatedMemory )
        {
            this.isNested = isNested;
            this.system = system;
            this.resource = resource;
            this.instanceNo = instanceNo;
            this.isAssociatedMemory = isAssociatedMemory;
        }

        /// <summary>
        /// The text that separates outer rows from nested rows, chosen from the isNested flag.
        /// </summary>
        public string InstanceType
        {
            get
            {
                if( !isNested )
                    return "Outer instance";
                else
                    return "Nested instances";
            }
        }

        public string System
        {
            get
            {
                return system;
            }
        }

        public string Resource
        {
            get
            {
                return resource;
            }
        }

        public ResourceInstanceId InstanceNo
        {
            get
            {
                return instanceNo;
            }
        }

        public bool IsAssociatedMemory
        {
            get
            {
                return isAssociatedMemory;
            }
        }
    }
}
