using GaltaVan.NetMemProfiler.Wizards.ViewModels;
using GaltaVan.Profiler;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    public class SelectProfilingTypeViewModel : WizardPageViewModel
    {
        /// <summary>
        /// AllowedTypes is still its default here, so the list starts with only the types whose
        /// flags are present in that value.
        /// </summary>
        public SelectProfilingTypeViewModel()
        {
            this.PageTitle = "Select type of process to profile";
            this.SelectionLabel = "If the type of process is not decided when profiling is started using this project, .NET Memory Profiler will start a process of the type specified here.";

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
                // With nothing selected, the type is reported as Settings.
                if (this.SelectedProfilingTypeItem == null)
                {
                    return ProfilingType.Settings;
                }

                return this.SelectedProfilingTypeItem.ProfilingType;
            }
        }

        protected void OnAllowedTypesChanged()
        {
            this.UpdateProfilingTypes();
        }

        protected void UpdateProfilingTypes()
        {
            // The current type is read before the list is rebuilt so the same type can be selected
            // again if it is still allowed.
            ProfilingType currentType = this.ProfilingType;

            var types = new List<ProfilingTypeItem>();

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.VSStartup))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.VSStartup));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.ExeFile))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.SelfHostedApplication));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.WebApp))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.WebApp));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.WindowsStoreApp))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.WindowsStoreApp));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.SilverlightOOB))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.SilverlightOOB));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.Xbap))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.Xbap));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.WindowsService))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.WindowsService));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.UnitTest))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.UnitTest));
            }

            // Either attach flag gives a single AttachTo entry; DbgAttachTo decides which variant
            // it is.
            if (this.AllowedTypes.HasFlag(AllowedProfilingType.AttachTo) ||
                this.AllowedTypes.HasFlag(AllowedProfilingType.DbgAttachTo))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.AttachTo, this.AllowedTypes.HasFlag(AllowedProfilingType.DbgAttachTo)));
            }

            if (this.AllowedTypes.HasFlag(AllowedProfilingType.SettingsOnly))
            {
                types.Add(new ProfilingTypeItem(ProfilingType.Settings));
            }

            this.ProfilingTypes = types.ToArray();
            // Find returns null when the earlier type is no longer allowed, which leaves nothing
            // selected.
            var newType = types.Find(p => p.ProfilingType == currentType);
            this.SelectedProfilingTypeItem = newType;
        }

        #endregion
    }

    public class ProfilingTypeItem
    {
        /// <summary>
        /// Set only for AttachTo entries made while DbgAttachTo is allowed; it changes only the
        /// display text.
        /// </summary>
        internal readonly bool AllowDbgAttach;

        internal ProfilingTypeItem(ProfilingType profilingtType, bool allowDbgAttach)
        {
            this.ProfilingType = profilingtType;
            this.AllowDbgAttach = allowDbgAttach;
        }

        internal ProfilingTypeItem(ProfilingType profilingtType)
            : this(profilingtType, false)
        {
        }

        public ProfilingType ProfilingType { get; private set; }

        /// <summary>
        /// The text is what the list shows. IISApp, WebApp and DevServerApp all read as ASP.NET,
        /// and a type without a case throws.
        /// </summary>
        public override string ToString()
        {
            switch (this.ProfilingType)
            {
                case ProfilingType.SelfHostedApplication:
                    return "Standalone application (.exe)";
                case ProfilingType.IISApp:
                case ProfilingType.WebApp:
                case ProfilingType.DevServerApp:
                    return "ASP.NET application";
                case ProfilingType.Xbap:
                    return "WPF browser application (.xbap)";
                case ProfilingType.SilverlightOOB:
                    return "Silverlight application";
                case ProfilingType.WindowsService:
                    return "Windows service";
                case ProfilingType.VSStartup:
                    return "Visual Studio StartUp project";
                case ProfilingType.AttachTo:
                    // Without debugger attach, the label states the .NET 4.0 or later limit.
                    if (this.AllowDbgAttach)
                        return "Attached process";
                    else
                        return "Attached process (.NET 4.0 or later only)";
                case ProfilingType.WindowsStoreApp:
                    return "Windows Store application";
                case ProfilingType.UnitTest:
                    return "Unit Tests";
                case ProfilingType.Settings:
                    return "None (settings only project)";
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
