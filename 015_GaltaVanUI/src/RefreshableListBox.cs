#region Imports

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace GaltaVan.UI
{
    /// <summary>
    /// Listbox supporting items that need to be refreshed.
    /// </summary>
    [Designer(typeof(Designer))]
    public class RefreshableListBox: ListBox
    {
        // Margin on each side of the items in the listbox.        
        private const int HorizontalMargin = 8;
        private System.ComponentModel.Container components = null;
        private int hackCount = -1;

        /// <summary>
        /// Forces owner drawing with one fixed item height, so OnDrawItem paints every item and
        /// OnMeasureItem is not called per item.
        /// </summary>
        public RefreshableListBox()
        {
            InitializeComponent();
            DrawMode = DrawMode.OwnerDrawFixed;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void RefreshStrings()
        {
            // It's quicker to just reinvalidate the whole list box, than have .NET 
            // first to call OnMeasureItem, and then OnDrawItem.
            Invalidate();
        }

        private string GetItemString(int index)
        {
            // An index outside the list yields an empty string instead of throwing, so measuring
            // or drawing a stale index is harmless.
            if (index < 0 || index >= Items.Count)
                return "";

            return Items[index].ToString();
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);
            Graphics g = e.Graphics;  
          
            // Item height and width come from the item's text measured in the control font.
            String itemString = this.GetItemString(e.Index);
            Size size = g.MeasureString(itemString, Font).ToSize();
            e.ItemHeight = size.Height;
            e.ItemWidth = size.Width;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            Graphics g = e.Graphics;

            int index = e.Index;
            // A negative index occurs when the list is empty; it is clamped to 0, and
            // GetItemString then returns an empty string if no item exists.
            if (index < 0)
                index = 0;

            Font fnt = Font;
            string itemString = this.GetItemString(index);

            Brush brush;
            Pen borderpen;
            Brush backbrush;
            // Selected items use the system highlight brushes; every other item uses brushes built
            // from ForeColor and BackColor.
            if ( ( e.State & DrawItemState.Selected ) != 0 )
            {
                // If selected, draw the background and text with highlight colors.                
                brush = SystemBrushes.HighlightText;
                borderpen = SystemPens.HighlightText;
                backbrush = SystemBrushes.Highlight;
            }
            else
            {
                // If not selected, draw border and text
                brush = new SolidBrush(ForeColor);
                borderpen = new Pen(ForeColor);
                backbrush = new SolidBrush(BackColor);
            }
                        
            // The background is painted before the text so the text stays on top.
            e.DrawBackground();

            if ( ( e.State & DrawItemState.Focus ) != 0 )
            {                
                e.DrawFocusRectangle();
            }
            
            // And, all is well that ends well, draw the text...
            int x = e.Bounds.X + HorizontalMargin;
            int y = e.Bounds.Y;
            // The text rectangle starts HorizontalMargin pixels in from the left and is narrowed
            // by the same amount, so with bounds X=0 and width 100 the text fills 8 to 100.
            int w = e.Bounds.Width - HorizontalMargin;
            int height = e.Bounds.Height;
                               
            SizeF stringSize = g.MeasureString( itemString, fnt ).ToSize();

            g.DrawString( itemString, fnt, brush, new Rectangle( x, y, w, height ) );
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);            

            // Before the handle exists, the number of selected indices is recorded in hackCount.
            if ( !IsHandleCreated )
            {
                hackCount = SelectedIndices.Count;
            }
        }
        
        protected override void OnSelectedValueChanged(EventArgs e)
        {
            base.OnSelectedValueChanged (e);

            if (!this.IsHandleCreated)
            {
                hackCount = SelectedIndices.Count;
            }
        }

        #region Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        #region Designer
        /// <summary>
        /// Designer attached to the list box; it passes the property list to the base designer
        /// unchanged.
        /// </summary>
        internal sealed class Designer: System.Windows.Forms.Design.ControlDesigner
        {
            protected override void PreFilterProperties(IDictionary properties)
            {
                base.PreFilterProperties (properties);
            }
        }
        #endregion
    }
}
