using System;
using System.Collections.Generic;
using System.Text;

namespace GaltaVan.Presenters
{
    /// <summary>
    /// Builds a FormattedText piece by piece: plain, bold and linked text, images, line breaks
    /// and styled paragraphs. Begin... starts a span that lasts until the matching EndFormat;
    /// EndBlock ends the current paragraph, so that what follows starts a new one.
    /// </summary>
    public class FormattedTextBuilder
    {
        private readonly List<FormattedText.Block> blocks = new List<FormattedText.Block>();
        private readonly Stack<FormattedText.Span> openSpans = new Stack<FormattedText.Span>();
        private readonly StringBuilder plainText = new StringBuilder();
        private FormattedText.Paragraph paragraph;
        private bool isEmpty = true;

        public FormattedTextBuilder()
        {
        }

        /// <summary>
        /// True while nothing has been appended since the builder was created or cleared.
        /// </summary>
        public bool IsEmpty => this.isEmpty;

        public void Clear()
        {
            this.blocks.Clear();
            this.openSpans.Clear();
            this.plainText.Clear();
            this.paragraph = null;
            this.isEmpty = true;
        }

        public void AppendPlain(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    this.AppendNewline();
                if (lines[i].Length > 0)
                {
                    this.AddInline(new FormattedText.Run(lines[i]));
                    this.plainText.Append(lines[i]);
                }
            }
        }

        /// <summary>
        /// Appends already formatted text: its first paragraph continues the current one, and
        /// its other paragraphs follow as paragraphs of their own.
        /// </summary>
        public void Append(FormattedText text)
        {
            if (text == null || text.Blocks == null)
                return;

            for (int i = 0; i < text.Blocks.Count; i++)
            {
                var block = text.Blocks[i];
                if (i > 0)
                    this.BeginParagraph((block as FormattedText.Paragraph)?.StyleName);
                foreach (var inline in block.Inlines)
                    this.AddInline(inline);
            }
            this.plainText.Append(text.Text);
        }

        public void AppendNewline()
        {
            this.AddInline(new FormattedText.LineBreak());
            this.plainText.Append(Environment.NewLine);
        }

        public void AppendBold(string text)
        {
            this.BeginBold();
            this.AppendPlain(text);
            this.EndFormat();
        }

        public void BeginBold()
        {
            this.BeginSpan(new FormattedText.Span { FontWeight = FormattedText.FontWeight.Bold });
        }

        /// <summary>
        /// Starts text that is kept together; the document model has no wrapping setting, so it
        /// is kept as a span of its own.
        /// </summary>
        public void BeginNoWrap()
        {
            this.BeginSpan(new FormattedText.Span());
        }

        /// <summary>
        /// Ends the span started last by BeginBold or BeginNoWrap.
        /// </summary>
        public void EndFormat()
        {
            if (this.openSpans.Count > 0)
                this.openSpans.Pop();
        }

        public void AppendLink(string text, object linkData)
        {
            this.AppendLink(text, null, linkData);
        }

        public void AppendLink(string text, string toolTip, object linkData)
        {
            var link = new FormattedText.Hyperlink { Tooltip = toolTip, LinkData = linkData };
            this.BeginSpan(link);
            this.AppendPlain(text);
            this.EndFormat();
        }

        public void AppendResourcesImage(string resourceName)
        {
            this.AppendResourcesImage(resourceName, null);
        }

        public void AppendResourcesImage(string resourceName, string description)
        {
            this.AddInline(new FormattedText.Image { Name = resourceName, Description = description });
        }

        /// <summary>
        /// Starts a paragraph with the given style (null for the default look). An empty current
        /// paragraph is reused.
        /// </summary>
        public void BeginParagraph(string styleName)
        {
            this.openSpans.Clear();
            if (this.paragraph == null || this.paragraph.Inlines.Count > 0)
            {
                this.paragraph = new FormattedText.Paragraph();
                this.blocks.Add(this.paragraph);
            }
            this.paragraph.StyleName = styleName;
        }

        public void EndBlock()
        {
            this.openSpans.Clear();
            this.paragraph = null;
        }

        public FormattedText ToFormattedText()
        {
            return new FormattedText(new List<FormattedText.Block>(this.blocks), this.plainText.ToString());
        }

        private void BeginSpan(FormattedText.Span span)
        {
            this.AddInline(span);
            this.openSpans.Push(span);
        }

        private void AddInline(FormattedText.Inline inline)
        {
            if (this.openSpans.Count > 0)
            {
                this.openSpans.Peek().Inlines.Add(inline);
            }
            else
            {
                if (this.paragraph == null)
                {
                    this.paragraph = new FormattedText.Paragraph();
                    this.blocks.Add(this.paragraph);
                }
                this.paragraph.Inlines.Add(inline);
            }
            this.isEmpty = false;
        }
    }
}
