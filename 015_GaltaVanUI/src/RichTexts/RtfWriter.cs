using System;
using System.Collections;
using System.Drawing;
using System.Text;

namespace GaltaVan.UI.RichTexts
{
	/// <summary>
	/// This takes a RichTextData object and generates the corresponding RTF string.
	/// </summary>
	public class RtfWriter {

		/// <summary>
		/// The document is read only when GenerateRTFString runs, so changes made to it before that
		/// call show up in the output.
		/// </summary>
		private RichTextData richTextData;
		
		/// <summary>
		/// Colors appearing within the rich text.
		/// </summary>
		private ArrayList colors = new ArrayList();

		/// <summary>
		/// All fonts appearing within the rich text.
		/// </summary>
		private ArrayList fonts = new ArrayList();
		
		/// <summary>
		/// Constructs an RtfWriter from a RichTextData; calling GenerateRTFString() will
		/// generate the text of the specified RTF document.
		/// </summary>
		/// <param name="richTextData">Document to write</param>
		public RtfWriter(RichTextData richTextData) {
            this.richTextData = richTextData;
		}

		/// <summary>
		/// This finds the given font and returns its index in the fonts list.
		/// If it is not found, the font is added to the end of the list and its
		/// index is returned.  The returned value is the index of the specified
		/// font in the RTF font table.
		/// </summary>
		/// <param name="font">Font being searched for.</param>
		/// <returns>Index of font in fonts list</returns>
		private int FindFontIndex(Font font) {
            // Fonts match on family name and character set alone, so two fonts that differ only in
            // size or style share one table entry; size and style are written per run in
            // AppendCharProperties.
            for (int i = 0; i < fonts.Count; ++i) {
                Font dstFont = (Font) fonts[i];
                if ( (dstFont.GdiCharSet == font.GdiCharSet) &&
                     (dstFont.FontFamily.Name == font.FontFamily.Name)) {
					
					// Found a matching font.
					return i;
				}
			}
			// Didn't find it, so add to the end of the list.
            fonts.Add(font);
			// The table index is the list position, so entries must never be removed or reordered
			// once runs refer to them.
			return fonts.Count - 1;
		}

        /// <summary>
        /// Outputs all paragraph specification (leading "\pard") for the given
        /// properties.
        /// </summary>
        /// <param name="builder">Target StringBuilder.</param>
        /// <param name="props">Properties to apply</param>
        private void AppendParaProperties(StringBuilder builder, ParagraphProperties props) {
            // Each paragraph starts with \pard, which resets all paragraph settings, so every
            // property that applies has to be written again here.
            builder.Append("\\pard");

            if (props.OrphanControl) {
                builder.Append("\\widctlpar");
            }

            if (props.KeepWithNext) {
                builder.Append("\\keepn");
            }

            // Left justification writes no control word, because left is the RTF default after
            // \pard.
            switch (props.Justification) {
                case Justification.Center:
                    builder.Append("\\qc");
                    break;
                case Justification.Right:
                    builder.Append("\\qr");
                    break;
                case Justification.Justified:
                    builder.Append("\\qj");
                    break;
            }

            if (props.FirstLineLeftIndent != 0) {
                builder.Append("\\fi");
                // Points times 20 gives twips, truncated toward zero; for example, an indent of
                // 18.5 points becomes \fi370.
                builder.Append((int)(props.FirstLineLeftIndent * 20f));
            }
            if (props.LeftIndent != 0f) {
                builder.Append("\\li");
                builder.Append((int)(props.LeftIndent * 20f));
            }
            if (props.RightIndent != 0f) {
                builder.Append("\\ri");
                builder.Append((int)(props.RightIndent * 20f));
            }
            if (props.SpaceBefore != 0f) {
                builder.Append("\\sb");
                builder.Append((int)(props.SpaceBefore * 20f));
            }
            if (props.SpaceAfter != 0f) {
                builder.Append("\\sa");
                builder.Append((int)(props.SpaceAfter * 20f));
            }
            if (props.LineSpacing != 0f) {
                builder.Append("\\sl");
                builder.Append((int)(props.LineSpacing * 20f));
            }

            // Every tab stop is written with its position in twips; a left tab writes only \tx,
            // because left is the default.
            for (int i = 0; i < props.Tabs.TabCount; i++) {
                Tab tab = props.Tabs[i];
                switch (tab.Justification) {
                    case Justification.Center:
                        builder.Append("\\tqc");
                        break;
                    case Justification.Right:
                        builder.Append("\\tqr");
                        break;
                    case Justification.Decimal:
                        builder.Append("\\tqdec");
                        break;
                }
                builder.Append("\\tx");
                builder.Append((int)(tab.Position * 20));
            }
            // The trailing space ends the last control word when the paragraph's text follows
            // directly, without character properties in between; RTF drops that space.
            builder.Append(" ");
        }

