/*
 * Lets a view model put text into a TextBox or a DevExpress TextEdit and bring a 1-based line into
 * view with that line selected. ShowText sets the text and then calls ScrollToLine, which acts on
 * whichever of the two control types the service is attached to and does nothing for any other.
 */
using DevExpress.Mvvm.UI;
using System;
using System.Linq;
using System.Windows.Controls;
using TextBox = System.Windows.Controls.TextBox;
using DevExpress.Xpf.Editors;
using GaltaVan.Mvvm.UI;

namespace GaltaVan.Mvvm.UI {
    public class TextBoxService : ServiceBase, ITextBoxService {
        public void ScrollToLine(int lineNumber) {
            // Line numbers are 1-based, so zero or negative values do nothing.
            if(lineNumber > 0) {
                var textBox = AssociatedObject as TextBox;
                if(textBox != null) {
                    // Any exception, such as a line number past the last line, is swallowed,
                    // leaving at most the scroll already done.
                    try {
                        textBox.ScrollToLine(Math.Max(lineNumber - 5, 0));
                        

                        var charIndex = textBox.GetCharacterIndexFromLineIndex(Math.Max(lineNumber - 1, 0));
                        var lineLength = textBox.GetLineLength(Math.Max(lineNumber - 1, 0));
                        // Empty lines are not selected; focus comes first so the selection can be
                        // seen.
                        if(charIndex >= 0 && lineLength> 0) {
                            textBox.Focus();
                            textBox.Select(charIndex, lineLength);
                        }
                    } catch {

                    }
                } else {
                    // Unlike the TextBox branch, this one only selects the line and does no
                    // scrolling itself.
                    var textEdit = AssociatedObject as TextEdit;
                    if(textEdit != null) {
                        try {
                            var charIndex = textEdit.GetCharacterIndexFromLineIndex(Math.Max(lineNumber - 1, 0));
                            var lineLength = textEdit.GetLineLength(Math.Max(lineNumber - 1, 0));
                            if(charIndex >= 0 && lineLength > 0) {
                                textEdit.Focus();
                                textEdit.Select(charIndex, lineLength);
                            }
                        } catch {

                        }
                    }
                }
            }
        }

        public void ShowText(string text, int lineNumber) {
            var textBox = AssociatedObject as TextBox;
            if(textBox != null) {
                // Text is set before ScrollToLine because the line indexes are read from the new
                // text.
                textBox.Text = text;
                ScrollToLine(lineNumber);
            } else {
                var textEdit = AssociatedObject as TextEdit;
                if(textEdit != null) {
                    textEdit.Text = text;
                    ScrollToLine(lineNumber);
                }
            }
        }
    }
}
