/*
 * Connects the real-time grid view model to the combined real-time data provider. The constructor
 * hands the provider's AllCombinedEntries to the grid, installs the filter command and subscribes
 * to four provider events, and Dispose removes those handlers and disposes the list. The begin and
 * updated events bracket grid refreshes with BeginUpdate and EndUpdate, while data changes and
 * execution-context filter changes recompute which total columns are available. The layout name
 * follows the field set and the instance tracking mode, and is recomputed when presenter settings
 * or the session change. UpdateFilter turns a grid filter into an English sentence written back
 * into the command parameter.
 */
using System;
using System.Linq;

using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;

using GaltaVan.NetMemProfiler.Mvvm;
using System.ComponentModel;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.RealTime.ViewModels;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.RealTime.Presenters;


namespace GaltaVan.NetMemProfiler.RealTime.Presenters
{
    internal sealed class RealTimeGridPresenter : DetailsPresenterBase, IRealTimeGridPresenter
    {
        private RealTimeGridViewModel viewModel;
        private CombinedRealTimeDataProvider m_realTimeDataProvider;

        internal RealTimeGridPresenter(GaltaVan.Profiler.RealTime.Presenters.RealTimePresenter realTimePresenter, RealTimeGridViewModel viewModel)
            :base( realTimePresenter, viewModel)
        {
            // The provider is kept in a field so Dispose can unsubscribe from the same object it
            // subscribes to here.
            this.m_realTimeDataProvider = realTimePresenter.BufferProvider;
            this.viewModel = viewModel;

            InitRealTimeList();
            this.viewModel.RealTimeList = m_realTimeDataProvider.AllCombinedEntries;

            this.viewModel.UpdateFilterCommand = new DelegateCommand<CustomFilterCommandParameter>(this.UpdateFilter);

            // These subscriptions keep the presenter reachable from the provider until Dispose
            // removes them.
            m_realTimeDataProvider.RealTimeDataChanged += new EventHandler(dataProvider_RealTimeDataChanged);
            m_realTimeDataProvider.BeginRealTimeDataUpdate += new EventHandler(m_realTimeDataProvider_BeginRealTimeDataUpdate);
            m_realTimeDataProvider.RealTimeDataUpdated += new CombinedRealTimeDataChangedEventHandler(realTimeDataProvider_RealTimeDataUpdated);
            m_realTimeDataProvider.ExecutionContextFilterChanged += new EventHandler(realTimeDataProvider_ExecutionContextFilterChanged);
        }




        /// <summary>
        /// Both settings and session changes can alter the layout, because the field set comes from
        /// the settings and the tracking mode comes from the session.
        /// </summary>
        protected internal override void PresenterSettingsChanged(PropertyChangedEventArgs e)
        {
            base.PresenterSettingsChanged(e);
            UpdateLayoutName();
        }

        protected internal override void SessionChanged()
        {
            base.SessionChanged();
            UpdateLayoutName();
        }

        private void UpdateLayoutName()
        {
            this.viewModel.LayoutName = GetLayoutName();
        }

        /// <summary>
        /// For Standard, returns RealTimeStandard under full instance tracking and
        /// RealTimeStandard_NoTracking otherwise. Dispose maps to RealTimeDispose, and any other
        /// field set falls through to null.
        /// </summary>
        private string GetLayoutName()
        {
            switch (this.PresenterSettings.FieldSet)
            {
                case FieldSet.Standard:
                    GaltaVan.Profiler.InstanceTracking instanceTracking;
                    // Without a session, the application's default settings decide the tracking
                    // mode.
                    if (this.Session != null)
                    {
                        instanceTracking = this.Session.InstanceTracking;
                    }
                    else
                    {
                        instanceTracking = this.Application.DefaultSettings.InstanceTracking;
                    }
                    if (instanceTracking == GaltaVan.Profiler.InstanceTracking.Full)
                        return "RealTimeStandard";
                    else
                        return "RealTimeStandard_NoTracking";
                case FieldSet.Dispose:
                    return "RealTimeDispose";

            }
            return null;
        }


        private void realTimeDataProvider_ExecutionContextFilterChanged(object sender, EventArgs e)
        {
            InitRealTimeList();
        }


