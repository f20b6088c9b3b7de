/*
 * Keeps the tasks model in step with the session. Session changes and view refreshes recompute the
 * enabled and real-time state, and a session change also reloads the task list. New results push
 * each action's state into the model. The selected instance set comes from the current result, or
 * is null when there is none.
 */
using System;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler;

namespace Profiler.Views
{

	internal sealed partial class TasksPresenter : PresenterBase, heldOperation.ITasksView
	{
		private void Session_Saved(object sender, LogEventArgs e)
		{
			m_Result.AddLogMessage(e.Message);
		}

		private void View_SelectionChanged(object sender, SelectionChangedArgs e)
		{
			m_SelectedNode = e.SelectedNode;
		}

		private void Session_NewResult(object sender, EventArgs e)
		{
			ShowTasks();
		}

		protected internal override void OnViewRefresh()
		{
			base.OnViewRefresh();
			UpdateState();
		}

		protected internal override void SessionChanged()
		{
			base.SessionChanged();

			UpdateState();
			m_CurrentTasks.Clear();

			foreach (heldOperation.ISessionNode task in SessionCatalog.GetCurrentTasks())
			{
				// The session test does not depend on the task, so all current tasks are added
				// when the session is an ActiveSession and none are added otherwise.
				ActiveSession localSession = Session as ActiveSession;
				if (localSession != null)
				{
					m_CurrentTasks.Add(task);
				}
			}
			m_Model.SetTasks(m_CurrentTasks.ToArray());
		}

		private void ShowTasks()
		{
			if (m_Result != null)
			{
				foreach (heldOperation.ITaskKey taskName in m_Result.GetActionNames())
				{
					heldOperation.ITaskResult taskState = m_Result.GetActionState(taskName);
					m_Model.UpdateTask(taskName, taskState);
				}
			}
		}

		private void UpdateState()
		{
			bool isCollecting = false;

			ActiveSession profilerSession = Session as ActiveSession;
			if (profilerSession != null)
			{
				// The model stays enabled while the session is neither stopped nor idle, and
				// afterwards while the result still has changes.
				if (profilerSession.State != ActiveSessionState.Stopped && profilerSession.State != ActiveSessionState.Idle)
					m_Model.Enabled = true;
				else if (m_Result != null && m_Result.HasChanges())
					m_Model.Enabled = true;
				else
					m_Model.Enabled = false;

				isCollecting = ((ProfilerSession)profilerSession).CollectRealTime;
			}
			else
			{
				m_Model.Enabled = false;
			}
			m_Model.RefreshRealTime = isCollecting;
		}

		public heldOperation.ISessionNode SelectedInstanceSet
		{
			get
			{
				if (m_Result == null)
					return null;
				else
					return m_Result.GetSelectedNode();
			}
		}

		static TasksPresenter()
		{
			log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TasksPresenter");
		}
	}
}
