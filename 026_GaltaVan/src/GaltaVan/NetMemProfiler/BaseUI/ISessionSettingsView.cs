/*
 * Declares views for editing project run settings and session settings, a scope enum that picks
 * session or project, and a settings page that carries session settings.
 */
using System;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.BaseUI {
    internal interface IProjectSettingsView {
        ProjectRunSettings RunSettings { get; set; }

        bool IsModified { get; set; }

        ProfilerProject Project { get; set; }

        event EventHandler RunSettingsChanged;
    }

    public interface ISessionSettingsView {
        SessionSettings SessionSettings { get; set; }

        bool CommitMode { get; set; }
    }

    public enum SettingsScope {
        Session = 0,
        Project = 1,
    }

    public interface ISessionSettingsPage : ISettingsPage {
        SessionSettings SessionSettings { get; set; }
    }
}
