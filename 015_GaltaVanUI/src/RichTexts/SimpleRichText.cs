using System;
using System.Drawing;
using System.Drawing.Printing;


namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// Allows simple rich text to be drawn anywhere.
	/// </summary>
	public class SimpleRichText : IDisposable {

		private RichTextArea area;
		private RichTextCore richTextCore;
		/// <summary>
		/// The parser is kept for the object's whole life, so DefaultFont set on it applies to
		/// every RtfText assigned later.
		/// </summary>
		private RtfParser rtfParser = new RtfParser();

		/// <summary>
		/// Read/write access to rich text contents.
		/// </summary>
		public RichTextData RichText {
            get {
                return richTextCore.RichTextData;
            }
            set {
                richTextCore.RichTextData = value;
            }
		}

		/// <summary>
		/// Read/write access to text as RTF string.
		/// </summary>
		public string RtfText {
			get {
				// The getter always returns null; the contents are not turned back into an RTF
				// string.
				return null;
			}
			set {
				rtfParser.SetRtfString(value);
				// Setting RTF replaces the whole document with a new one built from the parsed
				// string.
				richTextCore.RichTextData = rtfParser.GetDocumentText();
			}
		}

		/// <summary>
		/// Read/write access to default font used when no font is
		/// specified in the rich text.
		/// </summary>
		public Font DefaultFont {
			get {
				return rtfParser.DefaultFont;
			}
			set {
				rtfParser.DefaultFont = value;
			}
		}

        /// <summary>
        /// A brush used to select the default font color.
        /// </summary>
        private Brush defaultTextBrush;

        /// <summary>
        /// Read/write access to default text color.
        /// </summary>
        public Color DefaultTextColor {
            get {
                // The color is read back from the area's brush, not from the cached field, so it
                // reflects whatever brush the area holds.
                return CharFormat.GetColorFromBrush(area.DefaultTextBrush);
            }
            set {
                // Create a new brush.
                Brush newBrush = SolidBrushCache.getBrush(value);
                area.DefaultTextBrush = newBrush;

                // Release the old brush if it exists.
                if (defaultTextBrush != null) {
                    SolidBrushCache.releaseBrush(defaultTextBrush);
                }

                // Reset default brush.
                defaultTextBrush = newBrush;
            }
        }

		/// <summary>
		/// Read/write access to layout rectangle.
		/// </summary>
		public RectangleF LayoutRectangle {
			get {
				return area.LayoutRectangle;
			}
			set {
				area.LayoutRectangle = value;
			}
		}

		/// <summary>
		/// Constructs a SimpleRichText with empty content.
		/// </summary>
		public SimpleRichText()	{
			richTextCore = new RichTextCore();
			area = new RichTextArea(richTextCore);
		}

        /// <summary>
        /// Draws the rich text on the given graphics object.
        /// </summary>
        /// <param name="gfx">The graphics object.</param>
        /// <param name="clippingRectangle">Clipping rectangle.</param>
        public void Draw(Graphics gfx, RectangleF clippingRectangle) {
            // The device context is created for this one call and disposed of as soon as drawing
            // ends.
            using (DeviceContext deviceContext = new DeviceContext(gfx, Kernel32.DEVICE.HORZRES)) {
                area.Draw(deviceContext, clippingRectangle);
            }
        }

        /// <summary>
        /// Draws the rich text on the given device context.
        /// </summary>
        /// <param name="deviceContext">Device context.</param>
        /// <param name="clippingRectangle">Clipping rectangle.</param>
        public void Draw(DeviceContext deviceContext, RectangleF clippingRectangle) {
            area.Draw(deviceContext, clippingRectangle);
        }

        /// <summary>
        /// Releases the rich text core and the default text brush.
        /// </summary>
        public void Dispose() {
            // Only brushes obtained through DefaultTextColor are released; a brush assigned to the
            // area by other means belongs to its caller.
            richTextCore.Dispose();
            if (defaultTextBrush != null) {
                SolidBrushCache.releaseBrush(defaultTextBrush);
            }
        }
    }
}
