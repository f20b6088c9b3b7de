using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using GaltaVan.UI;
using PlotCore;

namespace Plots {
    public class SelectionBehavior : InteractionBase {
        /// <summary>
        /// Supplies the DrawContext for repaints, the PlotControl used for hit testing, and the
        /// current selection array read by the mouse handlers.
        /// </summary>
        private ChartHost _owner;
        private SelectionListener _listener;
        private SelectionChangedHandler _selectionChanged;
        private SelectionChangedHandler _selectionUpdated;
        private bool _syncSelection;
        /// <summary>
        /// Cached overlay for _selectedItems. WhiteDrawn records whether it is on screen, so
        /// EraseWhite only passes it to k again after DrawWhite did.
        /// </summary>
        protected GdiBitmap WhiteBitmap;
        protected bool WhiteDrawn;
        /// <summary>
        /// Cached overlay for _pendingItems, paired with GrayDrawn in the same way as the white
        /// fields.
        /// </summary>
        protected GdiBitmap GrayBitmap;
        protected bool GrayDrawn;
        protected int GrayBitmapCount;
        /// <summary>
        /// Built once per type by the static constructor.
        /// </summary>
        private static IntPtr _patternBrush;
        /// <summary>
        /// Both stale flags start true, so the first draw builds each bitmap from its list.
        /// </summary>
        protected bool GrayStale = true;
        protected bool WhiteStale = true;
        private ArrayList _selectedItems = new ArrayList();
        /// <summary>
        /// Holds one slot per item given to SetPendingItems. A slot is null when that item was
        /// already selected, which keeps it index-aligned with the caller's array for the
        /// comparison there.
        /// </summary>
        private ArrayList _pendingItems = new ArrayList();

        /// <summary>
        /// Occurs after the selected items have changed.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged {
            // Lock-free subscribe: the combined delegate is stored only if the field still holds
            // the value read, and otherwise the loop retries with the newer value, so a concurrent
            // add or remove is not lost.
            add {
                SelectionChangedHandler current = _selectionChanged;
                SelectionChangedHandler previous;
                do {
                    previous = current;
                    SelectionChangedHandler combined =
                        (SelectionChangedHandler)Delegate.Combine( previous, value );
                    current = Interlocked.CompareExchange<SelectionChangedHandler>( ref _selectionChanged, combined, previous );
                } while( current != previous );
            }
            remove {
                SelectionChangedHandler current = _selectionChanged;
                SelectionChangedHandler previous;
                do {
                    previous = current;
                    SelectionChangedHandler combined =
                        (SelectionChangedHandler)Delegate.Remove( previous, value );
                    current = Interlocked.CompareExchange<SelectionChangedHandler>( ref _selectionChanged, combined, previous );
                } while( current != previous );
            }
        }

        /// <summary>
        /// Occurs after the pending (highlighted) items have changed.
        /// </summary>
        public event SelectionChangedHandler SelectionUpdated {
            add {
                SelectionChangedHandler current = _selectionUpdated;
                SelectionChangedHandler previous;
                do {
                    previous = current;
                    SelectionChangedHandler combined =
                        (SelectionChangedHandler)Delegate.Combine( previous, value );
                    current = Interlocked.CompareExchange<SelectionChangedHandler>( ref _selectionUpdated, combined, previous );
                } while( current != previous );
            }
            remove {
                SelectionChangedHandler current = _selectionUpdated;
                SelectionChangedHandler previous;
                do {
                    previous = current;
                    SelectionChangedHandler combined =
                        (SelectionChangedHandler)Delegate.Remove( previous, value );
                    current = Interlocked.CompareExchange<SelectionChangedHandler>( ref _selectionUpdated, combined, previous );
                } while( current != previous );
            }
        }

        /// <summary>
        /// Runs once before first use of the type and creates one shared pattern brush from a
        /// bitmap handle.
        /// </summary>
        static SelectionBehavior() {
            Bitmap bitmap = BitmapFactory.bI();
            BrushInfo info = default( BrushInfo );
            info.b = GdiColorFactory.hV( Color.White.ToArgb() );
            info.l = 3;
            info.s = (int)bitmap.GetHbitmap();
            _patternBrush = GdiNative.Uk( ref info );
        }

