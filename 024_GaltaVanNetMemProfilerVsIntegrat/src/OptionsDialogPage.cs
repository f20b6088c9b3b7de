/*
 * Hosts the profiler's settings pages inside Visual Studio, both as Tools/Options dialog pages
 * through DialogPage and as COM property pages through IPropertyPage. The page control is created
 * lazily by the Page getter from the subclass's CreatePage, then filled by UpdatePageData from the
 * current target: a project or session handed over by SetObjects, or else the application's
 * defaults. Session settings are edited on a clone kept in a static weak-reference table, so the
 * real settings change only when DoApply validates the page and copies the clone back with Assign.
 * ClearSettings drops the target and its clone when the objects change, the dialog closes or the
 * site is released. The subclasses below supply the page control and its title and size.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using GaltaVan.Diagnostics;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using System.Drawing;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    [ComVisible(true)]
    public abstract class OptionsDialogPage : DialogPage, IPropertyPage
    {
        private const uint SW_SHOW = 5;
        private const uint SW_HIDE = 0;

        /// <summary>
        /// Site handed in by the host through SetPageSite; page_Changed reports dirty status
        /// through it, and it stays null when the page is used only as an options dialog page.
        /// </summary>
        private IPropertyPageSite m_site;

        /// <summary>
        /// Created on first access to Page and disposed by IPropertyPage.Deactivate, after which
        /// the next access builds a fresh control.
        /// </summary>
        private NetMemProfiler.Core.PageBase m_page;
        /// <summary>
        /// Window handle read when the page is created, so IPropertyPage.Activate can reparent it
        /// into the host window.
        /// </summary>
        private IntPtr m_handle;

        static readonly ILogger dbgLogger =
            LoggerManager.GetLogger(typeof(OptionsDialogPage).FullName);

        /// <summary>
        /// Pairs a settings source with its clone through weak references, so the static table
        /// keeps neither object alive; entries whose source or clone has been collected are pruned
        /// whenever the table is scanned.
        /// </summary>
        private struct ClonedData
        {
            internal WeakReference m_src;
            internal WeakReference m_clone;

            internal ClonedData(object src, object clone)
            {
                this.m_src = new WeakReference(src);
                this.m_clone = new WeakReference(clone);
            }
        }

        /// <summary>
        /// At most one of m_application, m_project and m_session is set at a time: each setter
        /// nulls the other two, and UpdatePageData sets m_application only when all three are null.
        /// </summary>
        private NetMemProfiler.VsProfilerApplication m_application;
        private ProfilerProject m_project;
        private ActiveSession m_session;

        private SessionSettings m_settings;
        private UserPreferences m_preferences;

        /// <summary>
        /// Static, so every page instance shares it: two pages editing the same settings object get
        /// the same clone, and edits made on one page are seen by the other before Apply.
        /// </summary>
        [CLSCompliant(false)]
        private static List<ClonedData> s_editDatas = new List<ClonedData>();

        /// <summary>
        /// Rules and start info are handed to pages as they are, without the cloning used for
        /// settings.
        /// </summary>
        private DataCollectionRuleCollection m_instanceCollectionRules;
        private ProfileProcessStartInfo m_startInfo;

        /// <summary>
        /// Called by the Page getter each time the control has to be built, including again after
        /// IPropertyPage.Deactivate has disposed it.
        /// </summary>
        protected abstract NetMemProfiler.Core.PageBase CreatePage();

        protected abstract PageInfo GetPageInfo();

        protected OptionsDialogPage()
        {
        }

        /// <summary>
        /// Switches the target to a project, taking its settings, rules and start info; null and
        /// the current project are ignored, and an existing page is refilled at once.
        /// </summary>
        private ProfilerProject Project
        {
            set
            {
                if (value != null && value != m_project)
                {
                    m_application = null;
                    m_project = value;
                    m_session = null;
                    this.m_settings = m_project.Settings;
                    this.m_instanceCollectionRules = this.m_project.InstanceDataCollectionRules;
                    this.m_startInfo = this.m_project.StartInfo;

                    if (this.m_page != null)
                        this.UpdatePageData(m_page);
                }
            }
        }

        /// <summary>
        /// Same as Project but for a running session; the session itself also reaches pages that
        /// implement ISessionPage.
        /// </summary>
        private ActiveSession Session
        {
            set
            {
                if (value != null && value != m_session)
                {
                    m_application = null;
                    m_project = null;
                    m_session = value;
                    this.m_settings = m_session.Settings;
                    this.m_instanceCollectionRules = this.m_session.InstanceDataCollectionRules;
                    this.m_startInfo = this.m_session.StartInfo;
                    if (this.m_page != null)
                        this.UpdatePageData(m_page);
                }
            }
        }

        /// <summary>
        /// Reading Handle forces the control's window handle to exist before it is reparented. The
        /// ChangedUpdate handler is attached only after the first fill, so change notifications
        /// raised while filling do not reach the site.
        /// </summary>
        internal NetMemProfiler.Core.PageBase Page
        {
            get
            {
                if (m_page == null)
                {
                    m_page = this.CreatePage();
                    m_page.HelpProvider = VsProfilerApplication.Instance.HelpProvider;
                    m_page.Visible = true;
                    m_handle = m_page.Handle;
                    UpdatePageData(m_page);
                    m_page.ChangedUpdate += this.page_Changed;
                }
                return m_page;
            }
        }

        /// <summary>
        /// Marks the property page dirty in the host. Fatal exceptions from the site are rethrown;
        /// any other exception is only logged, so a failing host call does not break editing.
        /// </summary>
        private void page_Changed(object sender, EventArgs e)
        {
            if (m_site != null)
            {
                try
                {
                    this.m_site.OnStatusChange((uint)PROPPAGESTATUS.PROPPAGESTATUS_DIRTY);
                }
                catch (Exception ex)
                {
                    if (ExceptionManager.IsFatalException(ex))
                        throw;
                    dbgLogger.Warn("OnStatusChange caused an exception.", ex);
                }
            }
        }

        /// <summary>
        /// DialogPage shows this control; reading it creates the page if needed.
        /// </summary>
        protected override IWin32Window Window => this.Page;

        /// <summary>
        /// Scans the table backwards so RemoveAt does not shift entries still to be visited.
        /// Matching uses reference equality, so the first call for a settings object clones it and
        /// records the pair, and later calls for that same object return the recorded clone.
        /// </summary>
        private static object GetClonedData(ICloneable src)
        {
            object clone = null;
            for (int i = s_editDatas.Count - 1; i >= 0; i--)
            {
                ClonedData data = s_editDatas[i];
                object s = data.m_src.Target;
                object c = data.m_clone.Target;

                if (s == null || c == null)
                {
                    s_editDatas.RemoveAt(i);
                }

                if (src == s)
                {
                    clone = c;
                }
            }

            if (clone == null)
            {
                clone = src.Clone();
                s_editDatas.Add(new ClonedData(src, clone));
            }

            return clone;
        }

        /// <summary>
        /// Reverse lookup from a clone to its source; returns null when the clone is not in the
        /// table, for example after RemoveClone or after the source was collected, and DoApply then
        /// skips the copy back.
        /// </summary>
        private static object GetCloneSource(object clonedData)
        {
            object src = null;
            for (int i = s_editDatas.Count - 1; i >= 0; i--)
            {
                ClonedData data = s_editDatas[i];
                object s = data.m_src.Target;
                object c = data.m_clone.Target;

                if (s == null || c == null)
                {
                    s_editDatas.RemoveAt(i);
                }

                if (c == clonedData)
                {
                    src = s;
                }
            }

            return src;
        }

        /// <summary>
        /// Drops the entry for this source along with any dead entries; the next GetClonedData for
        /// the source makes a fresh clone, so edits left on the old clone are no longer linked to
        /// it.
        /// </summary>
        private static void RemoveClone(object src)
        {
            for (int i = s_editDatas.Count - 1; i >= 0; i--)
            {
                ClonedData data = s_editDatas[i];
                object s = data.m_src.Target;
                object c = data.m_clone.Target;

                if (s == null || c == null || src == s)
                {
                    s_editDatas.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// With no project or session, falls back to the application's defaults and preferences.
        /// The page gets values only for the interfaces it implements: settings as a shared clone,
        /// while start info, rules, session and preferences are passed as they are. The defaults
        /// branch does not assign start info, so a start info page then gets whatever m_startInfo
        /// holds, which is null after ClearSettings.
        /// </summary>
        private void UpdatePageData(NetMemProfiler.Core.PageBase page)
        {
            if (m_application == null && m_session == null && m_project == null)
            {
                this.m_application = VsProfilerApplication.Instance;
                this.m_settings = m_application.DefaultSettings;
                this.m_preferences = m_application.Preferences;
                m_instanceCollectionRules = m_application.DefaultInstanceDataCollectionRules;
            }

            dbgLogger.Info(
                "UpdatePageData begin");

            if (page is NetMemProfiler.Core.ISettingsPage)
                ((NetMemProfiler.Core.ISettingsPage)page).Settings =
                    (SessionSettings)OptionsDialogPage.GetClonedData(this.m_settings);

            if (page is NetMemProfiler.Core.IStartInfoPage)
                ((NetMemProfiler.Core.IStartInfoPage)page).StartInfo = this.m_startInfo;

            if (page is NetMemProfiler.Core.IInstanceCollectionRulesPage)
                ((NetMemProfiler.Core.IInstanceCollectionRulesPage)page).DataCollectionRules = m_instanceCollectionRules;

            if (page is NetMemProfiler.Core.ISessionPage)
                ((NetMemProfiler.Core.ISessionPage)page).Session = m_session;

            if (page is NetMemProfiler.Core.IPreferencesPage)
                ((NetMemProfiler.Core.IPreferencesPage)page).Preferences = this.m_preferences;

            dbgLogger.Info(
                "UpdatePageData end");
        }

        /// <summary>
        /// Maps the DoApply result onto the host's apply behaviour; a failed validation reports
        /// Cancel instead of Apply.
        /// </summary>
        protected override void OnApply(PageApplyEventArgs e)
        {            
            bool canceled = !DoApply();
            if (canceled)
                e.ApplyBehavior = ApplyKind.Cancel;
            else
                e.ApplyBehavior = ApplyKind.Apply;
        }

        /// <summary>
        /// Returns true when there is nothing to apply. The page must pass Validate(true) before
        /// anything is written back. ApplyValues then stores the page's values, and for a settings
        /// page the clone is copied into its source with Assign, but only while the clone is still
        /// linked to that source.
        /// </summary>
        private bool DoApply()
        {
            if (this.m_page == null)
                return true;

            this.m_page.Validate();
            if (this.m_page.Validate(true))
            {
                this.m_page.ApplyValues();
                if (this.m_page is NetMemProfiler.Core.ISettingsPage)
                {
                    SessionSettings s = ((NetMemProfiler.Core.ISettingsPage)this.m_page).Settings;
                    SessionSettings src = (SessionSettings)OptionsDialogPage.GetCloneSource(s);
                    if (s != null && src != null)
                    {
                        src.Assign(s);
                    }
                }

                //If we have a open project or session we shouldn't update the default settings
                if (m_application != null)
                {
                    this.m_application.SaveDefaultCollectionRules();
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Blocks leaving the page while its values fail validation.
        /// </summary>
        protected override void OnDeactivate(CancelEventArgs e)
        {
            if (this.m_page == null)
                return;

            if (!this.m_page.Validate(true))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Refreshes an existing page from the current target; if no page exists yet, the Page
        /// getter fills it when it is created.
        /// </summary>
        protected override void OnActivate(CancelEventArgs e)
        {
            base.OnActivate(e);
            if (this.m_page != null)
                UpdatePageData(m_page);
        }

        /// <summary>
        /// Dropping the target and clone on close means the next opening rereads the defaults and
        /// clones afresh, which discards unapplied edits.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.ClearSettings();
        }

        public override void ResetSettings()
        {
            base.ResetSettings();
        }

        #region IPropertyPage Members

        /// <summary>
        /// Builds the page if needed, sizes it to the host's rectangle in pRect[0] and reparents
        /// it. For example, left 10, top 20, right 430 and bottom 342 give bounds at (10, 20) with
        /// a size of 420 by 322.
        /// </summary>
        [CLSCompliant(false)]
        void IPropertyPage.Activate(IntPtr hWndParent, RECT[] pRect, int bModal)
        {
            NetMemProfiler.Core.PageBase p = Page;

            p.Bounds = System.Drawing.Rectangle.FromLTRB(pRect[0].left, pRect[0].top, pRect[0].right, pRect[0].bottom);

            GaltaVan.WinInterop.User.UnsafeNativeMethods.SetParent(m_handle, hWndParent);
        }

        /// <summary>
        /// Returns 0 when the values were applied and 1 when validation failed.
        /// </summary>
        [CLSCompliant(false)]
        int IPropertyPage.Apply()
        {
            return DoApply() ? 0 : 1;
        }

        /// <summary>
        /// Disposes the control; the next access to Page calls CreatePage again and refills it from
        /// the current target.
        /// </summary>
        [CLSCompliant(false)]
        void IPropertyPage.Deactivate()
        {
            if (m_page != null)
            {
                m_page.Dispose();
                m_page = null;
            }
        }

        /// <summary>
        /// cb must hold the structure's size. Only the title and size are filled in, and the result
        /// is written into the first slot of the caller's array.
        /// </summary>
        [CLSCompliant(false)]
        void IPropertyPage.GetPageInfo(PROPPAGEINFO[] pPageInfo)
        {
            PROPPAGEINFO pageInfo = new PROPPAGEINFO();
            pageInfo.cb = (uint)Marshal.SizeOf(typeof(PROPPAGEINFO));

            PageInfo info = this.GetPageInfo();

            pageInfo.pszTitle = info.Text;
            
            pageInfo.SIZE.cx = info.Size.Width;
            pageInfo.SIZE.cy = info.Size.Height;
            pPageInfo[0] = pageInfo;
        }

        [CLSCompliant(false)]
        void IPropertyPage.Help(string pszHelpDir)
        {
        }

        /// <summary>
        /// Follows the COM convention for this call: 0 (S_OK) means dirty and 1 (S_FALSE) means
        /// clean, and a page that was never created counts as clean.
        /// </summary>
        [CLSCompliant(false)]
        int IPropertyPage.IsPageDirty()
        {
            if (m_page != null && m_page.PageDirty)
                return 0;
            else
                return 1;
        }

        [CLSCompliant(false)]
        void IPropertyPage.Move(RECT[] pRect)
        {
        }

        /// <summary>
        /// Clears first, then handles a single object only, with project properties taken before
        /// main view properties. Any other object, any other count, or a view whose primary session
        /// is not an ActiveSession leaves no target, so the next UpdatePageData falls back to the
        /// defaults.
        /// </summary>
        [CLSCompliant(false)]
        void IPropertyPage.SetObjects(uint cObjects, object[] ppunk)
        {
            this.ClearSettings();

            if (cObjects == 1)
            {
                ProjectProperties projectProperties = ppunk[0] as ProjectProperties;
                if (projectProperties != null)
                {
                    this.Project = projectProperties.Project;
                    return;
                }

                ProfilerMainViewProperties viewProperties = ppunk[0] as ProfilerMainViewProperties;
                if (viewProperties != null)
                {
                    NetMemProfiler.MainViewControl view = viewProperties.View;
                    if (view != null)
                        this.Session = view.Session.PrimarySession as ActiveSession;
                }
            }
        }

        /// <summary>
        /// The clone is removed before m_settings is nulled, because RemoveClone needs the source
        /// reference. The page is then detached from every object, so it holds none of the old
        /// target's data.
        /// </summary>
        private void ClearSettings()
        {
            m_application = null;
            m_project = null;
            m_session = null;
            RemoveClone(m_settings);
            m_settings = null;
            m_instanceCollectionRules = null;
            m_startInfo = null;

            NetMemProfiler.Core.PageBase p = this.m_page;

            if (p is NetMemProfiler.Core.ISettingsPage)
                ((NetMemProfiler.Core.ISettingsPage)p).Settings = null;

            if (p is NetMemProfiler.Core.IStartInfoPage)
                ((NetMemProfiler.Core.IStartInfoPage)p).StartInfo = null;

            if (p is NetMemProfiler.Core.IInstanceCollectionRulesPage)
                ((NetMemProfiler.Core.IInstanceCollectionRulesPage)p).DataCollectionRules = null;

            if (p is NetMemProfiler.Core.ISessionPage)
                ((NetMemProfiler.Core.ISessionPage)p).Session = null;

            if (p is NetMemProfiler.Core.IPreferencesPage)
                ((NetMemProfiler.Core.IPreferencesPage)p).Preferences = null;
        }

        [CLSCompliant(false)]
        void IPropertyPage.SetPageSite(IPropertyPageSite pPageSite)
        {
            // The host passes a null site when it releases the page, so the target is dropped
            // here rather than on deactivation.
            if (pPageSite == null)
                this.ClearSettings();
            m_site = pPageSite;
        }

        [CLSCompliant(false)]
        void IPropertyPage.Show(uint nCmdShow)
        {
            // Only SW_HIDE hides the page; any other show command shows it.
            this.Page.Visible = (nCmdShow != SW_HIDE);
        }

        /// <summary>
        /// Returning 1 (S_FALSE) tells the host the keystroke was not handled here.
        /// </summary>
        [CLSCompliant(false)]
        int IPropertyPage.TranslateAccelerator(MSG[] pMsg)
        {
            return 1;
        }

        #endregion

        /// <summary>
        /// Title and size pair read by IPropertyPage.GetPageInfo to tell the host how to label and
        /// size the page.
        /// </summary>
        protected class PageInfo
        {
            private string m_text;
            private Size m_size;

            public PageInfo(string text, Size size)
            {
                m_text = text;
                m_size = size;
            }

            public string Text => m_text;

            public Size Size => m_size;
        }

        public delegate IntPtr DlgProcDelegate(IntPtr hwndDlg, int message, IntPtr wParam, IntPtr lParam);
    }

    #region ProfilingLevel

    /// <summary>
    /// The fixed Guid gives this page a stable COM class identity; the same pattern is used for
    /// each page below.
    /// </summary>
    [ComVisible(true)]
    [Guid("3188F464-0963-41D0-B8D5-00BFC8F181F3")]
    public class ProfilingLevelOptionsDialogPage : OptionsDialogPage, IPropertyPage
    {
        public ProfilingLevelOptionsDialogPage()
        {
        }

        protected override NetMemProfiler.Core.PageBase CreatePage()
        {
            return new NetMemProfiler.Core.ProfilingLevelPage();
        }

        /// <summary>
        /// The size reported to the host in pixels; the page's actual bounds come from the host in
        /// IPropertyPage.Activate.
        /// </summary>
        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("Profiling Level", new Size(420, 322));
        }
    }

    #endregion

    #region InstanceTracking

    [ComVisible(true)]
    [Guid("390DB04F-EA41-4187-A483-447998FC12A3")]
    public class InstanceTrackingOptionsDialogPage : OptionsDialogPage, IPropertyPage
    {
        public InstanceTrackingOptionsDialogPage()
        {
        }

        protected override NetMemProfiler.Core.PageBase CreatePage()
        {
            return new NetMemProfiler.Core.InstanceTrackingPage();
        }

        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("Instance Tracking", new Size(420, 322));
        }
    }

    #endregion

    #region General

    [ComVisible(true)]
    [Guid("8348A746-F504-4EA6-9914-4C35EF6211CC")]
    public class GeneralOptionsDialogPage : OptionsDialogPage, IPropertyPage
    {
        public GeneralOptionsDialogPage()
        {
        }

        protected override NetMemProfiler.Core.PageBase CreatePage()
        {
            return new NetMemProfiler.Core.GeneralPage();
        }

        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("General", new Size(402, 352));
        }
    }

    #endregion

    #region Launch

    [ComVisible(true)]
    [Guid("3CF653E6-EDA9-47FC-80E7-099510AF724A")]
    public class LaunchOptionsDialogPage : OptionsDialogPage, IPropertyPage
    {
        public LaunchOptionsDialogPage()
        {
        }

        /// <summary>
        /// Unlike the other pages, the launch page is configured after construction, with its
        /// 64-bit option enabled.
        /// </summary>
        protected override NetMemProfiler.Core.PageBase CreatePage()
        {
            NetMemProfiler.Core.LaunchPage page = new NetMemProfiler.Core.LaunchPage();
            page.Use64BitEnabled = true;
            return page;
        }

        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("Launch", new Size(406, 372));
        }
    }

    #endregion

    #region Snapshots

    /// <summary>
    /// Sealed pages that only supply a control and its page info, with no COM visibility attribute.
    /// </summary>
    [Guid("18552763-21BB-45EC-BF40-39D046D0E377")]
    internal sealed class SnapshotOptionsDialogPage : OptionsDialogPage
    {
        protected override NetMemProfiler.Core.PageBase CreatePage() => new NetMemProfiler.Core.SnapshotsPage();

        protected override PageInfo GetPageInfo() => new PageInfo("Snapshots", new Size(402, 238));
    }

    #endregion

    #region Session File

    [Guid("551937D1-F481-4565-AE42-97BE46458BE0")]
    internal sealed class SessionFileOptionsDialogPage : OptionsDialogPage
    {
        protected override NetMemProfiler.Core.PageBase CreatePage() => new NetMemProfiler.Core.SessionFilePage();

        protected override PageInfo GetPageInfo() => new PageInfo("Session File", new Size(402, 354));
    }

    #endregion

    #region RealTime

    [Guid("5D920E4D-03E5-4B44-AF54-2CE2869FDC33")]
    internal sealed class RealTimeOptionsDialogPage : OptionsDialogPage
    {
        protected override NetMemProfiler.Core.PageBase CreatePage() => new NetMemProfiler.Core.RealTimePage();

        protected override PageInfo GetPageInfo() => new PageInfo("Real-time", new Size(402, 372));
    }

    #endregion

    #region Memory Leak

    [Guid("F37630E3-6433-4B70-B9AF-DB29C97AC10F")]
    internal sealed class MemLeakOptionsDialogPage : OptionsDialogPage
    {
        protected override NetMemProfiler.Core.PageBase CreatePage() => new NetMemProfiler.Core.MemLeakPage();

        protected override PageInfo GetPageInfo() => new PageInfo("Memory Leak", new Size(404, 372));
    }

    #endregion

    #region InstanceDataCollection

    [Guid("ACD3093C-BDB3-4AE5-85C1-CF7CE298E61E")]
    internal sealed class InstanceDataCollectionOptionsDialogPage : OptionsDialogPage
    {
        protected override NetMemProfiler.Core.PageBase CreatePage() => new NetMemProfiler.Core.InstanceDataCollectionPage();

        protected override PageInfo GetPageInfo() => new PageInfo("Instance Data Collection", new Size(404, 354));
    }

    #endregion

    #region Preferences

    [Guid("5F2DE587-8BE6-4039-A7C0-937B1C684A2D")]
    internal sealed class PreferencesOptionsDialogPage : OptionsDialogPage
    {
        /// <summary>
        /// The Preferences page is built from the object details page control.
        /// </summary>
        protected override NetMemProfiler.Core.PageBase CreatePage() => new NetMemProfiler.Core.ObjectDetailsPage();

        protected override PageInfo GetPageInfo() => new PageInfo("Preferences", new Size(420, 322));
    }

    #endregion

    #region DebugSymbolLocation

    [Guid("4739DCD3-456D-4AF2-9A91-47748B4CC1BA")]
    [ComVisible(true)]
    public class DebugSymbolLocationDialogPage : OptionsDialogPage, IPropertyPage
    {
        public DebugSymbolLocationDialogPage()
        {
        }

        protected override NetMemProfiler.Core.PageBase CreatePage()
        {
            return new NetMemProfiler.Core.DebugSymbolLocationPage();
        }

        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("Symbol File Locations", new Size(420, 322));
        }
    }

    #endregion

    #region CallStackSettings

    [Guid("DF2761D3-950C-417A-895E-58FC98FF6080")]
    [ComVisible(true)]
    public class CallStackSettingsDialogPage : OptionsDialogPage, IPropertyPage
    {
        public CallStackSettingsDialogPage()
        {
        }

        protected override NetMemProfiler.Core.PageBase CreatePage()
        {
            return new NetMemProfiler.Core.CallStackSettingsPage();
        }

        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("Call Stacks", new Size(420, 322));
        }

        /// <summary>
        /// Adds nothing beyond the base activation, which refreshes the page from the current
        /// target.
        /// </summary>
        protected override void OnActivate(CancelEventArgs e)
        {
            base.OnActivate(e);
        }

        /// <summary>
        /// Page.Focus runs whether or not the base cancelled the switch for failed validation, and
        /// through the Page getter it creates the page if none exists.
        /// </summary>
        protected override void OnDeactivate(CancelEventArgs e)
        {
            base.OnDeactivate(e);

            Page.Focus();
        }
    }

    #endregion
}
