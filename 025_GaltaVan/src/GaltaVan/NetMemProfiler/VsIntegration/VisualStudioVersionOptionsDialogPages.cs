/*
 * Exposes six profiler settings pages as Visual Studio options dialog pages. Each class derives
 * from OptionsDialogPage and overrides two hooks: CreatePage builds that page's SettingsPage, and
 * GetPageInfo supplies its caption and pixel size. The classes share no state, and they differ
 * only in which page they create, their caption, their size and their GUID.
 */
using System;
using System.Drawing;

namespace GaltaVan.NetMemProfiler.VsIntegration
{
    using System.Runtime.InteropServices;

    using EnvDTE;
    using EnvDTE80;

    using Microsoft.VisualStudio.Shell.Interop;

    using NetMemProfiler;

    using GaltaVan.NetMemProfiler.Settings;


    /// <summary>
    /// The fixed GUID gives this page a stable COM identity, so it must stay unique among the six
    /// and must not change once registered.
    /// </summary>
    [Guid("18552763-21bb-45ec-bf40-39d046d0e377")]
    internal class SnapshotOptionsDialogPage : OptionsDialogPage
    {
        /// <summary>
        /// Returns a new instance on each call; whether the base class caches it is decided outside
        /// this class.
        /// </summary>
        protected override SettingsPage CreatePage()
        {
            return new SnapshotsSettingsPage();
        }

        /// <summary>
        /// The caption and size returned here describe the options page; sizes vary per page, with
        /// heights from 238 to 372.
        /// </summary>
        protected override OptionsDialogPage.PageInfo GetPageInfo()
        {
            return new OptionsDialogPage.PageInfo("Snapshots", new Size(402, 238));
        }
    }

    [Guid("551937D1-F481-4565-AE42-97BE46458BE0")]
    internal class SessionFileOptionsDialogPage : OptionsDialogPage
    {
        protected override SettingsPage CreatePage()
        {
            return new SessionFileSettingsPage();
        }

        protected override OptionsDialogPage.PageInfo GetPageInfo()
        {
            return new OptionsDialogPage.PageInfo("Session File", new Size(402, 354));
        }
    }

    [Guid("5D920E4D-03E5-4B44-AF54-2CE2869FDC33")]
    internal class RealTimeOptionsDialogPage : OptionsDialogPage
    {
        protected override SettingsPage CreatePage()
        {
            return new RealTimeSettingsPage();
        }

        protected override OptionsDialogPage.PageInfo GetPageInfo()
        {
            return new OptionsDialogPage.PageInfo("Real-time", new Size(402, 372));
        }
    }


    [Guid("F37630E3-6433-4B70-B9AF-DB29C97AC10F")]
    internal class MemLeakOptionsDialogPage : OptionsDialogPage
    {
        protected override SettingsPage CreatePage()
        {
            return new MemLeakSettingsPage();
        }

        protected override OptionsDialogPage.PageInfo GetPageInfo()
        {
            return new OptionsDialogPage.PageInfo("Memory Leak", new Size(404, 372));
        }
    }

    [Guid("ACD3093C-BDB3-4AE5-85C1-CF7CE298E61E")]
    internal class InstanceDataCollectionOptionsDialogPage : OptionsDialogPage
    {
        protected override SettingsPage CreatePage()
        {
            return new InstanceDataCollectionSettingsPage();
        }

        protected override OptionsDialogPage.PageInfo GetPageInfo()
        {
            return new OptionsDialogPage.PageInfo("Instance Data Collection", new Size(404, 354));
        }
    }

    [Guid("5F2DE587-8BE6-4039-A7C0-937B1C684A2D")]
    internal class PreferencesOptionsDialogPage : OptionsDialogPage
    {
        protected override SettingsPage CreatePage()
        {
            return new PreferencesSettingsPage();
        }

        protected override OptionsDialogPage.PageInfo GetPageInfo()
        {
            // This is the widest page at 420 pixels, while the other pages use 402 or 404.
            return new OptionsDialogPage.PageInfo("Preferences", new Size(420, 322));
        }
    }
}
