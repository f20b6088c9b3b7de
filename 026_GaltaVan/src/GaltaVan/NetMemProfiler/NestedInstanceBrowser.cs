/*
 * Shows details of the resource instance selected in a NestedInstanceViewer: its root paths,
 * creation call stack, decoded creation-function arguments, wrapping type instances, and nested
 * and outer related instances. The constructor only builds controls, and LoadInstance must run
 * next to bind grids, create the presenters and subscribe to the viewer's SelectionChanged. Every
 * selection change goes through UpdateSelection, which either refreshes all panels or clears them
 * through SetNoInstanceInformation. The ignoreGridEvents flag is shared between OnDisableSnapshots
 * and the check box handler, and GetState and SetState capture and reapply the selection, root
 * path index and check box.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using GaltaVan.UI;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;
using GaltaVan.Presenters;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler
{
    public partial class NestedInstanceBrowser : AnalysisBasePage
    {
        /// <summary>
        /// Root paths last fetched for the selected instance, or null when nothing is selected;
        /// this is what instanceCreationWhenExecuting.UpdateRootPaths receives.
        /// </summary>
        GaltaVan.Profiler.Memory.InstanceRootPath[] rootPaths;
        /// <summary>
        /// Created in LoadInstance and disposed with the control, so it is null until LoadInstance
        /// runs, which is why callers check it first.
        /// </summary>
        CreationContextPresenter creationContext;
        /// <summary>
        /// Raised only while OnDisableSnapshots changes the check box in code, so that
        /// checkIdentifiedRoots_CheckedChanged returns before refreshing anything.
        /// </summary>
        bool ignoreGridEvents;

        #region NestedInstanceEntry class

        /// <summary>
        /// Row type for nestedInstancesGrid; its property names are the FieldName values of the
        /// grid columns, so renaming one breaks the binding. The view groups and sorts by
        /// InstanceType and greys every row whose IsAssociatedMemory is true.
        /// </summary>
        sealed class RelatedInstanceEntry
        {
            bool isNested;
            String system;
            String resource;
            GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId instanceNo;
            bool isAssociatedMemory;

            internal RelatedInstanceEntry( bool isNested, String system, String resource,
                GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId instanceNo, bool isAssociatedMemory )
            {
                this.isNested = isNested;
                this.system = system;
                this.resource = resource;
                this.instanceNo = instanceNo;
                this.isAssociatedMemory = isAssociatedMemory;
            }

            /// <summary>
            /// Group caption for the row; an entry built with isNested false lands in "Outer
            /// instance", all others in "Nested instances".
            /// </summary>
            public String InstanceType
            {
                get
                {
                    if (!isNested)
                        return "Outer instance";
                    else
                        return "Nested instances";
                }
            }

            public String System
            {
                get { return system; }
            }

            public String Resource
            {
                get { return resource; }
            }

            /// <summary>
            /// Passed to Navigator.ShowResourceInstance when the grid's ShowInstances command
            /// fires.
            /// </summary>
            public GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId InstanceNo
            {
                get { return instanceNo; }
            }

            public bool IsAssociatedMemory
            {
                get { return isAssociatedMemory; }
            }

        }

        /// <summary>
        /// Row type for wrapperInstancesGrid, whose Namespace, Name and InstanceNo columns bind to
        /// these properties; InstanceNo is what ShowTypeInstance receives. In this file the grid is
        /// only given an empty array of these rows, while wrapper data itself goes through
        /// wrapperInstancesPresenter.
        /// </summary>
        sealed class WrapperInstanceEntry
        {
            private String namespaceName;
            private String name;
            private GaltaVan.Profiler.Memory.TypeInstanceId instanceNo;

            internal WrapperInstanceEntry( String namespaceName, String name, GaltaVan.Profiler.Memory.TypeInstanceId instanceNo )
            {
                this.namespaceName = namespaceName;
                this.name = name;
                this.instanceNo = instanceNo;
            }

            public String Namespace
            {
                get { return namespaceName; }
            }

            public String Name
            {
                get { return name; }
            }

            public GaltaVan.Profiler.Memory.TypeInstanceId InstanceNo
            {
                get { return instanceNo; }
            }

        }

        /// <summary>
        /// Snapshot of the browser built by GetState and read back by SetState; ResourceInstance is
        /// kept as an object, but SetState looks it up again by its InstanceId.
        /// </summary>
        sealed class NestedInstanceBrowserViewState : ViewState
        {
            internal ResourceTracker.ResourceInstanceBase ResourceInstance;
            internal TypeSelection TypeInstance;
            internal int RootPath;
            internal bool JustIdentifiedRoots;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Only creates the controls; selection handling depends on LoadInstance, which sets
        /// viewHandler and the presenters.
        /// </summary>
        public NestedInstanceBrowser()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// base.Initialize with the viewer's session runs first, and the rest then uses app,
        /// presenterContext, InstanceManager and Navigator. The final UpdateSelection fills the
        /// panels for the selection the viewer already holds and needs the presenters created just
        /// above it.
        /// </summary>
        internal void LoadInstance( NestedInstanceViewer viewHandler )
        {
            base.Initialize( viewHandler.Session );
            this.viewHandler = viewHandler;

            nestedInstancesGrid.BindToView( nestedInstancesView, app );
            nestedInstancesGrid.ProcessUICommand +=
                new ProcessUICommandEventHandler( nestedInstancesView_ProcessUICommand );
            // An empty typed array leaves the grid with no rows until UpdateRelatedInstances binds
            // real entries.
            nestedInstancesGrid.DataSource = new RelatedInstanceEntry[0];

            wrapperInstancesGrid.BindToView( wrapperInstancesView, app );
            wrapperInstancesGrid.ProcessUICommand +=
                new ProcessUICommandEventHandler( wrapperInstancesView_ProcessUICommand );
            wrapperInstancesGrid.DataSource = new WrapperInstanceEntry[0];

            // From now on every selection change in the viewer re-runs UpdateSelection.
            viewHandler.SelectionChanged += new EventHandler( viewHandler_SelectionChanged );
            this.instanceCreationWhenExecuting = new InstanceRootPathsBrowser( presenterContext,
                new InstanceRootPathControl<TypeInstanceId>( rootPathsGrid, rootPathsNavigator ) );
            this.creationContext = new CreationContextPresenter( InstanceManager, Navigator, callStackListBox );
            this.wrapperInstancesPresenter = new WrapperInstancesPresenter( presenterContext, wrapperInstancesControl );
            UpdateSelection();
        }

        /// <summary>
        /// The wrapper instances control gets the same snapshot as the base page.
        /// </summary>
        public override void UpdateSnapshot( ProfilerSnapshot snapshot )
        {
            base.UpdateSnapshot( snapshot );
            this.wrapperInstancesControl.UpdateSnapshot( snapshot );
        }

        protected override void OnSnapshotUpdated( System.EventArgs e )
        {
            base.OnSnapshotUpdated( e );
        }

        /// <summary>
        /// Only acts when the snapshot header is not empty: the check box is enabled when the
        /// instance manager has identified roots, and otherwise it is disabled and unchecked.
        /// </summary>
        protected override void OnDisableSnapshots( System.EventArgs e )
        {
            base.OnDisableSnapshots( e );
            if( this.SnapshotHeader != SnapshotHeader.Empty )
            {
                if( !InstanceManager.HasIdentifiedRoots )
                {
                    // Unchecking here would fire CheckedChanged; the flag makes that handler
                    // return, so no root path or wrapper refresh happens during the change.
                    this.ignoreGridEvents = true;

                    checkIdentifiedRoots.Enabled = false;
                    checkIdentifiedRoots.Checked = false;
                    this.ignoreGridEvents = false;
                }
                else
                {
                    checkIdentifiedRoots.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Reads one argument of the given native type from the stream, which moves the stream past
        /// that value, and formats it with the invariant culture. InitCreationFunction reads the
        /// arguments one after another, so the bytes each case consumes decide where the next
        /// argument is read from. The default case reads nothing and returns "Unknown".
        /// </summary>
        private static String DebugArgumentValue( NativeBaseType type, System.IO.BinaryReader stream)
        {
            switch( type )
            {
            case NativeBaseType.Boolean:
                bool booleanValue = stream.ReadBoolean();
                return booleanValue.ToString( FormatCultures.Invariant );
            // A 16-bit value where any nonzero number means true; for example -1 gives "True" and
            // 0 gives "False".
            case NativeBaseType.VariantBool:
                return (stream.ReadInt16() != 0).ToString( FormatCultures.Invariant );
            case NativeBaseType.SByte:
                sbyte sbyteValue = stream.ReadSByte();
                return sbyteValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.Byte:
                byte byteValue = stream.ReadByte();
                return byteValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.Int16:
                short shortValue = stream.ReadInt16();
                return shortValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.UInt16:
                ushort ushortValue = stream.ReadUInt16();
                return ushortValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.Int32:
                int intValue = stream.ReadInt32();
                return intValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.UInt32:
                uint uintValue = stream.ReadUInt32( );
                return uintValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.Int64:
                long longValue = stream.ReadInt64();
                return longValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.UInt64:
                ulong ulongValue = stream.ReadUInt64();
                return ulongValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.Single:
                float floatValue = stream.ReadSingle();
                return floatValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.Double:
                double doubleValue = stream.ReadDouble();
                return doubleValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.IntPtr:
                // Reads four bytes and prints them as a signed decimal.
                int intPtrValue = stream.ReadInt32();
                return intPtrValue.ToString( FormatCultures.Invariant );
            case NativeBaseType.UIntPtr:
                // Reads four bytes and prints them as lowercase hex; for example 255 gives "0xff"
                // and -1 gives "0xffffffff".
                return "0x" + stream.ReadInt32().ToString( "x", FormatCultures.Invariant );
            case NativeBaseType.Utf16Char:
            case NativeBaseType.AnsiChar:
                // The reader was created with Encoding.Unicode, so both char kinds are decoded as
                // UTF-16 and shown in single quotes.
                char charValue = stream.ReadChar();
                return "'" + charValue + "'";
            case NativeBaseType.Utf8ZeroTerminatedString:
            case NativeBaseType.AnsiZeroTerminatedString:
                // Strings are stored as an Int16 character count followed by that many characters;
                // a negative count gives "NULL", a count of 0 gives two quotes, and a count of 3
                // followed by "abc" gives "abc" in double quotes.
                short length = stream.ReadInt16();

                if( length < 0 )
                    return "NULL";
                else
                    return "\"" + new String( stream.ReadChars( length ) ) + "\"";

            default:
                return "Unknown";
            }
        }

        /// <summary>
        /// Builds the functionTextBox text: the function name and a colon, then one tab-indented
        /// "name: value" line for each parameter marked StoreWithResource. Unmarked parameters are
        /// skipped without reading from the stream, so the stored argument data is read as the
        /// marked values only, in parameter order. When function is null, instance is never
        /// touched, which lets SetNoInstanceInformation pass two nulls.
        /// </summary>
        private void InitCreationFunction( NativeFunction function, ResourceTracker.ResourceInstanceBase instance )
        {
            System.Text.StringBuilder argVal = new System.Text.StringBuilder();

            if( function != null )
            {
                argVal.Append( function.Name );
                argVal.Append( ":" );

                NativeParameterInfo[] parms = function.GetParameters();
                byte[] argumentData = instance.GetArgumentData();

                // If the function has no parameters or the instance stored no argument bytes, a
                // single placeholder line replaces the argument list.
                if( parms.Length > 0 && argumentData.Length > 0 )
                {
                    // The Unicode encoding is what makes the char and string cases in
                    // DebugArgumentValue read UTF-16 characters.
                    System.IO.BinaryReader argumentReader = new System.IO.BinaryReader(
                        new System.IO.MemoryStream( argumentData ), System.Text.Encoding.Unicode );

                    foreach( NativeParameterInfo parm in parms )
                    {
                        if( parm.StoreWithResource )
                        {
                            argVal.Append( Environment.NewLine );
                            argVal.Append( "\t" );
                            argVal.Append( parm.Name );
                            argVal.Append( ": " );
                            argVal.Append( DebugArgumentValue( parm.ParameterType.BaseType, argumentReader ) );
                        }
                    }
                }
                else
                {
                    argVal.Append( Environment.NewLine );
                    argVal.Append( "\t(no argument information available)" );
                }
            }
            else
            {
                argVal.Append( "(no creation function information available)" );
            }

            functionTextBox.Text = argVal.ToString( );
        }

        ///// <summary>
        ///// Handles change of selection, i.e. if a resource instance is selected in the resource instance view
        ///// </summary>
        private void viewHandler_SelectionChanged( object sender, System.EventArgs e )
        {
            // Any selection change rebuilds every panel from the viewer's current selection.
            UpdateSelection();
        }
        
        /// <summary>
        /// For a selected instance this refreshes, in order, the root paths, the creation call
        /// stack, the creation function text, the wrapper and related instances, and finally the
        /// status label; with no instance it clears all of them.
        /// </summary>
        private void UpdateSelection()
        {
            UnmanagedResource nativeResource = this.viewHandler.SelectedResource;
            ResourceTracker.ResourceInstanceBase instance = this.viewHandler.SelectedInstance;

            if(instance != null)
            {
                CallStack callStack = instance.CallStack;

                UpdateCreationInstancePaths();

                if( creationContext != null )
                    creationContext.StackTrace = callStack;

                NativeFunction creationFunction = null;
                CallStackFrame[] callStackFunctions;

                if( callStack != null )
                {
                    // The function of the first frame is taken as the creation function, but only
                    // if it is a NativeFunction; otherwise it stays null and the text box shows
                    // the "no creation function" message.
                    callStackFunctions = this.functionLoader.GetCallStackFunctions(callStack);
                    if( callStackFunctions.Length > 0 )
                        creationFunction = callStackFunctions[0].Function as NativeFunction;
                }

                InitCreationFunction( creationFunction, instance );

                CallStack creationCallStack = instance.CallStack;

                UpdateWrapperInstances( instance );
                UpdateRelatedInstances( instance );

                HtmlUIBuilder builder = new HtmlUIBuilder();
                
                // The builder gathers icon and text lines that become the HTML content of the
                // status label.
                if( instance.IsNew )
                {
                    builder.AddImageAndText( "NewInstance.png", "New instance" );
                }

                if( creationCallStack != null )
                {
                    // Only these three call contexts add a line; any other value adds nothing.
                    switch( creationCallStack.CallContext )
                    {
                    case GaltaVan.Profiler.CallContext.UnmanagedInterop:
                        builder.AddImageAndText( "UnmanagedInterop.png", "Creation context: Unmanaged interop" );
                        break;
                    case GaltaVan.Profiler.CallContext.ManagedCode:
                        builder.AddImageAndText( "ManagedClass.png", "Creation context: Managed runtime" );
                        break;
                    case GaltaVan.Profiler.CallContext.Instrumented:
                        builder.AddImageAndText( "OtherUnmanaged.png", "Creation context: Other unmanaged" );
                        break;
                    }
                }

                // Memory resources always show their size. Other resources show a size only when
                // it is above zero and server memory info is available, and it is then labelled as
                // associated size. For example, identifier 0x1a2b with size 64 gives "Identifier:
                // 0x1a2b; Size: 64". The HTML content uses the invariant culture, while LabelText
                // uses the current culture.
                if( nativeResource.IsMemoryResource )
                {
                    builder.AddText( String.Format( FormatCultures.Invariant,
                        "Identifier: 0x{0:x}; Size: {1}", instance.UnmanagedInstanceId, instance.Size ) );

                    this.statusLabel.Content = FormattedText.FromHtml( builder.ToString() );
                    this.statusLabel.LabelText = String.Format( FormatCultures.Current,
                        "Identifier: 0x{0:x}; Size: {1}", instance.UnmanagedInstanceId, instance.Size );
                }
                else
                {
                    if( instance.Size > 0 && app.IsServerMemoryInfoAvailable())
                    {
                        // Here the HTML formats the size with N0, so 12345 shows as "12,345",
                        // while LabelText below uses plain {1}.
                        builder.AddText( String.Format( FormatCultures.Invariant,
                            "Identifier: 0x{0:x}; Size (associated): {1:N0}",
                            instance.UnmanagedInstanceId, instance.Size ) );

                        this.statusLabel.Content = FormattedText.FromHtml( builder.ToString() );
                        this.statusLabel.LabelText = String.Format( FormatCultures.Current,
                            "Identifier: 0x{0:x}; Size (associated): {1}",
                            instance.UnmanagedInstanceId, instance.Size );
                    }
                    else
                    {
                        builder.AddText( String.Format( FormatCultures.Invariant,
                            "Identifier: 0x{0:x}", instance.UnmanagedInstanceId ) );

                        this.statusLabel.Content = FormattedText.FromHtml( builder.ToString() );
                        this.statusLabel.LabelText = String.Format( FormatCultures.Current,
                            "Identifier: 0x{0:x}", instance.UnmanagedInstanceId );
                    }
                }
            }
            else
            {
                SetNoInstanceInformation();
            }
        }

        /// <summary>
        /// Called by UpdateSelection and by the check box handler, and always reads the viewer's
        /// current selection rather than taking a parameter.
        /// </summary>
        private void UpdateCreationInstancePaths()
        {
            ResourceTracker.ResourceInstanceBase instance = this.viewHandler.SelectedInstance;

            if( instance != null )
            {
                // Root paths are requested with fixed flags; the identified-roots check box filters
                // the wrapper instances, which its change handler refreshes too.
                this.rootPaths = InstanceManager.GetRootPaths( instance.InstanceId, false, true );
            }
            else
            {
                // A null array together with TypeInstanceId.Empty empties the root path grid.
                this.rootPaths = null;
            }

            instanceCreationWhenExecuting.UpdateRootPaths( rootPaths, null, TypeInstanceId.Empty);
        }

        ///// <summary>
        ///// Clears the instance information when no instance is selected.
        ///// </summary>
        private void SetNoInstanceInformation()
        {
            if( creationContext != null )
                creationContext.StackTrace = null;

            this.statusLabel.Text = "Identifier: ?; Size: ?";

            this.rootPaths = null;
            instanceCreationWhenExecuting.UpdateRootPaths( rootPaths, null, TypeInstanceId.Empty );
            InitCreationFunction( null, null );
            UpdateWrapperInstances( null );
            UpdateRelatedInstances( null );
        }

        private void UpdateRelatedInstances( ResourceTracker.ResourceInstanceBase instance )
        {
            nestedInstancesGrid.DataSource = GetRelatedInstances( instance );
            // The view groups rows by InstanceType, so every group is expanded after rebinding to
            // keep the rows visible.
            nestedInstancesView.ExpandAllGroups();
        }

        private void UpdateWrapperInstances( ResourceTracker.ResourceInstanceBase instance )
        {
            // The check box state is passed on so the presenter can limit wrapper instances to
            // identified roots.
            wrapperInstancesPresenter.UpdateInstance( instance, checkIdentifiedRoots.Checked );
        }

        /// <summary>
        /// Lists nested instances first and then the outer instance, skipping any id the instance
        /// manager cannot resolve; a null instance gives an empty array. For example, two nested
        /// ids where only one resolves, plus a resolvable outer id, give two rows. Only nested
        /// memory resource instances get the grey associated-memory flag, and only when server
        /// memory info is available; the outer row never gets it.
        /// </summary>
        private RelatedInstanceEntry[] GetRelatedInstances( ResourceTracker.ResourceInstanceBase instance )
        {
            ArrayList relatedInstances = new ArrayList();

            if( instance != null )
            {
                ResourceTracker.ResourceInstanceId[] nestedIds;
                
                nestedIds = instance.GetNestedInstances(); 

                if (nestedIds != null)
                {
                    for (int i = 0; i < nestedIds.Length; i++)
                    {
                        ResourceTracker.ResourceInstanceBase nested = InstanceManager.GetResourceInstance(nestedIds[i]);
                        if (nested != null)
                        {
                            UnmanagedResource resource = nested.Resource;
                            bool showAssociatedMemory = app.IsServerMemoryInfoAvailable() &&
                                nested is ResourceTracker.MemoryResourceInstance;
                            relatedInstances.Add(new RelatedInstanceEntry(true,
                                resource.SystemName, resource.ResourceName,
                                nested.InstanceId,
                                showAssociatedMemory ) );
                        }
                    }
                }

                // An Empty outer id means there is no outer instance, so no "Outer instance" row
                // is added.
                if( instance.OuterInstanceId != ResourceTracker.ResourceInstanceId.Empty)
                {
                    ResourceTracker.ResourceInstanceBase outer = InstanceManager.GetResourceInstance( instance.OuterInstanceId);
                    if( outer != null )
                    {
                        UnmanagedResource resource = outer.Resource;
                        relatedInstances.Add( new RelatedInstanceEntry( false,
                            resource.SystemName, resource.ResourceName,
                            outer.InstanceId, false ) );
                    }
                }
            }

            // ToArray with an element type produces a real RelatedInstanceEntry array, so the cast
            // succeeds.
            return (RelatedInstanceEntry[])relatedInstances.ToArray( typeof( RelatedInstanceEntry) );
        }

        /// <summary>
        /// Captures the selected resource instance and type, the selected root path index, and
        /// whether only identified roots are shown.
        /// </summary>
        internal ViewState GetState()
        {
            return new NestedInstanceBrowserViewState()
                {
                    ResourceInstance = this.viewHandler.SelectedInstance,
                    TypeInstance = this.viewHandler.SelectedType,
                    RootPath = instanceCreationWhenExecuting.SelectedIndex,
                    JustIdentifiedRoots = checkIdentifiedRoots.Checked
                };
        }

        /// <summary>
        /// Throws for any state not built by GetState. The saved instance is looked up again by id,
        /// and the selection is cleared when it is missing or was null. The check box is set next,
        /// which can run its change handler and reload the root paths, and the saved root path
        /// index is applied last, after that reload.
        /// </summary>
        internal void SetState(ViewState state)
        {
            NestedInstanceBrowserViewState browserState = state as NestedInstanceBrowserViewState;
            if( browserState == null )
                throw new InvalidOperationException("Invalid viewstate");

            ResourceTracker.ResourceInstanceBase resourceInstance =
                InstanceManager.GetResourceInstance( browserState.ResourceInstance != null ?
                browserState.ResourceInstance.InstanceId : ResourceTracker.ResourceInstanceId.Empty );
            if( resourceInstance != null )
            {
                this.viewHandler.SetSelection(resourceInstance, browserState.TypeInstance);
            }
            else
            {
                this.viewHandler.SetSelection(null, null);
            }

            checkIdentifiedRoots.Checked = browserState.JustIdentifiedRoots;
            instanceCreationWhenExecuting.SelectedIndex = browserState.RootPath;
        }
        #endregion
    }
}
