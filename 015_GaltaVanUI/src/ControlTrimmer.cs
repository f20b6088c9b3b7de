/*
 * Resizes a WinForms control so it fits its own text. Trim returns at once for TrimDirection.None,
 * hands ITrimmableControl instances to their own trim, and otherwise picks a branch by control
 * type: CheckBox, RadioButton, Label, Button or CheckedListBox. Any other control is left
 * unchanged. Each branch measures with a Graphics from CreateGraphics and disposes it afterwards.
 * The Label branch is the only one that reads the direction, and it changes the shared static
 * StringFormat on every call. The lowercase trim is a shorthand that trims in both directions.
 */
#region TrimDirection

using System;
using System.Drawing;

using System.Windows.Forms;

namespace GaltaVan.UI {
    /// <summary> Specifies the direction to trim. </summary>
    public enum TrimDirection {
        /// <summary> Neither.  Ie. don't trim. </summary>
        None = 0,

        /// <summary> Horizontally. </summary>
        Horizontal,

        /// <summary> Vertically. </summary>
        Vertical,

        /// <summary> Both horizontally and vertically. </summary>
        Both,
    }

    #endregion TrimDirection

    #region ControlTrimmer

    /// <summary> Encapsulates the functions to trim a control. </summary>
    public class ControlTrimmer {
        /// <summary> Extra width added for the check box glyph. </summary>
        public const int CHECKBOX_WIDTH = 20;

        /// <summary> Minimum height of a check box. </summary>
        public const int CHECKBOX_HEIGHT = 16;

        /// <summary> Extra width added for the radio button glyph. </summary>
        public const int RADIOBUTTON_WIDTH = 20;

        /// <summary> Minimum height of a radio button. </summary>
        public const int RADIOBUTTON_HEIGHT = 16;

        #region trim

        /// <summary>
        /// A clone of GenericDefault, so flag changes here leave the library default alone. It is
        /// static and shared by every Label trim, so its NoWrap flag carries over from one call to
        /// the next.
        /// </summary>
        private static StringFormat strFormat =
            (StringFormat)StringFormat.GenericDefault.Clone();

