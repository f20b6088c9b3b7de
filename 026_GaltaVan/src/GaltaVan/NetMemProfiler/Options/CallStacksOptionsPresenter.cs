/*
 * Keeps an ICallStacksOptionsView's enabled flags in step with a CallStacksSettings object and a
 * license flag. The Session, IsLicenseProblem and HasNativeFunctionArgumentTracking setters call
 * UpdateView when their value changes. Every PropertyChanged event from the attached settings also
 * calls UpdateView. UpdateView enables the call-stack controls only when settings are present and
 * there is no license problem. In that case the source location, inline method and method argument
 * controls also follow PerformNativeStackWalk. The constructor calls UpdateView straight away, so
 * the view starts fully disabled until Session is assigned.
 */
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Options
{
	public class CallStacksOptionsPresenter
	{
		//////////////////////////////////////////////////////////////////////
		#region Class Members

		private ICallStacksOptionsView m_View;
		
		/// <summary>
		/// While assigned, this object's PropertyChanged event is subscribed. When it is null,
		/// UpdateView disables every control.
		/// </summary>
		private CallStacksSettings m_Session;
		
		/// <summary>
		/// When true, UpdateView takes the disabled branch even if settings are present.
		/// </summary>
		private bool m_LicenseProblem;
		
		private bool m_Native;

		#endregion Class Members

		//////////////////////////////////////////////////////////////////////
		#region Class constructors/destructors

		public CallStacksOptionsPresenter(ICallStacksOptionsView view)
		{
			DebugUtil.AssertParamNotNull( view, "view" );
			m_View = view;
			// Session is still null here, so every control starts disabled and stackReducer starts
			// false.
			UpdateView();
		}
        #endregion Class constructors/destructors

		//////////////////////////////////////////////////////////////////////
		#region Public methods/properties

		public bool HasNativeFunctionArgumentTracking
		{
		    get { return m_Native; }
		    set
		    {
				// The equality guard stops repeated assignments of the same value from refreshing
				// the view.
				if( m_Native != value )
				{
				    m_Native = value;
        			UpdateView();
        	    }
			}
		}
		public CallStacksSettings Session
		{
			get	{ return m_Session; }
			set
			{
				if( m_Session != value )
				{
					if( m_Session != null )
					{
						// Detaches from the old settings first, so they no longer refresh this
						// view after being replaced.
						m_Session.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.Session_PropertyChanged);
					}
					
					m_Session = value;
					if( m_Session != null )
					{
						m_Session.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.Session_PropertyChanged);
					}
					// The view receives the new settings, possibly null, before UpdateView sets
					// the enabled flags.
					m_View.session = m_Session;
					UpdateView();
				}
			}
		}
		
		public bool IsLicenseProblem
		{
			get	{ return m_LicenseProblem; }
			set
			{ 
				if( m_LicenseProblem != value )
				{
					m_LicenseProblem = value;
					UpdateView();
				}
			}
		}
		
		#endregion Public methods/properties

		//////////////////////////////////////////////////////////////////////
		#region Private methods

		private void UpdateView()
		{
			// Example: settings assigned, no license problem and PerformNativeStackWalk false.
			// NativeStackWalkEnabled stays true, so the user can switch it on. Source location,
			// inline methods and method arguments stay disabled until they do.
			if( m_Session != null && !m_LicenseProblem)
			{
				m_View.ViewEnabled = true;
			    m_View.StackWalkEnabled = true;
			    bool nativeWalkEnabled = m_Session.PerformNativeStackWalk;
			    m_View.NativeStackWalkEnabled = true;
			    m_View.SourceLocationEnabled = nativeWalkEnabled;
			    m_View.InlineMethodsEnabled = nativeWalkEnabled;
			    m_View.MethodArgumentsEnabled = nativeWalkEnabled;
			    m_View.StackReducerEnabled = true;
			    m_View.StatsSummaryEnabled =true;
			    m_View.TimelineEnabled = true;
			    // Copies the settings' stack-reducer flag into the view on every refresh.
			    m_View.stackReducer = m_Session.EnableStackReducer;
			}
			else
			{
				m_View.ViewEnabled = false;
				m_View.NativeStackWalkEnabled = false;
			    m_View.StackWalkEnabled = false;
			    m_View.SourceLocationEnabled = false;
			    m_View.InlineMethodsEnabled = false;
			    m_View.MethodArgumentsEnabled = false;
			    m_View.StackReducerEnabled = false;
			    m_View.StatsSummaryEnabled = false;
			    m_View.TimelineEnabled = false;
			    // Without settings, the stack-reducer value is forced to false as well as
			    // disabled.
			    m_View.stackReducer = false;
			}
		}
		
		private void Session_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Any property change, whatever its name, re-evaluates all flags.
			UpdateView();
		}
		#endregion Private methods
	}
}
