// Stand-in for DevExpress WPF Editors helpers: tells whether a text block cuts its text short.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Editors.Helpers
{
    public static class TextBlockService
    {
        /// <summary>True when the text needs more width than the text block has.</summary>
        public static bool CalcIsTextTrimmed(TextBlock textBlock)
        {
            if (textBlock.TextTrimming == TextTrimming.None && textBlock.TextWrapping != TextWrapping.NoWrap)
                return false;
            var probe = new TextBlock
            {
                Text = textBlock.Text,
                FontFamily = textBlock.FontFamily,
                FontSize = textBlock.FontSize,
                FontStyle = textBlock.FontStyle,
                FontWeight = textBlock.FontWeight,
                FontStretch = textBlock.FontStretch,
            };
            probe.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return probe.DesiredSize.Width > textBlock.ActualWidth;
        }
    }
}
