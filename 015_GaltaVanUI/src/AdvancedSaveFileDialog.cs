#region Using directives


using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;

#endregion

namespace GaltaVan.UI
{
    /// <summary>
    /// Save dialog that checks overwrite and create prompts itself in ValidataFile, using messages
    /// of its own. AllowOverwrite set to false refuses existing files after showing a message.
    /// </summary>
    public class AdvancedSaveFileDialog : AdvancedFileDialog
    {
        [DllImport( "comdlg32", CharSet = CharSet.Auto )]
        static extern bool GetSaveFileName( [In, Out]  OPENFILENAME50_I of );

        private bool allowOverwrite = true;

        public AdvancedSaveFileDialog()
            : base()
        {
        }

        public AdvancedSaveFileDialog( Form templateForm )
            : base( templateForm )
        {
        }

        /// <summary>Gets or sets a value indicating whether the Save As dialog box prompts the user
        /// for permission to create a file that does not exist.</summary>
        /// <value>
        /// <para>
        /// <b>true</b> if the Save As dialog box prompts before a non-existent file is created; 
        /// otherwise, 
        /// <b>false</b>
        /// . The default value is 
        /// <b>false</b>
        /// .</para> </value>
        /// <remarks>
        /// <para>
        /// <b>CreatePrompt</b>
        /// gets or sets a value indicating whether the Save As dialog box prompts you for permission to create a file if the user specifies a file that does not exist. 
        /// If
        /// <b>CreatePrompt</b>
        /// is
        /// <b>true</b>
        /// , 
        /// and the user specifies a nonexistent file name, the dialog box prompts the user for permission to create the file. 
        /// If the user chooses to create the file, the dialog box closes and the command continues its execution; 
        /// if the use chooses not to create the file, the dialog box remains displayed allowing you to specify a different file name when implementing save operations. 
        /// If
        /// <b>CreatePrompt</b>
        /// is
        /// <b>false</b>
        /// , 
        /// the Save As dialog box allows users to specify nonexistent files without prompting.</para>
        /// </remarks>
        [DefaultValue( false )]
        [Category( "Behavior" )]
        public bool CreatePrompt
        {
            get { return GetOption( OFN_CREATEPROMPT ); }
            set { SetOption( OFN_CREATEPROMPT, value ); }
        }

        /// <summary>Gets or sets a value indicating whether the Save As dialog box generates a warning
        /// if the user specifies the name of a file that already exists.</summary>
        /// <value>
        /// <para>
        /// <b>true</b> if the Save As dialog box generates a warning when the user specifies 
        /// a file name that already exists; otherwise, 
        /// <b>false</b>
        /// . The default value is 
        /// <b>true</b>
        /// .</para> </value>
        [DefaultValue( true )]
        [Category( "Behavior" )]
        public bool OverwritePrompt
        {
            get { return GetOption( OFN_OVERWRITEPROMPT ); }
            set { SetOption( OFN_OVERWRITEPROMPT, value ); }
        }

        [Category( "Behaviour" ), DefaultValue( true )]
        public bool AllowOverwrite
        {
            get
            {
                return allowOverwrite;
            }
            set
            {
                allowOverwrite = value;
            }
        }

        /// <summary>
        /// The defaults are restored after base.Reset so that the overwrite prompt is on and
        /// overwriting is allowed, matching the DefaultValue attributes.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            options |= OFN_OVERWRITEPROMPT;
            allowOverwrite = true;
        }

        private bool PromptFileOverwrite( string fileName )
        {
            if ( allowOverwrite )
            {
                return ShowMessage( "Do you want to overwrite?",
                    MessageBoxButtons.YesNo ) == DialogResult.Yes;
            }
            else
            {
                ShowMessage( "Cannot overwrite!", MessageBoxButtons.OK );
                return false;
            }
        }

        protected override bool ValidataFile( string fileName )
        {
            if ( base.ValidataFile( fileName ) )
            {
                // Checks only run after the base validation succeeds. Existing files trigger the
                // overwrite prompt and missing files the create prompt, each only when its option
                // flag is set, except that existing files are always refused when overwriting is
                // not allowed.
                if ( ( ( options & OFN_OVERWRITEPROMPT ) != 0 || !allowOverwrite ) &&
                     System.IO.File.Exists( fileName ) &&
                     !PromptFileOverwrite( fileName ) )
                    return false;

                if ( ( options & OFN_CREATEPROMPT ) != 0 &&
                     !System.IO.File.Exists( fileName ) &&
                     !PromptFileCreate( fileName ) )
                    return false;

                return true;
            }
            return false;
        }

        protected override bool RunFileDialog( AdvancedFileDialog.OPENFILENAME50_I of )
        {
            return GetSaveFileName( of );
        }
    }
}
