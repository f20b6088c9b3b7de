/*
 * Array-backed stack of RichTextState objects that mirrors RTF group nesting. Popped objects stay
 * in their slots and are refilled with Init on the next push, so pushes after pops reuse existing
 * objects. Clear likewise only resets the count.
 */
namespace GaltaVan.UI.RichTexts
{
    using System;
    using System.Drawing;

    internal sealed class StateStack
    {
        private RichTextState[] data = new RichTextState[10];
        private int tosIndex;

        internal void Clear()
        {
            this.tosIndex = 0;
        }

        /// <summary>
        /// Returns the object still stored in the array; a later push reinitializes that same
        /// object, so a caller must finish with it before pushing again.
        /// </summary>
        internal RichTextState Pop()
        {
            this.tosIndex--;
            return this.data[this.tosIndex];
        }

        internal void PushClone(RichTextState state)
        {
            // The array grows when a push would fill its last slot: with 10 slots and 9 in use, it
            // doubles to 20 before slot 9 is filled.
            if ((this.tosIndex + 1) >= this.data.Length)
            {
                RichTextState[] destinationArray = new RichTextState[this.data.Length * 2];
                this.data.CopyTo(destinationArray, 0);
                this.data = destinationArray;
            }
            if (this.data[this.tosIndex] != null)
            {
                this.data[this.tosIndex].Init(state);
            }
            else
            {
                this.data[this.tosIndex] = new RichTextState(state);
            }
            this.tosIndex++;
        }

        internal void PushClone(CharFormat charFormat, ParagraphFormat paraFormat)
        {
            if ((this.tosIndex + 1) >= this.data.Length)
            {
                RichTextState[] destinationArray = new RichTextState[this.data.Length * 2];
                this.data.CopyTo(destinationArray, 0);
                this.data = destinationArray;
            }
            if (this.data[this.tosIndex] != null)
            {
                this.data[this.tosIndex].Init(charFormat, paraFormat);
            }
            else
            {
                this.data[this.tosIndex] = new RichTextState(charFormat, paraFormat);
            }
            this.tosIndex++;
        }

        /// <summary>
        /// Top of the stack; the parser mutates this object directly when control words change
        /// formatting.
        /// </summary>
        internal RichTextState Peek
        {
            get
            {
                return this.data[this.tosIndex - 1];
            }
        }

        internal int Size
        {
            get
            {
                return this.tosIndex;
            }
        }
    }
}
