/*
 * Declares a host contract exposing command bindings, a change event, a binding call, an owner
 * window and a command context, plus a two-value scope enum.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using GaltaVan.Diagnostics;
using GaltaVan.UI;
using GaltaVan.NetMemProfiler;

namespace App.MemoryComparison
{
    public interface ProfilerHost
    {
        event EventHandler CommandsChanged;

        GaltaVan.UI.UICommandBindingCollection CommandBindings { get; }

        void ApplyBinding(CommandRequest request);

        System.Windows.Forms.IWin32Window OwnerWindow { get; }

        CommandContext Context { get; }
    }

    /// <summary>
    /// Has no access modifier, so it is internal to its assembly, unlike the public interface
    /// above.
    /// </summary>
    enum CommandScope
    {
        Global,
        Local
    }
}