		/// <summary>
		/// Outputs all character specification (leading "\plain", "\f", etc.) for
		/// the given properties.
		/// </summary>
		/// <param name="builder">Builder holding output so far</param>
		/// <param name="props">Properties to apply</param>
		private void AppendCharProperties(StringBuilder builder, CharProperties props) {

			// Output base settings.
			int fontIndex = FindFontIndex(props.Font.GetFont());
			// \plain clears every character attribute from the run before, so only the attributes
			// written below stay on.
			builder.Append("\\plain\\f");
			builder.Append(fontIndex);			// all chars must at least have a set font
			builder.Append("\\fs");
			// \fs takes half-points, rounded to the nearest one; for example, 10.3 points becomes
			// 21.
			builder.Append((int)(props.ActualFontHeight * 2 + 0.5)); // all chars must at least have a size
			// Output attributes.
			Font font = props.Font.GetFont();
			if (font.Bold) {
				builder.Append("\\b");
			}
			if (font.Italic) {
				builder.Append("\\i");
			}
			if (font.Underline) {
				builder.Append("\\ul");
			}
			if (font.Strikeout) {
				builder.Append("\\strike");
			}
			// Now toggle sub- or super-scripting (mutually exclusive).
			if (props.Script == Script.Sub) {
				builder.Append("\\sub");
			}
			if (props.Script == Script.Super) {
				builder.Append("\\super");
			}
			if (props.YOffset < 0) {
				builder.Append("\\dn");
				builder.Append((int)(-props.YOffset * 2 + 0.5));
			}
			else if (props.YOffset > 0) {
				builder.Append("\\up");
				builder.Append((int)(props.YOffset * 2 + 0.5));
			}
			// The trailing space ends the last control word so the text that follows is not read
			// as part of it; RTF drops that space.
			builder.Append(" ");
		}

        /// <summary>
        /// Converts the stored rtf document into RTF syntax.  This function is
        /// really the core of the RTF generation.
        /// </summary>
        /// <param name="builder">Builder holding output so far</param>
        /// <param name="data">Document to write</param>
        private void AppendSectionRtf(StringBuilder builder, RichTextData data) {
            // Do nothing if no text has been set.
            PlainTextBuilder plainText = data.plainText;
            // Empty text writes no body at all, so the document gets an empty font table and no
            // formatting.
            if (plainText.Length == 0) {
                return;
            }

            // We're not using a text reader for this.  Rather, we
            // are keeping track of the indicies into the pargraph and
            // char properties vectors.  We are dumping formatting data
            // every time we reach the nChars character of each vector.
            // This works even if the character and paragraph sizes
            // don't line up.
            int nPara = -1;				// index into paragraphs
            // Both indices start at -1 and both limits at 0, so the first pass through the loop
            // always loads paragraph 0 and block 0.
            int nChar = -1;				// index into plainBlocks
            int paraCharLimit = 0;			// when we pass this point inc nPara
            int charCharLimit = 0;			// when we pass this point inc nChar
            ParagraphProperties currPP = null;	// current paragraph properties
            CharProperties currCP = null;		// current char properties

            // Run through each character in this section.
            for (int i = 0; i < plainText.Length; ) {

                // Make sure we need to apply a new paragraph property.
                bool paraPropChange = false;
                bool charPropChange = false;
                if (i >= paraCharLimit) {
                    nPara++;
                    // The paragraph and block lengths must cover the whole text; if they fall
                    // short, the index runs past the end of the list and throws.
                    paraCharLimit += data.paragraphs[nPara].nChars;
                    ParagraphProperties newPP = data.paragraphs[nPara].properties;
                    // The comparison is by reference, so an equal but separate properties object
                    // is written again.
                    paraPropChange = (newPP != currPP);
                    currPP = newPP;
                }

                // Make sure we need to apply a new charactr property.
                if (i >= charCharLimit) {
                    nChar++;
                    charCharLimit += data.plainBlocks[nChar].nChars;
                    CharProperties newSP = data.plainBlocks[nChar].charProperties;
                    charPropChange = (newSP != currCP);
                    currCP = newSP;
                }

                // Apply these to this character alone, i.e., break the output so that
                // the property takes place before the appropriate character.

                // Determine where the next property change occurs.
                int nextStop = Math.Min(paraCharLimit, Math.Min(
                    plainText.Length, charCharLimit));

                // Record the property applications.
                if (paraPropChange) {
                    AppendParaProperties(builder, currPP);
                }
                if (charPropChange) {
                    AppendCharProperties(builder, currCP);
                }

                // Now dump stream information until our nextChar
                // is exhausted.
                while (i < nextStop) {

                    // Write out the Char.
                    char nextChar = plainText[i];
                    // Braces and backslash are RTF syntax, so they must be escaped or they would
                    // open groups or control words.
                    switch (nextChar) {
                        // Special handling for special RTF stuff.
                        case '{':
                            builder.Append("\\{");
                            break;
                        case '}':
                            builder.Append("\\}");
                            break;
                        case '\\':
                            builder.Append("\\\\");
                            break;

                        // Control characters mapped to RTF control words.
                        case '\t':
                            builder.Append("\\tab ");
                            break;
                        case '\r':		// convert carriage returns to paragraph ends
                            builder.Append("\\par \n");
                            break;
                        case '\u000B':
                            builder.Append("\\line \n");	// line break
                            break;
                        case '\u000C':
                            builder.Append("\\page \n");	// page break
                            break;
                        case '\u001F':
                            builder.Append("\\sec \n");	// section break
                            break;
                        case '\u0019':
                            builder.Append("\\-");	// optional hyphen
                            break;
                        case '\u001D':
                            builder.Append("\\~");	// non-breaking space
                            break;
                        case '\u001C':
                            builder.Append("\\_");	// non-breaking hyphen
                            break;
                        default:
                            // Write out a normal character.
                            if (nextChar > 0xFF) {
                                builder.Append("\\u");
                                builder.Append((int)(short)nextChar);
                                builder.Append("?");
                            } else if (nextChar >= 0x80) {
                                builder.Append("\\'");
                                // Lowercase hex with no padding is still two digits here, because
                                // the tests above keep the value between 0x80 and 0xFF.
                                builder.Append(((int)nextChar).ToString("x"));
                            } else {
                                builder.Append(nextChar);
                            }
                            break;
                    }
                    ++i;
                }
            }
        }

