/*
 * Four Book commands that each start one page-turn animation on the control's Animator. Their UI
 * state is recomputed from the page manager and the event handler. Every command stays visible. It
 * is enabled only when no uninterrupted animation is running and the page or view-state condition
 * holds. The partial turns need the view to be in BookViewState.Current. The partial return needs
 * it out of that state.
 */
using System;
using DevExpress.Utils.Commands;
using DevExpress.Xpf.Controls.Internal;
using DevExpress.Xpf.Controls.Localization;

namespace DevExpress.Xpf.Controls {
	public class BookNextPageCommand : BookCommand {
		public BookNextPageCommand(Book control)
			: base(control) {
		}
		protected internal override BookStringId DescriptionStringId { get { return BookStringId.MenuCmd_NextPage; } }
		protected internal override BookStringId MenuCaptionStringId { get { return BookStringId.MenuCmd_NextPageDescription; } }
		/// <summary>
		/// Starts a full forward turn without checking the state; callers that respect Enabled go
		/// through UpdateUIStateCore first.
		/// </summary>
		public override void ForceExecute(ICommandUIState state) {
			Control.Animator.Start(BookAnimationType.TurnOnePageForward);
		}
		protected override void UpdateUIStateCore(ICommandUIState state) {
			// The base runs first so the Enabled and Visible values set below take precedence over
			// it.
			base.UpdateUIStateCore(state);
			// Unlike the partial commands, this one ignores ViewState and needs only a next page
			// and no uninterrupted animation.
			state.Enabled = Control.PageManager.IsNextPage && !Control.EventHandler.IsUninterruptedAnimation;
			state.Visible = true;
		}
	}
	public class BookPartialTurnBackwardCommand : BookCommand {
		public BookPartialTurnBackwardCommand(Book control)
			: base(control) {
		}
		protected internal override BookStringId DescriptionStringId { get { return BookStringId.MenuCmd_PreviousPage; } }
		protected internal override BookStringId MenuCaptionStringId { get { return BookStringId.MenuCmd_PreviousPageDescription; } }
		public override void ForceExecute(ICommandUIState state) {
			Control.Animator.Start(BookAnimationType.PartialTurnBackward);
		}
		protected override void UpdateUIStateCore(ICommandUIState state) {
			base.UpdateUIStateCore(state);
			// Requires a previous page, no uninterrupted animation, and a view still in the
			// Current state.
			state.Enabled = Control.PageManager.IsPrevPage && !Control.EventHandler.IsUninterruptedAnimation && Control.EventHandler.ViewState == BookViewState.Current;
			state.Visible = true;
		}
	}
	public class BookPartialTurnForwardCommand : BookCommand {
		public BookPartialTurnForwardCommand(Book control)
			: base(control) {
		}
		protected internal override BookStringId DescriptionStringId { get { return BookStringId.MenuCmd_NextPage; } }
		protected internal override BookStringId MenuCaptionStringId { get { return BookStringId.MenuCmd_NextPageDescription; } }
		public override void ForceExecute(ICommandUIState state) {
			Control.Animator.Start(BookAnimationType.PartialTurnForward);
		}
		protected override void UpdateUIStateCore(ICommandUIState state) {
			base.UpdateUIStateCore(state);
			// The same gating as the backward partial turn, but with a next page required.
			state.Enabled = Control.PageManager.IsNextPage && !Control.EventHandler.IsUninterruptedAnimation && Control.EventHandler.ViewState == BookViewState.Current;
			state.Visible = true;
		}
	}
	public class BookPartialReturnCommand : BookCommand {
		public BookPartialReturnCommand(Book control)
			: base(control) {
		}
		protected internal override BookStringId DescriptionStringId { get { return BookStringId.MenuCmd_NextPage; } }
		protected internal override BookStringId MenuCaptionStringId { get { return BookStringId.MenuCmd_NextPageDescription; } }
		public override void ForceExecute(ICommandUIState state) {
			Control.Animator.Start(BookAnimationType.PartialReturn);
		}
		protected override void UpdateUIStateCore(ICommandUIState state) {
			base.UpdateUIStateCore(state);
			// Enabled only when the view has left the Current state. This is the opposite of the
			// partial turns, so a return is possible only after a partial turn has moved the view.
			state.Enabled = !Control.EventHandler.IsUninterruptedAnimation && Control.EventHandler.ViewState != BookViewState.Current;
			state.Visible = true;
		}
	}
}
