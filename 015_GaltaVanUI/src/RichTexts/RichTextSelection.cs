/*
 * Adds caret behaviour to RichTextRange: every range change also notifies the core, and typing
 * replaces the selection and then collapses onto its end. Character moves track which edge is
 * active, so an extending move shifts that edge and swaps the edges if they cross. Moves are
 * clamped to 0 and to the text length.
 */
using System;

namespace GaltaVan.UI.RichTexts
{
	public class RichTextSelection : RichTextRange
	{
		#region Fields

		/// <summary>
		/// The edge that extending moves shift; it is set when a move starts from an empty range or
		/// collapses a non-empty one.
		/// </summary>
		private BlockEnd activeEnd;

		#endregion Fields

		#region Constructors

		internal RichTextSelection(RichTextCore richTextCore)
			: base(richTextCore)
		{
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// The base clears pending formats before the core is told, and Start, End, Collapse and
		/// edits all reach this override.
		/// </summary>
		protected override void OnRangeChanged()
		{
			base.OnRangeChanged();
			richTextCore.OnSelectionChanged();
		}

		public void TypeText(string text)
		{
			this.SetText(text);
			// Collapses onto End through the Start setter, which checks bounds and raises the
			// change again.
			this.Start = this.End;
		}

		public void MoveLeft(TextUnit unit, int count, bool extend)
		{
			if (count < 0)
			{
				this.MoveRight(unit, -count, extend);
				return;
			}
			else if (count == 0)
			{
				return;
			}

			if (startIndex == endIndex)
			{
				activeEnd = BlockEnd.Left;
			}
			else if (!extend)
			{
				// Without extend, a non-empty selection first collapses onto its left edge, which
				// uses up one step: for 3..7, MoveLeft(Char, 2, false) ends at 2..2.
				activeEnd = BlockEnd.Left;
				endIndex = startIndex;
				count--;
			}

			switch (unit)
			{
				case TextUnit.Char:
					{
						if (activeEnd == BlockEnd.Left)
						{
							startIndex -= Math.Min(count, startIndex);
							if (!extend)
							{
								endIndex = startIndex;
							}
						}
						else
						{
							endIndex -= Math.Min(count, endIndex);
							if (!extend)
							{
								startIndex = endIndex;
							}
							else if (startIndex > endIndex)
							{
								// Extending past the other edge swaps them: 3..5 with the right
								// edge active, moved left by 4, gives end 1 and then 1..3 with the
								// left edge active.
								activeEnd = BlockEnd.Left;
								int tmp = startIndex; startIndex = endIndex; endIndex = tmp;
							}
						}
						OnRangeChanged();
					}
					break;
				// At the moment we keep it simple and don't implement anything
				// but char moving.

				case TextUnit.Word:
					break;
				default:
					throw new ArgumentException(string.Format("The unit {0} cannot be used in RichTextSelection.MoveLeft()", unit.ToString()));
			}
		}

		public void MoveRight(TextUnit unit, int count, bool extend)
		{
			if (count < 0)
			{
				this.MoveLeft(unit, -count, extend);
				return;
			}
			else if (count == 0)
			{
				return;
			}

			if (startIndex == endIndex)
			{
				activeEnd = BlockEnd.Right;
			}
			else if (!extend)
			{
				// Collapsing onto the right edge uses up one step, as in MoveLeft.
				activeEnd = BlockEnd.Right;
				startIndex = endIndex;
				count--;
			}

			switch (unit)
			{
				case TextUnit.Char:
					{
						if (activeEnd == BlockEnd.Left)
						{
							// Clamped so that no index passes the text length.
							startIndex +=
								Math.Min(count, richTextCore.RichTextData.plainText.Length - startIndex);
							if (!extend)
							{
								endIndex = startIndex;
							}
							else if (startIndex > endIndex)
							{
								activeEnd = BlockEnd.Right;
								int tmp = startIndex; startIndex = endIndex; endIndex = tmp;
							}
						}
						else
						{
							endIndex +=
								Math.Min(count, richTextCore.RichTextData.plainText.Length - endIndex);
							if (!extend)
							{
								startIndex = endIndex;
							}
						}
						this.OnRangeChanged();
					}
					break;
				// At the moment we keep it simple and don't implement anything
				// but char moving.

				case TextUnit.Word:
					break;
				default:
					throw new ArgumentException("The unit " + unit + " cannot be used in RichTextSelection.MoveLeft()", "unit");
			}
		}

		public void MoveUp(TextUnit unit, int count, bool extend)
		{
		}

		public void MoveDown(TextUnit unit, int count, bool extend)
		{
		}

		#endregion Methods
	}
}
