/*
 * Declares the main view contract. It shows a view by kind, raises a view-change event, exposes
 * command bindings and a view container, and offers update and clear calls. It also hands out the
 * overview, snapshot and realtime pages as read-only properties.
 */
using System;
using GaltaVan.Presentation;
using GaltaVan.UI;

namespace Views
{
    public interface IProfilerMainView : IView
    {
        void ShowView( ViewKind type );

        event EventHandler ViewChanged;

        UICommandBindingCollection CommandBindings
        {
            get;
        }

        void UpdateView();

        void ClearView();

        OverviewPage OverviewPage
        {
            get;
        }

        ViewContainer ViewContainer
        {
            get;
        }

        SnapshotPage SnapshotPage
        {
            get;
        }

        RealtimePage RealtimePage
        {
            get;
        }
    }
}
