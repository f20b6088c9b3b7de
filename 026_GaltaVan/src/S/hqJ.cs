/*
 * Serves as the base settings page that binds to a SessionSettings object and an ActiveSession and
 * tells subclasses when either changes. The settings setter detaches the old change handler,
 * attaches the new one, and then runs the hooks uy, yD and yr, in that order, between fw and fv.
 * After that, SettingsChanged events from the attached settings are forwarded to fE. The session
 * setter runs only yr, which subclasses use to lock controls while V reports a live session.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using GaltaVan.Profiler;


namespace S
{
	public class hqJ : hql, hqx, hqD
	{
		private System.ComponentModel.IContainer components;
		private SessionSettings m_settings;
		private SessionSettings m_realSettings;
		private ActiveSession m_session;
		private System.Windows.Forms.BindingSource bindingSource;
		/// <summary>
		/// The collection is built for the SessionSettings type, and the settings setter keeps its
		/// F pointing at the current settings.
		/// </summary>
		private huC m_settingsCollection = new huC( typeof( SessionSettings ) );

		public hqJ()
		{
			InitializeComponent();
		}

		protected huC k
		{
			get
			{
				return m_settingsCollection;
			}
		}

		protected System.Windows.Forms.BindingSource I
		{
			get
			{
				return bindingSource;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( m_realSettings != null )
					m_realSettings.SettingsChanged -= new EventHandler( settings_SettingsChanged );
				if ( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.bindingSource = new System.Windows.Forms.BindingSource( this.components );
			( (System.ComponentModel.ISupportInitialize)( this.bindingSource ) ).BeginInit();
			this.SuspendLayout();
			// 
			// bindingSource
			// 
			this.bindingSource.DataSource = typeof( GaltaVan.Profiler.SessionSettings );
			// 
			// hqJ
			// 
           
			this.Name = "hqJ";
			( (System.ComponentModel.ISupportInitialize)( this.bindingSource ) ).EndInit();
			this.ResumeLayout( false );
		}
		#endregion

		void settings_SettingsChanged( object sender, EventArgs e )
		{
			fE();
		}

        protected virtual void uy( EventArgs e )
        {
        }

        public SessionSettings v {
            get {
                return m_settings;
            }
            set {
                // Assigning the same reference again does nothing, so the hooks are not rerun.
                if ( m_settings != value ) {
                    // A newly built delegate removes the earlier one because delegates compare
                    // equal by target and method.
                    if ( m_realSettings != null )
                        m_realSettings.SettingsChanged -= new EventHandler(settings_SettingsChanged);
                    fw();
                    // The finally block pairs every fw with an fv, even when a hook throws.
                    try {
                        m_settings = value;
                        m_realSettings = m_settings;
                        m_settingsCollection.F = m_settings;
                        if ( m_realSettings != null )
                            m_realSettings.SettingsChanged += new EventHandler( settings_SettingsChanged );
                        // The order matters to subclasses: uy and yD load values from the new
                        // settings before yr sets which controls are enabled.
                        uy( EventArgs.Empty );
                        yD();
                        yr();
                    } finally {
                        fv();
                    }
                }
            }
        }

    	protected override void yy()
		{
		}

		public SessionSettings B
		{
			get
			{
			    // B returns the same object as v, because the setter assigns both fields together.
			    return m_realSettings;
			}
		}

		public bool V
		{
			get
			{
			    return m_session != null && (m_session.State != ActiveSessionState.Disconnected && m_session.State != ActiveSessionState.Unknown);
			}
		}

		public ActiveSession X
		{
			get
			{
			    return m_session;
			}
			set
			{
				// yr runs only when the session reference actually changes.
				if ( m_session != value )
				{
					m_session = value;
					yr();
				}
			}
		}
	}
}
