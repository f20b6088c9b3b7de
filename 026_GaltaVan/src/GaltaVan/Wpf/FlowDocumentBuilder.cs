/*
 * Converts a FormattedText model, made of blocks holding inlines, into WPF text elements. The
 * result is either a whole FlowDocument with one Paragraph per block, or a flat list of inlines.
 * CreateInline dispatches on the inline kind and recurses through spans and hyperlinks, so nested
 * content is built depth-first. Named styles and images are looked up as resources, first through
 * an element and then in a resource dictionary. A missing image is silently dropped rather than
 * causing a failure.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using GaltaVan.Presenters;

namespace GaltaVan.Wpf
{
    public class FlowDocumentBuilder
    {
        private readonly FrameworkElement resourcesElement;
        private readonly ResourceDictionary resources;
        private readonly System.Windows.Media.FontFamily defaultFont;
        private readonly double defaultFontSize;

        /// <summary>
        /// Font family and size are taken only when element is a Control; otherwise they stay null
        /// and zero, and CreateDocument keeps the document's own defaults. No resource dictionary
        /// is set here, so lookups go through the element alone.
        /// </summary>
        public FlowDocumentBuilder(FrameworkElement element)
        {
            Diagnostics.ArgumentChecker.NotNull(element, "element");

            System.Windows.Controls.Control control = element as System.Windows.Controls.Control;
            if(control != null)
            {
                this.defaultFont = control.FontFamily;
                this.defaultFontSize = control.FontSize;
            }
            this.resourcesElement = element;

            // Hyperlinks are bound to NavigationCommands.GoToPage by default. Setting
            // LinkClickCommand to null leaves links without any command.
            this.LinkClickCommand = System.Windows.Input.NavigationCommands.GoToPage;
        }

        public FlowDocumentBuilder(System.Windows.Media.FontFamily defaultFont, double defaultFontSize,
            ResourceDictionary resources)
            : this(defaultFont, defaultFontSize, resources, null)
        {
        }

        /// <summary>
        /// resourcesElement may be null, in which case TryFindResource uses only the dictionary.
        /// </summary>
        internal FlowDocumentBuilder(System.Windows.Media.FontFamily defaultFont, double defaultFontSize,
            ResourceDictionary resources, FrameworkElement resourcesElement)
        {
            this.defaultFont = defaultFont;
            this.defaultFontSize = defaultFontSize;
            this.resources = resources;
            this.resourcesElement = resourcesElement;

            this.LinkClickCommand = System.Windows.Input.NavigationCommands.GoToPage;
        }

        public System.Windows.Input.ICommand LinkClickCommand { get; set; }
        public System.Windows.Media.Brush DefaultHyperlinkForeground { get; set; }

        /// <summary>
        /// PagePadding is zeroed and the text is left-aligned. A null Blocks collection yields an
        /// empty document.
        /// </summary>
        public FlowDocument CreateDocument(FormattedText formattedText)
        {
            FlowDocument document = new FlowDocument();
            document.PagePadding = new Thickness(0);
            if (this.defaultFont != null)
            {
                document.FontFamily = this.defaultFont;
            }
            if (this.defaultFontSize > 0)
            {
                document.FontSize = this.defaultFontSize;
            }
            document.TextAlignment = TextAlignment.Left;
            if(formattedText.Blocks != null)
            {
                foreach (FormattedText.Block block in formattedText.Blocks)
                {
                    document.Blocks.Add(CreateBlock(block));
                }
            }
            return document;
        }

        /// <summary>
        /// Concatenates the inlines of every block into one list, so paragraph breaks and paragraph
        /// styles are lost. Inlines that produce null, such as unresolved images, are skipped.
        /// </summary>
        public System.Collections.Generic.IList<System.Windows.Documents.Inline> CreateInlines(
            FormattedText formattedText)
        {
            System.Collections.Generic.List<System.Windows.Documents.Inline> inlines =
                new System.Collections.Generic.List<System.Windows.Documents.Inline>();
            
            if(formattedText.Blocks != null)
            {
                foreach (FormattedText.Block block in formattedText.Blocks)
                {
                    foreach (FormattedText.Inline inline in block.Inlines)
                    {
                        System.Windows.Documents.Inline wpfLine = CreateInline(inline);
                        if(wpfLine != null)
                        {
                            inlines.Add(wpfLine);
                        }
                    }
                }
            }
            return inlines;
        }

        /// <summary>
        /// Every block becomes a Paragraph. A style is applied only when the block is a
        /// FormattedText.Paragraph whose StyleName resolves to a Style resource; otherwise the
        /// paragraph keeps its default look.
        /// </summary>
        private Block CreateBlock(FormattedText.Block block)
        {
            Paragraph paragraph = new Paragraph();
            FormattedText.Paragraph p = block as FormattedText.Paragraph;
            if(p != null && !string.IsNullOrEmpty(p.StyleName))
            {
                Style style = TryFindResource<Style>(p.StyleName);
                if (style != null)
                {
                    paragraph.Style = style;
                }
            }
            foreach (FormattedText.Inline child in block.Inlines)
            {
                System.Windows.Documents.Inline wpfLine = CreateInline(child);
                if (wpfLine != null)
                {
                    paragraph.Inlines.Add(wpfLine);
                }
            }
            return paragraph;
        }

        /// <summary>
        /// Order matters here. Hyperlink is tested before Span because a hyperlink is also a Span
        /// (it is passed to InitWpfSpan), so testing Span first would turn links into plain spans.
        /// Any unknown inline kind throws InvalidOperationException.
        /// </summary>
        private System.Windows.Documents.Inline CreateInline(FormattedText.Inline ftInline)
        {
            if (ftInline is FormattedText.Image)
            {
                return CreateImage((FormattedText.Image)ftInline);
            }
            else if (ftInline is FormattedText.Hyperlink)
            {
                return CreateHyperlink((FormattedText.Hyperlink)ftInline);
            }
            else if (ftInline is FormattedText.Span)
            {
                return CreateSpan((FormattedText.Span)ftInline);
            }
            else if (ftInline is FormattedText.Run)
            {
                return CreateRun((FormattedText.Run)ftInline);
            }
            else if (ftInline is FormattedText.LineBreak)
            {
                return new LineBreak();
            }
            else
            {
                throw new InvalidOperationException("Unexpected inline element.");
            }
        }

        private Run CreateRun(FormattedText.Run ftRun)
        {
            Run run = new Run(ftRun.Text);
            InitWpfElement(ftRun, run);
            return run;
        }

        private System.Windows.Documents.Inline CreateSpan(FormattedText.Span ftSpan)
        {
            Span span = new Span();
            InitWpfSpan(ftSpan, span);
            return span;
        }

        /// <summary>
        /// Foreground and tooltip are set only when supplied. LinkData travels as the command
        /// parameter to LinkClickCommand.
        /// </summary>
        private System.Windows.Documents.Inline CreateHyperlink(FormattedText.Hyperlink ftLink)
        {
            NetMemProfiler.WpfControls.HyperlinkEx wpfLink = new NetMemProfiler.WpfControls.HyperlinkEx();
            if(this.DefaultHyperlinkForeground != null)
            {
                wpfLink.Foreground = this.DefaultHyperlinkForeground;
            }
            if (!String.IsNullOrEmpty(ftLink.Tooltip))
            {
                wpfLink.ToolTip = ftLink.Tooltip;
            }

            if (this.LinkClickCommand != null)
            {
                wpfLink.Command = this.LinkClickCommand;
                wpfLink.CommandParameter = ftLink.LinkData;
            }
            InitWpfSpan(ftLink, wpfLink);
            return wpfLink;
        }

        /// <summary>
        /// FontStyle and FontWeight are nullable. A null leaves the property unset, so its value is
        /// inherited from the enclosing element.
        /// </summary>
        private void InitWpfElement(FormattedText.Element ftElement, TextElement wpfElement)
        {
            if(ftElement.FontStyle != null)
            {
                wpfElement.FontStyle = GetFontStyle(ftElement.FontStyle.Value);
            }
            if(ftElement.FontWeight != null)
            {
                wpfElement.FontWeight = GetFontWeight(ftElement.FontWeight.Value);
            }
        }

        /// <summary>
        /// Styles the span, then builds its children through CreateInline, which recurses back here
        /// for nested spans or hyperlinks.
        /// </summary>
        private void InitWpfSpan(FormattedText.Span ftSpan, Span wpfSpan)
        {
            this.InitWpfElement(ftSpan, wpfSpan);

            foreach (FormattedText.Inline inline in ftSpan.Inlines)
            {
                System.Windows.Documents.Inline wpfLine = this.CreateInline(inline);
                if (wpfLine != null)
                {
                    wpfSpan.Inlines.Add(wpfLine);
                }
            }
        }

        /// <summary>
        /// Only Normal and Italic are mapped; any other value throws ArgumentException.
        /// </summary>
        private static FontStyle GetFontStyle(FormattedText.FontStyle fontStyle)
        {
            switch(fontStyle)
            {
                case FormattedText.FontStyle.Normal:
                    return FontStyles.Normal;
                case FormattedText.FontStyle.Italic:
                    return FontStyles.Italic;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Only Normal and Bold are mapped; any other value throws ArgumentException.
        /// </summary>
        private static FontWeight GetFontWeight(FormattedText.FontWeight fontWeight)
        {
            switch (fontWeight)
            {
                case FormattedText.FontWeight.Normal:
                    return FontWeights.Normal;
                case FormattedText.FontWeight.Bold:
                    return FontWeights.Bold;
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// Returns null when no ImageSource resource matches the image's name, and callers skip
        /// null. Stretch.None shows the image at its natural size, and the InlineUIContainer lets a
        /// UI element sit inside the text.
        /// </summary>
        private System.Windows.Documents.Inline CreateImage(FormattedText.Image ftImage)
        {
            System.Windows.Media.ImageSource imgSource = TryFindResource<System.Windows.Media.ImageSource>(ftImage.Name);
            if (imgSource != null)
            {
                System.Windows.Controls.Image wpfImg = new System.Windows.Controls.Image();
                wpfImg.Stretch = System.Windows.Media.Stretch.None;
                wpfImg.Source = imgSource;
                if(!String.IsNullOrEmpty(ftImage.Description))
                    wpfImg.ToolTip = ftImage.Description;
                return new InlineUIContainer(wpfImg);
            }

            return null;
        }

        /// <summary>
        /// Tries to find the resource for the specified name, first through the 
        /// resources element and, if unsuccessful, in the resource dictionary.
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        T TryFindResource<T>(string resourceName)
            where T : class
        {
            // A resource of the wrong type counts as missing here: the as cast yields null, so the
            // lookup falls through to the dictionary.
            T resource = default(T);
            if (resourcesElement != null)
            {
                resource = resourcesElement.TryFindResource(resourceName) as T;                    
            }
            if (resource == null && resources != null && resources.Contains(resourceName))
            {
                resource = resources[resourceName] as T;
            }

            return resource;
        }
    }
}