        void m_realTimeDataProvider_BeginRealTimeDataUpdate(object sender, EventArgs e)
        {
            // GridService may be null, so each call is guarded; this BeginUpdate is paired with
            // the EndUpdate in the RealTimeDataUpdated handler.
            if (viewModel.GridService != null)
                this.viewModel.GridService.BeginUpdate();
        }

        void realTimeDataProvider_RealTimeDataUpdated(object source, CombinedRealTimeDataChangedEventArgs e)
        {
            if (viewModel.GridService != null)
                this.viewModel.GridService.EndUpdate();

        }

        /// <summary>
        /// Builds a readable description of the grid filter and stores it in param.FilterText.
        /// Recognised simple conditions become phrases and are removed from the operator set, and
        /// whatever remains is rendered generically. When no operators are found, the text stays
        /// empty.
        /// </summary>
        private void UpdateFilter(CustomFilterCommandParameter param)
        {
            // This local is the base class's ViewModel and hides the grid view model field inside
            // this method; here it serves only as a null check.
            ScreenViewModel viewModel = this.ViewModel;
            if (viewModel != null)
            {
                GaltaVan.NetMemProfiler.Mvvm.SimpleOperatorsDictionary operators = GaltaVan.NetMemProfiler.Mvvm.SimpleOperatorsDictionary.Create(param.Filter);

                string filterDescription = "";

                if (operators != null)
                {
                    // The opening words depend on resource tracking. For example, without it,
                    // NamespaceOrSystem contains "Foo" and TypeOrResourceName begins with "Bar"
                    // append " where Namespace contains "Foo"" and then " and Name begins with
                    // "Bar"".
                    FilterStringBuilder builder = new FilterStringBuilder(ResourceTrackerEnabled ? "Only show items" : "Only show types");
                    bool hadPrevious = false;

                    GaltaVan.NetMemProfiler.Mvvm.SimplePropertyOperator op = operators["IsResource"];
                    if (op != null)
                    {
                        // An IsResource condition is consumed only when it is an equality against
                        // a Boolean; any other form stays in the set and is described by the
                        // generic processor below.
                        if (op.Type == GaltaVan.NetMemProfiler.Mvvm.SimpleOperatorType.Equal)
                        {
                            if (op.Value is Boolean)
                            {
                                if ((Boolean)op.Value)
                                    builder.AppendStart("Only show resources");
                                else
                                    builder.AppendStart("Only show types");

                                operators.RemoveSimpleOp("IsResource");
                            }
                        }
                    }

                    op = operators["NamespaceOrSystem"];
                    if (op != null)
                    {
                        string opText = op.Value as string;
                        if (opText != null)
                        {
                            // Non-string or empty text leaves the condition in the set for generic
                            // rendering, and any operator type other than Contains is phrased as
                            // begins with.
                            if (opText.Length > 0)
                            {
                                bool contains = op.Type == GaltaVan.NetMemProfiler.Mvvm.SimpleOperatorType.Contains;
                                if (opText.Length > 0)
                                {
                                    hadPrevious = true;
                                    // The IsResource branch never sets hadPrevious, so this clause
                                    // carries its own "where" and marks later clauses to join with
                                    // "and".
                                    if (ResourceTrackerEnabled)
                                    {
                                        if (contains)
                                            builder.Append(" where Namespace/System contains \"" + opText + "\"");
                                        else
                                            builder.Append(" where Namespace/System begins with \"" + opText + "\"");
                                    }
                                    else
                                    {
                                        if (contains)
                                            builder.Append(" where Namespace contains \"" + opText + "\"");
                                        else
                                            builder.Append(" where Namespace begins with \"" + opText + "\"");
                                    }
                                }
                                operators.RemoveSimpleOp("NamespaceOrSystem");
                            }
                        }
                    }

                    op = operators["TypeOrResourceName"];
                    if (op != null)
                    {
                        string opText = op.Value as string;
                        if (opText != null)
                        {
                            if (opText.Length > 0)
                            {
                                bool contains = op.Type == GaltaVan.NetMemProfiler.Mvvm.SimpleOperatorType.Contains;
                                if (opText.Length > 0)
                                {
                                    // hadPrevious picks the joining word, so the sentence reads
                                    // "where …" for the first clause and "and …" after it.
                                    if( hadPrevious )
                                        builder.Append(" and");
                                    else
                                        builder.Append(" where");

                                    hadPrevious = true;
                                    if (ResourceTrackerEnabled)
                                    {
                                        if (contains)
                                            builder.Append(" Name/Resource contains \"" + opText + "\"");
                                        else
                                            builder.Append(" Name/Resource begins with \"" + opText + "\"");
                                    }
                                    else
                                    {
                                        if (contains)
                                            builder.Append(" Name contains \"" + opText + "\"");
                                        else
                                            builder.Append(" Name begins with \"" + opText + "\"");
                                    }
                                }
                            }

                            // Unlike the namespace branch, this removal also runs for an empty
                            // string, so an empty name condition is dropped instead of being
                            // rendered generically.
                            operators.RemoveSimpleOp("TypeOrResourceName");
                        }
                    }

                    // Conditions still in the set after the removals are printed by
                    // CriteriaToProfilerStyleParameterlessProcessor, with property names replaced
                    // by column captions through GetFilterCaption.
                    if (!ReferenceEquals(operators.Filter, null))
                    {
                        if (hadPrevious)
                            builder.Append(" And");
                        else
                            builder.Append(" where");

                        hadPrevious = true;
                        string processedRest = GaltaVan.NetMemProfiler.Mvvm.CriteriaToProfilerStyleParameterlessProcessor.ToString(operators.Filter, propertyName => GetFilterCaption(propertyName));
                        builder.Append(" " + processedRest);
                    }

                    filterDescription = builder.ToString();


                }

                param.FilterText = filterDescription;
            }

        }


