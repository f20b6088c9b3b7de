/*
 * Holds a rich text document as two run-length lists over one character buffer: plain blocks that
 * pair a character count with CharProperties, and paragraphs that pair a character count with
 * ParagraphProperties. The characters themselves sit in a PlainTextBuilder. Each list is an array
 * plus a separate count, so only the first n entries are live and the array length is only
 * capacity. The add and insert methods grow the array when it is full. Callers place blocks and
 * paragraphs by index and must keep the runs in step with the text, since no method here changes
 * plainText.
 */
namespace GaltaVan.UI.RichTexts
{
	using System;
	using System.Diagnostics;

	public class RichTextData
	{
		#region Internal Fields

		/// <summary>
		/// Only entries 0 to nPlainBlocks - 1 are in use; the array starts with 8 slots.
		/// </summary>
		internal PlainBlock[] plainBlocks;
		internal int nPlainBlocks;
		/// <summary>
		/// Uses the same array-plus-count scheme as plainBlocks, starting with 4 slots.
		/// </summary>
		internal Paragraph[] paragraphs;
		internal int nParagraphs;

		internal PlainTextBuilder plainText;

		#endregion Internal Fields

		#region Internal Constructors

		/// <summary>
		/// Constructs a new <see cref="RichTextData"/> instance.
		/// </summary>
		/// <param name="addEmptyBlocks"></param>
		internal RichTextData(bool addEmptyBlocks)
		{
			this.plainText = new PlainTextBuilder();

			this.plainBlocks = new PlainBlock[8];
			this.paragraphs = new Paragraph[4];

			// With addEmptyBlocks, both lists start with one zero-length entry in default format;
			// without it, both counts stay 0.
			if (addEmptyBlocks)
			{
				// We don't use ".Empty" but a copy, to 
				// facilitate merging.

				this.plainBlocks[0] =
					new PlainBlock(0,
					CharPropertiesCache.GetCharProperties(new CharFormat()));

				this.paragraphs[0] =
					new Paragraph(0,
					ParagraphPropertiesCache.GetParagraphProperties(new ParagraphFormat()));

				this.nPlainBlocks = 1;
				this.nParagraphs = 1;
			}
		}

		#endregion Internal Constructors

		#region Private Methods

		/// <summary>
		/// Conditional("DEBUG") makes the compiler drop calls to this method outside DEBUG builds.
		/// It totals the character counts of both run lists and reads the whole text back through
		/// GetString.
		/// </summary>
		[Conditional("DEBUG")]
		internal void Validate()
		{
			// Check size of plainblocks

			int plainBlockSize = 0;
			for (int i = 0; i < nPlainBlocks; i++)
			{
				plainBlockSize += plainBlocks[i].nChars;
			}

			int paraSize = 0;
			for (int i = 0; i < nParagraphs; i++)
			{
				for (int nChars = paragraphs[i].nChars - 1, j = 0; j < nChars; j++)
				{
				}
				paraSize += paragraphs[i].nChars;
			}

			int textLength = plainText.Length;

			plainText.GetString(0, ref textLength, null, null, null, null);
		}

		#endregion Private Methods

		#region Internal Methods

		internal void Clear()
		{
		}

		/// <summary>
		/// Appends after the last live entry. When the array is full it doubles: 8 slots with 8
		/// used become 16, and the new block goes into slot 8.
		/// </summary>
		internal void AddPlainBlock(PlainBlock plainBlock)
		{
			if (nPlainBlocks >= plainBlocks.Length)
			{
				PlainBlock[] newPlainBlocks = new PlainBlock[plainBlocks.Length * 2];
				plainBlocks.CopyTo(newPlainBlocks, 0);
				plainBlocks = newPlainBlocks;
			}
			plainBlocks[nPlainBlocks++] = plainBlock;
		}

		/// <summary>
		/// index must lie in 0 to nPlainBlocks; a larger value makes the copy length negative and
		/// Array.Copy throws. When the array is full, the block is placed while copying into the
		/// doubled array, so the tail moves only once.
		/// </summary>
		internal void InsertPlainBlock(int index, PlainBlock plainBlock)
		{
			if (nPlainBlocks >= plainBlocks.Length)
			{
				PlainBlock[] newPlainBlocks = new PlainBlock[plainBlocks.Length * 2];

				Array.Copy(plainBlocks, 0, newPlainBlocks, 0, index);
				newPlainBlocks[index] = plainBlock;
				Array.Copy(plainBlocks, index, newPlainBlocks, index + 1, nPlainBlocks - index);

				plainBlocks = newPlainBlocks;
				nPlainBlocks++;
			}
			else
			{
				Array.Copy(plainBlocks, index, plainBlocks, index + 1, nPlainBlocks - index);
				plainBlocks[index] = plainBlock;
				nPlainBlocks++;
			}
		}