        /// <summary>
        /// Appends the given font to the font table.
        /// </summary>
        /// <param name="builder">Builder holding output so far</param>
        /// <param name="entry">Font being appended to font table</param>
        /// <param name="index">Index of new font table entry</param>
        private void AppendFontTableEntry(StringBuilder builder, Font entry, int index) {
            builder.Append("\\f");
            builder.Append(index);
            builder.Append("\\fcharset");
            builder.Append(entry.GdiCharSet);
            builder.Append(" ");
            builder.Append(entry.FontFamily.Name);
            builder.Append(";");
        }
			
        /// <summary>
        /// Appends the given color to the color table.
        /// </summary>
        /// <param name="builder">Builder holding output so far</param>
        /// <param name="color">Color being appended to color table</param>
        private void AppendColorTableEntry(StringBuilder builder, Color color) {
            builder.Append("\\red");
            builder.Append(color.R);
            builder.Append("\\green");
            builder.Append(color.G);
            builder.Append("\\blue");
            builder.Append(color.B);
            builder.Append(";");
        }

        /// <summary>
        /// This creates the actual RTF document string based on the rich text document
        /// that was passed to the constructor.
        /// </summary>
        /// <returns>string containing the rich text</returns>
		public string GenerateRTFString() {
            StringBuilder dataBuilder = new StringBuilder();
            // The body must be built before the header, because building it is what fills the font
            // list that the header's table is written from.
            AppendSectionRtf(dataBuilder, richTextData);

			// Now create the real rtf header
            StringBuilder docBuilder = new StringBuilder();
            // \deff0 makes the first font added to the list the default font.
            docBuilder.Append("{\\rtf1\\ansi\\deff0\n");
			
			// Create the font table.
            docBuilder.Append("{\\fonttbl");
			for (int i = 0; i < fonts.Count; ++i) {
                AppendFontTableEntry(docBuilder, (Font)fonts[i], i);
			}
            docBuilder.Append("}\n");

			// Create the color table.
			if (colors.Count > 0) {
				docBuilder.Append("{\\colortbl");
				for (int i = 0; i < colors.Count; ++i) {
                    AppendColorTableEntry(docBuilder, (Color) colors[i]);
				}
				docBuilder.Append("}\n");
			}

			// The default tab width is 720 twips, which is half an inch.
			docBuilder.Append("\\deftab720");
			// Finally append the actual text.
            docBuilder.Append(dataBuilder.ToString());

            docBuilder.Append("}");
            return docBuilder.ToString();
		}	
	}
}
