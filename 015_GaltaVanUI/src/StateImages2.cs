/*
 * Builds pictures for multi-state UI elements from a base image plus small overlay images, and
 * maps element states to those overlays. StateImageComposer can derive the overlays from an AVI:
 * the first frame becomes the base, and each later frame is compared with it and cut down to a
 * cropped, masked StateImage. Callers then map each element and state to an overlay index, call
 * autoAssignRegions to get hit-test regions and centers, and redraw through setCurrentState, which
 * returns the area to repaint, and paint. StateImageIndices holds one image index per state and
 * has a designer type converter. StateImageState numbers the eight states used as array indices.
 */
using System;
using GaltaVan.UI;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using System.Globalization;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;

namespace GaltaVan.UI
{
    /// <summary>
    /// The converter shows the eight indices as separate read-only properties in a property grid
    /// and lets designer serialization rebuild instances.
    /// </summary>
    [TypeConverter(typeof(StateImageIndices.StateImageIndicesConverter))]
    public sealed class StateImageIndices
    {
        /// <summary>
        /// One image index per state, indexed by the StateImageState constants. -1 means no image
        /// for that state.
        /// </summary>
        private int[] indices;
        /// <summary>
        /// A lower bound on the image count. getNumStateImages raises it to cover the largest
        /// stored index.
        /// </summary>
        private int numStateImages;

        /// <summary>
        /// Leaves numStateImages at 0, so the image count comes only from the indices.
        /// </summary>
        public StateImageIndices(int none, int selected, int hover, int active,
            int pushed, int pulled, int hoverSelected, int disabled)
        {
            indices = new int[StateImageState.NumStates];
            indices[StateImageState.NONE] = none;
            indices[StateImageState.SELECTED] = selected;
            indices[StateImageState.HOVER] = hover;
            indices[StateImageState.ACTIVE] = active;
            indices[StateImageState.PUSHED] = pushed;
            indices[StateImageState.PULLED] = pulled;
            indices[StateImageState.HOVER_SELECTED] = hoverSelected;
            indices[StateImageState.DISABLED] = disabled;
        }

        public StateImageIndices(int none, int selected, int hover, int active,
            int pushed, int pulled, int hoverSelected, int disabled,
            int numStateImages)
        {
            indices = new int[StateImageState.NumStates];
            indices[StateImageState.NONE] = none;
            indices[StateImageState.SELECTED] = selected;
            indices[StateImageState.HOVER] = hover;
            indices[StateImageState.ACTIVE] = active;
            indices[StateImageState.PUSHED] = pushed;
            indices[StateImageState.PULLED] = pulled;
            indices[StateImageState.HOVER_SELECTED] = hoverSelected;
            indices[StateImageState.DISABLED] = disabled;
            this.numStateImages = numStateImages;
        }

        /// <summary>
        /// Every state starts at -1 and numStateImages is 0, so getNumStateImages returns 0.
        /// </summary>
        public StateImageIndices()
        {
            indices = new int[StateImageState.NumStates];
            for (int i = 0; i < StateImageState.NumStates; i++)
            {
                indices[i] = -1;
            }
        }

        public StateImageIndices(int[] indices)
            : this(indices, 0, true)
        {
        }

        public StateImageIndices(int[] indices, int numStateImages)
            : this(indices, numStateImages, true)
        {
        }

        /// <summary>
        /// With copyIndices the input is copied and fitted to NumStates: entries past NumStates are
        /// dropped and missing ones become -1. For example, a 3-element array fills states 0 to 2
        /// and sets 3 to 7 to -1. Without copying, the array is shared as is. Only
        /// setStateImageIndex takes that path, and it passes a freshly built array.
        /// </summary>
        private StateImageIndices(int[] indices, int numStateImages, bool copyIndices)
        {
            if (copyIndices)
            {
                this.indices = new int[StateImageState.NumStates];
                for (int i = 0; i < Math.Min(indices.Length, StateImageState.NumStates); i++)
                {
                    this.indices[i] = indices[i];
                }
                for (int i = indices.Length; i < StateImageState.NumStates; i++)
                {
                    this.indices[i] = -1;
                }
            }
            else
            {
                this.indices = indices;
            }
            this.numStateImages = numStateImages;
        }

