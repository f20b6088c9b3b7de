/*
 * Holds the character and paragraph formatting in force inside one RTF group, plus flags recording
 * whether control words in that group changed either format. StateStack pushes one of these per
 * opening brace, and RtfParser mutates the top one while it reads control words. The Init
 * overloads refill a stack slot in place: they call Init on existing format objects and only
 * construct new ones for null fields.
 */
namespace GaltaVan.UI.RichTexts
{
    internal sealed class RichTextState
    {
        internal CharFormat charFormat;
        internal ParagraphFormat paraFormat;
        /// <summary>
        /// Set by HandleControlWord when a character or paragraph control word is read;
        /// ParseControlWords reports them when the group closes, so the caller knows the formats
        /// reverted.
        /// </summary>
        internal bool charFormatChanged;
        internal bool paraFormatChanged;
        /// <summary>
        /// Copies the flags too, so a group opened inside a changed group starts with the flag
        /// already set.
        /// </summary>
        internal RichTextState(RichTextState other)
        {
            this.charFormat = new CharFormat(other.charFormat);
            this.paraFormat = new ParagraphFormat(other.paraFormat);
            this.charFormatChanged = other.charFormatChanged;
            this.paraFormatChanged = other.paraFormatChanged;
        }

        /// <summary>
        /// Flags stay false from their field defaults; the bottom state of a document is built this
        /// way.
        /// </summary>
        internal RichTextState(CharFormat charFormat, ParagraphFormat paraFormat)
        {
            this.charFormat = new CharFormat(charFormat);
            this.paraFormat = new ParagraphFormat(paraFormat);
        }

        internal RichTextState()
        {
            this.charFormat = new CharFormat();
            this.paraFormat = new ParagraphFormat();
        }

        internal void Init(RichTextState other)
        {
            if (this.charFormat == null)
            {
                this.charFormat = new CharFormat(other.charFormat);
            }
            else
            {
                this.charFormat.Init(other.charFormat);
            }
            if (this.paraFormat == null)
            {
                this.paraFormat = new ParagraphFormat(other.paraFormat);
            }
            else
            {
                this.paraFormat.Init(other.paraFormat);
            }
            this.charFormatChanged = other.charFormatChanged;
            this.paraFormatChanged = other.paraFormatChanged;
        }

        /// <summary>
        /// Unlike Init(RichTextState), this clears both flags, marking the formats as untouched
        /// defaults.
        /// </summary>
        internal void Init(CharFormat charFormat, ParagraphFormat paraFormat)
        {
            if (this.charFormat == null)
            {
                this.charFormat = new CharFormat(charFormat);
            }
            else
            {
                this.charFormat.Init(charFormat);
            }
            if (this.paraFormat == null)
            {
                this.paraFormat = new ParagraphFormat(paraFormat);
            }
            else
            {
                this.paraFormat.Init(paraFormat);
            }
            this.charFormatChanged = false;
            this.paraFormatChanged = false;
        }
    }
}
