/*
 * Fills the start page model with the profiling types the edition allows and a short list of
 * recent targets ending in a Browse entry. Session changes and view refreshes both redraw the
 * page, and Dispose detaches the edition-change handler.
 */
using System;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace Profiler.Views
{
	internal sealed partial class StartPage : PresenterBase
	{
		void UpdateAvailableProfilingState()
		{
			// The Basic edition disables both production and snapshot profiling, and the status
			// text says so.
			if (ProfilerSettings.Edition == ProfilerEdition.Basic)
			{
				m_Model.SetProfilingState(ProfilingType.ProductionProfiling, false);
				m_Model.SetProfilingState(ProfilingType.Snapshot, false);
				m_Model.StatusText = "Production code profiling (Professional edition only)";
			}
			else
			{
				m_Model.SetProfilingState(ProfilingType.ProductionProfiling, true);
				m_Model.SetProfilingState(ProfilingType.Snapshot, true);
				m_Model.StatusText = "Production code profiling";
			}
		}

		private void UpdateAvailableTargetsList()
		{
			string[] recentTargetsNames = RecentFileSettings.RecentTargets.GetStrings(false);

			System.Collections.Generic.List<RecentFileEntry> items = new System.Collections.Generic.List<RecentFileEntry>();
			foreach (string targetName in recentTargetsNames)
			{
				try
				{
					string name = System.IO.Path.GetFileNameWithoutExtension(targetName);

					if (name.Length > 0)
						items.Add(new RecentFileEntry(name, targetName));
					// The loop stops after three named targets, so with Browse the list holds at
					// most four entries.
					if (items.Count >= 3)
						break;
				}
				catch (Exception ex)
				{
					// A path that cannot be parsed is skipped; only fatal exceptions are rethrown.
					if (ExceptionManager.IsFatalException(ex)) throw;
				}
			}
			items.Add(new RecentFileEntry("Browse...", ""));
			m_Model.SetAvailableTargets(items.ToArray());
		}

		protected internal override void SessionChanged()
		{
			base.SessionChanged();

			this.UpdatePage();
		}

		protected internal override void OnViewRefresh()
		{
			base.OnViewRefresh();

			this.UpdatePage();
		}

		public override void Dispose()
		{
			// ProfilerSettings.EditionChanged is static, so unsubscribing keeps the settings from
			// holding a reference to this presenter.
			ProfilerSettings.EditionChanged -= new EventHandler(this.UpdateEditionState);
			base.Dispose();
		}
	}
}
