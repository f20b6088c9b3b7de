/*
 * Hosts the profiler's settings controls both as Visual Studio options pages (through DialogPage)
 * and as COM property pages (through IPropertyPage). Each instance edits one target, chosen as the
 * application defaults, a project or an active session, and copies that target's settings, rules,
 * start info and preferences into whichever editor interfaces its page control implements. Session
 * settings are never edited in place: the page gets a clone registered in a static weak-reference
 * table, and applying copies the clone back into its source with Assign. The control is created
 * lazily by the Page property and reports edits to the host site as a dirty status.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;

using GaltaVan.NetMemProfiler.Settings;
using MsVsShell = Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using System.Drawing;
using GaltaVan.Diagnostics;
using GaltaVan.WinInterop.User;
using GaltaVan.Util;
using System.ComponentModel;
using MsVsShellInterop = Microsoft.VisualStudio.OLE.Interop;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.Presenters;
using System.Collections.Generic;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Settings;
using System.Windows.Forms;
using ISessionSettingsEditor = GaltaVan.NetMemProfiler.Settings.ISessionSettingsEditor;
using IProcessStartInfoEditor = GaltaVan.NetMemProfiler.Settings.IProcessStartInfoEditor;
using IInstanceDataCollectionEditor = GaltaVan.NetMemProfiler.Settings.IInstanceDataCollectionEditor;
using ISessionPropertiesEditor = GaltaVan.NetMemProfiler.Settings.ISessionPropertiesEditor;
using IPreferencesEditor = GaltaVan.NetMemProfiler.Settings.IPreferencesEditor;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    /// <summary>
    /// Base class for every profiler options page; subclasses supply only the control through
    /// CreatePage and its title and size through GetPageInfo.
    /// </summary>
    [ComVisible(true)]
    public abstract class OptionsDialogPage : DialogPage, MsVsShellInterop.IPropertyPage
    {
        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.VsIntegration.OptionsDialogPage");

        /// <summary>
        /// Host site given by SetPageSite; page_Changed uses it to report edits, and while it is
        /// null edits are not reported.
        /// </summary>
        private MsVsShellInterop.IPropertyPageSite m_site;
        
        private SettingsPage m_page;
        /// <summary>
        /// Window handle of the current control, taken when Page creates it and reparented into the
        /// host window by Activate.
        /// </summary>
        private IntPtr m_handle;

        /// <summary>
        /// The three setters and ClearSettings keep at most one of these three target fields
        /// non-null; UpdatePageData falls back to the application defaults when all are null.
        /// </summary>
        private ProfilerApplicationCore m_application;
        private ProfilerProject m_project;
        private ActiveSession m_session;

        /// <summary>
        /// Values taken from the current target and handed to the page's editors by UpdatePageData.
        /// </summary>
        private SessionSettings m_settings;
        private UserPreferences m_preferences;
        private DataCollectionRuleCollection m_instanceCollectionRules;
        private ProfileProcessStartInfo m_startInfo;

        private const uint SW_SHOW = 5;
        private const uint SW_HIDE = 0;

        #region DLG interop structures and constants

        // Property page flags
        private const int PSP_DEFAULT = 0x00000000;
        private const int PSP_DLGINDIRECT = 0x00000001;
        private const int PSP_USEHICON = 0x00000002;
        private const int PSP_USEICONID = 0x00000004;
        private const int PSP_USETITLE = 0x00000008;
        private const int PSP_RTLREADING = 0x00000010;
        private const int PSP_HASHELP = 0x00000020;
        private const int PSP_USEREFPARENT = 0x00000040;
        private const int PSP_USECALLBACK = 0x00000080;
        private const int PSP_PREMATURE = 0x00000400;

        // Page notifications
        internal const int PSN_FIRST = -200;
        internal const int PSN_KILLACTIVE = (PSN_FIRST - 1);

        // Internal structs to marshal as pointers
        private struct CallbackPtrStruct
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public DlgProcDelegate Callback;
        }
        #endregion

        /// <summary>
        /// Lazily builds the control on first access, and again after Deactivate has disposed it.
        /// </summary>
        internal SettingsPage Page
        {
            get
            {
                if (m_page == null)
                {
                    m_page = CreatePage();
                    m_page.HelpProvider = VsProfilerApplication.Instance.HelpProvider;
                    m_page.Visible = true;
                    // Reading Handle forces creation of the native window so that Activate has a
                    // handle to reparent.
                    m_handle = m_page.Handle;

                    UpdatePageData(m_page);
                    // Subscribing after the initial fill means loading data into the control is
                    // not passed on to page_Changed while the fill runs.
                    m_page.Changed += new EventHandler(page_Changed);
                }

                return (m_page);
            }
        }

        private void page_Changed(object sender, EventArgs e)
        {
            if (m_site != null)
            {
                try
                {
                    // Marks the page dirty so the host knows there are changes to apply.
                    m_site.OnStatusChange((uint)MsVsShellInterop.PROPPAGESTATUS.PROPPAGESTATUS_DIRTY);
                } catch(Exception ex)
                {
                    // Fatal exceptions are rethrown; any other failure of the site is only logged
                    // so that editing goes on.
                    if(ExceptionManager.IsFatalException(ex))
                        throw;

                    dbgLogger.Warn("OnStatusChange caused an exception.", ex);
                }
            }
        }

        protected abstract SettingsPage CreatePage();

        /// <summary>
        /// The options dialog shows this window; reading it creates the control through Page.
        /// </summary>
        protected override IWin32Window Window
        {
            get { return Page; }
        }

        /// <summary>
        /// Switching to an application target drops any project or session, takes the default
        /// settings and rules, and clears start info; a null value or the current instance changes
        /// nothing and does not refresh the page.
        /// </summary>
        private ProfilerApplicationCore Application
        {
            get { return m_application; }
            set
            {
                if(value != null)
                {
                    if(!ReferenceEquals(value, m_application))
                    {
                        m_application = value;
                        m_project = null;
                        m_session = null;

                        m_settings = m_application.DefaultSettings;
                        m_instanceCollectionRules = m_application.DefaultInstanceDataCollectionRules;
                        m_startInfo = null;

                        m_preferences = m_application.Preferences;

                        if(m_page != null)
                            UpdatePageData(m_page);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for a project target, which also supplies start info; m_preferences keeps
        /// whatever value it had before.
        /// </summary>
        private ProfilerProject Project
        {
            get { return m_project; }
            set
            {
                if (value != null)
                {
                    if (!ReferenceEquals(value, m_project))
                    {
                        m_application = null;
                        m_project = value;
                        m_session = null;

                        m_settings = m_project.Settings;
                        m_instanceCollectionRules = m_project.InstanceDataCollectionRules;
                        m_startInfo = m_project.StartInfo;

                        if (m_page != null)
                            UpdatePageData(m_page);
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern for a session target, taking settings, rules and start info from the
        /// running session.
        /// </summary>
        private ActiveSession Session
        {
            get { return m_session; }
            set
            {
                if (value != null)
                {
                    if (!ReferenceEquals(value, m_session))
                    {
                        m_application = null;
                        m_project = null;
                        m_session = value;

                        m_settings = m_session.Settings;
                        m_instanceCollectionRules = m_session.InstanceDataCollectionRules;
                        m_startInfo = m_session.StartInfo;

                        if (m_page != null)
                            UpdatePageData(m_page);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a source object with its edit copy through weak references, so the table keeps
        /// neither alive; an entry is dropped once either side has been collected.
        /// </summary>
        private struct ClonedData
        {
            public ClonedData(object src, object clone)
            {
                m_src = new WeakReference(src);
                m_clone = new WeakReference(clone);
            }

            internal WeakReference m_src;
            internal WeakReference m_clone;
        }

        /// <summary>
        /// Static, so every page instance shares it: two pages editing the same SessionSettings
        /// receive the same clone, and applying from either copies it back.
        /// </summary>
        private static List<ClonedData> s_editDatas = new List<ClonedData>();

        /// <summary>
        /// Returns the registered clone of src or makes and registers a new one; for example, the
        /// first call with settings S clones S to C and adds (S, C), and a later call with S
        /// returns C.
        /// </summary>
        private static object GetClonedData(SessionSettings src)
        {
            object res = null;
            // Walks backwards so that RemoveAt(i) never shifts an entry that is still to be
            // visited; dead entries are pruned on the way.
            for (int i = s_editDatas.Count - 1; i >= 0; i--)
            {
                ClonedData ed = s_editDatas[i];
                object objSrc = ed.m_src.Target;
                object objClone = ed.m_clone.Target;
                if (objSrc == null || objClone == null)
                {
                    s_editDatas.RemoveAt(i);
                }

                if (ReferenceEquals(src, objSrc))
                {
                    res = objClone;
                }
            }

            if (res == null)
            {
                res = src.Clone();
                s_editDatas.Add(new ClonedData(src, res));
            }

            return res;
        }

        /// <summary>
        /// Reverse lookup from a clone to its source; returns null when no live entry holds that
        /// clone.
        /// </summary>
        private static object GetCloneSource(object clonedData)
        {
            object res = null;
            for (int i = s_editDatas.Count - 1; i >= 0; i--)
            {
                ClonedData ed = s_editDatas[i];
                object objSrc = ed.m_src.Target;
                object objClone = ed.m_clone.Target;
                if (objSrc == null || objClone == null)
                {
                    s_editDatas.RemoveAt(i);
                }

                if (ReferenceEquals(objClone, clonedData))
                {
                    res = objSrc;
                }
            }

            return res;
        }

        /// <summary>
        /// Removes the entry whose source is src, by reference, along with any dead entries, so the
        /// next GetClonedData for that source makes a fresh clone.
        /// </summary>
        private static void RemoveClone(object src)
        {
            for (int i = s_editDatas.Count - 1; i >= 0; i--)
            {
                ClonedData ed = s_editDatas[i];
                object objSrc = ed.m_src.Target;
                object objClone = ed.m_clone.Target;
                if (objSrc == null || objClone == null || src == objSrc)
                {
                    s_editDatas.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Pushes the current target's data into every editor interface the page implements; the
        /// settings editor receives the shared clone rather than m_settings itself.
        /// </summary>
        private void UpdatePageData(SettingsPage page)
        {
            if (m_application == null && m_session == null && m_project == null)
            {
                m_application = VsProfilerApplication.Instance;
                m_settings = m_application.DefaultSettings;
                m_preferences = m_application.Preferences;
                m_instanceCollectionRules = m_application.DefaultInstanceDataCollectionRules;
            }

            dbgLogger.Info("UpdatePageData begin");

            if (page is ISessionSettingsEditor)
                ((ISessionSettingsEditor)page).Settings = (SessionSettings)GetClonedData(m_settings);

            // Start info stays null for the application target, so this editor then receives null.
            if (page is IProcessStartInfoEditor)
                ((IProcessStartInfoEditor)page).StartInfo = m_startInfo;

            if (page is IInstanceDataCollectionEditor)
                ((IInstanceDataCollectionEditor)page).DataCollectionRules = m_instanceCollectionRules;

            if (page is ISessionPropertiesEditor)
                ((ISessionPropertiesEditor)page).ActiveSession = m_session;

            if (page is IPreferencesEditor)
                ((IPreferencesEditor)page).Preferences = m_preferences;

            dbgLogger.Info("UpdatePageData end");
        }

        /// <summary>
        /// A failed validation sets Cancel, which keeps the options dialog from treating the page
        /// as applied.
        /// </summary>
        protected override void OnApply(PageApplyEventArgs e)
        {
            if (DoApply())
            {
                e.ApplyBehavior = ApplyKind.Apply;
            }
            else
            {
                e.ApplyBehavior = ApplyKind.Cancel;
            }

        }

        /// <summary>
        /// Returns true when there is nothing to apply or the changes were applied, and false when
        /// ValidateControls rejects the input.
        /// </summary>
        private bool DoApply()
        {
            if (m_page == null)
                return true;

            // Runs WinForms validation of the focused control first, so a pending edit is
            // validated before the page-level check.
            m_page.Validate();
            if (m_page.ValidateControls(true))
            {
                // ApplyChanges runs before the copy-back below, so the clone already holds the
                // values from the controls when it is assigned to its source.
                m_page.ApplyChanges();

                var settingsEditor = m_page as ISessionSettingsEditor;
                if (settingsEditor != null)
                {
                    SessionSettings settings = settingsEditor.Settings;
                    // The source is null when its entry has been removed, for example by
                    // ClearSettings, or collected; nothing is copied back then.
                    SessionSettings orgSettings = (SessionSettings)GetCloneSource(settings);
                    if(settings != null && orgSettings != null)
                        orgSettings.Assign(settings);
                }
                
                // Default collection rules are saved only for the application target; project and
                // session rules are not saved here.
                if(m_application != null)
                {
                    m_application.SaveDefaultCollectionRules();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the settings of the current target; only the project's settings are cloned, while
        /// defaults and session settings are returned as the live objects.
        /// </summary>
        private SessionSettings RetrieveSettings()
        {
            SessionSettings res = null;
            if (m_application != null)
            {
                res = m_application.DefaultSettings;
            }else if(m_project != null)
            {
                res = m_project.Settings.Clone();
            }else if(m_session != null)
            {
                res = m_session.Settings;
            }

            return res;
        }

        /// <summary>
        /// Keeps the user on this page while its controls hold invalid input.
        /// </summary>
        protected override void OnDeactivate(CancelEventArgs e)
        {
            if (m_page == null)
                return;
            
            if (!m_page.ValidateControls(true))
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Refreshes an existing control, since SetObjects or a setter may have switched the target
        /// while the page was inactive.
        /// </summary>
        protected override void OnActivate(CancelEventArgs e)
        {
            base.OnActivate(e);

            if (m_page != null)
                UpdatePageData(m_page);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Dropping the target also removes its clone, so unapplied edits are discarded and the
            // next opening clones the source again.
            ClearSettings();
        }

        public override void ResetSettings()
        {
            base.ResetSettings();
        }

        /// <summary>
        /// Title and size reported to a property page host through GetPageInfo.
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

            public string Text { get { return m_text; } }
            public Size Size { get { return m_size; } }
        }

        protected abstract PageInfo GetPageInfo();

        #region IPropertyPage members

        /// <summary>
        /// Reading Page first ensures the control and m_handle exist before SetParent moves the
        /// control into the host window; only pRect[0] is read.
        /// </summary>
        void MsVsShellInterop.IPropertyPage.Activate(IntPtr hWndParent, MsVsShellInterop.RECT[] pRect, int bModal)
        {
            Page.Bounds = Rectangle.FromLTRB(pRect[0].left, pRect[0].top, pRect[0].right, pRect[0].bottom);
            GaltaVan.WinInterop.User.UnsafeNativeMethods.SetParent(m_handle, hWndParent);
        }

        /// <summary>
        /// S_FALSE tells the host that validation failed and nothing was applied.
        /// </summary>
        int MsVsShellInterop.IPropertyPage.Apply()
        {
            if (DoApply())
                return VSConstants.S_OK;

            return VSConstants.S_FALSE;
        }

        /// <summary>
        /// The page control is destroyed here and recreated by the next Page access; the target and
        /// the edit copy stay for the next Activate.
        /// </summary>
        void MsVsShellInterop.IPropertyPage.Deactivate()
        {
            if(m_page != null)
            {
                m_page.Dispose();
                m_page = null;
            }
        }

        /// <summary>
        /// The host needs cb set to the structure size; only the title and size are filled in, and
        /// the result goes into pPageInfo[0].
        /// </summary>
        void MsVsShellInterop.IPropertyPage.GetPageInfo(MsVsShellInterop.PROPPAGEINFO[] pPageInfo)
        {
            MsVsShellInterop.PROPPAGEINFO info = new MsVsShellInterop.PROPPAGEINFO();
            info.cb = (uint)Marshal.SizeOf(typeof(MsVsShellInterop.PROPPAGEINFO));

            PageInfo pageInfo = GetPageInfo();
            info.pszTitle = pageInfo.Text;
            info.SIZE.cx = pageInfo.Size.Width;
            info.SIZE.cy = pageInfo.Size.Height;
            pPageInfo[0] = info;
        }

        void MsVsShellInterop.IPropertyPage.Help(string pszHelpDir)
        {
        }

        /// <summary>
        /// S_OK means dirty; a page whose control does not exist is never dirty.
        /// </summary>
        int MsVsShellInterop.IPropertyPage.IsPageDirty()
        {
            if (m_page != null && m_page.IsModified)
                return VSConstants.S_OK;

            return VSConstants.S_FALSE;
        }

        void MsVsShellInterop.IPropertyPage.Move(MsVsShellInterop.RECT[] pRect)
        { }

        /// <summary>
        /// The old target is cleared first, so objects that are not recognized leave no target, and
        /// the next UpdatePageData falls back to the application defaults.
        /// </summary>
        void MsVsShellInterop.IPropertyPage.SetObjects(uint cObjects, object[] ppunk)
        {
            ClearSettings();

            // Only a single object is handled: project properties choose a project target, and a
            // profiler view chooses its primary session.
            if (cObjects == 1)
            {

                ProjectProperties projProps = ppunk[0] as ProjectProperties;

                if (projProps != null)
                {
                    Project = projProps.Project;
                    return;
                }
                else
                {
                    ProfilerMainViewProperties viewProps = ppunk[0] as ProfilerMainViewProperties;
                    if (viewProps != null)
                    {
                        ProfilerMainPresenter view = viewProps.View;
                        if (view != null)
                            Session = view.Comparison.PrimarySession as ActiveSession;

                        return;
                    }
                }
            }
        }

        private void ClearSettings()
        {
            m_application = null;
            m_project = null;
            m_session = null;

            // Has to run before m_settings is cleared, because the clone entry is found through
            // that value.
            RemoveClone(m_settings);
            m_settings = null;
            m_instanceCollectionRules = null;
            m_startInfo = null;

            // With no control, every type test fails on null and no editor is touched.
            SettingsPage page = m_page;
            if (page is ISessionSettingsEditor)
                ((ISessionSettingsEditor)page).Settings = null;

            if (page is IProcessStartInfoEditor)
                ((IProcessStartInfoEditor)page).StartInfo = null;

            if (page is IInstanceDataCollectionEditor)
                ((IInstanceDataCollectionEditor)page).DataCollectionRules = null;

            if (page is ISessionPropertiesEditor)
                ((ISessionPropertiesEditor)page).ActiveSession = null;

            if (page is IPreferencesEditor)
                ((IPreferencesEditor)page).Preferences = null;
        }

        void MsVsShellInterop.IPropertyPage.SetPageSite(MsVsShellInterop.IPropertyPageSite pPageSite)
        {
            // The host passes a null site when it releases the page, so the target is dropped
            // here rather than on deactivation.
            if (pPageSite == null)
                ClearSettings();
            m_site = pPageSite;
        }

        /// <summary>
        /// Only SW_HIDE hides the page; any other show command shows it.
        /// </summary>
        void MsVsShellInterop.IPropertyPage.Show(uint nCmdShow)
        {
            Page.Visible = (nCmdShow != SW_HIDE);
        }

        /// <summary>
        /// Returning 1, the value of S_FALSE, leaves every keystroke to the host.
        /// </summary>
        int MsVsShellInterop.IPropertyPage.TranslateAccelerator(MsVsShellInterop.MSG[] pMsg)
        {
            return 1;
        }

        #endregion

        /// <summary>
        /// Dialog-procedure signature marshalled as a function pointer in CallbackPtrStruct.
        /// </summary>
        public delegate IntPtr DlgProcDelegate(IntPtr hwndDlg, int message, IntPtr wParam, IntPtr lParam);
    }

    /// <summary>
    /// Each concrete page only pairs a settings control with a title and a size; the Guid fixes the
    /// COM class identity the host uses to find the page.
    /// </summary>
    [Guid("3188F464-0963-41D0-B8D5-00BFC8F181F3")]
    [ComVisible(true)]
    public class ProfilingLevelOptionsDialogPage : OptionsDialogPage, MsVsShellInterop.IPropertyPage
    {
        public ProfilingLevelOptionsDialogPage()
        {
        }

        protected override SettingsPage CreatePage()
        {
            return new ProfilingLevelPage();
        }

        protected override PageInfo GetPageInfo()
        {
            // The height 250 + 72 gives 322 pixels at a width of 420.
            return new PageInfo("Profiling Level", new Size(420, 250 + 72));
        }
    }

    [Guid("390DB04F-EA41-4187-A483-447998FC12A3")]
    [ComVisible(true)]
    public class InstanceTrackingOptionsDialogPage : OptionsDialogPage, MsVsShellInterop.IPropertyPage
    {
        public InstanceTrackingOptionsDialogPage()
        {
        }

        protected override SettingsPage CreatePage()
        {
            return new InstanceTrackingPage();
        }

        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("Instance Tracking", new Size(420, 250 + 72));
        }
    }

    [Guid("8348A746-F504-4EA6-9914-4C35EF6211CC")]
    [ComVisible(true)]
    public class GeneralOptionsDialogPage : OptionsDialogPage, MsVsShellInterop.IPropertyPage
    {
        public GeneralOptionsDialogPage()
        {
        }

        protected override SettingsPage CreatePage()
        {
            return new GeneralSettingsPage();
        }

        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("General", new Size(402, 352));
        }
    }


    [ComVisible(true)]
    [Guid("3CF653E6-EDA9-47FC-80E7-099510AF724A")]
    public class LaunchOptionsDialogPage : OptionsDialogPage, MsVsShellInterop.IPropertyPage
    {
        public LaunchOptionsDialogPage()
        {
        }

        protected override SettingsPage CreatePage()
        {
            // IncludeSolutionItems is set on the launch control before it is returned to Page.
            return new LaunchSettingsPage()
            {
                IncludeSolutionItems = true,
            };
        }

        protected override PageInfo GetPageInfo()
        {
            // The height 108 + 92 + 172 gives 372 pixels.
            return new PageInfo("Launch", new Size(406, 108 + 92 + 172));
        }
    }

    [Guid("4739DCD3-456D-4AF2-9A91-47748B4CC1BA")]
    [ComVisible(true)]
    public class DebugSymbolLocationDialogPage : OptionsDialogPage, MsVsShellInterop.IPropertyPage
    {
        public DebugSymbolLocationDialogPage()
        {
        }

        protected override SettingsPage CreatePage()
        {
            return new DebugSymbolLocationPage();
        }

        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("Symbol File Locations", new Size(420, 250 + 72));
        }
    }

    [ComVisible(true)]
    [Guid("DF2761D3-950C-417A-895E-58FC98FF6080")]
    public class CallStackSettingsDialogPage : OptionsDialogPage, MsVsShellInterop.IPropertyPage
    {
        public CallStackSettingsDialogPage()
        {
        }

        protected override SettingsPage CreatePage()
        {
            return new CallStacksSettingsPage();
        }

        protected override PageInfo GetPageInfo()
        {
            return new PageInfo("Call Stacks", new Size(420, 250 + 72));
        }

        protected override void OnActivate(CancelEventArgs e)
        {
            base.OnActivate(e);
        }

        protected override void OnDeactivate(CancelEventArgs e)
        {
            base.OnDeactivate(e);
            // Focus is given even when the base call has cancelled the deactivation, and reading
            // Page recreates the control if Deactivate has disposed it.
            Page.Focus();
        }
    }
}