        /// <summary>
        /// Returns the larger of numStateImages and the highest index plus one. With indices {0, 3,
        /// -1, ...} and numStateImages 2, the result is max(2, 1, 4, 0, ...) = 4.
        /// </summary>
        public int getNumStateImages()
        {
            int result = numStateImages;
            for (int i = 0; i < indices.Length; i++)
                result = Math.Max(result, (int)(indices[i] + 1));

            return result;
        }

        public int getStateImageIndex(int state)
        {
            return indices[state];
        }

        /// <summary>
        /// Never changes this instance. It returns this when the index is already set, otherwise a
        /// new instance with one entry replaced and the same numStateImages.
        /// </summary>
        public StateImageIndices setStateImageIndex(int state, int index)
        {
            if (index == this.indices[state])
                return this;
            int[] indices = new int[this.indices.Length];
            
            for (int i = 0; i < this.indices.Length; i++)
            {
                if (i == state)
                    indices[i] = index;
                else
                    indices[i] = this.indices[i];
            }

            // Passes copyIndices false because the array was just built here, so sharing it cannot
            // affect another instance.
            return new StateImageIndices(indices, numStateImages, false);
        }

        internal class StateImageIndicesConverter : TypeConverter
        {
            /// <summary>
            /// Exposes one state's index as an int property. It reads the private array directly.
            /// </summary>
            protected class StateImageIndicesProperty : SimplePropertyDescriptor
            {
                private int state;
                internal StateImageIndicesProperty(int state, String name)
                    : base(typeof(StateImageIndices), name, typeof(int))
                {
                    this.state = state;
                }

                public override Object GetValue(Object component)
                {
                    StateImageIndices sii = (StateImageIndices)component;
                    return sii.indices[state];
                }

                /// <summary>
                /// Read-only, so the grid cannot edit a single index in place. Edits go through
                /// CreateInstance in the enclosing converter.
                /// </summary>
                public override void SetValue(Object component, Object value)
                {
                    throw new InvalidOperationException("Cannot set this property");
                }
            }

            public override bool GetPropertiesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            /// <summary>
            /// The descriptor names chosen here are the dictionary keys that CreateInstance reads
            /// back.
            /// </summary>
            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, Object obj, Attribute[] attributes)
            {
                // Create a set of properties
                PropertyDescriptor[] descriptors = new PropertyDescriptor[StateImageState.NumStates];
                descriptors[StateImageState.NONE] = new StateImageIndicesProperty(StateImageState.NONE, "None");
                descriptors[StateImageState.SELECTED] = new StateImageIndicesProperty(StateImageState.SELECTED, "Selected");
                descriptors[StateImageState.HOVER] = new StateImageIndicesProperty(StateImageState.HOVER, "Hover");
                descriptors[StateImageState.ACTIVE] = new StateImageIndicesProperty(StateImageState.ACTIVE, "Active");
                descriptors[StateImageState.PUSHED] = new StateImageIndicesProperty(StateImageState.PUSHED, "Pushed");
                descriptors[StateImageState.PULLED] = new StateImageIndicesProperty(StateImageState.PULLED, "Pulled");
                descriptors[StateImageState.HOVER_SELECTED] = new StateImageIndicesProperty(StateImageState.HOVER_SELECTED, "HoverSelected");
                descriptors[StateImageState.DISABLED] = new StateImageIndicesProperty(StateImageState.DISABLED, "Disabled");

                return new PropertyDescriptorCollection(descriptors);
            }

            public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            /// <summary>
            /// Expects all eight names to be present with int values; a missing key makes its cast
            /// fail. The result has numStateImages 0.
            /// </summary>
            public override Object CreateInstance(ITypeDescriptorContext context, IDictionary properties)
            {
                int none = (int)properties["None"];
                int selected = (int)properties["Selected"];
                int hover = (int)properties["Hover"];
                int active = (int)properties["Active"];
                int pushed = (int)properties["Pushed"];
                int pulled = (int)properties["Pulled"];
                int hoverSelected = (int)properties["HoverSelected"];
                int disabled = (int)properties["Disabled"];

                return new StateImageIndices(none, selected, hover, active, pushed, pulled, hoverSelected, disabled);
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return base.CanConvertFrom(context, sourceType);
            }

