/*
 * Declares a multi-page view contract that shows a view by kind and raises a view-change event. It
 * also exposes command bindings, a view container and a WinForms owner window.
 */
using System;
using System.Windows.Forms;
using GaltaVan.UI;

namespace Views
{
    public interface IMultiPageView
    {
        event EventHandler ViewChanged;
        
        UICommandBindingCollection CommandBindings
        {
            get;
        }

        void ShowView( ViewKind type );

        IWin32Window FormParent
        {
            get;
        }

        ViewContainer ViewContainer
        {
            get;
        }
    }
}
