/*
 * Holds the visual attributes of a grid cell (colors, font, border, alignment and word wrap) and
 * raises PropertyChanged only when a setter actually changes a value; assigning the current value
 * raises nothing. HeaderStyle adds a header type with the same notification rule and its own set
 * of defaults.
 */
using System;
using System.Windows.Forms;
using GaltaVan.Drawing;

namespace GaltaVan.UI.Grid {

    /// <summary>
    /// Specifies style attributes for grid cells.
    /// </summary>
    public class CellStyle {
        /// <summary>
        /// Raised with EventArgs.Empty after the new value is stored, so handlers read the updated
        /// property.
        /// </summary>
        public event EventHandler PropertyChanged;

        private System.Drawing.Color backColor;
        private System.Drawing.Color foreColor;
        private System.Drawing.Font font;
        private CellBorderStyle borderStyle;
        private float borderWidth;
        private System.Drawing.Color borderColor;
        private System.Drawing.ContentAlignment alignment;
		private bool wordWrap;

        /// <summary>
        /// Uses system window colors, the default control font, a solid border of width 0 and
        /// middle-left alignment; wordWrap is left false.
        /// </summary>
        public CellStyle() {
            backColor = System.Drawing.SystemColors.Window;
            foreColor = System.Drawing.SystemColors.WindowText;
            font = Control.DefaultFont;
            borderStyle = CellBorderStyle.Solid;
            borderWidth = 0;
            borderColor = System.Drawing.SystemColors.Control;
            alignment = System.Drawing.ContentAlignment.MiddleLeft;
        }

        /// <summary>
        /// Takes no word-wrap flag, so wordWrap stays false until WordWrap is set. Constructors
        /// raise no PropertyChanged.
        /// </summary>
        public CellStyle(System.Drawing.Color backColor, System.Drawing.Color foreColor,
            System.Drawing.Font font, CellBorderStyle borderStyle, float borderWidth,
            System.Drawing.Color borderColor, System.Drawing.ContentAlignment alignment) {
            this.backColor = backColor;
            this.foreColor = foreColor;
            this.font = font;
            this.borderStyle = borderStyle;
            this.borderWidth = borderWidth;
            this.borderColor = borderColor;
            this.alignment = alignment;
        }

        /// <summary>
        /// Virtual so a subclass can react to every change; with no subscribers it does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(EventArgs e) {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        public System.Drawing.Color BackColor {
            get { return backColor; }
            set {
                if (backColor != value) {
                    backColor = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }

        public System.Drawing.Color ForeColor {
            get { return foreColor; }
            set {
                if (foreColor != value) {
                    foreColor = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }

        public System.Drawing.Font Font {
            get { return font; }
            set {
                if (font != value) {
                    font = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }

        public CellBorderStyle BorderStyle {
            get { return borderStyle; }
            set {
                if (borderStyle != value) {
                    borderStyle = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }

        public float BorderWidth {
            get { return borderWidth; }
            set {
                if (borderWidth != value) {
                    borderWidth = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }

        public System.Drawing.Color BorderColor {
            get { return borderColor; }
            set {
                if (borderColor != value) {
                    borderColor = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }

        public System.Drawing.ContentAlignment Alignment {
            get { return alignment; }
            set {
                if (alignment != value) {
                	alignment = value;
                    OnPropertyChanged(EventArgs.Empty);
				}
            }
        }

        /// <summary>
        /// wordWrap is the only attribute that no constructor sets.
        /// </summary>
        public bool WordWrap {
            get { return wordWrap; }
            set {
                if (wordWrap != value) {
                    wordWrap = value;
                    OnPropertyChanged(EventArgs.Empty);
				}
            }
        }
    }

    /// <summary>
    /// Specifies the style for headers.
    /// </summary>
    public class HeaderStyle : CellStyle {
        /// <summary>
        /// Which kind of header this style applies to; the parameterless constructor sets List.
        /// </summary>
        GridHeaderType headerType;

        /// <summary>
        /// The CellStyle defaults run first, so a header starts with window colors, a solid border
        /// and middle-left alignment.
        /// </summary>
        public HeaderStyle() {
            headerType = GridHeaderType.List;
        }

        public HeaderStyle(GridHeaderType headerType,
            System.Drawing.Color backColor, System.Drawing.Color foreColor,
            System.Drawing.Font font, CellBorderStyle borderStyle, float borderWidth,
            System.Drawing.Color borderColor, System.Drawing.ContentAlignment alignment) : base(
            backColor, foreColor, font, borderStyle, borderWidth, borderColor, alignment) {
            this.headerType = headerType;
        }

        /// <summary>
        /// Shortcut for headers without a border: width 0, control-colored border and centered
        /// content.
        /// </summary>
        public HeaderStyle(GridHeaderType headerType,
            System.Drawing.Color backColor, System.Drawing.Color foreColor,
            System.Drawing.Font font) : base(
            backColor, foreColor, font, CellBorderStyle.None, 0, System.Drawing.SystemColors.Control, 
            System.Drawing.ContentAlignment.MiddleCenter) {
            this.headerType = headerType;
        }

        /// <summary>
        /// Follows the same change-only notification as the inherited properties.
        /// </summary>
        public GridHeaderType HeaderType {
            get { return headerType; }
            set {
                if (headerType != value) {
                    headerType = value;
                    OnPropertyChanged(EventArgs.Empty);
                }
            }
        }
    }
}
