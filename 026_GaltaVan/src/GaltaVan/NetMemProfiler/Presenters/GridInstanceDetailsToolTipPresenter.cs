/*
 * Supplies the instance-details tooltip for grid rows. A single shared tooltip view model is
 * filled from the selected instance through a callback, and child presenters drive its call stack
 * and field views. The grid's dynamic tooltip command attaches that view model to rows whose data
 * is an InstanceEntry. When the main presenter reports changed details, the fields and call stack
 * are cleared. Dispose releases the child presenters and the event subscription.
 */
using System;
using System.IO;
using System.Windows.Input;

using DevExpress.Mvvm;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Properties;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class GridInstanceDetailsToolTipPresenter : DetailsPresenterBase
    {
        private InstanceDetailsToolTipViewModel m_toolTipView;
        private IAnalysisIssueLinkHandler m_issueLinkHandler;
        private CallStackPresenter m_callStackPresenter;
        private FieldsPresenter m_fieldsPresenter;

        private LinkMapper m_linkMapper = new LinkMapper("memprofiler");


        /// <summary>
        /// The tooltip view model is created first because both child presenters are bound to its
        /// CallStack and Fields members.
        /// </summary>
        public GridInstanceDetailsToolTipPresenter(ProfilerMainPresenter mainPresenter, IAnalysisIssueLinkHandler issueLinkHandler) : base(mainPresenter)
        {
            m_toolTipView = new InstanceDetailsToolTipViewModel(this.InitViewModel);
            m_callStackPresenter = new CallStackPresenter(
                this.Comparison, mainPresenter, m_toolTipView.CallStack);
            m_fieldsPresenter = new FieldsPresenter(mainPresenter, m_toolTipView.Fields,
                false, InstanceFactory.Current.GetList<IFormattedFieldProvider>());
            m_issueLinkHandler = issueLinkHandler;
            mainPresenter.DetailsChanged += new EventHandler(mainPresenter_DetailsChanged);

            DynamicToolTipCommand = new DelegateCommand<DynamicToolTipCommandParameter>(
                this.ProcessToolTip);
        }

        public DelegateCommand<DynamicToolTipCommandParameter> DynamicToolTipCommand { get; private set; }

        /// <summary>
        /// Read at each view model initialization, so a value set later reaches the fields view
        /// only on the next initialization.
        /// </summary>
        public ICommand<FieldsTreeNode> AddFieldCommand { get; set; }

        private void InitViewModel(InstanceEntry instanceEntry)
        {
            var comparison = Comparison;
            var selectedInstanceId = instanceEntry.InstanceId;
            var typeInstance = comparison.GetTypeInstance(selectedInstanceId);
            // An id the comparison cannot resolve leaves the title, call stack and fields from the
            // previous instance in place.
            if (typeInstance == null)
                return;

            // The title is the instance id, a hyphen, then the type's full name.
            string title = string.Format("{0} - {1}", instanceEntry.InstanceId,
                NameProvider.GetFullName(typeInstance.ManagedType));

            DetailsToolTipView.Title = title;

            ProfiledProcess primaryProcess = comparison.PrimaryProcess;
            
            m_callStackPresenter.CallStack = ConstructedCallStack.Create(typeInstance.CallStack, Int32.MaxValue);

            m_fieldsPresenter.BaseInstance = typeInstance;
            m_fieldsPresenter.ViewModel.AddFieldCommand = AddFieldCommand;
        }
        
        void mainPresenter_DetailsChanged(object sender, EventArgs e)
        {
            HideIssuesToolTip();
        }

        public InstanceDetailsToolTipViewModel DetailsToolTipView
        {
            get { return m_toolTipView; }
        }

        private void ProcessToolTip(DynamicToolTipCommandParameter obj)
        {
            // Other data contexts leave the parameter's ToolTip as it was.
            if (obj.DataContext is InstanceEntry)
            {
                obj.ToolTip = this.DetailsToolTipView;
            }
        }

        public void HideIssuesToolTip()
        {
            this.m_fieldsPresenter.BaseInstance = null;
            this.m_callStackPresenter.CallStack = null;
        }

        public override void Dispose()
        {
            m_callStackPresenter.Dispose();
            m_fieldsPresenter.Dispose();
            // A new delegate over the same target and method compares equal, so this removes the
            // handler added in the constructor.
            MainPresenter.DetailsChanged -= new EventHandler(mainPresenter_DetailsChanged);
            base.Dispose();
        }
    }
}
