using System;

using t;

namespace App.Memory.Presenters
{
    public partial class ReferencesPresenterHost : ControllerBase, IInstancePresenter, IBrowserSettings, IDisposable
    {
        internal ReferencesPresenterHost(MainPresenter mainPresenter, NativeMemoryControl control) : 
            base(mainPresenter, control.BrowserView)
        {
            m_control = control;
            m_control.SetPresenter(this);
        }
    }
}
