/*
 * Offers dot-segmented completion for a TextBox from a list of strings such as type names. Each
 * text change recomputes the distinct candidates that extend the typed prefix up to its next dot,
 * and fills in a single candidate as a selected tail. Up and Down cycle through the candidates,
 * and typing '.' opens the next segment. The autoCompleting flag marks the control's own Text
 * edits so that OnTextChanged does not recompute over them. Autocompleting is raised after each
 * completion step.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler
{
    public class TextBoxWithAutoCompletion : TextBox
    {
        public TextBoxWithAutoCompletion()
        {
        }

        protected virtual void OnAutoCompleting( EventArgs e )
        {
            if ( Autocompleting != null )
                Autocompleting( this, e );
        }
        
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown( e );
            if ( matchedStrings.Count > 0 )
            {
                bool allowAutoComplete = false;
                if ( e.KeyCode == Keys.Down )
                {
                    // matchPos is -1 after every recompute, so the first Down picks index 0 and
                    // the first Up picks the last candidate; both wrap around.
                    matchPos++;
                    if ( matchPos >= matchedStrings.Count)
                        matchPos = 0;
                    allowAutoComplete = true;
                }
                else if ( e.KeyCode == Keys.Up )
                {
                    matchPos--;
                    if ( matchPos < 0 )
                        matchPos = matchedStrings.Count - 1;
                    allowAutoComplete = true;
                }

                if ( allowAutoComplete )
                {
                    // Setting Text below would otherwise re-enter OnTextChanged, replacing the
                    // candidate list and resetting matchPos.
                    autoCompleting = true;
                    int selectionStart = this.SelectionStart;
                    int selectionEnd = selectionStart + SelectionLength;

                    string text = (string)matchedStrings[matchPos];
                    bool atEnd = selectionEnd == Text.Length;

                    this.Text = text;
                    int newTextLength = this.Text.Length;
                    if ( selectionStart > newTextLength )
                        selectionStart = newTextLength;

                    if ( selectionEnd > newTextLength )
                        selectionEnd = newTextLength;
                            
                    e.Handled = true;
                    // If the selection reached the end, the typed part stays and the rest is
                    // selected. For example, "sys" with the caret at 3 and candidate "System"
                    // gives start 3 and length 3.
                    if ( atEnd )
                    {
                        this.SelectionStart = selectionStart;
                        this.SelectionLength = newTextLength - selectionStart;
                    }
                    else
                    {
                        this.SelectionStart = newTextLength;
                        this.SelectionLength = 0;
                    }

                    OnAutoCompleting( EventArgs.Empty );
                    autoCompleting = false;
                }
            }
        }
        
        protected override void OnKeyPress( KeyPressEventArgs e )
        {
            base.OnKeyPress (e);
            
            if ( e.KeyChar == (char)Keys.Back )
            {
                int selectionStart = this.SelectionStart;
                int selectionEnd = selectionStart + SelectionLength;
                // The widened selection makes the backspace remove the completed tail plus the
                // last typed character. For example, "System" with "tem" selected (start 3, length
                // 3) becomes start 2, length 4, leaving "Sy".
                if ( selectionEnd == Text.Length && selectionStart > 0 )
                {
                    this.SelectionStart = selectionStart - 1;
                    this.SelectionLength = selectionEnd - selectionStart + 1;
                }
            }
            else if ( e.KeyChar == '.' )
            {
                int selectionStart = this.SelectionStart;
                int selectionEnd = selectionStart + SelectionLength;
                if ( selectionEnd == Text.Length )
                {
                    autoCompleting = true;
                    this.Text += ".";
                    this.SelectionStart = Text.Length;
                    this.SelectionLength = 0;
                    string commonText;
                    createAutoCompleteStrings( Text, out commonText );
                    OnAutoCompleting( EventArgs.Empty );
                    autoCompleting = false;
                    // The dot was already appended above, so marking the key handled stops a
                    // second dot.
                    e.Handled = true;
                }
            }
        }

        private void createAutoCompleteStrings( string prefix, out string commonText )
        {
            // Matching ignores case.
            prefix = prefix.ToLower();

            matchedStrings.Clear();
            commonText = "";
            for ( int i = 0; i < autocompleteStrings.Length; i++  )
            {
                string text = autocompleteStrings[i];
                if ( text.ToLower().StartsWith( prefix ) )
                {
                    // Collect each match up to the next dot after the prefix.
                    int nextDotPos = text.IndexOf( '.', prefix.Length );
                    string match = nextDotPos >= 0 ? text.Substring( 0, nextDotPos ) : text;
                    if ( !matchedStrings.Contains( match ) )
                        matchedStrings.Add( match );

                    // commonText is the typed prefix in the casing of the first matching string.
                    if ( commonText.Length == 0 )
                        commonText = text.Substring( 0, prefix.Length );
                }
            }
            matchPos = -1;
        }
        
        private void createAutoCompleteStrings2( bool allowAutoComplete )
        {
            autoCompleting = true;
            string text = this.Text;
            string commonText;
            createAutoCompleteStrings( text, out commonText );
            // With exactly one candidate, that candidate replaces the text and its untyped tail is
            // selected, so further typing overwrites it. Otherwise the text is rewritten in the
            // casing of the first match.
            if ( matchedStrings.Count == 1 && allowAutoComplete != false )
            {
                this.Text = matchedStrings[0] as string;
                this.SelectionStart = text.Length;
                this.SelectionLength = this.Text.Length - text.Length;
            }
            else if ( commonText.Length > 0 )
            {
                this.Text = commonText;
                this.SelectionStart = text.Length;
                this.SelectionLength = 0;
            }

            OnAutoCompleting( EventArgs.Empty );
            autoCompleting = false;
        }
        
        protected override void OnTextChanged(EventArgs ea)
        {
            base.OnTextChanged (ea);
            
            if ( autoCompleting )
                return;

            createAutoCompleteStrings2( true );
        }
        
        public void SetAutocompleteStrings( string[] strings )
        {
            autocompleteStrings = strings;
            // Passing false means a new list only recomputes candidates and casing, without
            // filling in a single match.
            createAutoCompleteStrings2( false );
        }

        public event EventHandler Autocompleting;
        
        /// <summary>
        /// Holds the distinct truncated candidates in the order of autocompleteStrings.
        /// </summary>
        private ArrayList matchedStrings = new ArrayList();
        
        private string[] autocompleteStrings = new string[0];

        private int matchPos;

        private bool autoCompleting;
    }
}
