/*
 * Represents a span of character positions, startIndex to endIndex, over the text held by a
 * RichTextCore, and turns edits and format requests on that span into calls on the core. The Start
 * and End setters keep start no greater than end, with both inside the text length. When the span
 * is empty, a new char format is not applied to text but kept as pending properties for the next
 * insertion; OnRangeChanged discards them. The formats of a non-empty span are found by walking
 * the runs it overlaps and merging their properties.
 */
using System;
using System.Diagnostics;

namespace GaltaVan.UI.RichTexts
{
	public class RichTextRange
	{
		#region Fields

		internal int startIndex;
		internal int endIndex;

		/// <summary>
		/// Pending char properties for an empty span. The CharFormat setter sets them and the next
		/// SetText or SetFormattedText uses them; null when none are pending.
		/// </summary>
		private CharProperties degenerateCharProps;

		private ParagraphProperties degenerateParaProps;

		internal RichTextCore richTextCore;

		#endregion Fields

		#region Constructors

		internal RichTextRange(RichTextCore richTextCore)
		{
			this.richTextCore = richTextCore;
		}

		internal RichTextRange(RichTextCore richTextCore, int start, int end)
		{
			this.richTextCore = richTextCore;
			this.startIndex = start;
			this.endIndex = end;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Runs after each change of the span, including at the end of SetText, so pending
		/// properties last only until the range moves or text is inserted. The format setters do
		/// not call it, which is why pending values survive until then.
		/// </summary>
		protected virtual void OnRangeChanged()
		{
			this.degenerateCharProps = null;
			this.degenerateParaProps = null;
		}

		#endregion Methods

		#region Properties

		public int Start
		{
			get { return startIndex; }
			// value must lie in 0 to the text length. If it passes endIndex, end is pulled along:
			// start 7 with end 3 gives 7..7.
			set
			{
				if (value < 0 || value > richTextCore.RichTextData.plainText.Length)
					throw new ArgumentOutOfRangeException("Start", value, "Illegal start index");
				startIndex = value;
				if (startIndex > endIndex)
					endIndex = startIndex;
				this.OnRangeChanged();
			}
		}

		public int End
		{
			get { return endIndex; }
			// Uses the same bounds as Start; if the new end falls before start, start moves to it,
			// so End 2 on 4..6 gives 2..2.
			set
			{
				if (value < 0 || value > richTextCore.RichTextData.plainText.Length)
					throw new ArgumentOutOfRangeException("End", value, "Illegal end index");
				endIndex = value;
				if (startIndex > endIndex)
					startIndex = endIndex;
				this.OnRangeChanged();
			}
		}

		/// <summary>
		/// An already empty range returns early and raises no change.
		/// </summary>
		public void Collapse(bool start)
		{
			if (startIndex == endIndex)
				return;

			if (start)
				endIndex = startIndex;
			else
				startIndex = endIndex;

			this.OnRangeChanged();
		}

		/// <summary>
		/// Removes the span if it is non-empty, then count characters: forward from startIndex when
		/// count is positive, otherwise -count characters ending at startIndex. For a caret at 5,
		/// count 2 deletes 5..6 and count -2 deletes 3..4. With a non-empty span, one is taken off
		/// count, so the span counts as one of the units.
		/// </summary>
		public void Delete(TextUnit unit, int count)
		{
			// We delete selection (selected text) first

			if (endIndex - startIndex > 0)
			{
				this.richTextCore.Delete(startIndex, endIndex - startIndex);
			}

			if (count > 0)
			{
				// Compensate for existing selection

				if (endIndex - startIndex > 0)
				{
					count--;
				}

				this.richTextCore.Delete(startIndex, count);
			}
			else
			{
				count = -count; // Neccesary for RichEdit 2.0 compatability

				// Compensate for existing selection

				if (endIndex - startIndex > 0)
				{
					count--;
				}
				this.richTextCore.Delete(startIndex - count, count);
			}

			this.OnRangeChanged();
		}

		/// <summary>
		/// Char properties come from pending ones if set, else from the block at startIndex.
		/// Paragraph properties come from the paragraph at startIndex; when GetParagraphAt returns
		/// null there, they come from pending ones or from the paragraph at startIndex - 1.
		/// </summary>
		public void SetText(string text)
		{
			int savedStartIndex = this.startIndex;
			int savedEndIndex = this.endIndex;

			// Determine char properties and paragraph properties

			CharProperties charProps;
			int charIndex;

			if (startIndex == endIndex)
			{
				if (this.degenerateCharProps != null)
				{
					charProps = this.degenerateCharProps;
				}
				else
				{ // We know nothing - neither the anchors
					// nor the font properties used for the next input,
					// so we use the ones of the previous character,
					// while setting EndAnchor to Right.
					charProps = this.richTextCore.GetPlainBlockAt(startIndex, BlockEnd.Right, out charIndex).charProperties;
				}
			}
			else
			{
				// Although this selection has non-zero length,
				// we left align the character properties.

				charProps = this.richTextCore.GetPlainBlockAt(startIndex, BlockEnd.Left, out charIndex).charProperties;
			}

			// Find paragraph properties

			ParagraphProperties paraProps;
			int paraIndex;

			Paragraph para = this.richTextCore.GetParagraphAt(startIndex, out paraIndex);

			if (para == null)
			{
				if (this.degenerateParaProps != null)
				{
					paraProps = this.degenerateParaProps;
				}
				else
				{
					paraProps = this.richTextCore.GetParagraphAt(startIndex - 1, out paraIndex).properties;
				}
			}
			else
			{
				paraProps = para.properties;
			}

			richTextCore.Replace(
				startIndex, endIndex - startIndex,
				text, charProps, paraProps);

			// Only start is put back for an empty span; end keeps whatever value it has after
			// Replace.
			if (savedStartIndex == savedEndIndex)
			{
				startIndex = savedStartIndex; // restore empty selection
			}

			this.OnRangeChanged();
		}

		/// <summary>
		/// Works like SetText but inserts a RichTextData. At position 0 the fallback lookup uses
		/// BlockEnd.Left, since no character lies before it.
		/// </summary>
		public void SetFormattedText(RichTextData richTextData)
		{
			int savedStartIndex = this.startIndex;
			int savedEndIndex = this.endIndex;

			// Determine char properties and paragraph properties

			CharProperties charProps;
			int charIndex;

			if (startIndex == endIndex)
			{
				if (this.degenerateCharProps != null)
				{
					charProps = this.degenerateCharProps;
				}
				else
				{
					// We know nothing - neither the anchors
					// nor the font properties used for the next input,
					// so we use the ones of the previous character,
					// while setting EndAnchor to Right.

					charProps = this.richTextCore.GetPlainBlockAt(
						startIndex, (startIndex > 0) ? BlockEnd.Right : BlockEnd.Left,
						out charIndex).charProperties;
				}
			}
			else
			{
				// Although this selection has non-zero length,
				// we left align the character properties.
				charProps = this.richTextCore.GetPlainBlockAt(startIndex, BlockEnd.Left, out charIndex).charProperties;
			}

			// Find paragraph properties

			ParagraphProperties paraProps;
			int paraIndex;

			Paragraph para = this.richTextCore.GetParagraphAt(startIndex, out paraIndex);

			if (para == null)
			{
				if (this.degenerateParaProps != null)
				{
					paraProps = this.degenerateParaProps;
				}
				else
				{
					paraProps = this.richTextCore.GetParagraphAt(startIndex - 1, out paraIndex).properties;
				}
			}
			else
			{
				paraProps = para.properties;
			}

			// Replace by the formatted text

			richTextCore.Replace(
				startIndex, endIndex - startIndex,
				richTextData, charProps, paraProps);

			if (savedStartIndex == savedEndIndex)
			{
				startIndex = savedStartIndex; // restore empty selection
			}

			this.OnRangeChanged();
		}

		/// <summary>
		/// For an empty span, returns the pending properties or those of the block at the caret.
		/// For a non-empty span, the loop visits each overlapped block once, because the out value
		/// plus nChars gives the next position. With blocks 0..4 and 5..9 and span 2..8, it visits
		/// i = 2 and then 5, merging both blocks.
		/// </summary>
		public CharFormat CharFormat
		{
			get
			{
				int plainBlockIndex;
				PlainBlock plainBlock;

				if (startIndex == endIndex)
				{
					if (this.degenerateCharProps != null)
					{
						return new CharFormat(this.degenerateCharProps, false);
					}

					plainBlock = this.richTextCore.GetPlainBlockAt(
						startIndex, (startIndex > 0) ? BlockEnd.Right : BlockEnd.Left,
						out plainBlockIndex);

					return new CharFormat(plainBlock.charProperties, false);

				}
				else
				{
					CharFormat cf = null;

					for (int i = this.startIndex; i < this.endIndex; )
					{
						plainBlock = this.richTextCore.GetPlainBlockAt(i, BlockEnd.Left, out plainBlockIndex);

						if (cf == null)
						{
							cf = new CharFormat(plainBlock.charProperties, false);
						}
						else
						{
							cf.Merge(plainBlock.charProperties);
						}
						i = plainBlockIndex + plainBlock.nChars;
						// A zero-length block would leave i unchanged and the loop would never
						// end; this assertion catches that in debug builds.
						Debug.Assert(i > plainBlockIndex);
					}

					return cf;
				}
			}
			// For an empty span, the value is combined with the properties of the block at the
			// caret, or used alone if there is no block, and stored as pending while the text
			// stays unchanged. Otherwise the core applies the value to the whole span.
			set
			{
				if (startIndex == endIndex)
				{
					int charIndex;
					PlainBlock charBlock =
						this.richTextCore.GetPlainBlockAt(startIndex, BlockEnd.Right, out charIndex);

					if (charBlock != null)
					{
						// We store the properties in a different variable,
						// and set them when inserting text.

						this.degenerateCharProps =
							CharPropertiesCache.GetCharProperties(charBlock.charProperties, value);
					}
					else
					{
						this.degenerateCharProps = CharPropertiesCache.GetCharProperties(value);
					}
				}
				else
				{
					this.richTextCore.SetCharFormat(startIndex, endIndex - startIndex, value);
				}
			}
		}

		public ParagraphFormat ParagraphFormat
		{
			// Walks paragraphs the same way CharFormat walks blocks. For an empty span where
			// GetParagraphAt gives null, pending properties win over the paragraph before the
			// caret.
			get
			{
				int paraIndex;
				Paragraph para;

				if (startIndex == endIndex)
				{
					para = this.richTextCore.GetParagraphAt(startIndex, out paraIndex);
					if (para == null)
					{
						if (this.degenerateParaProps != null)
						{
							return new ParagraphFormat(this.degenerateParaProps, false);
						}
						else
						{
							para = this.richTextCore.GetParagraphAt(startIndex - 1, out paraIndex);
						}
					}

					return new ParagraphFormat(para.properties, false);
				}
				else
				{
					ParagraphFormat pf = null;

					for (int i = this.startIndex; i < this.endIndex; )
					{
						para = this.richTextCore.GetParagraphAt(i, out paraIndex);

						if (pf == null)
						{
							pf = new ParagraphFormat(para.properties, false);
						}
						else
						{
							pf.Merge(para.properties);
						}
						i = paraIndex + para.nChars;
						Debug.Assert(i > paraIndex);
					}

					return pf;
				}
			}
			// Only an empty span with no paragraph at startIndex stores pending properties,
			// combined with the paragraph at startIndex - 1. An empty span inside a paragraph goes
			// to SetParagraphFormat with length 0.
			set
			{
				if (startIndex == endIndex)
				{
					int paraIndex;
					Paragraph para;
					para = this.richTextCore.GetParagraphAt(startIndex, out paraIndex);
					if (para == null)
					{
						para = this.richTextCore.GetParagraphAt(startIndex - 1, out paraIndex);

						this.degenerateParaProps =
							ParagraphPropertiesCache.GetParagraphProperties(para.properties, value);
						return;
					}
				}
				this.richTextCore.SetParagraphFormat(startIndex, endIndex - startIndex, value);
			}
		}

		#endregion Properties
	}
}
