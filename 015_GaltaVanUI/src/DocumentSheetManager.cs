namespace GaltaVan.UI
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The EventArgs for DocumentFormShown and DocumentFormActivated events.
    /// </summary>
    public sealed class DocumentFormShownEventArgs
    {
        /// <summary>
        /// Stored as given without a null check.
        /// </summary>
        Form documentForm;

        /// <summary>
        /// Constructs a new DocumentFormShownEventArgs for a shown document.
        /// </summary>
        /// <param name="documentForm">The form that was shown.</param>
        public DocumentFormShownEventArgs(Form documentForm)
        {
            this.documentForm = documentForm;
        }

        /// <summary>
        /// The form that was shown.
        /// </summary>
        public Form DocumentForm
        {
            get { return documentForm; }
        }
    }

    /// <summary>
    /// The EventArgs for DocumentFormShown and DocumentFormActivated events.
    /// </summary>
    public sealed class DocumentFormActivatedEventArgs
    {
        Form documentForm;
        Form oldForm;

        /// <summary>
        /// Constructs a new DocumentFormActivatedEventArgs for a shown document.
        /// </summary>
        /// <param name="documentForm">The new active document form.</param>
        public DocumentFormActivatedEventArgs(Form documentForm)
        {
            // PreviousDocumentForm stays null when this constructor is used.
            this.documentForm = documentForm;
        }

        /// <summary>
        /// Constructs a new DocumentFormActivatedEventArgs for a shown document.
        /// </summary>
        /// <param name="documentForm">The new active document form.</param>
        /// <param name="previousForm">The previous active document form.</param>
        public DocumentFormActivatedEventArgs(Form documentForm, Form previousForm)
        {
            this.documentForm = documentForm;
            // Neither argument is checked, so either may be null.
            this.oldForm = previousForm;
        }

        /// <summary>
        /// The form that was activated.
        /// </summary>
        public Form DocumentForm
        {
            get { return documentForm; }
        }

        /// <summary>
        /// The previously active document form.
        /// </summary>
        public Form PreviousDocumentForm
        {
            // Null when the single-argument constructor was used.
            get { return oldForm; }
        }
    }
}