		/// <summary>
		/// Opens a gap of count slots at dstPlainBlockIndex and fills it from srcBlocks. Growth
		/// takes the larger of double the capacity and the exact need. With 8 slots, 7 used and
		/// count 5, the new array has max(16, 12) = 16 slots, and for dstPlainBlockIndex 2 blocks 2
		/// to 6 move to 7 to 11.
		/// </summary>
		internal void InsertPlainBlocks(int dstPlainBlockIndex, PlainBlock[] srcBlocks, int srcIndex, int count, CharProperties baseProperties)
		{
			if (nPlainBlocks + count > plainBlocks.Length)
			{
				PlainBlock[] newPlainBlocks = new PlainBlock[Math.Max(plainBlocks.Length * 2, nPlainBlocks + count)];

				Array.Copy(plainBlocks, 0, newPlainBlocks, 0, dstPlainBlockIndex);
				Array.Copy(plainBlocks, dstPlainBlockIndex, newPlainBlocks, dstPlainBlockIndex + count,
					nPlainBlocks - dstPlainBlockIndex);
				plainBlocks = newPlainBlocks;
			}
			else
			{
				Array.Copy(plainBlocks, dstPlainBlockIndex, plainBlocks, dstPlainBlockIndex + count,
					nPlainBlocks - dstPlainBlockIndex);
			}

			for (int i = 0; i < count; i++)
			{
				PlainBlock block = srcBlocks[srcIndex + i];
				// Without baseProperties the same PlainBlock instance is stored, so the source
				// array and this document share it. With them, a new block keeps the char count
				// and gets the base properties merged with the block's own.
				if (baseProperties != null)
				{
					block = new PlainBlock(
						block.nChars,
						baseProperties.Merge(block.charProperties));
				}
				this.plainBlocks[dstPlainBlockIndex + i] = block;
			}

			this.nPlainBlocks += count;
		}

		/// <summary>
		/// Shifts the blocks after index down one slot and lowers the count; the block's characters
		/// in plainText are not touched.
		/// </summary>
		internal void DeletePlainBlock(int index)
		{
			PlainBlock block = plainBlocks[index];

			Array.Copy(plainBlocks, index + 1, plainBlocks, index, nPlainBlocks - index - 1);
			nPlainBlocks--;
		}

		internal void AddParagraph(Paragraph paragraph)
		{
			if (nParagraphs >= paragraphs.Length)
			{
				Paragraph[] newParagraphs = new Paragraph[paragraphs.Length * 2];
				paragraphs.CopyTo(newParagraphs, 0);
				paragraphs = newParagraphs;
			}
			paragraphs[nParagraphs++] = paragraph;
		}

		/// <summary>
		/// Follows the same index rule and growth path as InsertPlainBlock, applied to paragraphs.
		/// </summary>
		internal void InsertParagraph(int index, Paragraph paragraph)
		{
			if (nParagraphs >= paragraphs.Length)
			{
				Paragraph[] newParagraphs = new Paragraph[paragraphs.Length * 2];

				Array.Copy(paragraphs, 0, newParagraphs, 0, index);
				newParagraphs[index] = paragraph;
				Array.Copy(paragraphs, index, newParagraphs, index + 1, nParagraphs - index);

				paragraphs = newParagraphs;
				nParagraphs++;
			}
			else
			{
				Array.Copy(paragraphs, index, paragraphs, index + 1, nParagraphs - index);
				paragraphs[index] = paragraph;
				nParagraphs++;
			}
		}

		/// <summary>
		/// Mirrors InsertPlainBlocks. The gap grows the array to at least nParagraphs + count, and
		/// each paragraph's properties are merged onto baseParaProps when that is given.
		/// </summary>
		internal void InsertParagraphs(int dstParagraphIndex, Paragraph[] srcParagraphs, int srcIndex, int count, ParagraphProperties baseParaProps)
		{
			if (nParagraphs + count > paragraphs.Length)
			{
				Paragraph[] newparagraphs = new Paragraph[Math.Max(paragraphs.Length * 2, nParagraphs + count)];

				Array.Copy(paragraphs, 0, newparagraphs, 0, dstParagraphIndex);
				Array.Copy(paragraphs, dstParagraphIndex, newparagraphs, dstParagraphIndex + count,
					nParagraphs - dstParagraphIndex);

				paragraphs = newparagraphs;
			}
			else
			{
				Array.Copy(paragraphs, dstParagraphIndex, paragraphs, dstParagraphIndex + count,
					nParagraphs - dstParagraphIndex);
			}

			for (int i = 0; i < count; i++)
			{
				Paragraph para = srcParagraphs[srcIndex + i];
				if (baseParaProps != null)
				{
					para = new Paragraph(
						para.nChars,
						baseParaProps.Merge(para.properties));
				}
				this.paragraphs[dstParagraphIndex + i] = para;
			}

			this.nParagraphs += count;
		}

		/// <summary>
		/// Shifts later paragraphs down one slot; the paragraph's characters stay in plainText.
		/// </summary>
		internal void DeleteParagraph(int index)
		{
			Array.Copy(paragraphs, index + 1, paragraphs, index, nParagraphs - index - 1);
			nParagraphs--;
		}

		#endregion Internal Methods
	}

	/// <summary>
	/// One run of nChars consecutive characters that share charProperties. Range code steps from
	/// one block to the next by adding nChars.
	/// </summary>
	internal sealed class PlainBlock
	{
		#region Internal Fields

		internal int nChars;
		internal CharProperties charProperties;

		#endregion Internal Fields

		#region Internal Constructors

		internal PlainBlock(int nChars, CharProperties charProperties)
		{
			this.nChars = nChars;
			this.charProperties = charProperties;
		}

		#endregion Internal Constructors
	}

	/// <summary>
	/// One paragraph of nChars characters that share properties. Range code steps to the next
	/// paragraph by adding nChars.
	/// </summary>
	internal sealed class Paragraph
	{
		#region Internal Fields

		internal ParagraphProperties properties;
		internal int nChars;

		#endregion Internal Fields

		#region Internal Constructors

		internal Paragraph(int nChars, ParagraphProperties properties)
		{
			this.nChars = nChars;
			this.properties = properties;
		}

		#endregion Internal Constructors
	}
}
