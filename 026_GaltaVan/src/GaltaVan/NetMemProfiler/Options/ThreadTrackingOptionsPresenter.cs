/*
 * Enables the thread-tracking view only when a session exists, there is no license problem, and
 * native profiling is off. It subscribes to the current SessionSettings' PropertyChanged event and
 * re-evaluates on every change. The Session and IsLicenseProblem setters also re-evaluate when
 * their value changes. The constructor does not touch the view.
 */
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Options
{
	public class ThreadTrackingOptionsPresenter
	{
		//////////////////////////////////////////////////////////////////////
		#region Class Members
		
		private IThreadTrackingView _View;
		
		private SessionSettings _Session;
		
		private bool _LicenseProblem;
		
		#endregion Class Members
		
		//////////////////////////////////////////////////////////////////////
		#region Class constructors/destructors
		
		public ThreadTrackingOptionsPresenter(IThreadTrackingView view)
		{
			DebugUtil.AssertParamNotNull( view, "view" );
			_View = view;
		}
		#endregion Class constructors/destructors
		
		//////////////////////////////////////////////////////////////////////
		#region Events
		
		#endregion Events

		//////////////////////////////////////////////////////////////////////
		#region Public methods/properties

		public SessionSettings Session
		{
			get { return _Session; }
			set
			{
				// Re-assigning the same session neither rebinds the view nor refreshes it.
				if( _Session != value )
				{
					if( _Session != null )
					{
						// Unsubscribes from the old session so its changes no longer refresh this
						// view.
						_Session.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler( Session_PropertyChanged );
					}
				
					// The view receives the new session before the field is updated and before
					// UpdateView runs.
					_View.Session = value;
					_Session = value;
					
					if( _Session != null )
					{
						_Session.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler( Session_PropertyChanged );
					}
				    UpdateView();
				}
			}
		}
		
		private void Session_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
		{
			UpdateView();
		}
		
		public bool IsLicenseProblem
		{
			get	{ return _LicenseProblem; }
			set
			{ 
				if( _LicenseProblem != value )
				{
					// The flag changes only on a real transition, and each transition refreshes
					// the view.
					_LicenseProblem = value;
					UpdateView();
				}
			}
		}
		#endregion Public methods/properties
		
		//////////////////////////////////////////////////////////////////////
		#region Private methods
		
		private void UpdateView()
		{
			// Example: a session with EnableNativeProfiling true and no license problem still
			// gives false, so the panel stays disabled.
			_View.ViewEnabled = (!_LicenseProblem && this.Session != null && !this.Session.EnableNativeProfiling);
		}
		
		#endregion Private methods
	}
}