            /// <summary>
            /// Adds string and InstanceDescriptor as targets. Conversion from other types is left
            /// to the base class.
            /// </summary>
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(string) || destinationType == typeof(InstanceDescriptor))
                    return true;
                return base.CanConvertTo(context, destinationType);
            }

            public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
                Object value)
            {
                return base.ConvertFrom(context, culture, value);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
                Object value, Type destinationType)
            {
                // The string form is a fixed label and carries none of the indices.
                if (destinationType == typeof(string))
                    return "StateImageIndices";
                else if (destinationType == typeof(InstanceDescriptor))
                {
                    StateImageIndices sii = (StateImageIndices)value;
                    Type[] types = new Type[] {typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int),
                        typeof(int), typeof(int)};
                    // Picks the eight-int constructor, so serialized code recreates the indices
                    // but not numStateImages, which then falls back to 0.
                    MemberInfo memberInfo = typeof(StateImageIndices).GetConstructor(types);
                    return new InstanceDescriptor(memberInfo, new object[] {         
                        sii.indices[StateImageState.NONE],
                        sii.indices[StateImageState.SELECTED],
                        sii.indices[StateImageState.HOVER],
                        sii.indices[StateImageState.ACTIVE],
                        sii.indices[StateImageState.PUSHED],
                        sii.indices[StateImageState.PULLED],
                        sii.indices[StateImageState.HOVER_SELECTED],
                        sii.indices[StateImageState.DISABLED]});
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
    }

    /// <summary>
    /// Holds the base image, the overlay list, a per-element table mapping state to overlay index,
    /// hit-test regions and centers, and the last applied state of each element. paint,
    /// setCurrentState and the hit tests all read these shared arrays.
    /// </summary>
    public class StateImageComposer : IDisposable
    {
        /// <summary>
        /// elementStates[element][state] is an index into stateImages, or -1 for no overlay. An
        /// element slot may be null.
        /// </summary>
        private int[][] elementStates = new int[0][];
        /// <summary>
        /// Filled by autoAssignRegions. elementAt and elementsInRect stay empty until that has run.
        /// </summary>
        private Region[] elementRegions = new Region[0];
        private Point[] elementCenters = new Point[0];
        /// <summary>
        /// Null until the first setCurrentState call. After that it holds one state number per
        /// element.
        /// </summary>
        private int[] currentState;
        private Image baseImage;
        private StateImage[] stateImages;

        /// <summary>
        /// Turns one 8-bit frame into an overlay. Bytes that differ from the base frame give the
        /// bounding box and the pixels; the unchanged bytes inside the box are marked in a 1-bit
        /// mask. If the frame equals the base, nothing is added.
        /// </summary>
        private void addStateBitImage(Size size, byte[] baseBits, byte[] orgStateBits,
            int[] paletteEntries)
        {
            // XOR is nonzero exactly where the frame byte differs from the base byte, and each
            // byte is one palette-indexed pixel.
            byte[] stateBits = new byte[baseBits.Length];
            for (int i = 0; i < baseBits.Length; i++)
            {
                stateBits[i] = (byte)(baseBits[i] ^ orgStateBits[i]);
            }

            // Starts the bounding box inverted so the first changed byte sets it. If no byte
            // changed, endX stays 0 and startX stays at the width, which makes usedWidth
            // nonpositive below.
            int startX = size.Width;
            int endX = 0;
            int startY = size.Height;
            int endY = 0;

            // Rows are padded to a multiple of 4 bytes. A width of 10 gives (13 / 4) * 4 = 12
            // bytes per row.
            int scanBytes = ((size.Width + 3) / 4) * 4;
            int offset = 0;

            // Scans the padding bytes as well, so a changed padding byte can widen the box.
            for (int y = 0; y < size.Height; y++)
            {
                for (int x = 0; x < scanBytes; x++)
                {
                    if (stateBits[offset++] != 0)
                    {
                        startX = Math.Min(startX, x);
                        endX = Math.Max(endX, x);
                        startY = Math.Min(startY, y);
                        endY = Math.Max(endY, y);
                    }
                }
            }

            // Changed bytes at x = 3 and x = 7 give usedWidth 7 - 3 + 1 = 5.
            int usedWidth = endX - startX + 1;
            int usedHeight = endY - startY + 1;
            if (usedWidth <= 0)
                return;

            int scanLineBytes = ((usedWidth + 3) / 4) * 4;
            // The cut width is rounded up to whole 4-byte rows where the frame row allows, so the
            // copy may read a few pixels past the changed area.
            usedWidth = Math.Min(scanLineBytes, scanBytes - startX);

            // Calculate mask
            int maskLineBytes = ((usedWidth + 31) / 32) * 32;

            // maskLineBytes is a count of bits: each mask row is padded to 32 bits. usedWidth 12
            // gives 32 bits, so a 4-byte mask row.
            byte[] imageData = new byte[scanLineBytes * usedHeight];
            byte[] mask = new byte[usedHeight * maskLineBytes / 8];

            // Starts at the top-left of the box in the full frame. The three cursors move in step
            // across a row, then skip their own padding.
            int state_index = startY * scanBytes + startX;
            int image_index = 0;
            int mask_index = 0;
            for (int y = 0; y < usedHeight; y++)
            {
                for (int x = 0; x < usedWidth; x++)
                {
                    // Changed pixels take the frame's value. Unchanged ones stay 0 in the image
                    // and get a mask bit instead.
                    if (stateBits[state_index] != 0)
                    {
                        imageData[image_index] = orgStateBits[state_index];
                    }
                    else
                    {
                        // Bits are packed most significant first, so pixel 0 of a row is 0x80 and
                        // pixel 9 is bit 0x40 of the second byte.
                        mask[mask_index >> 3] |= (byte)(0x80 >> (mask_index & 0x7));
                    }
                    image_index++;
                    state_index++;
                    mask_index++;
                }
                // Moves each cursor to the start of its next row, since each buffer has its own
                // row stride.
                image_index = image_index + scanLineBytes - usedWidth;
                state_index = state_index + scanBytes - usedWidth;
                mask_index = mask_index + maskLineBytes - usedWidth;
            }

            using (Bitmap stateImage = BitmapUtilities.createBitmap(usedWidth, usedHeight, 1, 8, imageData,
                paletteEntries))
            {
                using (Bitmap maskBitmap = BitmapUtilities.createBitmap(usedWidth, usedHeight, 1, 1, mask))
                {
                    // The Y value flips the row index, so the frame rows are treated as stored
                    // bottom-up. Height 100, startY 10 and usedHeight 20 give Y = 70.
                    StateImage stateImg = new StateImage(startX, size.Height - startY - usedHeight,
                        BitmapUtilities.CreateTransparentBitmap(stateImage, maskBitmap));
                    addStateImage(stateImg);
                }
            }
        }

        /// <summary>
        /// Replaces any existing overlays. A file with one frame or none leaves the overlays empty
        /// and the base image unchanged.
        /// </summary>
        public void extractAVIImages(String aviFileName)
        {
            stateImages = new StateImage[0];

            AVIReader aviReader = new AVIReader(aviFileName);
            int numFrames = aviReader.getNumFrames();

            if (numFrames > 1)
            {
                // Extract the first frame as a bitmap
                aviReader.nextFrame();

                // All frames share this palette, read after the first frame.
                int[] palEntries = new int[aviReader.getNumPaletteEntries()];
                aviReader.getPaletteEntries(palEntries);

                Size imgSize = aviReader.getFrameSize();
                int bufferSize = aviReader.getFrameBufferSize();
                byte[] baseBits = new byte[bufferSize];
                byte[] stateBits = new byte[bufferSize];

                // baseBits stays fixed as the reference for every later frame, while stateBits is
                // reused. That works because addStateBitImage copies what it keeps.
                aviReader.getFrameBits(baseBits);
                baseImage = BitmapUtilities.createBitmap(
                    imgSize.Width, imgSize.Height, 1, 8, baseBits, palEntries);

                // Extract all the remaining frames as bitmaps
                while (aviReader.hasMoreFrames())
                {
                    aviReader.nextFrame();
                    aviReader.getFrameBits(stateBits);
                    addStateBitImage(imgSize, baseBits, stateBits, palEntries);
                }
            }
        }

        /// <summary>
        /// Grows the table as needed and marks every new state slot -1 before storing the mapping,
        /// so state numbers that were never set read back as no image.
        /// </summary>
        public void setElementStateImage(int elementIndex, int stateIndex, int imageIndex)
        {
            // Allocate more memory for element states if needed
            if (elementStates.Length <= elementIndex)
            {
                elementStates = (int[][])GaltaVan.Util.MemUtilities.realloc(elementStates, elementIndex + 1);
            }

            // Make sure that have array for observed state image indices
            int nPrevStates = 0;
            int nStates = stateIndex;

            // A new element gets at least NumStates slots. stateIndex 2 gives 8 slots; stateIndex
            // 10 gives 11.
            if (elementStates[elementIndex] == null)
            {
                // We know the number of states
                nStates = Math.Max(stateIndex, StateImageState.getNumStates() - 1);
                elementStates[elementIndex] = new int[nStates + 1];
            }
            else if (elementStates[elementIndex].Length <= stateIndex)
            {
                // Allocate more memory as needed
                nPrevStates = elementStates[elementIndex].Length;
                // Grows to exactly stateIndex + 1. With 8 slots and stateIndex 10, slots 8 to 10
                // become -1 below.
                elementStates[elementIndex] = GaltaVan.Util.MemUtilities.realloc(elementStates[elementIndex], stateIndex + 1);
            }
            else
            {
                nPrevStates = elementStates[elementIndex].Length;
            }

            // Set all new values to -1
            for (int i = nPrevStates; i <= nStates; i++)
            {
                // For a slot that already exists, nStates is below the current length, so this
                // loop does nothing.
                elementStates[elementIndex][i] = -1;
            }

            // Finally, set the state-to-image mapping
            elementStates[elementIndex][stateIndex] = imageIndex;
        }

        /// <summary>
        /// Out-of-range element or state numbers and null slots all return -1, the same as an
        /// explicit no-image entry.
        /// </summary>
        public int getElementStateImage(int elementIndex, int stateIndex)
        {
            if (elementStates.Length > elementIndex && elementStates[elementIndex] != null)
            {
                if (elementStates[elementIndex].Length > stateIndex)
                    return elementStates[elementIndex][stateIndex];
            }

            // No image assigned
            return -1;
        }

        public void resetElementStateImages()
        {
            elementStates = new int[0][];
        }

        /// <summary>
        /// Resizes the element table. The regions and centers stay as they were until
        /// autoAssignRegions runs again.
        /// </summary>
        public void setNumElements(int nElements)
        {
            elementStates = (int[][])GaltaVan.Util.MemUtilities.realloc(elementStates, nElements);
        }

        /// <summary>
        /// Each element's region is the bounding box of all its overlays, minus the boxes of the
        /// other elements. Every center is the middle of the bounds of the resulting region. It
        /// must run after the state-to-image mappings and overlays are set.
        /// </summary>
        public void autoAssignRegions()
        {
            Rectangle maxRect = new Rectangle();
            Region[] maxRegions = new Region[elementStates.Length];
            for (int i = 0; i < elementStates.Length; i++)
            {
                // Until the final subtraction, Width and Height hold the right and bottom edges.
                // Overlays at (5,10) sized 20x30 and at (15,5) sized 10x10 give X 5, Y 5, right 25
                // and bottom 40, so a 20x35 box.
                maxRect = new Rectangle(Int32.MaxValue, Int32.MaxValue, 0, 0);
                for (int j = 0;
                    elementStates[i] != null && j < elementStates[i].Length;
                    j++)
                {
                    int imageIndex = (int)elementStates[i][j];
                    if (imageIndex >= 0)
                    {
                        StateImage image = stateImages[imageIndex];
                        maxRect.X = Math.Min(image.X, maxRect.X);
                        maxRect.Y = Math.Min(image.Y, maxRect.Y);
                        Size imageSize = image.Image.Size;
                        maxRect.Width = Math.Max(maxRect.Width,
                            image.X + imageSize.Width);
                        maxRect.Height = Math.Max(maxRect.Height,
                            image.Y + imageSize.Height);
                    }
                }
                // An element with no mapped overlay keeps X at MaxValue and gets no region.
                if (maxRect.X != Int32.MaxValue)
                {
                    maxRect.Width = maxRect.Width - maxRect.X;
                    maxRect.Height = maxRect.Height - maxRect.Y;
                    maxRegions[i] = new Region(maxRect);
                }
            }

            elementRegions = new Region[maxRegions.Length];

            for (int i = 0; i < elementRegions.Length; i++)
            {
                // elementRegions[i] is the same Region object as maxRegions[i], so Exclude also
                // changes maxRegions[i]. Regions of lower-index elements are already reduced by
                // the time later elements exclude them.
                elementRegions[i] = maxRegions[i];
                for (int j = 0; j < elementRegions.Length; j++)
                {
                    if (i != j && elementRegions[i] != null && maxRegions[j] != null)
                        elementRegions[i].Exclude(maxRegions[j]);
                }
            }

            elementCenters = new Point[elementRegions.Length];
            // GetBounds needs a Graphics, and a screen Graphics is enough for that.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                for (int i = 0; i < elementRegions.Length; i++)
                {
                    if (elementRegions[i] != null)
                    {
                        RectangleF bounds = elementRegions[i].GetBounds(g);
                        elementCenters[i] = new Point(
                            (int)(bounds.X + bounds.Width / 2),
                            (int)(bounds.Y + bounds.Height / 2));
                    }
                }
            }

        }

        public int getNumElements()
        {
            return elementStates.Length;
        }

        public Image getBaseImage()
        {
            return baseImage;
        }

        public void setBaseImage(Image value)
        {
            baseImage = value;
        }

        public StateImage[] getStateImages()
        {
            return stateImages;
        }

        /// <summary>
        /// Appends one overlay and returns its index, which is the value to store with
        /// setElementStateImage.
        /// </summary>
        public int addStateImage(StateImage stateImage)
        {
            if (stateImages == null)
            {
                // Create new array
                stateImages = new StateImage[1];
            }
            else
            {
                // Allocate new memory
                stateImages = (StateImage[])GaltaVan.Util.MemUtilities.realloc(stateImages, stateImages.Length + 1);
            }
            stateImages[stateImages.Length - 1] = stateImage;
            return stateImages.Length - 1;
        }

        public int AddStateImages(StateImage[] newStateImages)
        {
            int prevLength = 0;
            if (stateImages == null)
            {
                // Create new array
                stateImages = new StateImage[newStateImages.Length];
            }
            else
            {
                // Allocate new memory
                prevLength = stateImages.Length;
                stateImages = (StateImage[])GaltaVan.Util.MemUtilities.realloc(stateImages, stateImages.Length + newStateImages.Length);
            }
            // The new overlays are placed after the existing ones, in their given order.
            newStateImages.CopyTo(stateImages, prevLength);
            return prevLength - 1;
        }

        public void setStateImages(StateImage[] images)
        {
            stateImages = images;
        }

        /// <summary>
        /// Draws the base image and then, for each element, the overlay mapped to its current
        /// state, offset by (x, y). Elements with no mapping or a -1 entry add nothing.
        /// </summary>
        public void paint(Graphics g, int x, int y)
        {
            if (baseImage == null)
                return;

            g.DrawImage(baseImage, x, y, baseImage.Width, baseImage.Height);
            if (currentState != null)
            {
                for (int i = 0; i < currentState.Length; i++)
                {
                    if (elementStates.Length > i && elementStates[i] != null && elementStates[i].Length > currentState[i])
                    {
                        int imageIndex = elementStates[i][currentState[i]];
                        if (imageIndex >= 0)
                        {
                            // Render the overlay image as well
                            StateImage stateImage = stateImages[imageIndex];
                            g.DrawImage(stateImage.Image, x + stateImage.X, y + stateImage.Y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first element whose region contains the point, or -1.
        /// </summary>
        public int elementAt(int x, int y)
        {
            for (int i = 0; i < elementRegions.Length; i++)
            {
                if (elementRegions[i] != null &&
                    elementRegions[i].IsVisible(x, y))
                {
                    return i;
                }
            }
            // No element
            return -1;
        }

        /// <summary>
        /// An element counts as inside when its region's center lies in rect, even if part of the
        /// region lies outside.
        /// </summary>
        public int[] elementsInRect(Rectangle rect)
        {
            GaltaVan.Util.IntVector elementIndices = new GaltaVan.Util.IntVector();
            for (int i = 0; i < elementCenters.Length; i++)
            {
                if (elementRegions[i] != null && rect.Contains(elementCenters[i]))
                    elementIndices.Add(i);
            }

            return elementIndices.ToArray();
        }

        /// <summary>
        /// True only when the element has a real overlay (index 0 or higher) for that state.
        /// </summary>
        public bool hasState(int element, int state)
        {
            if(elementStates.Length > element)
            {
                int[] elementState = elementStates[element];
                if (elementState != null && elementState.Length > state)
                    return elementState[state] >= 0;
            }
            return false;
        }

        /// <summary>
        /// Stores a copy of the states and returns the area that needs repainting, in base-image
        /// coordinates. With no base image it returns an empty Region.
        /// </summary>
        public Region setCurrentState(int[] currentState)
        {
            if (baseImage == null)
                return new Region();

            Region result;
            // The first call, or a change in element count, marks the whole base image dirty.
            if (this.currentState == null || this.currentState.Length != currentState.Length)
            {
                Size size = baseImage.Size;
                result = new Region(new Rectangle(0, 0, size.Width, size.Height));
                this.currentState = new int[currentState.Length];
                for (int i = 0; i < currentState.Length; i++)
                {
                    this.currentState[i] = currentState[i];
                }
            }
            else
            {
                // Stays null when no element changed, so callers can get null back.
                result = null;
                for (int i = 0; i < currentState.Length; i++)
                {
                    if (currentState[i] != this.currentState[i])
                    {
                        this.currentState[i] = currentState[i];
                        if (elementStates.Length > i && elementStates[i] != null)
                        {
                            // Adds the overlays of every state of a changed element, not just its
                            // old and new ones, so the area left by the old overlay and the area
                            // under the new one are both covered.
                            for (int j = 0; j < elementStates[i].Length; j++)
                            {
                                int imageIndex = elementStates[i][j];
                                if (imageIndex >= 0)
                                {
                                    StateImage image = stateImages[imageIndex];
                                    Size imageSize = image.Image.Size;
                                    if (result == null)
                                    {
                                        result = new Region(new Rectangle(
                                            image.X, image.Y, imageSize.Width, imageSize.Height));
                                    }
                                    else
                                    {
                                        result.Union(new Rectangle(image.X, image.Y, imageSize.Width, imageSize.Height));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Only drops the references. After this, paint draws nothing because baseImage is null.
        /// </summary>
        public void Dispose()
        {
            if (stateImages != null)
            {
                stateImages = null;
            }
            if (baseImage != null)
            {
                baseImage = null;
            }
            if (elementRegions != null)
            {
                elementRegions = null;
            }
        }
    }

    /// <summary>
    /// The constants are array indices for StateImageIndices and for per-element state tables, so
    /// they must stay 0 to NUM_STATES - 1.
    /// </summary>
    public class StateImageState
    {
        public const int NONE = 0;
        public const int SELECTED = 1;
        public const int HOVER = 2;
        public const int ACTIVE = 3;
        public const int PUSHED = 4;
        public const int PULLED = 5;
        public const int HOVER_SELECTED = 6;
        public const int DISABLED = 7;
        /// <summary>
        /// Equals the number of state constants above and sets the array length of every table
        /// indexed by them.
        /// </summary>
        internal const int NUM_STATES = 8;

        /// <summary>
        /// Returns the number of possible states of a state image composer.
        /// </summary>
        public static int getNumStates()
        {
            return NUM_STATES;
        }

        /// <summary>
        /// Returns the number of possible states of a state image composer.
        /// </summary>
        public static int NumStates
        {
            get
            {
                return NUM_STATES;
            }
        }
    }
}
