/*
 * Tracks which MDI child of a parent form is active and maps any control to its enclosing MDI
 * child form. The constructor subscribes to the parent's MdiChildActivate. Each activation that
 * changes the active child raises DocumentFormActivated before the new child is stored.
 */
#region Using directives

using System;
using System.Windows.Forms;
using GaltaVan.Util;


#endregion

namespace GaltaVan.UI
{
    public sealed class MdiDocumentFormTracker : IDocumentFormTracker
    {
        Form mdiParent;
        Form currChild;
        DocumentFormActivatedEventHandler m_documentFormActivated;

        public MdiDocumentFormTracker( Form mdiParent )
        {
            this.mdiParent = mdiParent;
            mdiParent.MdiChildActivate += mdiParent_MdiChildActivate;
        }

        /// <summary>
        /// Arguments are passed new form first, then previous. currChild is updated after raising,
        /// so it still holds the previous form while handlers run. With no active child, the new
        /// form is null.
        /// </summary>
        private void mdiParent_MdiChildActivate( object source, EventArgs e )
        {
            Form currDocument = mdiParent.ActiveMdiChild;
            if ( currDocument != currChild )
            {
                if ( m_documentFormActivated != null )
                    m_documentFormActivated( this, new DocumentFormActivatedEventArgs( currDocument, currChild ) );
                currChild = currDocument;
            }
        }

        public event DocumentFormActivatedEventHandler DocumentFormActivated
        {
            add { m_documentFormActivated += value; }
            remove { m_documentFormActivated -= value; }
        }

        public Form ActiveForm
        {
            get { return mdiParent.ActiveMdiChild; }
        }

        /// <summary>
        /// Walks up the Parent chain to the first Form that is an MDI child, and returns null when
        /// there is none.
        /// </summary>
        public Form GetDocumentFormFromChild( Control child )
        {
            while ( child != null && !( child is Form && ( (Form)child ).IsMdiChild ) )
                child = child.Parent;

            return (Form)child;
        }
    }
}