        public SelectionBehavior( ChartHost owner, SelectionListener listener, bool syncSelection ) {
            _owner = owner;
            _listener = listener;
            _syncSelection = syncSelection;
        }

        public SelectionBehavior( ChartHost owner, bool syncSelection ) : this( owner, null, syncSelection ) {
        }

        public SelectionBehavior( ChartHost owner, SelectionListener listener ) : this( owner, listener, false ) {
        }

        public SelectionBehavior( ChartHost owner ) : this( owner, null, false ) {
        }

        /// <summary>
        /// Rebuilds the gray bitmap only when marked stale. It passes the bitmap to k only when one
        /// was produced, and only then sets GrayDrawn.
        /// </summary>
        protected void DrawGray( DrawContext dr ) {
            if( GrayStale ) {
                GrayBitmap = Qb( (CurveHost[])_pendingItems.ToArray( typeof( CurveHost ) ) );
                GrayStale = false;
            }
            if( GrayBitmap != null ) {
                k( dr, GrayBitmap, Color.Gray );
                GrayDrawn = true;
            }
        }

        protected void DrawWhite( DrawContext dr ) {
            if( WhiteStale ) {
                WhiteBitmap = Qb( (CurveHost[])_selectedItems.ToArray( typeof( CurveHost ) ) );
                WhiteStale = false;
            }
            if( WhiteBitmap != null ) {
                k( dr, WhiteBitmap, Color.White );
                WhiteDrawn = true;
            }
        }

        protected void DrawAll( DrawContext dr ) {
            DrawWhite( dr );
            DrawGray( dr );
        }

        /// <summary>
        /// Calls k with the same bitmap and color as DrawGray. The GrayDrawn check keeps this from
        /// running twice, or before any draw.
        /// </summary>
        protected void EraseGray( DrawContext dr ) {
            if( GrayBitmap != null && GrayDrawn ) {
                k( dr, GrayBitmap, Color.Gray );
                GrayDrawn = false;
            }
        }

        protected void EraseWhite( DrawContext dr ) {
            if( WhiteBitmap != null && WhiteDrawn ) {
                k( dr, WhiteBitmap, Color.White );
                WhiteDrawn = false;
            }
        }

        protected void EraseAll( DrawContext dr ) {
            EraseWhite( dr );
            EraseGray( dr );
        }

        /// <summary>
        /// Raises the SelectionChanged event.
        /// </summary>
        protected virtual void OnSelectionChanged( ItemsEventArgs e ) {
            if( _selectionChanged != null ) {
                _selectionChanged( this, e );
            }
        }

        /// <summary>
        /// Raises the SelectionUpdated event.
        /// </summary>
        protected virtual void OnSelectionUpdated( ItemsEventArgs e ) {
            if( _selectionUpdated != null ) {
                _selectionUpdated( this, e );
            }
        }

        /// <summary>
        /// Sets the selected items.
        /// </summary>
        public void SetSelectedItems( CurveHost[] items ) {
            // The context may be null. The lists are still updated then, and the bitmaps are
            // rebuilt on the next Draw because they are marked stale.
            using( DrawContext dr = _owner.gx() ) {
                if( dr != null ) {
                    EraseAll( dr );
                }
                // Unsubscribes every old item before clearing, so curves that are no longer
                // selected stop calling OnItemChanged.
                for( int i = 0; i < _selectedItems.Count; i++ ) {
                    ((CurveHost)_selectedItems[i]).I -= new EventHandler( OnItemChanged );
                }
                _selectedItems.Clear();

                // A null array is treated as empty, which clears the selection.
                int count = items != null ? items.Length : 0;
                for( int i = 0; i < count; i++ ) {
                    _selectedItems.Add( items[i] );
                    items[i].I += new EventHandler( OnItemChanged );
                }
                WhiteStale = true;
                GrayStale = true;
                if( dr != null ) {
                    DrawAll( dr );
                }
            }
        }

