/*
 * View contract built on u.IViewBase that handles command requests, exposes its command bindings,
 * can be activated and deactivated, and gives access to its selection, details, toolbar and
 * navigator parts.
 */
namespace App.Inspector
{
    using System;

    using Framework;
    using GaltaVan.UI;

    public interface IMemoryView : u.IViewBase
    {
        void ProcessRequest(CommandRequest request);

        event EventHandler CommandExecuted;

        UICommandBindingCollection CommandBindings { get; }

        void Activate();

        void Deactivate();

        SelectionModel Selection { get; }

        DetailsPanel Details { get; }

        ToolbarPanel Toolbar { get; }

        Navigator Navigator { get; }
    }
}
