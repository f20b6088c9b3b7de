/*
 * Wraps a ProfilerMainPresenter as a docking document. It takes the presenter's view model and
 * keeps the caption in step with the presenter's display name through SessionChanged. It asks the
 * presenter whether closing may proceed and disposes the presenter together with the document.
 */
using System;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Docking.Base;

using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
	public class SessionDocumentViewModel : DocumentViewModel
	{
		private ProfilerMainPresenter sessionPresenter;
		private readonly ProfilerMainViewModel viewModel;

		/// <summary>
		/// Leaves every field null, so an instance built this way has no presenter or view model.
		/// </summary>
		[Obsolete( "This constructor is only needed by the DevExpress framework. Do not use." )]
		internal SessionDocumentViewModel( ProfilerMainViewModel viewModel )
		{ }

		public SessionDocumentViewModel( ProfilerMainPresenter sessionPresenter )
		{
			this.sessionPresenter = sessionPresenter;
			this.viewModel = sessionPresenter.ViewModel;
			this.sessionPresenter.SessionChanged += this.sessionPresenter_SessionChanged;

			// Sets the caption at once; later changes arrive through SessionChanged.
			this.UpdateCaption();
		}

		public ProfilerMainPresenter SessionPresenter
		{
			get { return this.sessionPresenter; }
		}

		public ProfilerMainViewModel SessionModel
		{
			get { return this.viewModel; }
		}

		public bool IsFirstSession { get; internal set; }

		public StatusViewModel Status
		{
			get { return this.viewModel.Status; }
		}

		private void UpdateCaption()
		{
			string displayName = this.sessionPresenter?.DisplayName;
			// Falls back to a fixed caption while the presenter has no display name.
			if( string.IsNullOrEmpty( displayName ) )
				displayName = "New Profiler Session";
			this.Caption = displayName;
		}

		private void sessionPresenter_SessionChanged( object sender, EventArgs e )
		{
			this.UpdateCaption();
		}

		public override bool CanClose()
		{
			// Passes true to PrepareClose and returns the presenter's answer as the document's
			// decision.
			return this.sessionPresenter.PrepareClose( true );
		}

		public override void Dispose()
		{
			// Clears the field before disposing, so UpdateCaption, which reads the field
			// null-conditionally, sees no presenter during and after disposal.
			ProfilerMainPresenter tmpHost = this.sessionPresenter;
			this.sessionPresenter = null;
			tmpHost?.Dispose();
			base.Dispose();
		}

		protected override string GetTargetName()
		{
			return "SessionHost";
		}
	}
}
