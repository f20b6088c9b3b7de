/*
 * A DevExpress image list box that shows the frames of a call stack and acts as a command target
 * for copy, show-source, root-path and instance commands. SetInstances fills it with one item per
 * frame, plus an optional text-only "more items" row, and marks frames whose source file exists on
 * disk with a warning-list image. Selection changes pass through HandleIndicesChanged, which can
 * widen the selection to a contiguous range depending on the preview selection mode, before
 * SelectionChanged is raised. Right-clicks and the context-menu key are caught in WndProc, which
 * moves the selection to the clicked row; ContextMenuClosed puts it back if the menu was
 * cancelled. Tooltips come from the shared default tooltip controller, so the control subscribes
 * in its constructor and unsubscribes in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Text;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Forms.Common
{
	/// <summary>
	/// List box that displays the frames of a call stack.
	/// </summary>
	public class CallStackListBox : ImageListBoxControl, 
		GaltaVan.UI.IContextMenuUICommandListener, GaltaVan.UI.IUICommandListener, IStackFrameListControl, ISelectedStackFramesProvider
	{
		private GaltaVan.Profiler.ProfilerSession session;

		/// <summary>
		/// Shared near/near string alignment, built once in the static constructor from a clone of
		/// the generic default format.
		/// </summary>
		private static StringFormat stringFormat;

		/// <summary>
		/// The fixed set of commands offered in the right-click menu, in menu order.
		/// </summary>
		private static readonly UICommand[] contextMenuItems;

		/// <summary>
		/// Set while HandleIndicesChanged calls SetSelected, so that OnSelectionChanged does not
		/// re-enter it or raise SelectionChanged for each added row.
		/// </summary>
		private bool processingSelectionChange;

		/// <summary>
		/// True only while a context menu opened by a mouse click on an item is showing;
		/// ContextMenuClosed uses it to decide whether the saved index should be restored.
		/// </summary>
		private bool contextMenuShowing;

		/// <summary>
		/// Performs static initialization of the <see cref="CallStackListBox"/>.
		/// </summary>
		static CallStackListBox()
		{
			stringFormat = (StringFormat) StringFormat.GenericDefault.Clone();
			contextMenuItems = new UICommand[] { UICommand.COPY, NmpGeneralUICommands.ShowSource, NmpGeneralUICommands.ShowRootPaths, NmpGeneralUICommands.ShowInstances };
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Near;
		}

		/// <summary>
		/// Format options for item text and clipboard text; read on every call, so a change through
		/// DisplayModifiers applies the next time text is produced.
		/// </summary>
		GaltaVan.Metadata.FunctionStringOptions functionModifiers =
			GaltaVan.Metadata.FunctionStringOptions.Full;

		/// <summary>
		/// The selected index just before a right-click moved the selection, or -1 when no such
		/// menu is open.
		/// </summary>
		int contextMenuSelectedIndex = -1;

		/// <summary>
		/// Tooltip format for managed methods: module name, full type names and parameter types, a
		/// different set from the item text.
		/// </summary>
		GaltaVan.Metadata.FunctionStringOptions toolTipModifiers =
			GaltaVan.Metadata.FunctionStringOptions.ModuleName |
			GaltaVan.Metadata.FunctionStringOptions.UseFullType |
			GaltaVan.Metadata.FunctionStringOptions.ParameterTypes;

		/// <summary>
		/// Creates a new <see cref="CallStackListBox"/> control.
		/// </summary>
		public CallStackListBox()
		{
            this.DrawItem += 
                new ListBoxDrawItemEventHandler(CallStackListBox_DrawItem);
            // Assigning the property creates the one-image collection, so image index 0 on an item
            // means the warning image.
            ImageList = ResourceImages16;

            // The default controller is shared by every control, so the handler must check that
            // the control being hovered is this one; Dispose removes the handler again.
            DevExpress.Utils.ToolTipController.DefaultController.GetActiveObjectInfo +=
                new ToolTipControllerGetActiveObjectInfoEventHandler( ToolTipController_GetActiveObjectInfo );
		}

        private void ToolTipController_GetActiveObjectInfo(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if (e.SelectedControl == this)
            {
                // Hit-tests each row from the first visible one down to the last and uses the row
                // whose bounds contain the mouse; the "more items" row has no frame and gets no
                // tooltip.
                for (int i = this.TopIndex; i < this.ItemCount; i++)
                {
                    Rectangle r = GetItemRectangle(i);
                    if (r.Contains(e.ControlMousePosition))
                    {
                        ItemInfo itemInfo = (ItemInfo)Items[i].Value;

                        if (itemInfo.StackFrame != null)
                        {
                            StringBuilder sb = new StringBuilder();

                            GaltaVan.Metadata.Managed.ManagedMethod method = itemInfo.StackFrame.Function as GaltaVan.Metadata.Managed.ManagedMethod;
                            if (method != null)
                            {
                                // Tooltip text is HTML because AllowHtmlText is set below, so each
                                // name is encoded before it is added.
                                sb.Append(GaltaVan.Presenters.FormattedText.DxHtmlEncode(
                                    itemInfo.StackFrame.ToString(CodeNameFormatters.Instance, toolTipModifiers, GaltaVan.Metadata.SyntaxLanguage.CSharp),
                                    false));

								GaltaVan.Metadata.Managed.ManagedType type = method.DeclaringType;
								// The assembly line is added only when both the declaring type and
								// its assembly are known.
								GaltaVan.Metadata.Managed.ManagedAssembly assembly = type != null ? type.Assembly : null;
								if (assembly != null)
								{
                                    string assemblyName = GaltaVan.Metadata.Managed.TypeName.GetAssemblyName(assembly,
										GaltaVan.Metadata.SyntaxLanguage.CSharp,
										GaltaVan.Metadata.Managed.TypeNameOptions.FullName |
										GaltaVan.Metadata.Managed.TypeNameOptions.Assembly);
									sb.Append("<br><i>Assembly:</i> "
										+ GaltaVan.Presenters.FormattedText.DxHtmlEncode(assemblyName, false));
								}
                            }
                            else
                            {
                                // Frames that are not managed methods use the full format and have
                                // no assembly line.
                                sb.Append(GaltaVan.Presenters.FormattedText.DxHtmlEncode(itemInfo.StackFrame.ToString(CodeNameFormatters.Instance, GaltaVan.Metadata.FunctionStringOptions.Full, GaltaVan.Metadata.SyntaxLanguage.CSharp), false));
                            }

                            ToolTipControlInfo info = new ToolTipControlInfo();

                            info.AllowHtmlText = DefaultBoolean.True;
                            info.ToolTipType = ToolTipType.Standard;
                            info.Text = sb.ToString();
                            // Setting Object to the item lets the controller tell one row's
                            // tooltip from another's as the mouse moves.
                            info.Object = itemInfo;
                            e.Info = info;
                        }
                    }
                }
            }
        }

        /// <summary>
		/// Raises the <see cref="Control.Resize"/> event.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
		}

		DevExpress.Utils.ImageCollection resourceImages16;
		/// <summary>
		/// Gets the image collection for icons used by this control
		/// </summary>
		DevExpress.Utils.ImageCollection ResourceImages16
		{
			get
			{
				// The image collection is created lazily on first use, sized to the warning image,
				// and holds only that image at index 0.
				if (resourceImages16 == null)
				{
					Image warningImage = GaltaVan.NetMemProfiler.Forms.Properties.Resources.warning16x16;
					resourceImages16 = new DevExpress.Utils.ImageCollection();
					resourceImages16.ImageSize = warningImage.Size;

                    resourceImages16.Images.Add(warningImage);
				}

				return resourceImages16;
			}
		}

		/// <summary>
		/// Sets the colour of the stack frame items. 
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">Event arguments.</param>
		private void CallStackListBox_DrawItem(object sender, ListBoxDrawItemEventArgs e)
		{
            if (e.Index < 0 || e.Index >= Items.Count)
                return;

            ItemInfo itemInfo = (ItemInfo) e.Item;

            GaltaVan.Metadata.CallStackFrame frame = itemInfo.StackFrame;
            GaltaVan.Metadata.FunctionBase function = frame != null ? frame.Function : null;
            GaltaVan.Metadata.SourceInformation sourceInfo = function != null ? function.SourceInfo : null;

			// Frames with source information keep the default colours; only frames without it are
			// dimmed.
			if (sourceInfo != null)
			{
                return;
            }
            else
            {
                // Dimming applies only to rows that are not disabled, grayed or selected, so
                // selected rows keep their highlight colours. Special functions get the lighter
                // ControlDark and other functions without source get ControlDarkDark.
                if ((e.State & (DrawItemState.Disabled|DrawItemState.Grayed|DrawItemState.Selected)) == 0)
                {
                    if (function is GaltaVan.Metadata.SpecialFunction)
                    {
                        e.Appearance.ForeColor = SystemColors.ControlDark;
                    }
                    else
                    {
                        e.Appearance.ForeColor = SystemColors.ControlDarkDark;
                    }
                }
            }
		}

        /// <summary>
        /// Gets or sets the profiler session for which this list box will display call stacks.
        /// </summary>
        public GaltaVan.Profiler.ProfilerSession ProfilerSession
        {
            get
            {
                return this.session;
            }
            set
            {
                this.session = value;
            }
        }

        /// <summary>
        /// Copies every row, not just the selection, one per line with no trailing newline, through
        /// the COPY command.
        /// </summary>
        void CopyAllToClipboard()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Items.Count; i++)
            {
                if (i > 0)
                    sb.Append(Environment.NewLine);
                sb.Append(GetFrameText(i));
            }
            GaltaVan.UI.ClipboardHelper.SetDataObject( sb.ToString(), true );
        }

        public PreviewSelectionMode previewSelectionMode;
        
        /// <summary>
        /// Widens the current selection to a contiguous block. With rows 2 and 5 selected, Extended
        /// mode selects rows 2 through 5 and Linear mode selects rows 0 through 5. With nothing
        /// selected, min stays above max and nothing changes; None mode never widens.
        /// </summary>
        private void HandleIndicesChanged()
        {
            if ( previewSelectionMode != PreviewSelectionMode.None )
            {
                int minIndex = Int32.MaxValue;
                int maxIndex = Int32.MinValue;

                foreach ( int index in this.SelectedIndices )
                {
                    minIndex = Math.Min( index, minIndex );
                    maxIndex = Math.Max( index, maxIndex );
                }

                if ( minIndex <= maxIndex )
                {
                    if ( previewSelectionMode == PreviewSelectionMode.Linear )
                    {
                        minIndex = 0;
                    }

                    // BeginUpdate/EndUpdate batch the repaint, and the try/finally clears the
                    // re-entry flag even if SetSelected throws.
                    this.BeginUpdate();
                    processingSelectionChange = true;

                    try
                    {
                        for ( int i = minIndex; i <= maxIndex; i++ )
                        {
                            this.SetSelected( i, true );
                        }                        
                    }
                    finally
                    {
                        processingSelectionChange = false;
                        this.EndUpdate();
                    }                   
                }
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Takes keyboard focus on any click in the list.
            Focus();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
        }

        protected override void OnSelectionChanged()
        {
            base.OnSelectionChanged();

            // Selection changes caused by HandleIndicesChanged itself are skipped here, so
            // listeners get one SelectionChanged per user change.
            if ( !processingSelectionChange )
            {
                HandleIndicesChanged();
                
                if ( SelectionChanged != null )
                    SelectionChanged( this, EventArgs.Empty );
            }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);

            UICommandManager.InvokeCommand( NmpGeneralUICommands.ShowSource, null, null, this );
        }
        
        /// <summary>
        /// The cast to short sign-extends the 16-bit half, so 0xFFFF becomes -1. WM_CONTEXTMENU
        /// uses (-1, -1) when the menu comes from the keyboard rather than the mouse.
        /// </summary>
        static int LOWORD( IntPtr dWord )
        {
            return (short) ( ( (int) dWord ) & 0xffff );
        }

		static int HIWORD( IntPtr dWord )
		{
			return (short) ( ( ( (int) dWord ) >> 16 ) & 0xffff );
		}

        void HandleWndProcContextMenu( ref Message m )
        {
            int x = LOWORD( m.LParam );
            int y = HIWORD( m.LParam );

            Point pos = new Point();
            
            DevExpress.XtraEditors.ViewInfo.BaseListBoxViewInfo.ItemInfo item = null;
            // A mouse position is in screen coordinates: the row under it becomes selected and the
            // old index is saved so a cancelled menu can restore it.
            if ( x != -1 && y != -1 )
            {
                Point pt = new Point( x, y );
                pt = PointToClient(pt);

                item = ViewInfo.GetItemInfoByPoint(pt);
                if (item != null)
                {
                    contextMenuSelectedIndex = this.SelectedIndex;
                    SelectedIndex = item.Index;
                    this.contextMenuShowing = true;
                }

                pos = pt;
            }
            else if ( this.SelectedIndex >= 0 )
            {
                item = ViewInfo.GetItemByIndex(SelectedIndex);
                if ( item != null )
                {
                    Rectangle bounds = item.Bounds;
                    pos = new Point( bounds.X, bounds.Bottom );
                }
            }
            
            // No menu is shown when the click missed every row or, for a keyboard request, when
            // nothing is selected.
            if ( item != null)
            {
                CommandUIBuilder uiBuilder = UICommandManager.GetCommandUIBuilder(this);
                Point p = PointToScreen(pos);

                uiBuilder.ShowContextMenu(p, contextMenuItems, this);
            }
        }
        
        protected override void WndProc( ref Message m )
        {
            const int WM_CONTEXTMENU = 0x007b;
            switch ( m.Msg )
            {
                // WM_CONTEXTMENU is handled here and not passed to the base class, so only the
                // command menu built above appears.
                case WM_CONTEXTMENU:
                    HandleWndProcContextMenu(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                   	break;
            }
        }

        private string GetFrameText( int index )
        {
            // Uses the frame when the item value is a stack frame; otherwise it returns the item's
            // own string form.
            GaltaVan.Metadata.CallStackFrame frame = index >= 0 && index < Items.Count ? ((ImageListBoxItem)Items[index]).Value as GaltaVan.Metadata.CallStackFrame : null;
            if ( frame != null )
            {
                return frame.ToString( CodeNameFormatters.Instance, functionModifiers, GaltaVan.Metadata.SyntaxLanguage.CSharp );
            }
                
            return Items[index].ToString();
        }

        private string GetFrameText( GaltaVan.Metadata.CallStackFrame frame )
        {
            if ( frame != null )
            {
                return frame.ToString( CodeNameFormatters.Instance, functionModifiers,GaltaVan.Metadata.SyntaxLanguage.CSharp );
            }
           
            return "";
        }

        bool useAddressesAsImageRootLabels = false;
        public bool UseAddressesAsImageRootLabels
        {
            get { return useAddressesAsImageRootLabels; }
            set { useAddressesAsImageRootLabels = value; }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose (disposing);

            if ( disposing )
            {
                DevExpress.Utils.ToolTipController.DefaultController.GetActiveObjectInfo -=
                    new ToolTipControllerGetActiveObjectInfoEventHandler( ToolTipController_GetActiveObjectInfo );

                // Any context menu assigned to the control is disposed and cleared along with it.
                if ( ContextMenu != null )
                {
                    ContextMenu.Dispose();
                    ContextMenu = null;
                }
            }
        }

		/// <summary>
		/// Updates the specified command.
		/// </summary>
		/// <param name="command">The command to update.</param>
		/// <param name="updater">The updater of the command state.</param>
        public bool UpdateCommand(UICommand command, CommandUpdater updater)
		{
			// Handlers of UpdateUICommandEvent get the first chance; if one sets Handled, the
			// built-in handling is skipped.
			if ( updateUICommandEvent != null )
			{
                UpdateUICommandEventArgs e = new UpdateUICommandEventArgs(command, updater);
				updateUICommandEvent( this, e );
				if ( e.Handled )
				    return true;
			}

            if (command == UICommand.COPY)
            {
                // Copy is enabled whenever the list has any row, including the "more items" row
                // alone. Other commands are reported as not handled.
                updater.Enabled = Items.Count > 0;
                return true;
            }

            return false;
        }

		/// <summary>
		/// Processes the specified command.
		/// </summary>
		/// <param name="command">The command to process.</param>
		/// <param name="state">The command state.</param>
        public bool ProcessCommand(UICommand command, CommandState state)
        {
			// Same ordering as UpdateCommand: subscribers may handle any command first, and only
			// COPY has built-in handling.
			if ( processUICommandEvent != null )
			{
                ProcessUICommandEventArgs e = new ProcessUICommandEventArgs(command, state);
				processUICommandEvent( this, e );						
				if ( e.Handled )
				    return true;
            }

            if (command == UICommand.COPY)
            {
                CopyAllToClipboard();
                return true;
            }

			return false;
        }
        
        private	GaltaVan.UI.ProcessUICommandEventHandler processUICommandEvent;
		private	GaltaVan.UI.UpdateUICommandEventHandler updateUICommandEvent;
      public event GaltaVan.UI.ProcessUICommandEventHandler ProcessUICommandEvent
      {
		    // Lock-free subscribe: builds the combined delegate from the value last read and
		    // retries if another thread changed the field between the read and the
		    // CompareExchange.
		    add {
			        ProcessUICommandEventHandler oldEvent;
			        ProcessUICommandEventHandler newEvent = processUICommandEvent;
			        do {
						oldEvent = newEvent;
				        ProcessUICommandEventHandler handler = (ProcessUICommandEventHandler) Delegate.Combine( oldEvent, value );
				        newEvent = System.Threading.Interlocked.CompareExchange( ref processUICommandEvent, handler, oldEvent );
					} while ( newEvent != oldEvent );			     
			    }

		    // Lock-free unsubscribe using the same retry loop with Delegate.Remove.
		    remove {				
				    ProcessUICommandEventHandler oldEvent;
				    ProcessUICommandEventHandler newEvent = processUICommandEvent;
				    do {
				        oldEvent = newEvent;
				        ProcessUICommandEventHandler handler = (ProcessUICommandEventHandler) Delegate.Remove( oldEvent, value );
				        newEvent = System.Threading.Interlocked.CompareExchange( ref processUICommandEvent, handler, oldEvent );
				    } while ( newEvent != oldEvent );
			    }
      }

      public event GaltaVan.UI.UpdateUICommandEventHandler UpdateUICommandEvent
      {
		    add {
			        UpdateUICommandEventHandler oldEvent;
			        UpdateUICommandEventHandler newEvent = updateUICommandEvent;
			        do {
						oldEvent = newEvent;
				        UpdateUICommandEventHandler handler = (UpdateUICommandEventHandler) Delegate.Combine( oldEvent, value );
				        newEvent = System.Threading.Interlocked.CompareExchange( ref updateUICommandEvent, handler, oldEvent );
					} while ( newEvent != oldEvent );			     
			    }

		    remove {				
				    UpdateUICommandEventHandler oldEvent;
				    UpdateUICommandEventHandler newEvent = updateUICommandEvent;
				    do {
				        oldEvent = newEvent;
				        UpdateUICommandEventHandler handler = (UpdateUICommandEventHandler) Delegate.Remove( oldEvent, value );
				        newEvent = System.Threading.Interlocked.CompareExchange( ref updateUICommandEvent, handler, oldEvent );
				    } while ( newEvent != oldEvent );
			    }
      }

		/// <summary>
		/// Replaces every row with the given frames; null frames give an empty list. When
		/// showMoreItems is true, a text-only placeholder row is added at the end.
		/// </summary>
		public void SetInstances(GaltaVan.Metadata.CallStackFrame[] instances, bool showMoreItems)
		{
			BeginUpdate();
			try
			{
				Items.Clear();

				if ( instances != null )
				{
					Items.AddRange( Array.ConvertAll(instances, delegate(GaltaVan.Metadata.CallStackFrame instance ) 
					{ 
						// Image 0, the warning image, marks frames whose source file exists; -1
						// leaves the row without an image.
						return new ImageListBoxItem(new ItemInfo(this, instance), FileExists(instance) ? 0 : -1 ); } ) );
				}

				if ( showMoreItems )
				{
					Items.Add( new ImageListBoxItem( new ItemInfo( GaltaVan.NetMemProfiler.Forms.Properties.Resources.MoreItemsText ), -1 ) );
				}
			} 
			finally 
			{
				EndUpdate();
			}

			// Refreshes the DevExpress hover state and view info after the bulk change so the new
			// rows are laid out.
			ViewInfo.UpdateObjectState(MouseButtons.None, new Point(1, 1));
			UpdateViewInfoState(true);

			// The first frame is selected only when at least one frame was given, which raises the
			// usual selection handling.
			if ( instances != null && instances.Length > 0 )
			{
				SelectedIndex = 0;
			}
		}

        GaltaVan.Metadata.CallStackFrame IStackFrameListControl.SelectedStackFrame
        {
            get
            {
                ImageListBoxItem item = SelectedItem as ImageListBoxItem;
                ItemInfo itemInfo = item != null ? item.Value as ItemInfo : null;
                if (itemInfo != null)
                    return itemInfo.StackFrame;
                else
                    return null;
            }
            set
            {
                // Selects the first row whose frame equals the value; if none matches, the
                // selection is left as it was.
                foreach (ImageListBoxItem item in Items)
                {
                    ItemInfo itemInfo = item.Value as ItemInfo; 
                    if (itemInfo != null && itemInfo.StackFrame == value)
                    {
                        SelectedItem = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the frames of the selected rows in top-to-bottom order, whatever order the rows
        /// were selected in, and skips the placeholder row.
        /// </summary>
        public GaltaVan.Metadata.CallStackFrame[] GetSelectedStackFrames()
        {
            List<GaltaVan.Metadata.CallStackFrame> frames = new List<GaltaVan.Metadata.CallStackFrame>();
            int[] indices = CollectionUtils.ToArray<int>(this.SelectedIndices);
            Array.Sort(indices);
            foreach (int i in indices)
            {
                ItemInfo itemInfo = Items[i].Value as ItemInfo;
                if (itemInfo != null && itemInfo.StackFrame != null)
                {
                    frames.Add(itemInfo.StackFrame);
                }
            }
            return frames.ToArray();
        }

        PreviewSelectionMode IStackFrameListControl.SelectionMode
        {
            get { return previewSelectionMode; }
            set
            {
                // Setting the same mode again does nothing. A new mode maps None to single
                // selection and Linear or Extended to extended multi-selection, widens the current
                // selection for the new mode and raises SelectionChanged; any other value throws.
                if (value != previewSelectionMode)
                {
                    PreviewSelectionMode newValue = value;
                    switch (newValue)
                    {
                        case PreviewSelectionMode.None:
                            SelectionMode = SelectionMode.One;
                            break;
                        case PreviewSelectionMode.Linear:
                        case PreviewSelectionMode.Extended:
                            SelectionMode = SelectionMode.MultiExtended;
                            break;
                        default:	
                            throw new ArgumentException("Invalid value", "value");
                    }

                    previewSelectionMode = value;
                    HandleIndicesChanged();

                    if (SelectionChanged != null)
                        SelectionChanged(this, EventArgs.Empty);
                }
            }
        }


        GaltaVan.Metadata.FunctionStringOptions IStackFrameListControl.DisplayModifiers
        {
            get 
            {
                return functionModifiers;
            }

            set
            {
                functionModifiers = value;
            }
        }

		public event EventHandler SelectionChanged;
		
		/// <summary>
		/// True only for a rooted document path whose file exists, so relative paths count as
		/// missing.
		/// </summary>
		private static bool FileExists( GaltaVan.Metadata.CallStackFrame frame )
		{
			GaltaVan.Metadata.SourceInformation sourceInfo = frame != null && frame.Function != null ? frame.Function.SourceInfo : null;
			if (sourceInfo != null && System.IO.Path.IsPathRooted(sourceInfo.DocumentPath) && System.IO.File.Exists(sourceInfo.DocumentPath))
				return true;
			else
				return false;
		}

        #region IContextMenuUICommandListener Members

        public void ContextMenuPopup()
        {
        }

        /// <summary>
        /// The saved index is restored only when the menu was cancelled and had been opened by a
        /// click on a row; both fields are reset in every case.
        /// </summary>
        public void ContextMenuClosed(bool cancelled)
        {
            if (this.contextMenuShowing)
            {
                if (cancelled)
                    SelectedIndex = this.contextMenuSelectedIndex;
            }

            this.contextMenuShowing = false;
            this.contextMenuSelectedIndex = -1;
        }

        #endregion

        /// <summary>
        /// Row value: either a stack frame, formatted through the owning list box, or plain text
        /// for the placeholder row.
        /// </summary>
        private sealed class ItemInfo
        {
            private CallStackListBox owner;
            internal GaltaVan.Metadata.CallStackFrame StackFrame;
            private string text;

            internal ItemInfo(CallStackListBox owner, GaltaVan.Metadata.CallStackFrame stackFrame)
            {
                this.owner = owner;
                this.StackFrame = stackFrame;
            }

            internal ItemInfo(string text)
            {
                this.text = text;
            }

            /// <summary>
            /// Frame rows format through the owner's current display options; text rows return
            /// their fixed text.
            /// </summary>
            public override string ToString()
            {
                if (this.StackFrame != null)
                    return owner.GetFrameText(this.StackFrame);

                return text;
            }
        }
    }
}
