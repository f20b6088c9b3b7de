/*
 * Declares the contracts between presenters and their views. IProfilingView exposes command
 * bindings, a view-change event, context application, command state and the session. ICommandHost
 * binds a command context, reports state changes and owns a command target. A delegate type
 * handles profile requests.
 */
namespace App.Memory.Presenters
{
    using System;
    using DevExpress.XtraNavBar;
    using GaltaVan.UI;

    public interface IProfilingView : X.IProfilingViewBase {
	void ApplyContext(t.CommandContext context);

	event EventHandler ViewChanged;

	UICommandBindingCollection CommandBindings
	{
	    get;
	}

	void Confirm();

	void Refresh();

	ProfilerCommand Source
	{
	    get;
	}

	CommandGroup Actions
	{
	    get;
	}

	CommandStatus Status
	{
	    get;
	}

	ProfilerSession3 Session
	{
	    get;
	}
    }

    public interface ICommandHost {
	event EventHandler StateChanged;

	UICommandBindingCollection CommandBindings
	{
	    get;
	}

	void Bind(t.CommandContext context);

	System.Windows.Forms.IWin32Window Owner
	{
	    get;
	}

	CommandGroup CommandTarget
	{
	    get;
	}
    }

    public delegate void ProfileRequestHandler(object sender, ProfileRequestEventArgs e);
}
