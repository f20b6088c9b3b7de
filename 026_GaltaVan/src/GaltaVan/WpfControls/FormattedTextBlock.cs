/*
 * A TextBlock whose content is driven by its FormattedText dependency property. Each new value is
 * turned into inlines by FlowDocumentBuilder, and those inlines replace whatever the block held.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using GaltaVan.Presenters;
using GaltaVan.Wpf;

namespace GaltaVan.WpfControls {
    public class FormattedTextBlock : TextBlock {
        /// <summary>
        /// The change callback casts the target to FormattedTextBlock, so this property only works
        /// when set on this type.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty =
            DependencyProperty.Register(
                "FormattedText",
                typeof(FormattedText),
                typeof(FormattedTextBlock),
                new PropertyMetadata(
                    default(FormattedText),
                    (d, e) => {
                        ((FormattedTextBlock)d).UpdateFormattedText((FormattedText)e.NewValue);
                    } )
                );


        public FormattedText FormattedText {
            get { return (FormattedText)GetValue(FormattedTextProperty); }
            set { SetValue(FormattedTextProperty, value); }
        }

        /// <summary>
        /// Clearing first means only the newest value's inlines remain, never mixed with earlier
        /// content.
        /// </summary>
        private void UpdateFormattedText(FormattedText formattedText) {
            var builder = new FlowDocumentBuilder(this);
            var inlines = builder.CreateInlines(formattedText);

            this.Inlines.Clear();
            this.Inlines.AddRange(inlines);
        }
    }
}
