/*
 * Declares the main window contract: command bindings, status display, owner window and status
 * bar. Also declares a property-tree node interface and two small enums for source location and
 * compare modes.
 */
using System;
using System.Windows.Forms;

using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.BaseUI {
    public interface IMainView {
        event EventHandler Activated;

        UICommandBindingCollection CommandBindings { get; }

        void ShowStatus( StatusMessage message );

        IWin32Window OwnerWindow { get; }

        StatusBarPresenter StatusBar { get; }
    }

    public interface IPropertyNode {
        object GetProperty( string name );

        IPropertyNode[] GetChildren();

        bool HasChildren { get; }
    }

    public enum SourceLocationMode {
        None = 0,
        FileName = 1,
        FullPath = 2,
    }

    internal enum CompareMode {
        Absolute = 0,
        Relative = 1,
    }
}
