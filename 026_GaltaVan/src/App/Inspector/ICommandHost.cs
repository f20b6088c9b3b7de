/*
 * Contract for an object that exposes command bindings, handles command requests and signals
 * command changes.
 */
namespace App.Inspector
{
    using System;

    using Framework;
    using GaltaVan.UI;

    public interface ICommandHost
    {
        event EventHandler CommandChanged;

        UICommandBindingCollection CommandBindings { get; }

        void HandleRequest(CommandRequest request);
    }
}
