/*
 * Clears the session, the node source and the call-stack subsection index whenever the focused
 * process node changes or a process command arrives.
 */
namespace App.Memory.Presenters
{
    using System;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Nodes;
    using GaltaVan.UI;

    public class SessionController : ControllerBase {
	private void OnProcessFocusedNodeChanged( object sender, System.EventArgs e )
	{
	    Reset();
	}

	/// <summary>
	/// Resets first so the event's nodes are applied to an emptied session; null Nodes simply
	/// leaves everything cleared.
	/// </summary>
	private void OnProcessUICommand( object sender, SessionEventArgs e )
	{
	    Reset();

	    if ( e.Nodes != null )
	    {
		ApplyNodes( e.UICommandBinding, e.Nodes );
	    }
	}

	public ProfilerSession3 Session {
	    get { return session; }
	}

	public void Reset() {
	    Session.Clear();
	    nodeSource.Nodes = null;
	    m_indexSource.CurrCallStackSubsectionIndex = null;
	}
    }
}
