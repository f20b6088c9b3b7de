/*
 * Presents the installed font families in a drop-down, drawing each name in its own face, and
 * keeps a block of recently chosen fonts at the top. The constructor enumerates
 * `FontFamily.Families` and passes each family to `addFont`. `addFont` builds a list sorted by
 * name, leaves out duplicate names and families that offer none of regular, bold or italic, and
 * flags symbol-charset fonts. `OnDrawItem` paints each row. `updateRecentSelection` runs when the
 * list drops down or focus leaves. It moves the chosen entry to the front and counts the front
 * block in `nRecentSelections`, and `OnDrawItem` draws a double line under the last entry of that
 * block.
 */
namespace GaltaVan.UI {
	
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	
	using GaltaVan.Util;
	using GaltaVan.Drawing;
	using System.Collections;
	using System.Runtime.InteropServices;
	using GaltaVan.Diagnostics;
	using GaltaVan.WinInterop.User;
	
	[Designer(typeof(FaceNameEdit.Designer))]
	public class FaceNameEdit : ComboBox
	{
		/// <summary>
		/// Caps the recent block at MaxDropDownItems minus this value, so that many non-recent rows
		/// can still show in the open list; with MaxDropDownItems 8, at most 6 entries are recent.
		/// </summary>
		const int MIN_NON_RECENT = 2;
		
		const int HORIZONTAL_MARGIN = 8;
		
		/// <summary>
		/// Compared with the LOGFONT charset of a test font to decide whether a family is drawn as
		/// a symbol font.
		/// </summary>
		const int SYMBOL_CHARSET = 2;
		
		/// <summary>
		/// Point size given to every entry's FontDescr, both for the charset test and for drawing.
		/// </summary>
		public static readonly float DEFAULT_FONT_HEIGHT = 13;
		
		/// <summary>
		/// Number of entries at the front of Items that form the recent block; the row at index
		/// nRecentSelections - 1 gets the separator line.
		/// </summary>
		private int nRecentSelections;
		
		private string faceText = "";
		
		/// <summary>
		/// Shared by every instance for measuring and drawing: typographic metrics, left-aligned,
		/// vertically centred, never wrapped.
		/// </summary>
		private static StringFormat stringFormat;
		
		static FaceNameEdit()
		{
			stringFormat = new StringFormat(StringFormat.GenericTypographic);
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Center;
			stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
		}
		
		public FaceNameEdit()
		{
			// Fixed owner drawing makes OnDrawItem responsible for painting every row and the
			// closed box.
			DrawMode = DrawMode.OwnerDrawFixed;
			
			Graphics aGraph = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
			
			FontFamily[] fontFamilies = FontFamily.Families;
			
			ArrayList fontList = new ArrayList();
			
			// The order of Families does not matter, because addFont inserts each entry at its
			// sorted position.
			for (int iFont = 0;iFont < fontFamilies.Length;iFont++)
			{
				addFont(fontFamilies[iFont], fontList);
			}
			
			FontEntry[] fonts = new FontEntry[fontList.Count];
			fontList.CopyTo( fonts );
			
			Items.AddRange(fonts);
			
			aGraph.Dispose();
		}
		
		/// <summary>
		/// Scans for the first entry whose name compares greater than the new one and inserts
		/// there; for a list holding Arial and Verdana, Tahoma stops the scan at Verdana and goes
		/// in at position 1, while an equal name returns without adding.
		/// </summary>
		private void addFont(FontFamily fd, ArrayList fontVec)
		{
			int insertPos = 0;
			
			for (insertPos = 0;insertPos < fontVec.Count;insertPos++)
			{
				FontEntry curEntry = (FontEntry)fontVec[insertPos];
				int cmp = curEntry.fontDescr.Name.CompareTo(fd.Name);
				
				if (cmp == 0) 
				{
					// Avoid duplicates (not sure why we would have duplicates?)
					return;
				}
				else if (cmp > 0)
					break;
			}
			
			// Regular is preferred, then bold, then italic; a family offering none of these never
			// enters the list.
			FontStyle style = FontStyle.Regular;
			if (! fd.IsStyleAvailable(FontStyle.Regular))
			{
				if (fd.IsStyleAvailable(FontStyle.Bold))
					style = FontStyle.Bold;
				else if (fd.IsStyleAvailable(FontStyle.Italic))
					style = FontStyle.Italic;
				else
					return;
			}
			
			FontDescr newDescr = new FontDescr(fd, DEFAULT_FONT_HEIGHT, style, GraphicsUnit.Point);
			
			// A concrete font at a 96 pixels-per-inch scale is built only to read its charset
			// through LOGFONT, and is disposed once the flag is known.
			Font testFont = newDescr.GetFont(GraphicsScale.FromPixel(96f)).CopyFont();

			GaltaVan.WinInterop.Gdi.LOGFONT logFont = new GaltaVan.WinInterop.Gdi.LOGFONT();
			testFont.ToLogFont(logFont);
			bool isSymbol = (logFont.lfCharSet == SYMBOL_CHARSET);

			testFont.Dispose();
			
			fontVec.Insert(insertPos, new FontEntry(newDescr, isSymbol, -1)); 
		}
		