        /// <summary> Trims the specified CTRL. </summary>
        /// <param name="ctrl">      Control and handle to trim. </param>
        /// <param name="direction"> The direction to trim. </param>
        public static void Trim(Control ctrl, TrimDirection direction) {
            // Apart from None, the direction is only checked in the Label branch; the other
            // branches always set both width and height.
            if (direction == TrimDirection.None) {
                return;
            }

            // This check comes first, so a control that implements the interface is never sized by
            // the type branches below. The direction is not passed to it.
            if (ctrl is ITrimmableControl) {
                ((ITrimmableControl)ctrl).trim();
                return;
            }

            if (ctrl is System.Windows.Forms.CheckBox) {
                Graphics g = ctrl.CreateGraphics();
                var chk = (CheckBox)ctrl;
                SizeF sText = g.MeasureString(chk.Text, chk.Font);
                // Rounding up keeps text from being clipped, e.g. a measured 37.2 x 13.1 becomes
                // 38 x 14.
                var sSize = new Size((int)Math.Ceiling(sText.Width),
                    (int)Math.Ceiling(sText.Height));

                // Button-style check boxes get four 3D border sizes of padding in each dimension.
                // Otherwise 20 pixels of width are added for the glyph and the height is raised to
                // at least 16. For example, 38 x 14 becomes 58 x 16.
                if (chk.Appearance == Appearance.Button) {
                    Size szBorder = SystemInformation.Border3DSize;
                    sSize.Width += 4 * szBorder.Width;
                    sSize.Height += 4 * szBorder.Height;
                } else {
                    sSize.Width += 20;
                    sSize.Height = Math.Max(16, sSize.Height);
                }

                Size curSize = chk.Size;
                // Size is assigned only when it differs, so a control that already fits is not
                // resized.
                if (!curSize.Equals(sSize)) {
                    chk.Size = sSize;
                }

                g.Dispose();

                return;
            }

            // Sized like a check box in glyph style; the Appearance property is not checked here.
            if (ctrl is RadioButton) {
                Graphics g = ctrl.CreateGraphics();
                var radBtn = (RadioButton)ctrl;
                SizeF sText = g.MeasureString(radBtn.Text, radBtn.Font);
                var sSize = new Size((int)Math.Ceiling(sText.Width),
                    (int)Math.Ceiling(sText.Height));

                sSize.Width += 20;
                sSize.Height = Math.Max(16, sSize.Height);

                Size curSize = radBtn.Size;
                if (!curSize.Equals(sSize)) {
                    radBtn.Size = sSize;
                }

                g.Dispose();

                return;
            }

            if (ctrl is Label) {
                using (Graphics g = ctrl.CreateGraphics()) {
                    var lab = ctrl as Label;
                    Font fnt = lab.Font;
                    WindowsControlHelpers.GDI_TextRenderer gdi_tr = null;
                    WindowsControlHelpers.GDI_Font gdiFnt = null;
                    // With FlatStyle.System the label is measured through the helper text renderer
                    // and a font built from the label's font. All other styles are measured with
                    // GDI+ directly.
                    if (lab.FlatStyle == FlatStyle.System) {
                        gdi_tr = new WindowsControlHelpers.GDI_TextRenderer(g);
                        gdiFnt = new WindowsControlHelpers.GDI_Font(
                            fnt.FontFamily, fnt.Size, fnt.Style, fnt.Unit, fnt.GdiCharSet);
                        gdi_tr.UseCompatibleTextRendering = false;
                    }

                    string s = lab.Text;
                    // Null or empty text is measured as one space, so the label is sized to one
                    // line of its font.
                    if (s == null || s.Length == 0) {
                        s = " ";
                    }

                    // NoWrap with a layout width of 0 gives the text's natural single-line width.
                    strFormat.FormatFlags |= StringFormatFlags.NoWrap;

                    Size sText;
                    if (lab.FlatStyle != FlatStyle.System) {
                        SizeF s2 = g.MeasureString(s, lab.Font, 0, strFormat);
                        sText = new Size((int)Math.Ceiling(s2.Width),
                            (int)Math.Ceiling(s2.Height));
                    } else {
                        SizeF s2 = gdi_tr.MeasureString(s, gdiFnt, 0, strFormat);
                        sText = new Size((int)Math.Ceiling(s2.Width),
                            (int)Math.Ceiling(s2.Height));
                    }

                    Size warea = lab.ClientSize;
                    // If that width is wider than the client area, NoWrap is cleared and the text
                    // is measured again with the client width as the layout width. The text then
                    // wraps and the height grows. For example, 300-pixel text in a 120-pixel label
                    // measures at most 120 wide and several lines tall.
                    if (sText.Width > warea.Width) {
                        // Too small, so recalculate with wrapping
                        strFormat.FormatFlags &=
                            ~(StringFormatFlags.NoWrap
                            | StringFormatFlags.NoWrap
                            | StringFormatFlags.NoWrap);
                        if (lab.FlatStyle != FlatStyle.System) {
                            SizeF s2 = g.MeasureString(s, lab.Font, warea.Width, strFormat);
                            sText = new Size((int)Math.Ceiling(s2.Width),
                                (int)Math.Ceiling(s2.Height));
                        } else {
                            SizeF s2 = gdi_tr.MeasureString(s, gdiFnt, warea.Width, strFormat);
                            sText = new Size((int)Math.Ceiling(s2.Width),
                                (int)Math.Ceiling(s2.Height));
                        }
                    }

                    // And resize label to match text width and height.
                    if (direction == TrimDirection.Vertical) {
                        // Vertical keeps the current width, so only the height follows the text.
                        sText.Width = warea.Width;
                    } else if (direction == TrimDirection.Horizontal) {
                        // Horizontal keeps the current height, so only the width follows the text.
                        sText.Height = warea.Height;
                    }

                    // The measured size is applied to ClientSize, so the label's border is not
                    // part of it.
                    lab.ClientSize = sText;

                    // Clean Up
                    if (gdi_tr != null) {
                        // Only the System style creates these objects, so they are disposed only
                        // in that case.
                        gdiFnt.Dispose();
                        gdi_tr.Dispose();
                    }
                }

                return;
            }

            // Sized like a button-style check box: the text plus four 3D border sizes in each
            // dimension.
            if (ctrl is Button) {
                // Size the button based on the working area and the font.
                Graphics g = ctrl.CreateGraphics();
                var btn = (Button)ctrl;
                SizeF sText = g.MeasureString(btn.Text, btn.Font);
                var sSize = new Size((int)Math.Ceiling(sText.Width),
                    (int)Math.Ceiling(sText.Height));

                // Account for buttons 3D borders.
                Size szBorder = SystemInformation.Border3DSize;
                sSize.Width += 4 * szBorder.Width;
                sSize.Height += 4 * szBorder.Height;

                Size curSize = btn.Size;
                if (!curSize.Equals(sSize)) {
                    btn.Size = sSize;
                }

                g.Dispose();

                return;
            }

            if (ctrl is CheckedListBox) {
                Graphics g = ctrl.CreateGraphics();
                var list = (CheckedListBox)ctrl;
                // "Mg" gives the height of one line of the list's font. Each row is at least 16
                // pixels, and an empty list is sized as one row. For example, 3 items, a line
                // height of 15 and a border of 2 give 3*16+8 = 56. The width is not changed.
                Size sTest = g.MeasureString("Mg", list.Font).ToSize();
                Size szBorder = SystemInformation.Border3DSize;
                int height = Math.Max(1, list.Items.Count)
                    * Math.Max(16, sTest.Height) + 4 * szBorder.Height;
                list.Height = height;

                g.Dispose();

                return;
            }
        }

        /// <summary> Trims the specified CTRL in both directions. </summary>
        /// <param name="ctrl"> Control and handle to trim. </param>
        public static void trim(Control ctrl) {
            // Same as calling Trim with TrimDirection.Both.
            Trim(ctrl, TrimDirection.Both);
        }

        #endregion trim
    }

    #endregion ControlTrimmer
}
