/*
 * Draws a grid cell's value as a checkbox and lets the user toggle it in place. The viewer places
 * a box of CheckBoxSize inside the cell by the cell's alignment and paints it with
 * ControlPaint.DrawCheckBox; GetCellEditor hands out one cached nested editor, pointed at the
 * requested cell each time. The editor copies the cell value on activation, flips its own copy on
 * a click inside the box or the space key, and exposes it through CellValue and Modified. Bounds
 * and ScreenInterface must be set first, since activation and input invalidate through the screen
 * interface.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using GaltaVan.Drawing;

namespace GaltaVan.UI.Grid
{
    /// <summary>
    /// Represents a cell that uses a checkbox to indicate true or false.
    /// </summary>
    public class CheckBoxCellViewer : DefaultGridCellViewer
    {
        /// <summary>
        /// Defaults to the system menu check mark size, converted to floats.
        /// </summary>
        private SizeF checkboxSize;
        private CheckBoxCellEditor editor;

        public CheckBoxCellViewer()
            : base()
        {
            Size checkboxSize = SystemInformation.MenuCheckSize;
            this.checkboxSize = new SizeF(checkboxSize.Width, checkboxSize.Height);
        }

        /// <summary>
        /// Gets or sets the size of the checkbox.
        /// </summary>
        public SizeF CheckBoxSize
        {
            get { return checkboxSize; }
            set { checkboxSize = value; }
        }

        /// <summary>
        /// Horizontal and vertical placement are chosen separately from the alignment; left and top
        /// use the 3D border size as inset, center splits the spare space. With bounds Left 10,
        /// Width 100 and a 13-wide box, MiddleCenter gives x = 10 + (100 - 13) / 2 = 53.5. A value
        /// outside the nine named alignments leaves x and y at the bounds' top-left corner.
        /// </summary>
        private RectangleF GetCheckboxRect(RectangleF bounds, ContentAlignment alignment)
        {
            float x = bounds.Left;
            float y = bounds.Top;

            Size bordersize = SystemInformation.Border3DSize;

            switch (alignment)
            {
                case ContentAlignment.BottomLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.TopLeft:
                    x += bordersize.Width;
                    break;

                case ContentAlignment.BottomCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.TopCenter:
                    x += (bounds.Width - checkboxSize.Width) / 2;
                    break;

                case ContentAlignment.BottomRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.TopRight:
                    // Right edge minus box width minus the border inset, mirroring the left case.
                    x += bounds.Width - checkboxSize.Width - bordersize.Width;
                    break;
            }

            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    y += bordersize.Height;
                    break;

                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    y += (bounds.Height - checkboxSize.Height) / 2;
                    break;

                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y += bounds.Height - checkboxSize.Height - bordersize.Height;
                    break;
            }

            return new RectangleF(x, y, checkboxSize.Width, checkboxSize.Height);
        }

        /// <summary>
        /// A bool maps to Checked or Normal; any other value, including null, is drawn as Pushed.
        /// Coordinates are rounded because DrawCheckBox takes integers.
        /// </summary>
        private void DrawContents(HybridGraphics g, object value,
            ContentAlignment alignment, RectangleF rect)
        {
            System.Windows.Forms.ButtonState state;
            if (value is bool)
            {
                state = (bool)value ? 
                    System.Windows.Forms.ButtonState.Checked :
                    System.Windows.Forms.ButtonState.Normal;
            }
            else
                state = System.Windows.Forms.ButtonState.Pushed;

            RectangleF checkBoxRect = GetCheckboxRect(rect, alignment);

            ControlPaint.DrawCheckBox(g.Graphics, (int)Math.Round(checkBoxRect.X), (int)Math.Round(checkBoxRect.Y),
                (int)Math.Round(checkBoxRect.Width), (int)Math.Round(checkBoxRect.Height), state);
        }

        /// <summary>
        /// Placement uses the cell's own Alignment, not the appearance argument.
        /// </summary>
        public override void DrawContents(HybridGraphics g, IGridCell cell, RectangleF rect,
                                          CellAppearance appearance, HybridBrush selectionTextBrush)
        {
            DrawContents(g, cell.Value, cell.Alignment, rect);
        }

        /// <summary>
        /// The same editor instance serves every cell of this viewer; only its cell field is
        /// replaced here, so its bounds and screen interface are whatever was last assigned.
        /// </summary>
        public override IGridCellEditor GetCellEditor(IGridCell cell)
        {
            if (editor == null)
                editor = new CheckBoxCellEditor(this);
            editor.cell = cell;
            return editor;
        }

        private class CheckBoxCellEditor : IGridCellInPlaceEditor, IMouseCapturer
        {
            private CheckBoxCellViewer owner;
            internal IGridCell cell;
            internal IScreenInterface2 screenInterface;
            internal RectangleF bounds;
            /// <summary>
            /// True between a mouse press inside the box and the following release; the box is
            /// drawn pushed meanwhile.
            /// </summary>
            private bool cbPressed;
            
            private bool active;
            private bool modified;
            /// <summary>
            /// Working value: taken from the cell when Active turns true, changed by ChangeValue
            /// and reported by CellValue.
            /// </summary>
            private object currValue;

            internal CheckBoxCellEditor(CheckBoxCellViewer owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// True becomes false and false becomes true; then Modified turns true, ValueChanged
            /// fires and the cell area is repainted.
            /// </summary>
            private void ChangeValue() {
            	if(currValue is bool) {
                    currValue = !((bool)currValue);
            	} else {
                    currValue = true; // Any non-bool value means 'pushed'
            	}

                modified = true;
                if (ValueChanged != null)
                    ValueChanged(this, EventArgs.Empty);

                screenInterface.Invalidate(bounds);
            }

            #region IGridCellInPlaceEditor Members

            public bool Active
            {
                get
                {
                    return active;
                }
                set
                {
                    // Only a real change re-reads the cell value and repaints, so setting Active
                    // to true twice keeps an edit in progress.
                    if (value != active)
                    {
                        active = value;
                        if (active)
                        {
                            currValue = cell.Value;
                        }
                        screenInterface.Invalidate(bounds);
                    }
                }
            }

            public RectangleF Bounds
            {
                get
                {
                    return bounds;
                }
                set
                {
                    bounds = value;
                }
            }

            public IScreenInterface2 ScreenInterface
            {
                get
                {
                    return screenInterface;
                }
                set
                {
                    screenInterface = value;
                }
            }

            #endregion

            #region IGridCellEditor Members

            /// <summary>
            /// Paints the background through the viewer, then the box from the editor's working
            /// value rather than the cell's.
            /// </summary>
            public virtual void Draw(HybridGraphics g, CellAppearance appearance,
                HybridBrush selectionBrush, HybridBrush selectionTextBrush)
            {
                owner.DrawBackground(g, cell, bounds, appearance, selectionBrush);

                System.Windows.Forms.ButtonState state;
            	if(currValue is bool) {
                    state = (bool)currValue ? System.Windows.Forms.ButtonState.Checked :
                        System.Windows.Forms.ButtonState.Normal;
            	} else {
                    // Non-bool working values show as Inactive here, while the viewer draws them
                    // as Pushed.
                    state = System.Windows.Forms.ButtonState.Inactive;
            	}
                
                // Pushed is combined as a flag with the current state, so a checked box can show
                // as checked and pressed together.
                if (cbPressed)
                    state |= System.Windows.Forms.ButtonState.Pushed;

                RectangleF checkBoxRect = owner.GetCheckboxRect(bounds, cell.Alignment);

                ControlPaint.DrawCheckBox(g.Graphics, (int)Math.Round(checkBoxRect.X), (int)Math.Round(checkBoxRect.Y),
                    (int)Math.Round(checkBoxRect.Width), (int)Math.Round(checkBoxRect.Height), state);
            }

            public void OnMouseMove(FloatMouseEventArgs e)
            {
            }

            /// <summary>
            /// Presses outside the box are ignored. Capturing the mouse lets the release arrive
            /// here even after the pointer leaves the cell.
            /// </summary>
            public void OnMouseDown(FloatMouseEventArgs e)
            {
                if (owner.GetCheckboxRect(bounds, cell.Alignment).Contains(e.X, e.Y))
                {
                    cbPressed = true;
                    screenInterface.MouseCapturer = this;
                    screenInterface.Invalidate(bounds);
                }
            }

            public void OnMouseUp(FloatMouseEventArgs e)
            {
                if (cbPressed)
                {
                    // The toggle happens only if the release is also inside the box, so dragging
                    // off before releasing cancels the click.
                    if (owner.GetCheckboxRect(bounds, cell.Alignment).Contains(e.X, e.Y))
                    {
                        ChangeValue();
                    }
                    cbPressed = false;

                    // Capture is released whether or not the value changed.
                    screenInterface.MouseCapturer = null;
                }
            }

            public void OnMouseEnter(EventArgs e)
            {
            }

            public void OnMouseLeave(EventArgs e)
            {
            }

            public void OnMouseWheel(FloatMouseEventArgs e)
            {
            }

            public void OnKeyPress(KeyPressEventArgs e)
            {
                // Only the space character toggles; other keys are ignored.
                if(e.KeyChar == ' ') {
                	ChangeValue();
                }
            }

            public void OnKeyDown(KeyEventArgs e)
            {
            }

            public void OnKeyUp(KeyEventArgs e)
            {
            }

            public IGridCell Cell
            {
                get { return cell; }
            }

            public bool Modified
            {
                get { return modified; }
            }

            public object CellValue
            {
                get { return currValue; }
            }

            /// <summary>
            /// Reports Bool whatever the cell holds.
            /// </summary>
            public GaltaVan.Util.CellType CellType
            {
                get { return GaltaVan.Util.CellType.Bool; }
            }

            public event EventHandler ValueChanged;

            #endregion
        }
    }
}