		protected override void OnMeasureItem( MeasureItemEventArgs e )
		{
			base.OnMeasureItem(e);
			e.ItemHeight=100;
			if(e.Index<0) e.ItemHeight=30;
		}

		
		protected override void OnDrawItem(DrawItemEventArgs e) 
		{
			base.OnDrawItem(e);
			
			Graphics  graph = e.Graphics;
			
			// A negative index means the closed box is being painted with nothing selected, so the
			// first entry is shown there.
			int index = e.Index;
			if (index < 0)
				index = 0;
			
			FontEntry fontEntry = (FontEntry)Items[index];
			FontDescr fontDescr = fontEntry.fontDescr;
			
			String text = fontDescr.Name;
			
			Pen drawPen;
			Brush drawBrush;
			Brush bgBrush; 
			// Selected rows use the system highlight colours; other rows build their brush and pen
			// from the control's ForeColor and BackColor.
			if ((e.State & DrawItemState.Selected) != 0) 
			{
				drawBrush = SystemBrushes.HighlightText;
				drawPen = SystemPens.HighlightText;
				bgBrush = SystemBrushes.Highlight;
			}
			else
			{
				drawBrush = new SolidBrush(ForeColor);
				drawPen = new Pen(ForeColor, 1f);
				bgBrush = new SolidBrush(BackColor);
			}

			e.DrawBackground();

			if ((e.State & DrawItemState.Focus) != 0)
				e.DrawFocusRectangle();
			
			int x = e.Bounds.X + HORIZONTAL_MARGIN;
			int y = e.Bounds.Y;
			
			int w =  e.Bounds.Width - HORIZONTAL_MARGIN;
			int h = e.Bounds.Height;
			
			// The face name is written in the control's own font, and then x and w move past it
			// plus an 8-pixel gap, so the sample string is drawn in the symbol font beside it; a
			// 40-pixel name moves x from Bounds.X + 8 to Bounds.X + 56.
			if (fontEntry.isSymbol)
			{
				Size textSize = graph.MeasureString(fontDescr.Name, this.Font, 0, stringFormat).ToSize();
				
				graph.DrawString(fontDescr.Name, this.Font, drawBrush, 
					new Rectangle(x, y, w, h), 
					stringFormat);
				
				x += textSize.Width + 8;
				w -= textSize.Width + 8;

				text = "AbCdEfGhIj";
			}
			
			// The font is scaled to the device's vertical DPI, so rows match the screen's
			// resolution; the copy is disposed in the finally block even if drawing throws.
			Font drawFont = fontDescr.GetFont(GraphicsScale.FromPixel(graph.DpiY)).CopyFont();
			try
			{
				graph.DrawString(text, drawFont, drawBrush,
					new Rectangle(x, y, w, h), 
					stringFormat);
			}
			finally
			{
				if (drawFont != null)
					drawFont.Dispose();
			}
				
			// A double rule under the last recent entry separates the recent block from the full
			// sorted list.
			if (index == nRecentSelections - 1)
			{
				graph.DrawLine(drawPen, e.Bounds.X, e.Bounds.Bottom - 1, e.Bounds.Right, e.Bounds.Bottom - 1);
				graph.DrawLine(drawPen, e.Bounds.X, e.Bounds.Bottom - 3, e.Bounds.Right, e.Bounds.Bottom - 3);
			}
		}
		
		/// <summary>
		/// Guards against re-entry, because assigning SelectedIndex and changing Items inside
		/// updateRecentSelection raise selection events of their own.
		/// </summary>
		private bool settingSelectedIndex;
		
		/// <summary>
		/// A chosen font outside the recent block stays at its sorted position and a second
		/// reference to it is inserted at index 0. If the block is full, its last reference is
		/// removed first, so with a limit of 6 the count stays at 6. A font already in the block is
		/// taken out of the block and moved to the front.
		/// </summary>
		private void updateRecentSelection()
		{
			if (settingSelectedIndex)
				return;
			
			settingSelectedIndex = true;
			int iSelected = this.SelectedIndex;
			
			if (iSelected >= 0)
			{
				// If we are closing the drop-down list after pressing return, we dont wan't to rearrange the list to 
				// put the most recent font selection at the start of the list.
				if (iSelected > 0 || nRecentSelections == 0)
				{
					FontEntry selectedEntry = (FontEntry)SelectedItem;
					
					bool removedFirst = false;
					for (int iItem = 0; iItem < nRecentSelections; iItem++)
					{
						if (Items[iItem] == selectedEntry)
						{
							Items.RemoveAt(iItem);
							nRecentSelections--;
							removedFirst = true;
							break;
						}
					}
					
					// The limit only applies when nothing was taken out, since moving an existing
					// recent entry does not grow the block.
					if (! removedFirst && nRecentSelections >= (MaxDropDownItems - MIN_NON_RECENT))
					{
						nRecentSelections--;
						Items.RemoveAt(nRecentSelections);
					}
					
					Items.Insert(0, selectedEntry);
					nRecentSelections++;
					this.SelectedIndex = 0;
				}
			}
			settingSelectedIndex = false;
		}
		
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			object entry = SelectedItem;
			if (entry != null)
				faceText = entry.ToString();
			else
				faceText = "";
			
