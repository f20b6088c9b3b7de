/*
 * Tracks a permanent mode plus at most one temporary mode layered on top of it; the current mode
 * is the temporary one if set. Unless forced, enterMode and leaveMode first ask the active mode's
 * canChangeMode and return false, changing nothing, if it refuses. Otherwise they raise
 * ModeAboutToChange, call the modes' leave, enter, cover or restore callbacks, then raise
 * ModeChanged. Entering null or a permanent mode first drops any temporary mode. Any other mode
 * becomes the temporary mode, replacing the previous one.
 */
using GaltaVan.Diagnostics;

namespace GaltaVan.UI
{
	/// <summary>
	/// Keeps track of the current mode in a user interface.
	/// Temporary modes are entered on top of a permanent mode. After the temporary
	/// mode is exited, the prevous permanent mode is restored.
	/// </summary>
	public sealed class ModeTracker
	{
		private IPermanentMode permanentMode = null;

		private IUIMode temporaryMode = null;

		private void OnModeAboutToChange(UIModeChangedEventArgs e)
		{
			if(ModeAboutToChange != null)
				ModeAboutToChange(this, e);
		}
		
		private void OnModeChanged(UIModeChangedEventArgs e)
		{
			if(ModeChanged != null)
				ModeChanged(this, e);
		}

		/// <summary>
		/// Gets the current user interface mode.
		/// </summary>
		/// <returns>The current UI mode, that is either the permanent mode  or, if an temporary mode has been entered
		/// on top of the permanent mode, the temporary mode.</returns>
		public IUIMode getCurrentMode()
		{
			if(temporaryMode != null)
				return temporaryMode;
			else
				return permanentMode;
		}


		public bool canChangeMode()
		{
			if( temporaryMode != null )
				return temporaryMode.canChangeMode();
			else if ( permanentMode != null )
				return permanentMode.canChangeMode();
			else
				return true;
		}


		/// <summary>
		/// When an existing temporary mode is replaced, ModeAboutToChange is raised once while
		/// leaving it and again in the branch below, but ModeChanged is raised only once.
		/// </summary>
		public bool enterMode( IUIMode mode, bool forceEnter )
		{
			IUIMode fromMode = permanentMode;

			if( temporaryMode != null )
			{
				if(!forceEnter && !temporaryMode.canChangeMode())
					return false;

				fromMode = temporaryMode;
                OnModeAboutToChange(new UIModeChangedEventArgs(fromMode,mode));

				temporaryMode.onLeaveMode( mode );
				temporaryMode = null;
			}
			
			// The new mode's onEnterMode receives fromMode, which is the temporary mode just left
			// if there was one, otherwise the old permanent mode.
			if(mode == null || mode is IPermanentMode)
			{
				OnModeAboutToChange(new UIModeChangedEventArgs(fromMode,mode));

				if (permanentMode != null)
					permanentMode.onLeaveMode( mode );

				if(mode != null)
					mode.onEnterMode(fromMode);

				permanentMode = (IPermanentMode)mode;
			}
			else
			{
				if(permanentMode != null)
				{
					// The permanent mode is asked only when no temporary mode was active.
					// Otherwise the temporary mode's own check above already decided.
					if(fromMode == permanentMode && !forceEnter && !permanentMode.canChangeMode())
						return false;

					OnModeAboutToChange(new UIModeChangedEventArgs(fromMode,mode));
					// The permanent mode stays stored and is told it is being covered, so
					// leaveMode can later hand control back to it with onRestoreMode.
					permanentMode.onEnterTemporaryMode( mode );
				}
				else
                    OnModeAboutToChange(new UIModeChangedEventArgs(fromMode,mode));

				mode.onEnterMode( fromMode );
				temporaryMode = mode;
			}

			OnModeChanged(new UIModeChangedEventArgs(fromMode,mode));

			return true;
		}


		/// <summary>
		/// With a temporary mode active, this returns to the permanent mode. Otherwise it leaves
		/// the permanent mode, so no mode remains. It also returns true when no mode was set.
		/// </summary>
		public bool leaveMode( bool forceLeave )
		{
			if( temporaryMode != null )
			{
				if(!forceLeave && !temporaryMode.canChangeMode())
					return false;

				OnModeAboutToChange(new UIModeChangedEventArgs(temporaryMode, permanentMode));
				
				temporaryMode.onLeaveMode( permanentMode );

				if(permanentMode != null)
					permanentMode.onRestoreMode( temporaryMode );

				IUIMode leftMode = temporaryMode;
				temporaryMode = null;

                OnModeChanged(new UIModeChangedEventArgs(leftMode, permanentMode));
			}
			else
			{
				if(permanentMode != null)
				{
					if(!forceLeave && !permanentMode.canChangeMode())
						return false;
				
					OnModeAboutToChange(new UIModeChangedEventArgs(permanentMode,null));
					permanentMode.onLeaveMode( null );
					OnModeChanged(new UIModeChangedEventArgs(permanentMode,null));
				}
				
			    // Also reached when no permanent mode was set, in which case no events are raised.
			    permanentMode = null;
			}
		
			return true;
		}

		public event UIModeChangedEventHandler ModeAboutToChange;

		public event UIModeChangedEventHandler ModeChanged;
	}

    /// <summary>
    /// The from/to pair carried by both ModeTracker events; it cannot be changed after
    /// construction.
    /// </summary>
    public class UIModeChangedEventArgs
    {
        private IUIMode fromMode;
        private IUIMode toMode;

        public UIModeChangedEventArgs(IUIMode fromMode, IUIMode toMode)
        {
            this.fromMode = fromMode;
            this.toMode = toMode;
        }

        public IUIMode FromMode
        {
            get { return fromMode; }
        }

        public IUIMode ToMode
        {
            get { return toMode; }
        }
    }
}
