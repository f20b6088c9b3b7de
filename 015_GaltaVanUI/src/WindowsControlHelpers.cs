using System;
using System.Drawing;
using System.Windows.Forms;

namespace GaltaVan.UI {
    /// <summary>
    /// Measures text the way GDI draws it (as controls with FlatStyle.System do), as opposed to
    /// GDI+ Graphics.MeasureString.
    /// </summary>
    public sealed class WindowsControlHelpers {
        private WindowsControlHelpers() { }

        /// <summary>
        /// A font for GDI text measurement.
        /// </summary>
        public sealed class GDI_Font : IDisposable {
            internal Font font;

            public GDI_Font(FontFamily family, float emSize, FontStyle style, GraphicsUnit unit, byte gdiCharSet) {
                font = new Font(family, emSize, style, unit, gdiCharSet);
            }

            public void Dispose() {
                if (font != null) {
                    font.Dispose();
                    font = null;
                }
            }
        }

        /// <summary>
        /// Measures strings on a graphics surface with GDI, or with GDI+ when
        /// UseCompatibleTextRendering is set.
        /// </summary>
        public sealed class GDI_TextRenderer : IDisposable {
            private Graphics graphics;

            public GDI_TextRenderer(Graphics graphics) {
                this.graphics = graphics;
            }

            public bool UseCompatibleTextRendering { get; set; }

            /// <summary>
            /// A width of 0 measures without a width limit.
            /// </summary>
            public SizeF MeasureString(string text, GDI_Font font, int width, StringFormat format) {
                return MeasureString(text, font, new Size(width > 0 ? width : int.MaxValue, int.MaxValue), format);
            }

            public SizeF MeasureString(string text, GDI_Font font, Size area, StringFormat format) {
                if (UseCompatibleTextRendering)
                    return graphics.MeasureString(text, font.font, area, format);
                TextFormatFlags flags = TextFormatFlags.NoPadding;
                if ((format.FormatFlags & StringFormatFlags.NoWrap) != 0)
                    flags |= TextFormatFlags.SingleLine;
                else
                    flags |= TextFormatFlags.WordBreak;
                return TextRenderer.MeasureText(graphics, text, font.font, area, flags);
            }

            public void Dispose() {
                graphics = null;
            }
        }
    }
}