			base.OnSelectedIndexChanged(e);
		}
		
		/// <summary>
		/// Text typed into the box replaces the name taken from the last selection.
		/// </summary>
		protected override void OnTextChanged(EventArgs e)
		{
			faceText = base.Text;
			
			base.OnTextChanged(e);
		}
		
		/// <summary>
		/// The list is reordered when it opens and when focus leaves, rather than on each selection
		/// change, so the rows do not shift while the user is moving through them.
		/// </summary>
		protected override void OnDropDown(EventArgs e)
		{
			base.OnDropDown(e);
			
			updateRecentSelection();
		}
		
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			
			updateRecentSelection();
		}
		
		/// <summary>
		/// Takes the selected entry's name, or the typed text when nothing is selected, and looks
		/// it up with FindStringExact, which matches against each entry's ToString. It returns null
		/// when the typed text names no listed font. A recent copy and its sorted twin share one
		/// FontDescr, so either match gives the same result.
		/// </summary>
		public FontDescr getSelectedFont()
		{
			String faceName;
			
			object selection = SelectedItem;
			if (selection != null)
				faceName = ((FontEntry)selection).fontDescr.Name;
			else
				faceName = Text;
			
			int foundEntry = FindStringExact(faceName);
			if (foundEntry >= 0)
				return ((FontEntry)Items[foundEntry]).fontDescr;
			else
				return null;
		}
		
		private void wmReflectMeasureItem( ref Message msg )
		{
			// Reads the item id from the MEASUREITEMSTRUCT at the message's LParam and runs
			// OnMeasureItem with the current ItemHeight.
			MEASUREITEMSTRUCT mis = (MEASUREITEMSTRUCT)Marshal.PtrToStructure(msg.LParam, typeof(MEASUREITEMSTRUCT));
			using (Graphics graphics = this.CreateGraphics())
			{
				MeasureItemEventArgs mea = new MeasureItemEventArgs(graphics, mis.itemID, ItemHeight);
				OnMeasureItem(mea);
				mis.itemHeight = mea.ItemHeight;
				msg.Result = (IntPtr)1;
			}
		}
		
		protected override void WndProc(ref Message msg)
		{
			base.WndProc (ref msg);
		}
		
		/// <summary>
		/// Holds one list row; ToString returns the face name, which the combo box uses as display
		/// text and for exact-name lookups.
		/// </summary>
		private sealed class FontEntry 
		{
			internal FontEntry( FontDescr fontDescr, bool isSymbol, int height ) 
			{
				this.fontDescr = fontDescr;
				this.isSymbol = isSymbol;
				this.height = height;
			}
			
			public override string ToString() 
			{
				return fontDescr.Name;
			}
			
			internal FontDescr	fontDescr;
			internal bool		isSymbol;
			internal int		height;		// <0 indicates it needs to be calculated
		}
		
		#region Designer class
		
		/// <summary>
		/// Hides DrawMode, Sorted, ItemHeight and DropDownStyle from the designer's property grid.
		/// </summary>
		internal sealed class Designer : System.Windows.Forms.Design.ControlDesigner 
		{
			protected override void PreFilterProperties(System.Collections.IDictionary properties)
			{
				base.PreFilterProperties(properties);
				
				// We want to hide some properties to simplify the component usage, so we need 
				// to re-create the property descriptors with the correct Browsable attribute.
				
				properties["DrawMode"]     = TypeDescriptor.CreateProperty(
					typeof(FaceNameEdit), 
					(PropertyDescriptor)properties["DrawMode"], 
					new BrowsableAttribute(false));
				
				// Sorted also needs hiding because letting the list sort itself would move the
				// recent entries out of the front block that updateRecentSelection manages.
				properties["Sorted"]      = TypeDescriptor.CreateProperty(
					typeof(FaceNameEdit), 
					(PropertyDescriptor)properties["Sorted"], 
					new BrowsableAttribute(false));
				
				properties["ItemHeight"]      = TypeDescriptor.CreateProperty(
					typeof(FaceNameEdit), 
					(PropertyDescriptor)properties["ItemHeight"], 
					new BrowsableAttribute(false));
				
				properties["DropDownStyle"]      = TypeDescriptor.CreateProperty(
					typeof(FaceNameEdit), 
					(PropertyDescriptor)properties["DropDownStyle"], 
					new BrowsableAttribute(false));
				
			}
		}
		
		#endregion // Designer class

	}
}