        /// <summary>
        /// Sets the pending items, i.e. the highlighted items that are not already selected.
        /// </summary>
        public void SetPendingItems( CurveHost[] items ) {
            // Returns early when nothing would change. For example, with B selected, the input
            // [A,B] is stored as [A,null]. Passing [A,B] again compares A with A and null with
            // null, so nothing is redrawn and no event is raised.
            int count = items != null ? items.Length : 0;
            if( count == _pendingItems.Count ) {
                if( count == 0 ) {
                    return;
                }
                int i;
                for( i = 0; i < count; i++ ) {
                    CurveHost item = items[i];
                    if( _selectedItems.Contains( item ) ) {
                        item = null;
                    }
                    // Reference comparison. The first mismatch leaves i below count and falls
                    // through to a full rebuild.
                    if( _pendingItems[i] != item ) {
                        break;
                    }
                }
                if( i >= count ) {
                    return;
                }
            }
            // Null placeholder slots were never subscribed, so they are skipped.
            for( int i = 0; i < _pendingItems.Count; i++ ) {
                CurveHost item = (CurveHost)_pendingItems[i];
                if( item != null ) {
                    item.I -= new EventHandler( OnItemChanged );
                }
            }
            _pendingItems.Clear();
            for( int i = 0; i < count; i++ ) {
                if( !_selectedItems.Contains( items[i] ) ) {
                    _pendingItems.Add( items[i] );
                    items[i].I += new EventHandler( OnItemChanged );
                }
                else {
                    _pendingItems.Add( null );
                }
            }
            // This context is disposed by hand, and only when it is non-null.
            DrawContext dr = _owner.gx();
            if( dr != null ) {
                EraseGray( dr );
            }
            GrayStale = true;
            if( dr != null ) {
                DrawGray( dr );
                dr.Dispose();
            }
            // Raised on every real change. The array can hold null placeholders for items that are
            // already selected.
            OnSelectionUpdated( new ItemsEventArgs( (CurveHost[])_pendingItems.ToArray( typeof( CurveHost ) ) ) );
        }

        public void Draw( DrawContext dr, RectangleF plotRect ) {
            DrawAll( dr );
        }

        public bool HandleKeyDown( KeyEventArgs e ) {
            return false;
        }

        public bool HandleKeyUp( KeyEventArgs e ) {
            return false;
        }

        public bool HandleKeyPress( KeyPressEventArgs e ) {
            return false;
        }

        public bool HandleFocusGained( bool value ) {
            return false;
        }

        public bool HandleFocusLost( bool value ) {
            return false;
        }

        /// <summary>
        /// Acts only when isDown is false: it highlights the nearest curve and returns true, or
        /// clears the highlight and returns false. Otherwise it only clears the highlight.
        /// </summary>
        public bool HandleClick( MouseEventArgs e, Keys modifiers, bool isDown ) {
            if( !isDown ) {
                PlotControl plotControl = _owner.gL();
                Point p = new Point( e.X, e.Y );
                CurveHost item = plotControl.FindNearestItem( p );
                if( item != null ) {
                    SetPendingItems( new CurveHost[] { item } );
                    return true;
                }
                SetPendingItems( null );
                return false;
            }
            SetPendingItems( null );
            return false;
        }

        public bool HandleMouseMove( MouseEventArgs e, Keys modifiers, bool isDown ) {
            return false;
        }

        /// <summary>
        /// Returns the same array reference when the item is absent, which HandleMouseDown reads as
        /// no change. For example, removing B from [A,B,C] finds i=1, copies [A], then copies one
        /// element from index 2, giving [A,C].
        /// </summary>
        private CurveHost[] RemoveSelection( CurveHost[] items, CurveHost item ) {
            int i;
            for( i = 0; i < items.Length && items[i] != item; i++ ) { }
            if( i < items.Length ) {
                CurveHost[] newSelections = new CurveHost[items.Length - 1];
                Array.Copy( items, 0, newSelections, 0, i );
                Array.Copy( items, i + 1, newSelections, i, newSelections.Length - i );
                return newSelections;
            }
            return items;
        }

        /// <summary>
        /// A null input gives a one-element array. Otherwise the item goes into the last slot of
        /// the array that FM returns for length plus one.
        /// </summary>
        private CurveHost[] AppendSelection( CurveHost[] items, CurveHost item ) {
            if( items == null ) {
                return new CurveHost[] { item };
            }
            CurveHost[] newSelections = (CurveHost[])ArrayHelper2.FM( items, items.Length + 1 );
            newSelections[newSelections.Length - 1] = item;
            return newSelections;
        }