        /// <summary>
        /// Takes the first column whose FieldName matches and returns its chooser caption, else its
        /// caption, else the property name. A property with no column also returns its name
        /// unchanged.
        /// </summary>
        private string GetFilterCaption(string propertyName)
        {
            var column = from ColumnVM c in viewModel.Columns where c.FieldName == propertyName select c;

            if (column.Count() > 0)
            {
                var match = column.First();

                string caption = match.ChooserCaptionText;

                if (String.IsNullOrEmpty(caption))
                    caption = match.CaptionText;

                if (String.IsNullOrEmpty(caption))
                    caption = propertyName;

                return caption;
            }
            return propertyName;
        }


        /// <summary>
        /// A data change re-reads the comparison's tracking state, since the total columns depend
        /// on it.
        /// </summary>
        private void dataProvider_RealTimeDataChanged(object sender, EventArgs e)
        {
            InitRealTimeList();
        }
 
      
 
        /// <summary>
        /// Reverses the constructor: it removes the four handlers, disposes the list if it
        /// implements IDisposable, and clears it from the view model before the base class
        /// disposes.
        /// </summary>
        public override void Dispose()
        {
            // Removing with a new delegate works because delegates compare equal when they wrap
            // the same method on the same target.
            m_realTimeDataProvider.RealTimeDataChanged -= new EventHandler(dataProvider_RealTimeDataChanged);
            m_realTimeDataProvider.BeginRealTimeDataUpdate -= new EventHandler(m_realTimeDataProvider_BeginRealTimeDataUpdate);
            m_realTimeDataProvider.RealTimeDataUpdated -= new CombinedRealTimeDataChangedEventHandler(realTimeDataProvider_RealTimeDataUpdated);
            m_realTimeDataProvider.ExecutionContextFilterChanged -= new EventHandler(realTimeDataProvider_ExecutionContextFilterChanged);

            IDisposable realTimeList = viewModel.RealTimeList as IDisposable;
            if (realTimeList != null)
                realTimeList.Dispose();
            viewModel.RealTimeList = null;
            base.Dispose();
        }

        /// <summary>
        /// Makes the total instances and total bytes columns available only when the comparison has
        /// full instance tracking. It runs at construction and again on data changes and
        /// execution-context filter changes.
        /// </summary>
        private void InitRealTimeList()
        {
            bool hasFullTracking = this.Comparison.HasFullInstanceTracking;
            viewModel.TotalInstancesColumn.Available = hasFullTracking;
            viewModel.TotalBytesColumn.Available = hasFullTracking;
        }
    }
}
