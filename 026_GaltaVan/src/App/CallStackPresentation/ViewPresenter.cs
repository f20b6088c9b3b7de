/*
 * Presenter that keeps the session model it is given and uses that model's view as its own;
 * refreshing adds nothing to the base behaviour.
 */
namespace App.CallStackPresentation
{
    internal sealed partial class ViewPresenter : PresenterBase
    {
        internal ViewPresenter(PresenterContext context, ProfilingSessionModel model)
            : base(context, model.View)
        {
            m_sessionModel = model;
        }

        protected internal override void OnPresentationRefresh()
        {
            base.OnPresentationRefresh();
        }
    }
}
