/*
 * Builds the list of process types a profiling project may start, based on the AllowedTypes flags,
 * and keeps the user's choice across rebuilds. UpdateProfilingTypes runs in the constructor and on
 * each AllowedTypes change. It records the type of the current selection, rebuilds ProfilingTypes
 * in a fixed order, and reselects the entry with the same type, or nothing if that type is no
 * longer listed. ProfilingTypeItem pairs a ProfilingType with the text the list shows.
 */
using GaltaVan.NetMemProfiler.Wizards.ViewModels;
using GaltaVan.Profiler;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    public class SelectProfilingTypeViewModel : WizardPageViewModel
    {
        public SelectProfilingTypeViewModel()
        {
            this.PageTitle = "Select type of process to profile";
            this.SelectionLabel = "If the type of process is not decided when profiling is started using this project, .NET Memory Profiler will start a process of the type specified here.";

            // Nothing is selected yet, so the recorded type is None; the first selection is the
            // None entry if the flags list one, otherwise null.
            this.UpdateProfilingTypes();
        }

        #region Allowed types

        public virtual AllowedProfilingType AllowedTypes { get; set; }

        public virtual string SelectionLabel { get; set; }

        #endregion

        #region Profiling types.

        public virtual ProfilingTypeItem SelectedProfilingTypeItem { get; set; }

        protected void OnSelectedProfilingTypeItemChanged()
        {
        }

        /// <summary>
        /// Gets the list of available <see cref="ProfilingType"/>s.
        /// </summary>
        public virtual ProfilingTypeItem[] ProfilingTypes { get; protected internal set; }

        internal ProfilingType ProfilingType
        {
            get
            {
                // With nothing selected, the type is reported as None (settings only).
                if (this.SelectedProfilingTypeItem == null)
                {
                    return ProfilingType.None;
                }

                return this.SelectedProfilingTypeItem.ProfilingType;
            }
        }

        protected void OnAllowedTypesChanged()
        {
            // Rebuilding on each change keeps the list and the selection in step with the flags.
            this.UpdateProfilingTypes();
        }

        protected void UpdateProfilingTypes()
        {
            // Captured before the list is replaced, so the same type can be reselected afterwards.
            ProfilingType currentType = this.ProfilingType;

            var types = new List<ProfilingTypeItem>();

            // The order of these checks fixes the display order. Note that VisualStudio maps to
            // StartupSolutionTarget and ASP maps to IISExpress.
            if (this.AllowedTypes.HasFlag(AllowedProfilingType.VisualStudio))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.StartupSolutionTarget));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.Application))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.Application));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.ASP))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.IISExpress));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.WinStoreApp))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.WinStoreApp));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.Silverlight))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.Silverlight));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.WpfBrowserApp))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.WpfBrowserApplication));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.Service))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.Service));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.UnitTest))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.UnitTest));
            }

            // Either attach flag gives a single Attach entry; DbgAttach decides which variant
            // it is.
            if (this.AllowedTypes.HasFlag(AllowedProfilingType.ApiAttach) ||
                this.AllowedTypes.HasFlag(AllowedProfilingType.DbgAttach))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.Attach, this.AllowedTypes.HasFlag(AllowedProfilingType.DbgAttach)));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.None))
            {
                // The None entry, when present, is always the last in the list.
                types.Add(new ProfilingTypeItem(ProfilingType.None));
            }

            this.ProfilingTypes = types.ToArray();
            // Find returns null when the previous type is gone. For example, with Application
            // selected, removing the Application flag makes SelectedProfilingTypeItem null, and
            // ProfilingType then reports None.
            var newType = types.Find(p => p.ProfilingType == currentType);
            this.SelectedProfilingTypeItem = newType;
        }

        #endregion
    }

    /// <summary>
    /// Holds a ProfilingType and the dbg-attach flag; both are fixed after construction, and lists
    /// show it through ToString.
    /// </summary>
    public class ProfilingTypeItem
    {
        /// <summary>
        /// Set only for Attach entries made while DbgAttach is allowed; it changes only the
        /// display text.
        /// </summary>
        internal readonly bool AllowDbgAttach;

        /// <summary>
        /// UpdateProfilingTypes passes a true flag only for an Attach item built while DbgAttach is
        /// allowed.
        /// </summary>
        internal ProfilingTypeItem(ProfilingType profilingtType, bool allowDbgAttach)
        {
            this.ProfilingType = profilingtType;
            this.AllowDbgAttach = allowDbgAttach;
        }

        /// <summary>
        /// Every non-Attach entry is built through this overload, so its flag is false.
        /// </summary>
        internal ProfilingTypeItem(ProfilingType profilingtType)
            : this(profilingtType, false)
        {
        }

        public ProfilingType ProfilingType { get; private set; }

        /// <summary>
        /// The text is what the list shows. IIS, IISExpress and WebDevServer all read as ASP.NET,
        /// and a type without a case throws.
        /// </summary>
        public override string ToString()
        {
            switch (this.ProfilingType)
            {
                case ProfilingType.Application:
                    return "Standalone application (.exe)";
                case ProfilingType.IIS:
                case ProfilingType.IISExpress:
                case ProfilingType.WebDevServer:
                    return "ASP.NET application";
                case ProfilingType.WpfBrowserApplication:
                    return "WPF browser application (.xbap)";
                case ProfilingType.Silverlight:
                    return "Silverlight application";
                case ProfilingType.Service:
                    return "Windows service";
                case ProfilingType.StartupSolutionTarget:
                    return "Visual Studio StartUp project";
                case ProfilingType.Attach:
                    // The unqualified label appears only when DbgAttach is allowed; an Attach item
                    // allowed by ApiAttach alone shows the .NET 4.0 note.
                    if (this.AllowDbgAttach)
                        return "Attached process";
                    else
                        return "Attached process (.NET 4.0 or later only)";
                case ProfilingType.WinStoreApp:
                    return "Windows Store application";
                case ProfilingType.UnitTest:
                    return "Unit Tests";
                case ProfilingType.None:
                    return "None (settings only project)";
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