        /// <summary>
        /// Nothing happens unless isDown is false and the left button was used.
        /// </summary>
        public bool HandleMouseDown( MouseEventArgs e, Keys modifiers, bool isDown ) {
            if( isDown ) {
                return false;
            }
            if( e.Button == MouseButtons.Left ) {
                // Set temporary selection to 0
                SetPendingItems( null );

                PlotControl plotControl = _owner.gL();
                // oldSelections is kept as a reference so that a change can be detected by
                // identity further down.
                CurveHost[] oldSelections = _owner.gz();
                CurveHost[] selections = oldSelections;

                Point p = new Point( e.X, e.Y );
                CurveHost item = plotControl.FindNearestItem( p );
                if( item != null ) {
                    int nSelections = oldSelections == null ? 0 : oldSelections.Length;
                    bool foundSelection = false;
                    for( int i = 0; i < nSelections && !foundSelection; i++ ) {
                        foundSelection |= (oldSelections[i] == item);
                    }
                    // Ctrl-click on a selected curve removes it. A plain click on it hands an
                    // ItemDataObject with the current selection to the owner's fg and leaves the
                    // selection as it was.
                    if( foundSelection ) {
                        if( (modifiers & Keys.Control) != Keys.None ) {
                            selections = RemoveSelection( oldSelections, item );
                        } else {
                            DataObject dataObject = new ItemDataObject( selections );
                            _owner.fg( dataObject );
                        }
                    } else if( (modifiers & Keys.Control) != Keys.None ) {
                        selections = AppendSelection( oldSelections, item );
                    } else {
                        selections = new CurveHost[] { item };
                    }
                } else if( (modifiers & Keys.Control) == Keys.None ) {
                    selections = null;
                }
                // A new array always means a change, even an empty one after removing the last
                // curve. The listener, the event and the owner sync all run only in that case.
                if( selections != oldSelections ) {
                    if( selections != null ) {
                        SetSelectedItems( selections );
                    } else {
                        SetSelectedItems( null );
                    }
                    if( _listener != null ) {
                        _listener.d( selections );
                    }
                    OnSelectionChanged( new ItemsEventArgs( selections ) );
                    if( _syncSelection ) {
                        _owner.fd( selections );
                    }
                }
                // True whenever a selection array remains, including an empty one.
                return selections != null;
            }
            return false;
        }

        /// <summary>
        /// Drops a tracked curve from both lists after it raises I, unsubscribes it, and redraws
        /// both overlays from the remaining items.
        /// </summary>
        private void OnItemChanged( object sender, EventArgs e ) {
            using( DrawContext dr = _owner.gx() ) {
                if( dr != null ) {
                    EraseAll( dr );
                }
                _selectedItems.Remove( sender );
                _pendingItems.Remove( sender );
                ((CurveHost)sender).I -= new EventHandler( OnItemChanged );
                WhiteStale = true;
                GrayStale = true;
                if( dr != null ) {
                    DrawAll( dr );
                }
            }
        }

        public void ReadSelection() {
            _owner.gz();
        }

        public void FlushSelection() {
            // gw is called only when the owner reports a non-null selection.
            if( _owner.gz() != null ) {
                _owner.gw();
            }
        }

        /// <summary>
        /// Forces both bitmaps to be rebuilt on the next draw, without erasing anything already on
        /// screen.
        /// </summary>
        public void InvalidateCaches() {
            WhiteStale = true;
            GrayStale = true;
        }

        public bool CanSelect() {
            return true;
        }

        public bool CanDrop( AxisOrientation orientation ) {
            return true;
        }

        public void OnDragLeave( AxisOrientation orientation ) {
        }

        public void OnDragOver( AxisOrientation orientation ) {
        }

        public void CommitSelection() {
            if( _owner.gz() != null ) {
                _owner.gw();
            }
        }

        /// <summary>
        /// Clears the drawn flags without erasing, so the next EraseAll skips the old bitmaps. The
        /// bitmaps are rebuilt on the next draw.
        /// </summary>
        public void ResetState() {
            WhiteStale = true;
            WhiteDrawn = false;
            GrayStale = true;
            GrayDrawn = false;
            if( _owner.gz() != null ) {
                _owner.gw();
            }
        }
    }

    /// <summary>
    /// Adds nothing to its base. The internal constructor passes owner and kind straight through.
    /// </summary>
    public class DerivedSelectionBehavior : ItemBehaviorBase {
        internal DerivedSelectionBehavior( PlotElement owner, int kind )
            : base( owner, kind ) {
        }
    }
}
