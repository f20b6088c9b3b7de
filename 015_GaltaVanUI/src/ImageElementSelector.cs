 /*
  * Implements a clickable image control whose regions ("elements") can be selected singly or in
  * groups, and whose look for each element is drawn from state images by a StateImageComposer. The
  * composer owns the images, the element regions and the per-element state-image indices, while
  * this control keeps a parallel ImageElement array holding Selected, Enabled and Text. Mouse
  * handlers update transient highlight flags, and each change runs updateSelection. That method
  * maps each element to a display state, falls back to a state the composer can show, and
  * invalidates the changed region. Any change to images, elements or indices goes through
  * stateImagesChanged, which resizes the element array and the per-element state buffers to the
  * composer's element count.
  */
 using DevExpress.Utils;
 using GaltaVan;
 using GaltaVan.Drawing;
 using GaltaVan.Util;
 using System;
 using System.ComponentModel;
 using System.ComponentModel.Design;
 using System.Drawing;
 using System.Runtime.InteropServices;
 using System.Runtime.Serialization.Formatters.Binary;
 using System.Windows.Forms;
 using System.Windows.Forms.Design;
using WinInterop = GaltaVan.WinInterop;



 namespace GaltaVan.UI
 {
	[Designer(typeof(ImageElementSelector.ImageElementSelectorDesigner))]
	public class ImageElementSelector : GaltaVan.UI.BorderedControl, DevExpress.Utils.IToolTipControlClient
	{
		/// <summary>
		/// Coloring modes for a multi-select drag that began on an element: COLORING_SELECT makes
		/// the elements passed over selected on release, and COLORING_DESELECT makes them
		/// deselected.
		/// </summary>
		private const int COLORING_NONE = 0;
		private const int COLORING_SELECT = 1;
		private const int COLORING_DESELECT = 2;
		/// <summary>
		/// Actions passed to clearHighlightedElements, saying how each highlighted element's
		/// selection changes before its highlight is dropped.
		/// </summary>
		private const int LEAVE_SELECTION = 0;
		private const int INVERT_SELECTION = 1;
		private const int SET_SELECTION = 2;

		private const int CLEAR_SELECTION = 3;
		/// <summary>
		/// Adds a design-time verb to the control so that state images can be loaded from an AVI
		/// file into the composer.
		/// </summary>
		internal sealed class ImageElementSelectorDesigner : ControlDesigner
		{
			public override DesignerVerbCollection Verbs
			{
				get
				{
					DesignerVerb[] verbs = new DesignerVerb[1];
					verbs[0] = new DesignerVerb("Extract images from AVI", new EventHandler(extractAVIVerbExecute));
					return new DesignerVerbCollection(verbs);
				}

			}

			/// <summary>
			/// After extraction the element array is set to null so that stateImagesChanged
			/// rebuilds it from the composer's new element count rather than keeping stale entries.
			/// </summary>
			private void extractAVIVerbExecute(Object sender, EventArgs e)
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.DefaultExt = "avi";
				openFileDialog.Filter = "AVI files (*.avi)|*.avi";

				if (openFileDialog.ShowDialog() == DialogResult.OK)
				{
					((ImageElementSelector)Control).composer.extractAVIImages(openFileDialog.FileName);
					((ImageElementSelector)Control).m_ImageElements = null;
					((ImageElementSelector)Control).stateImagesChanged();
				}
			}
		}
		private bool m_AllowDeselect = false;
		private bool m_AutoAssignStateIndices = false;
		private ImageElement[] m_ImageElements = null;
		private ElementSelectorSizeMode m_SizeMode = ElementSelectorSizeMode.NORMAL;
		/// <summary>
		/// Created lazily in OnPaint from BackColor, and disposed and nulled when BackColor changes
		/// so that the next paint builds it again.
		/// </summary>
		private Brush bkBrush = null;
		private bool isLeftButtonDown = false;
		/// <summary>
		/// Holds one of the COLORING_ constants; it is non-zero only between a multi-select mouse
		/// down on an enabled element and the matching mouse up.
		/// </summary>
		private int coloring = 0; // None
		private Point rubberBoxOrigin;
		private bool hasRubberBoxOrigin = false;
		private Rectangle currentRubberBox;
		private bool hasRubberBox = false;
		/// <summary>
		/// Set on a multi-select mouse down without Ctrl, meaning the existing selection is dropped
		/// on mouse up; until then getElementState draws selected elements as if they were not
		/// selected.
		/// </summary>
		private bool pendingClear = false;
		/// <summary>
		/// Static handles shared by every instance and used only by drawRubberBox; the pen is drawn
		/// in XOR mode, so drawing the same box twice restores the pixels under it.
		/// </summary>
		private static IntPtr hXorPen = WinInterop.Gdi.CreatePen(0, 1, WinInterop.Gdi.RGB(Color.White));
		private static IntPtr hNullBrush = WinInterop.Gdi.GetStockObject(5);
		private IImageElementHitTester hitTester = null;
		private ElementSelectionMode m_selectionMode = ElementSelectionMode.SINGLE;
		/// <summary>
		/// Template of per-state image indices that stateImagesChanged repeats, group by group,
		/// across the state images when auto-assignment is on.
		/// </summary>
		private StateImageIndices m_DefaultStateImageIndices = null;
		[Category("Action")]
		public event EventHandler SelectionChanged;

		[Category("Action")]
		public event EventHandler SelectionChanging;
		private StateImageComposer composer = new StateImageComposer();
		/// <summary>
		/// currentState and isHighlighted always have the composer's element count as their length,
		/// which can be smaller than m_ImageElements when the element array is longer; loops over
		/// elements therefore use these lengths.
		/// </summary>
		private int[] currentState = new int[0];
		private Point imageTopLeft = new Point(0, 0);
		/// <summary>
		/// Last element that color() handled, so a drag staying inside one element does not process
		/// it again; reset to -1 on mouse up.
		/// </summary>
		private int indexLastColoredElement = -1;
		private bool[] isHighlighted = new bool[0];
		/// <summary>
		/// Element under the cursor while no drag is active, or -1; it is cleared on every mouse
		/// move and set again only in the plain hover branch.
		/// </summary>
		private int hoverElement = -1;
		private ToolTipController toolTipController = new ToolTipController();
		private bool showToolTips = true;
		private bool m_AutoAssignRegions = true;

		public ImageElementSelector()
		{
			// This prevents the unbuffered drawing from erasing outside the rectangle.
			SetStyle(ControlStyles.Opaque, true);

			// Register with the tooltip controller
			toolTipController.AddClientControl(this);
			// Activate the tooltip controller immediately
			toolTipController.Active = true;
			// The handler leaves the size calculation unchanged; the remaining settings place a
			// beaked tooltip below and to the right of the cursor.
			toolTipController.CalcSize += new ToolTipControllerCalcSizeEventHandler(toolTipController_CalcSize);
			toolTipController.ShowBeak = true;
			toolTipController.ToolTipLocation = ToolTipLocation.BottomRight;
		}

		/// <summary>
		/// Releases the tooltip controller, the composer and the cached background brush only when
		/// disposing is true; the shared static GDI handles are not touched here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				toolTipController.Active = false;
				toolTipController.Dispose();

				composer.Dispose();
				if (bkBrush != null)
				{
					bkBrush.Dispose();
				}
				bkBrush = null;
			}

			base.Dispose(disposing);
		}

		public void initDropDownToolTip()
		{
		}

		[Category("Appearance"), DefaultValue(true)]
		public bool ShowToolTips
		{
			get
			{
				return showToolTips;
			}
			set
			{
				showToolTips = value;
			}
		}
		/// <summary>
		/// Indicates whether deselection of all items is possible.
		/// </summary>
		[DefaultValue(false), Category("Behavior"), Description("Allows all elements to be deselected")]
		public bool AllowDeselect
		{
			get
			{
				return m_AllowDeselect;
			}
			set
			{
				m_AllowDeselect = value;
			}
		}

		// Indicates wether lement should be considered having uninitialized image indices.
		// Used when autoassigning test in elements
		private bool isImageElementUninitialized(ImageElement element)
		{
			// Only enabled elements with no tooltip text can count as uninitialized. With
			// auto-assignment on, every such element counts, so the trailing trim in
			// stateImagesChanged removes all trailing enabled, text-less elements beyond the
			// composer's count.
			if (element.Text == null && element.Enabled)
			{
				if (m_AutoAssignStateIndices)
				{
					return true;
				}

				// Without auto-assignment, an element counts as uninitialized only if no state has
				// an image index other than -1.
				for (int i = 0; i < StateImageState.getNumStates(); i++)
				{
					if (element.ImageIndices.getStateImageIndex(i) != -1)
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Central refresh run after any change to state images, default indices or elements. It
		/// reassigns or resizes the composer's per-element indices, recomputes regions if enabled,
		/// fits m_ImageElements to the composer's element count, reallocates currentState and
		/// isHighlighted (which drops every highlight) and repaints.
		/// </summary>
		private void stateImagesChanged()
		{
			StateImage[] stateImages = composer.getStateImages();
			int numImages = (stateImages != null) ? stateImages.Length : 0;

			// Auto-assignment starts from a clean composer table and fills it below; otherwise the
			// composer is only told how many elements exist, so indices set earlier through
			// setElementImageIndices stay.
			if (m_AutoAssignStateIndices)
			{
				composer.resetElementStateImages();
			}
			else
			{
				composer.setNumElements((m_ImageElements == null) ? 0 : m_ImageElements.Length);
			}

			if (numImages > 0 && m_AutoAssignStateIndices)
			{
				if (m_DefaultStateImageIndices != null)
				{

					int indicesPerGroup = m_DefaultStateImageIndices.getNumStateImages();

					if (indicesPerGroup > 0)
					{
						// Group count rounds up, so a partial group still gets an element. For
						// example, 7 images with 3 indices per group give (7 + 2) / 3 = 3 groups,
						// one per element index g.
						int numGroups = (numImages + indicesPerGroup - 1) / indicesPerGroup;

						for (int g = 0; g < numGroups; g++)
						{
							for (int i = 0; i < StateImageState.getNumStates(); i++)
							{
								int index = m_DefaultStateImageIndices.getStateImageIndex(i);
								if (index >= 0)
								{
									// Shifts the template index into group g. With 3 per group, a
									// template index of 1 becomes 7 for group 2, and since 7 is
									// not below 7 images that state gets -1 (no image).
									index += g * indicesPerGroup;
								}

								if (index >= 0 && index < numImages)
								{
									composer.setElementStateImage(g, i, index);
								}
								else
								{
									composer.setElementStateImage(g, i, -1);
								}
							}
						}
					}
				}

			}

			// Regions are derived by the composer after the indices are in place, so they match
			// the images just assigned.
			if (m_AutoAssignRegions)
			{
				composer.autoAssignRegions();
			}

			int numElements = composer.getNumElements();

			// Grows the element array to the composer's count; existing entries keep their
			// position, and only the new tail gets fresh ImageElements bound to this selector.
			if (m_ImageElements == null || numElements > m_ImageElements.Length)
			{
				int origImageElementLength = 0;

				if (m_ImageElements == null)
				{
					m_ImageElements = new ImageElement[numElements];
				}
				else
				{
					origImageElementLength = m_ImageElements.Length;
					m_ImageElements = (ImageElement[])MemUtilities.realloc(m_ImageElements, numElements);
				}

				for (int i = origImageElementLength; i < numElements; i++)
				{
					m_ImageElements[i] = new ImageElement();
					m_ImageElements[i].setElementSelector(this);
				}
			}
			else if (m_ImageElements.Length > numElements && m_AutoAssignStateIndices)
			{
				// Remove unused, trailing uninitialized elements
				int numRemove = 0;
				// Walks back from the end, stopping at the first initialized element or once the
				// length reaches the composer's count, so elements holding text or set indices are
				// never removed.
				for (; m_ImageElements.Length - numRemove > numElements; numRemove++)
				{
					if (!isImageElementUninitialized(m_ImageElements[m_ImageElements.Length - numRemove - 1]))
					{
						break;
					}
				}

				if (numRemove > 0)
				{
					m_ImageElements = (ImageElement[])MemUtilities.realloc(m_ImageElements, m_ImageElements.Length - numRemove);
				}
			}

			// New buffers reset every element to default state and drop every highlight, so this
			// must not run in the middle of a drag if highlights are to survive.
			currentState = new int[numElements];
			isHighlighted = new bool[numElements];
			updateSelection();
		}

		/// <summary>
		/// Converts client coordinates to image coordinates by subtracting imageTopLeft, then asks
		/// the custom hit tester if one is set, otherwise the composer. Callers treat any negative
		/// result as no element.
		/// </summary>
		private int findElement(int x, int y)
		{
			x -= imageTopLeft.X;
			y -= imageTopLeft.Y;

			int element;

			if (hitTester != null)
			{
				element = hitTester.elementAt(x, y);
			}
			else
			{
				element = composer.elementAt(x, y);
			}

			return element;
		}

		/// <summary>
		/// True only when the point is inside the client area and inside the base image's bounds.
		/// For example, with imageTopLeft (40, 10) and a 120x80 image, client point (159, 89) is
		/// inside and (160, 89) is not.
		/// </summary>
		private bool InsideImage(int x, int y)
		{
			if (!ClientRectangle.Contains(x, y))
			{
				return false;
			}

			Image baseImage = composer.getBaseImage();
			if (baseImage == null)
			{
				return false;
			}

			Size imageSize = baseImage.Size;
			x -= imageTopLeft.X;
			y -= imageTopLeft.Y;

			return x >= 0 && x < imageSize.Width && y >= 0 && y < imageSize.Height;
		}

		/// <summary>
		/// Chooses the ideal display state for one element before fallback. Disabled wins over
		/// everything, and outside the image only the plain selected state is shown. Inside the
		/// image, highlights shown during a press or drag come first, then selection, then hover.
		/// </summary>
		private int getElementState(int elementIndex, bool insideImage)
		{
			if (m_ImageElements != null && m_ImageElements.Length > elementIndex && !m_ImageElements[elementIndex].Enabled)
			{
				return StateImageState.DISABLED;
			}

			int state = StateImageState.NORMAL;

			if (!insideImage)
			{
				if (getSelected(elementIndex))
				{
					state = StateImageState.SELECTED;
				}
			}
			else
			{
				// A highlighted element is one touched by the current press, coloring drag or
				// rubber box, so its state previews the result of releasing the mouse.
				if (isHighlighted[elementIndex])
				{
					if (hasRubberBox)
					{
						// A rubber box inverts selection on release, so elements that will end up
						// selected (unselected ones, or all of them when pendingClear is set) show
						// COLORED, and elements that will be deselected show COLORED_UNSELECTED.
						if (pendingClear || !getSelected(elementIndex))
						{
							state = StateImageState.COLORED;
						}
						else
						{
							state = StateImageState.COLORED_UNSELECTED;
						}
					}
					else if (coloring == COLORING_DESELECT)
					{
						state = StateImageState.COLORED_UNSELECTED;
					}
					else if (m_selectionMode == ElementSelectionMode.SINGLE && elementIndex != hoverElement)
					{
						state = StateImageState.COLORED_SELECTED;
					}
					else
					{
						state = StateImageState.COLORED;
					}
				}
				else if (getSelected(elementIndex))
				{
					// While a clear is pending, a selected element is drawn as normal because
					// mouse up will deselect it.
					if (!pendingClear)
					{
						state = StateImageState.SELECTED;
					}
					else
					{
						state = StateImageState.NORMAL;
					}
				}

				// Hover highlighting is added only while no button is held, and only on top of the
				// plain normal or selected states.
				if (elementIndex == hoverElement && !isLeftButtonDown)
				{
					if (state == StateImageState.SELECTED)
					{
						state = StateImageState.SELECTED_HIGHLIGHTED;
					}
					else if (state == StateImageState.NORMAL)
					{
						state = StateImageState.HIGHLIGHTED;
					}
				}
			}

			return state;
		}

		/// <summary>
		/// Fills currentState with a state the composer can show for each element, then hands it to
		/// the composer, which returns the area that changed; only that area, shifted to client
		/// coordinates, is invalidated. Without a window handle the states are computed but nothing
		/// is drawn.
		/// </summary>
		public void updateSelection(bool insideImage)
		{
			for (int i = 0; i < currentState.Length; i++)
			{
				// This strategy for state selection goes from most specific state to the least particular
				int state = getElementState(i, insideImage);

				bool useColored = false;
				// Falls back until the composer has an image for the state or the state is 0.
				// COLORED and SELECTED each try the other once before NORMAL; useColored records
				// that this swap has been done, which prevents endless alternation. For example,
				// COLORED_SELECTED with no image tries HIGHLIGHTED, then NORMAL.
				while (state != 0 && !composer.hasState(i, state))
				{
					switch (state)
					{
						case (StateImageState.COLORED_SELECTED): state = StateImageState.HIGHLIGHTED; break;
						case (StateImageState.DISABLED): state = StateImageState.NORMAL; break;

						case (StateImageState.HIGHLIGHTED): state = StateImageState.NORMAL; break;
						case (StateImageState.SELECTED_HIGHLIGHTED): state = StateImageState.SELECTED; break;

						case (StateImageState.COLORED_UNSELECTED): state = StateImageState.NORMAL; break;

						case (StateImageState.COLORED):
							if (useColored)
							{
								state = StateImageState.NORMAL;
							}
							else
							{
								state = StateImageState.SELECTED;
								useColored = true;
							}
							break;

						case (StateImageState.SELECTED):
							if (useColored)
							{
								state = StateImageState.NORMAL;
							}
							else
							{
								state = StateImageState.COLORED;
								useColored = true;
							}
							break;

						// Any other unsupported state falls to DISABLED, which then falls to
						// NORMAL.
						default: state = StateImageState.DISABLED; break;
					}
				}

				currentState[i] = state;
			}

			if (IsHandleCreated)
			{
				// The returned region is owned here and disposed in the finally block even if
				// Invalidate throws.
				Region region = composer.setCurrentState(currentState);
				try
				{
					if (region != null)
					{
						if (imageTopLeft.X != 0 || imageTopLeft.Y != 0)
						{
							region.Translate(imageTopLeft.X, imageTopLeft.Y);
						}

						Invalidate(region);
					}
				}
				finally
				{
					if (region != null)
					{
						region.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Overload that works out from the current cursor position whether the pointer is over the
		/// image, for callers that have no mouse event coordinates.
		/// </summary>
		private void updateSelection()
		{
			Point cursorPos = PointToClient(Control.MousePosition);

			bool insideImage = InsideImage(cursorPos.X, cursorPos.Y);

			updateSelection(insideImage);
		}

		/// <summary>
		/// A hit tester replaces the composer for both point and rectangle hit tests, in
		/// findElement and setRubberBox.
		/// </summary>
		public void setHitTester(IImageElementHitTester hitTester)
		{
			this.hitTester = hitTester;
		}

		public IImageElementHitTester getHitTester()
		{
			return hitTester;
		}

		/// <summary>
		/// Selects the element with the specified index and deselects all other elements.
		/// A -1 index deselects all elements.
		/// </summary>
		/// <param name="index">
		/// The index of the single selected element.
		/// </param>
		public void setSelectedElement(int index)
		{
			// Disabled elements keep their selection, since setSelected ignores them, and an index
			// of -1 or any value outside the range leaves every enabled element deselected.
			for (int i = 0; i < currentState.Length; i++)
			{
				setSelected(i, i == index);
			}

			updateSelection();
			OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Selects the elements with the specified elements and deselects all other elements.
		/// </summary>
		/// <param name="indices">
		/// The indices of the selected elements.
		/// </param>
		public void setSelectedIndices(int[] indices)
		{
			// All enabled elements are deselected first, then the listed ones selected; duplicates
			// in the list have no further effect.
			for (int i = 0; i < currentState.Length; i++)
			{
				setSelected(i, false);
			}

			for (int i = 0; i < indices.Length; i++)
			{
				setSelected(indices[i], true);
			}

			updateSelection();
			OnSelectionChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Indicates whether an element is selected
		/// </summary>
		/// <param name="index">
		/// The index of the item to check for selection.
		/// </param>
		/// <returns>
		/// True if the specified element is selected, false otherwise.
		/// </returns>
		public bool getSelected(int index)
		{
			// Indices at or beyond the element array's length read as not selected.
			return m_ImageElements != null && index < m_ImageElements.Length && m_ImageElements[index].Selected;
		}

		/// <summary>Selects or deselects the element with the specified index.</summary>
		/// <param name="index">The index of the item to select.</param>
		/// <param name="selected"> true to select the specified element/index, otherwise, false to deselect the specified element/index.</param>
		public void setSelected(int index, bool selected)
		{
			// Requests for disabled elements or indices past the end of the array are ignored;
			// nothing is repainted or raised here, so callers must run updateSelection themselves.
			if (m_ImageElements != null && index < m_ImageElements.Length && m_ImageElements[index].Enabled)
			{
				m_ImageElements[index].Selected = selected;
			}
		}

		/// <summary>Get the currently selected element index.</summary>
		/// <returns>
		/// The index of the selected element, or -1 if no single element is selected.
		/// </returns>
		public int getSelectedElement()
		{
			// Returns at the second selected element found, so a result of -1 means either no
			// selection or more than one.
			int index = -1;

			for (int i = 0; i < currentState.Length; i++)
			{
				if (getSelected(i))
				{
					if (index >= 0)
					{
						return -1;
					}
					else
					{
						index = i;
					}
				}
			}

			return index;
		}

		/// <summary>Get an array of indices of all selected elements.</summary>
		/// <returns>
		/// An array of indices of all selected elements.
		/// </returns>
		public int[] getSelectedElements()
		{
			IntVector selected = new IntVector();

			for (int i = 0; i < currentState.Length; i++)
			{
				if (getSelected(i))
				{
					selected.Add(i);
				}
			}

			return selected.ToArray();
		}

		/// <summary>
		/// Get an array of indices of all selected elements.
		/// Elements that are currently being selected are considered selected.
		/// </summary>
		/// <returns>
		/// An array of indices of all selected elements.
		/// </returns>
		public int[] getPendingSelectedElements()
		{
			// During a press, elements are listed by their preview state instead of their Selected
			// flag. An element showing COLORED or SELECTED is counted as one that will be selected
			// when the button is released.
			if (isLeftButtonDown)
			{
				IntVector selected = new IntVector();

				Point cursorPos = PointToClient(Control.MousePosition);

				bool insideImage = InsideImage(cursorPos.X, cursorPos.Y);

				for (int i = 0; i < currentState.Length; i++)
				{
					int stateIndex = getElementState(i, insideImage);
					if (stateIndex == StateImageState.COLORED || stateIndex == StateImageState.SELECTED)
					{
						selected.Add(i);
					}
				}

				return selected.ToArray();
			}
			else
			{
				return getSelectedElements();
			}
		}

		/// <summary>
		/// Draws the box through the raw device context with the XOR pen and the stock brush
		/// handle, so calling it a second time with the same rectangle erases the box.
		/// </summary>
		private void drawRubberBox(Graphics g)
		{
			if (hasRubberBox)
			{
				IntPtr hdc = g.GetHdc();
				WinInterop.Gdi.SelectObject(hdc, hXorPen);
				WinInterop.Gdi.SelectObject(hdc, hNullBrush);
				WinInterop.Gdi.SetROP2(hdc, 7); // R2_XORPEN
				WinInterop.Gdi.Rectangle(hdc, currentRubberBox.X, currentRubberBox.Y, currentRubberBox.Right, currentRubberBox.Bottom);
				g.ReleaseHdc(hdc);
			}
		}

		/// <summary>
		/// Because the control is opaque, the background is painted here as four strips around the
		/// image: the left strip over the full height, the top strip, the right strip and the
		/// bottom strip. The composer then paints the image on top and the rubber box is drawn
		/// last.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			Graphics graphics = pe.Graphics;
			int width = Width;
			int height = Height;

			Size imageSize;
			Image baseImage = composer.getBaseImage();

			if (baseImage != null)
			{
				imageSize = baseImage.Size;
			}
			else
			{
				imageSize = new Size(0, 0);
			}

			int imageWidth = imageSize.Width;
			int imageHeight = imageSize.Height;
			int x = imageTopLeft.X;
			int y = imageTopLeft.Y;

			if (bkBrush == null)
			{
				bkBrush = new SolidBrush(BackColor);
			}

			graphics.FillRectangle(bkBrush, 0, 0, x, height);
			graphics.FillRectangle(bkBrush, x, 0, width - x, y);
			graphics.FillRectangle(bkBrush, x + imageWidth, y, width - x - imageWidth, height - y);
			graphics.FillRectangle(bkBrush, x, y + imageHeight, imageWidth, height - y - imageHeight);


			composer.paint(graphics, x, y);
			drawRubberBox(graphics);
		}


		private void clearSelection()
		{
			for (int i = 0; i < currentState.Length; i++)
			{
				setSelected(i, false);
			}
		}

		/// <summary>
		/// Marks only the element at index as highlighted; -1 clears every highlight.
		/// </summary>
		private void setHighlighted(int index)
		{
			for (int i = 0; i < isHighlighted.Length; i++)
			{
				isHighlighted[i] = i == index;
			}
		}

		/// <summary>
		/// Applies the given action to each highlighted element's selection and then clears every
		/// highlight; LEAVE_SELECTION only clears the highlights.
		/// </summary>
		private void clearHighlightedElements(int selectionAction)
		{
			for (int i = 0; i < isHighlighted.Length; i++)
			{
				switch (selectionAction)
				{
					case (INVERT_SELECTION):
						if (isHighlighted[i])
						{
							setSelected(i, !getSelected(i));
						}
						break;

					case (SET_SELECTION):
						if (isHighlighted[i])
						{
							setSelected(i, true);
						}
						break;

					case (CLEAR_SELECTION):
						if (isHighlighted[i])
						{
							setSelected(i, false);
						}
						break;
				}

				isHighlighted[i] = false;
			}
		}

		private bool hasHighlightedElement()
		{
			for (int i = 0; i < isHighlighted.Length; i++)
			{
				if (isHighlighted[i])
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds the element under the point to the highlighted set during a coloring drag. It
		/// returns true only when an enabled element becomes newly highlighted, and it never
		/// removes highlights, so the coloring accumulates along the drag path.
		/// </summary>
		private bool color(int x, int y)
		{
			if (coloring == COLORING_NONE)
			{
				return false;
			}

			bool changed = false;
			int element = findElement(x, y);
			if (element >= 0 && element != indexLastColoredElement && m_ImageElements[element].Enabled)
			{
				if (!isHighlighted[element])
				{
					changed = true;
				}

				isHighlighted[element] = true;
				indexLastColoredElement = element;
			}

			return changed;
		}

		/// <summary>
		/// Erases the previous box by XOR-drawing it again, stores the new rectangle and rebuilds
		/// the highlight set from the enabled elements inside it, then draws the new box. It
		/// returns true if a box was erased or the highlight set changed.
		/// </summary>
		private bool setRubberBox(Rectangle rectangle)
		{
			bool changed = false;

			using (Graphics graphics = CreateGraphics())
			{
				if (hasRubberBox)
				{
					this.drawRubberBox(graphics);
					changed = true;
				}

				this.currentRubberBox = rectangle;
				this.hasRubberBox = true;

				// Calculate the new selection

				// Normalize the rectangle
				Rectangle normalized = this.currentRubberBox;
				// The drag may run up or left of its origin, which gives a negative width or
				// height; the rectangle is flipped so it has a positive size before hit testing.
				if (normalized.Width < 0)
				{
					normalized.X = currentRubberBox.Right;
					normalized.Width = -this.currentRubberBox.Width;
				}
				if (normalized.Height < 0)
				{
					normalized.Y = currentRubberBox.Bottom;
					normalized.Height = -currentRubberBox.Height;
				}

				// Hit tests work in image coordinates, so the box is moved by minus imageTopLeft,
				// matching findElement.
				normalized.Offset(-imageTopLeft.X, -imageTopLeft.Y); // Adjust position relative to image


				int[] elements;

				if (hitTester != null)
				{
					elements = hitTester.elementsInRect(normalized);
				}
				else
				{
					elements = composer.elementsInRect(normalized);
				}

				bool[] newSelection = new bool[isHighlighted.Length];
				for (int i = 0; i < elements.Length; i++)
				{
					if (m_ImageElements[elements[i]].Enabled)
					{
						newSelection[elements[i]] = true;
					}
				}

				// Update the highlighting
				for (int i = 0; i < isHighlighted.Length; i++)
				{
					if (newSelection[i] != isHighlighted[i])
					{
						changed = true;
					}

					isHighlighted[i] = newSelection[i];
				}

				this.drawRubberBox(graphics);
			}

			return changed;
		}

		//
		//	Private Method  : clearRubberBox
		//	Description     : First draws over any rubber band in the window, then it clears
		//						the highlighting of the elements.
		//
		private bool clearRubberBox()
		{
			// Erasing uses the same XOR drawing as setRubberBox, so the box must still be on
			// screen when this runs.
			Graphics graphics = CreateGraphics();
			bool changed = false;

			if (hasRubberBox)
			{
				this.drawRubberBox(graphics);
				changed = true;
			}

			this.hasRubberBox = false;

			clearHighlightedElements(LEAVE_SELECTION);

			graphics.Dispose();

			return changed;
		}

		/// <summary>
		/// Aborts a drag without applying it: the box and highlights go, all press state is reset
		/// and mouse capture is released.
		/// </summary>
		private void cancelRubberBox()
		{
			clearRubberBox();
			this.isLeftButtonDown = false;
			this.hasRubberBoxOrigin = false;
			this.pendingClear = false;
			Capture = false;
		}

		/// <summary>
		/// Updates the drawing position of the image.
		/// </summary>
		private void updateSizeMode()
		{
			// Before the handle exists this does nothing; OnHandleCreated runs it again.
			// ElementSelectorSizeMode.Manual has no case, so a manually set imageTopLeft is kept.
			if (IsHandleCreated)
			{
				switch (m_SizeMode)
				{
					case (ElementSelectorSizeMode.NORMAL):
						imageTopLeft.X = 0;
						imageTopLeft.Y = 0;
						break;

					case (ElementSelectorSizeMode.CENTER_IMAGE):
						Image image = composer.getBaseImage();
						if (image != null)
						{
							Size imageSize = image.Size;
							// Centers the base image, for example a 200-pixel-wide control and a
							// 120-pixel image give X = (200 - 120) / 2 = 40. An image larger than
							// the control gives a negative offset.
							imageTopLeft.X = (Width - imageSize.Width) / 2;
							imageTopLeft.Y = (Height - imageSize.Height) / 2;
						}
						break;

					case (ElementSelectorSizeMode.AUTO_SIZE):
						imageTopLeft.X = 0;
						imageTopLeft.Y = 0;
						Image image2 = composer.getBaseImage();
						if (image2 != null)
						{
							// Setting ClientSize can raise OnResize, which calls this method
							// again; the second pass assigns the same size.
							ClientSize = image2.Size;
						}
						break;

				}
				Invalidate();
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			updateSizeMode();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			updateSizeMode();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);

			if (bkBrush != null)
			{
				bkBrush.Dispose();
			}

			bkBrush = null;
		}

		/// <summary>
		/// Resolves the move in one of three ways: extend a coloring drag, resize the rubber box,
		/// or track the hovered element. It then refreshes states and raises SelectionChanging when
		/// the pending result has changed.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			bool changing = false;
			int oldHoverElement = hoverElement;
			hoverElement = -1;

			bool insideImage = InsideImage(e.X, e.Y);

			if (coloring != COLORING_NONE)
			{
				if (color(e.X, e.Y))
				{
					changing = true;
				}
			}
			else if (hasRubberBoxOrigin)
			{
				Rectangle rect;
				RectangleUtil.setAbsolute(out rect, rubberBoxOrigin.X, rubberBoxOrigin.Y, e.X, e.Y);

				if (setRubberBox(rect))
				{
					changing = true;
					insideImage = true; // The rubber box can generate highlighting all the way to the edge
				}
			}
			else
			{
				hoverElement = findElement(e.X, e.Y);
				// A hover change counts as a pending change only while the button is held, that
				// is, while a single-mode press is dragged over other elements.
				if (hoverElement != oldHoverElement && isLeftButtonDown)
				{
					changing = true;
				}
			}


			updateSelection(insideImage);

			if (changing)
			{
				OnSelectionChanging(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Commits the press. In multi mode it drops a pending selection, then applies the coloring
		/// or rubber box. In single mode it selects the highlighted element or handles deselection.
		/// Both modes then reset press state and raise SelectionChanged.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left)
			{
				if (m_selectionMode == ElementSelectionMode.MULTIPLE)
				{
					// Releasing off the image, when no rubber box drag began, discards the
					// highlights and the pending clear without changing the selection.
					if (!(InsideImage(e.X, e.Y) || hasRubberBoxOrigin))
					{
						clearHighlightedElements(LEAVE_SELECTION);
						coloring = COLORING_NONE;
						indexLastColoredElement = -1;
						pendingClear = false;
						updateSelection(false);
					}
					else // Inside image
					{
						// The pending clear runs before the highlights are applied, so a plain
						// click or drag replaces the selection, while a Ctrl-drag adds to it or
						// removes from it.
						if (pendingClear)
						{
							clearSelection();
						}

						if (coloring == COLORING_SELECT)
						{
							clearHighlightedElements(SET_SELECTION);
						}
						else if (coloring == COLORING_DESELECT)
						{
							clearHighlightedElements(CLEAR_SELECTION);
						}

						coloring = COLORING_NONE;
						indexLastColoredElement = -1;
						if (hasRubberBoxOrigin)
						{
							if (hasRubberBox)
							{
								// The rubber box inverts the highlighted elements. After a pending
								// clear, every one of them becomes selected; with Ctrl held they
								// toggle.
								clearHighlightedElements(INVERT_SELECTION);
							}
							clearRubberBox();
							hasRubberBoxOrigin = false;
							Capture = false;
						}
					}
				}
				else // Single select
				{
					Rectangle clientRectangle = ClientRectangle;
					if (!(clientRectangle.Contains(e.X, e.Y)))
					{
						clearHighlightedElements(LEAVE_SELECTION);
						isLeftButtonDown = false;
						updateSelection(false);
						return;
					}

					if (!isLeftButtonDown && !hasHighlightedElement()) // Mouse move + mouse up means highlight element
					{
						if (hoverElement >= 0)
						{
							isHighlighted[hoverElement] = true;
						}
					}

					// The released-over element is selected only if it is still the highlighted
					// one, so pressing one element and releasing over another selects neither.
					if (hoverElement >= 0 && isHighlighted[hoverElement])
					{
						clearSelection();
						clearHighlightedElements(SET_SELECTION);
					}
					else if (m_AllowDeselect && !hasHighlightedElement())
					{
						// With AllowDeselect, releasing on empty image space or outside the image
						// clears the whole selection.
						if (hoverElement < 0)
						{
							if (ClientRectangle.Contains(e.X, e.Y))
							{
								clearSelection();
							}
						}
						else
						{
							clearHighlightedElements(LEAVE_SELECTION);
						}
					}
					else
					{
						clearHighlightedElements(LEAVE_SELECTION);
					}
				}

				isLeftButtonDown = false;
				pendingClear = false;
				OnSelectionChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Left press starts a gesture. In single mode it highlights the enabled element under the
		/// cursor. In multi mode it starts a coloring drag on an element or a rubber box elsewhere.
		/// A right press during a drag cancels the rubber box.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			if (e.Button == MouseButtons.Left)
			{
				isLeftButtonDown = true;
				int element = findElement(e.X, e.Y);
				// Disabled elements are treated as empty space, so pressing one in multi mode
				// starts a rubber box.
				if (element >= 0 && !m_ImageElements[element].Enabled)
				{
					element = -1;
				}
				bool changing = false;

				if (m_selectionMode == ElementSelectionMode.SINGLE)
				{
					if (element >= 0)
					{
						setHighlighted(element);
						changing = true;
					}
					else if (m_AllowDeselect)
					{
						setHighlighted(-1);
						changing = true;
					}
				}
				else
				{
					Keys modifierKeys = Control.ModifierKeys;
					// No ctrl key down, so pending clearance of selection
					if ((modifierKeys & Keys.Control) != Keys.Control)
					{
						pendingClear = true;
						changing = true;
					}

					// Click inside image
					if (element >= 0)
					{
						// With a pending clear every element counts as unselected, so the drag
						// always selects; with Ctrl held, starting on a selected element makes the
						// drag deselect.
						bool wasSelected = !pendingClear && getSelected(element);
						coloring = wasSelected ? COLORING_DESELECT : COLORING_SELECT;
						color(e.X, e.Y);
						changing = true;
					}
					else  // Click outside mage
					{
						coloring = COLORING_NONE;
						this.rubberBoxOrigin = new Point(e.X, e.Y);
						this.hasRubberBoxOrigin = true;
						// Capture keeps mouse moves and the release coming to this control when
						// the rubber box is dragged past its edges.
						Capture = true;
					}
				}

				if (changing)
				{
					updateSelection();
					OnSelectionChanging(EventArgs.Empty);
				}
			}

			if (e.Button == MouseButtons.Right)
			{
				cancelRubberBox();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			updateSelection();

			OnSelectionChanging(EventArgs.Empty);

		}

		/// <summary>
		/// The element is located by reference, and its per-state indices are copied into the
		/// composer at that position, with null writing -1 for every state. The call is ignored
		/// under auto-assignment or with no elements. stateImagesChanged still runs when the
		/// element is not found.
		/// </summary>
		public void setElementImageIndices(ImageElement imageElement, StateImageIndices indices)
		{
			if (m_AutoAssignStateIndices || m_ImageElements == null)
			{
				return;
			}

			for (int i = 0; i < m_ImageElements.Length; i++)
			{
				if (m_ImageElements[i] == imageElement)
				{
					for (int j = 0; j < StateImageState.getNumStates(); j++)
					{
						composer.setElementStateImage(i, j, indices != null ? indices.getStateImageIndex(j) : -1);
					}
					break;
				}
			}

			stateImagesChanged();
		}

		/// <summary>
		/// Reads the element's indices back from the composer by position. An element not in the
		/// array gets a default-constructed StateImageIndices.
		/// </summary>
		internal StateImageIndices getElementImageIndices(ImageElement imageElement)
		{
			if (m_ImageElements != null)
			{
				for (int i = 0; i < m_ImageElements.Length; i++)
				{
					if (m_ImageElements[i] == imageElement)
					{
						int[] indices = new int[StateImageState.getNumStates()];
						for (int j = 0; j < StateImageState.getNumStates(); j++)
						{
							indices[j] = composer.getElementStateImage(i, j);
						}

						return new StateImageIndices(indices);
					}
				}
			}

			return new StateImageIndices();
		}

		internal void ElementImageEnabledChanged(ImageElement imageElement)
		{
			updateSelection();
		}


		/// <summary>
		/// Gets or sets the default image indices that is used when auto assigning image indices.
		/// </summary>
		[Category("Data"), Description("Defines the default state image indices when autoassigning indices.")]
		public StateImageIndices DefaultStateImageIndices
		{
			get
			{
				return m_DefaultStateImageIndices;
			}

			set
			{
				// Clearing the template also turns auto-assignment off, because stateImagesChanged
				// can assign indices only from a template.
				m_DefaultStateImageIndices = value;
				if (m_DefaultStateImageIndices == null)
				{
					m_AutoAssignStateIndices = false;
				}
				stateImagesChanged();
			}
		}

		/// <summary>
		/// The template is stored by the designer only while auto-assignment uses it.
		/// </summary>
		public bool ShouldSerializeDefaultStateImageIndices()
		{
			return m_AutoAssignStateIndices;
		}

		/// <summary>
		/// Gets or sets whether the state image indices of the elements should be auto assigned based the 
		/// ImageElement array assigned as setStateImages.
		/// </summary>
		[Category("Behavior"), DefaultValue(false), Description("Indicates whether state indices should be automatically assigned for each element. If true data _in defaultStateImageIndices is used to assign indices to all elements.")]
		public bool AutoAssignStateIndices
		{
			get
			{
				return m_AutoAssignStateIndices;
			}

			set
			{
				// Turning auto-assignment on creates a default template if none exists, so
				// stateImagesChanged always has one to use.
				if (value && m_DefaultStateImageIndices == null)
				{
					m_DefaultStateImageIndices = new StateImageIndices();
				}

				m_AutoAssignStateIndices = value;
				stateImagesChanged();
			}
		}

		/// <summary>
		/// Gets or sets whether the image element regions regions should be auto assigned based on the states indices of the elements
		/// and the transparency of the images
		/// </summary>
		[Category("Behavior"), DefaultValue(true), Description("Indicates whether element regions should be automatically assigned. If false the regions have to be set in the program.")]
		public bool AutoAssignRegions
		{
			get
			{
				return m_AutoAssignRegions;
			}

			// Unlike the other data properties, this setter does not call stateImagesChanged, so
			// the new value takes effect on the next image or element change.
			set
			{
				m_AutoAssignRegions = value;
			}
		}

		/// <summary>
		/// Gets or sets the image that is used as as the base for the element selector.
		/// It is the representation of element index 0.
		/// </summary>
		[Category("Appearance"), DefaultValue(null), Description("The base image of the selector")]
		public Image BaseImage
		{
			get
			{
				return composer.getBaseImage();
			}

			set
			{
				// Changing the base image can move or resize the drawing area, so the size mode is
				// applied again.
				composer.setBaseImage(value);
				updateSizeMode();
			}
		}

		/// <summary>
		/// Adds a state image.
		/// </summary>
		/// <param name="stateImage">The state image to add.</param>
		/// <returns>The index of the added image</returns>
		public int addStateImage(StateImage stateImage)
		{
			// Element count, indices and regions may all change after adding images, so
			// stateImagesChanged runs before the index is returned.
			int index = composer.addStateImage(stateImage);
			stateImagesChanged();
			return index;
		}

		/// <summary>
		/// Adds an array of state images.
		/// </summary>
		/// <param name="stateImages">The state images to add.</param>
		/// <returns>The index of the first added image</returns>
		public int AddStateImages(StateImage[] stateImages)
		{
			int index = composer.AddStateImages(stateImages);
			stateImagesChanged();
			return index;
		}

		/// <summary>
		/// Sets the array of state images.
		/// </summary>
		/// <param name="stateImages">The state images to add.</param>
		public void SetStateImages(StateImage[] stateImages)
		{
			composer.setStateImages(stateImages);
			stateImagesChanged();
		}

		[Description("The state images."), Category("Appearance")]
		public StateImage[] StateImages
		{
			// Never returns null, so designer and caller code can use the array directly.
			get
			{
				StateImage[] stateImages = composer.getStateImages();
				if (stateImages != null)
				{
					return stateImages;
				}

				return new StateImage[0];
			}

			set
			{
				composer.setStateImages(value);
				stateImagesChanged();
			}
		}

		public bool ShouldSerializeStateImages()
		{
			StateImage[] stateImages = composer.getStateImages();

			return stateImages != null && stateImages.Length > 0;
		}

		/// <summary>
		/// Resetting goes through the property setter, so the element array and buffers are refit
		/// as well.
		/// </summary>
		public void ResetStateImages()
		{
			StateImages = new StateImage[0];
		}

		public ImageElement getImageElement(int index)
		{
			// Indexes the array directly, without the checks used by getSelected and setSelected.
			return (m_ImageElements[index]);
		}

		[Category("Data")]
		public ImageElement[] ImageElements
		{
			get
			{
				if (m_ImageElements == null)
				{
					return new ImageElement[0];
				}
				return m_ImageElements;
			}

			set
			{
				// Each supplied element is bound to this selector so its changes reach
				// setElementImageIndices and ElementImageEnabledChanged. stateImagesChanged may
				// then grow the array to the composer's count.
				m_ImageElements = value;

				if (m_ImageElements != null)
				{
					for (int i = 0; i < m_ImageElements.Length; i++)
					{
						m_ImageElements[i].setElementSelector(this);
					}
				}
				stateImagesChanged();
			}
		}

		public bool ShouldSerializeImageElements()
		{
			return m_ImageElements != null && m_ImageElements.Length > 0;
		}

		public void ResetImageElements()
		{
			ImageElements = new ImageElement[0];
		}

		/// <summary>Gets or sets the ElementSelectionMode used by the ImageElementSelector.</summary>
		[DefaultValue(ElementSelectionMode.SINGLE), Category("Behavior"), Description("Indicates whether multiple image elements can be selected simultaneously.")]
		public ElementSelectionMode SelectionMode
		{
			get
			{
				return m_selectionMode;
			}

			set
			{
				// Switching to single mode keeps only the first selected element and deselects the
				// rest. No event is raised and nothing is repainted here.
				m_selectionMode = value;

				// In case of ElementSelectionMode.SINGLE, only a single element should be selected at a time
				if (m_selectionMode == ElementSelectionMode.SINGLE)
				{
					bool selectionFound = false;
					for (int i = 0; i < currentState.Length; i++)
					{
						if (getSelected(i))
						{
							if (selectionFound) // Deselect, since a single element was already selected
							{
								setSelected(i, false);
							}
							else
							{
								selectionFound = true;
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Gets or sets the ElementSelectorSizeMode used by the ImageElementSelector.
		/// </summary>
		[DefaultValue(ElementSelectorSizeMode.NORMAL), Category("Appearance")]
		public ElementSelectorSizeMode SizeMode
		{
			get
			{
				return m_SizeMode;
			}
			set
			{
				m_SizeMode = value;
				updateSizeMode();
			}
		}

		/// <summary>
		/// Gets or sets the location of the top left corner of the image.
		/// </summary>
		[Category("Appearance")]
		public Point ImageTopLeft
		{
			get
			{
				return imageTopLeft;
			}

			set
			{
				// The offset is used as set only in Manual mode; any other mode overwrites or
				// keeps it when updateSizeMode runs.
				imageTopLeft = value;
				updateSizeMode();
			}
		}

		/// <summary>
		/// The offset is stored by the designer only in Manual mode, the one mode in which
		/// updateSizeMode does not recompute it.
		/// </summary>
		public bool ShouldSerializeImageTopLeft()
		{
			return m_SizeMode == ElementSelectorSizeMode.Manual;
		}

		/// <summary>
		/// Raises the selection-changed event.
		/// </summary>
		/// <param name="e">
		/// An EventArgs that contains the event data.
		/// </param>
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(this, e);
			}
		}

		/// <summary>
		/// Raises the selection-changing event, that's raised before selection changes.
		/// </summary>
		/// <param name="e">
		///  An EventArgs that contains the event data.
		/// </param>
		protected virtual void OnSelectionChanging(EventArgs e)
		{
			// Raised while a gesture is in progress, when the preview states have changed, before
			// SelectionChanged is raised on mouse up.
			if (SelectionChanging != null)
			{
				SelectionChanging(this, e);
			}
		}


		public static void Main()
		{
			ImageElementSelector ies = new ImageElementSelector();
			ies.composer.extractAVIImages("c:\\sci\\tam2\\images\\tamtopp.avi");
		}

		#region DevExpress implementation of IToolTipControlClient

		private void toolTipController_CalcSize(object sender, DevExpress.Utils.ToolTipControllerCalcSizeEventArgs e)
		{

		}

		/// <summary>
		/// Finds the element under the point with the same hit test as mouse handling and uses its
		/// Text as tooltip title and body. Returning null when there is no element or no text means
		/// no tooltip is shown.
		/// </summary>
		public DevExpress.Utils.ToolTipControlInfo GetObjectInfo(System.Drawing.Point point)
		{
			// This method returns information on an object
			// pointed at with specific coordinates (with the position the mouse pointer resides at).

			int elementIndex = findElement(point.X, point.Y);
			string tipText = null;

			if (elementIndex >= 0 && m_ImageElements != null && m_ImageElements.Length > elementIndex)
			{
				tipText = m_ImageElements[elementIndex].Text;
			}

			if (tipText != null)
			{
				return new ToolTipControlInfo(tipText, tipText, false, ToolTipIconType.WindLogo);
			}
			else
			{
				return null;
			}
		}

		// Indicates whether tooltips are allowed to be used.
		bool IToolTipControlClient.ShowToolTips
		{
			// Exposes the ShowToolTips flag through the tooltip client interface, so the
			// controller can read it when deciding whether to show tips.
			get
			{
				return showToolTips;
			}
		}

#endregion
	}
}
