/*
 * Completes dot-separated names from the list given to SetFilterStrings. Each user edit runs
 * UpdateText, which rebuilds the candidates for the current text and, when just one remains, fills
 * it in with the added tail selected. Up and Down cycle through the candidates, Backspace widens a
 * selection that reaches the end, and '.' accepts the text and moves to the next level. Every
 * programmatic Text change sets updatingText first, so OnTextChanged does not start another
 * completion.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
	/// <summary>
	/// Extends the TextBox control, providing support for 
	/// auto-completion style selection.
	/// </summary>
	public class AutoCompleteEdit : TextBox 
	{
	  public AutoCompleteEdit() 
	  {
	  }

	  public event EventHandler CompletedTextChanged;

	  protected virtual void OnCompletedTextChanged(EventArgs e) 
	  {
	    if (CompletedTextChanged != null)  
	      CompletedTextChanged(this, e);
	  }

	  protected override void OnKeyDown(KeyEventArgs e) 
	  {
	    base.OnKeyDown(e);
	      
	    if (possibleMatches.Count > 0) 
	    { 
      	  bool change = false;
      	  if (e.KeyCode == Keys.Down) 
          { 
	        // matchIndex is -1 after each rebuild, so the first Down picks index 0 and the first
	        // Up wraps to the last candidate.
	        matchIndex++;
	        if (matchIndex >= possibleMatches.Count)
	          matchIndex = 0;

	        change = true;
	      }
	      else if (e.KeyCode == Keys.Up) 
	      { 
	        matchIndex--;
	        if (matchIndex < 0)
	          matchIndex = possibleMatches.Count - 1;
	          
	        change = true;
	      } 

	      if (change) 
	      {
            updatingText = true;

            int selStart = this.SelectionStart;
            // True after an auto-completion, whose selection runs to the end; then the start is
            // kept and the new tail selected, otherwise the caret goes to the end.
            bool atEnd = (selStart + this.SelectionLength == this.Text.Length);
              
            this.Text = (string) possibleMatches[matchIndex];
              
            int textLength = this.Text.Length;
              
            if (selStart > textLength)
              selStart = textLength;
              
            // Keeps the control's default key handling from also acting on the arrow key.
            e.Handled = true;
            if (atEnd) 
            {
              this.SelectionStart = selStart;
              this.SelectionLength = (textLength - selStart);
            }
            else
            {
              this.SelectionStart = textLength;
              this.SelectionLength = 0;
            }
              
            OnCompletedTextChanged(EventArgs.Empty);
            updatingText = false;
	      }
	    }
	  }
	    
	  protected override void OnKeyPress(KeyPressEventArgs e) 
	  {
	    base.OnKeyPress(e);
	      
	    if ( e.KeyChar == (char)Keys.Back) 
	    {
	      int start = this.SelectionStart;
	      int end = start + this.SelectionLength;

	      // Moving the start back one lets the Backspace remove the selected completion plus one
	      // typed character; e.g. "System" with "tem" selected (start 3, end 6) becomes start 2,
	      // length 4.
	      if (end == this.Text.Length && start > 0) 
	      {
	        this.SelectionStart = start - 1;
	        this.SelectionLength = end - start + 1;
	        return;
	      }
	    }
	    else if (e.KeyChar == '.' && this.SelectionStart + this.SelectionLength == this.Text.Length) 
        {	        
	        updatingText = true;
	          
	        // Appending to the whole text accepts any selected completion; e.g. "sys" with "tem"
	        // selected gives "System.".
	        this.Text = this.Text + ".";
	          
	        this.SelectionStart = this.Text.Length;
	        this.SelectionLength = 0;
	          
	        string matchedSubstring;
	        UpdatePossibleMatches(this.Text, out matchedSubstring );
	          
	        OnCompletedTextChanged(EventArgs.Empty);
	          
	        updatingText = false;	          
	        // Stops the typed '.' from being inserted a second time.
	        e.Handled = true;
	    }
	  }
	    
	  private int matchIndex = 0;
	  private bool updatingText = false;
	    
	  private void UpdatePossibleMatches(string text, 
          out string matchedSubstring )
	  {
	      // Lower case is used only for comparing; candidates and matchedSubstring keep the filter
	      // strings' own case.
	      text = text.ToLower();
	        
	      possibleMatches.Clear();
	      matchedSubstring = "";
	      
	      for (int i = 0; i < filterStrings.Length; i++) 
	      {
	        string filterString = filterStrings[i];
	        if (filterString.ToLower().StartsWith(text)) 
	        {
	          // Cuts each match at the first '.' at or after the typed length, so only one more
	          // segment is offered; e.g. "sys" with "System.IO.File" and "System.Text" both give
	          // "System", which the Contains check keeps once.
	          int firstNextLevel = filterString.IndexOf('.', text.Length);
	          string possibleMatch;
	            
	          if (firstNextLevel >= 0)
	            possibleMatch = filterString.Substring(0, firstNextLevel);
	          else
	            possibleMatch = filterString;
    	          
	          if (!possibleMatches.Contains(possibleMatch))
	            possibleMatches.Add(possibleMatch);
	          if (matchedSubstring.Length == 0)
	            matchedSubstring = filterString.Substring(0, text.Length);
	        }
	      }
	      matchIndex = -1;
      }
      
      private void UpdateText(bool assignPossibleMatch) 
      { 
        updatingText = true;

        string text = this.Text;
          
        string matchedSubstring;
        UpdatePossibleMatches(text, out matchedSubstring);
                
        // One candidate: e.g. typed "sys" becomes "System" with start 3, length 3 selected, so
        // further typing overwrites the completion.
        if (possibleMatches.Count == 1 & assignPossibleMatch) 
        {
          Text = possibleMatches[0] as string;
          SelectionStart = text.Length;
          SelectionLength = Text.Length - text.Length;
        }
        else 
        {
          // Otherwise the typed text is only recased to the first match's prefix, e.g. "sys" to
          // "Sys"; with no match the text is left alone.
          if (matchedSubstring.Length > 0) 
          {
            // Fill with the common substring
            Text = matchedSubstring;
            SelectionStart = text.Length;
            SelectionLength = 0;
          }
        }
        
        OnCompletedTextChanged(EventArgs.Empty);

        updatingText = false;
      }
       
      protected override void OnTextChanged(EventArgs e) 
      {
        base.OnTextChanged (e);	            
	    if (updatingText)
	        return;
	        
	    UpdateText(true);
      }

      private string[] filterStrings = new string[0];
      private ArrayList possibleMatches = new ArrayList();
     
      public void SetFilterStrings(string[] value) 
      {
        filterStrings = value;
        // Passing false means a new list can recase the text but never fills in a single match.
        UpdateText(false);
      }
	}
}
