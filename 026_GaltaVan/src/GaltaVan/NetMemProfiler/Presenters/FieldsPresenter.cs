using System.Collections.Generic;

using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Shows the fields of the base instance in a fields view model, their values formatted by
    /// the field providers (enums, dates, GUIDs, ...) that it registers in the comparison's
    /// references filter.
    /// </summary>
    public class FieldsPresenter : DetailsPresenterBase
    {
        private readonly FieldsViewModel viewModel;
        private readonly IReadOnlyList<IFormattedFieldProvider> fieldProviders;
        private ProfilerComparison? registeredComparison;
        private TypeInstance? baseInstance;

        /// <summary>
        /// The snapshots hold instance field values only, so a static fields view shows the fields
        /// of its base instance too.
        /// </summary>
        public FieldsPresenter(ProfilerMainPresenter mainPresenter, FieldsViewModel viewModel, bool staticFields,
            IReadOnlyList<IFormattedFieldProvider> fieldProviders)
            : base(mainPresenter, viewModel)
        {
            this.viewModel = viewModel;
            this.fieldProviders = fieldProviders;
        }

        public new FieldsViewModel ViewModel => this.viewModel;

        /// <summary>
        /// The instance whose fields are shown; null shows none.
        /// </summary>
        public TypeInstance? BaseInstance
        {
            get { return this.baseInstance; }
            set
            {
                this.baseInstance = value;
                this.UpdateFields();
            }
        }

        protected internal override void ComparisonVersionChanged()
        {
            this.UpdateFields();
        }

        private void UpdateFields()
        {
            TypeInstance? instance = this.baseInstance;
            if (instance == null || this.Comparison == null)
            {
                this.viewModel.Fields = GaltaVan.Collections.ArrayUtilities<FieldsTreeNode>.EmptyCollection;
                return;
            }

            this.RegisterFieldProviders();

            var textProvider = new FieldTextProvider(this.Comparison, this.Process, this.NameProvider);
            RetrievedFieldDataCollection fields = textProvider.GetTransformedFields(
                new RetrievedInstanceData(instance.RuntimeType, instance.InstanceId), false, int.MaxValue);
            var nodes = new List<FieldsTreeNode>();
            foreach (RetrievedFieldData field in fields)
            {
                nodes.Add(new FieldsTreeNode(field, textProvider.GetFormattedValue(field, default(ReferenceNodeNameOptions)).ValueText));
            }
            this.viewModel.Fields = nodes;
        }

        /// <summary>
        /// The providers register the types they format once for each comparison.
        /// </summary>
        private void RegisterFieldProviders()
        {
            if (this.registeredComparison == this.Comparison)
                return;

            var builder = new TransformedFieldsBuilder(this.Process, this.Comparison.ReferencesFilter);
            foreach (IFormattedFieldProvider provider in this.fieldProviders)
            {
                builder.Register(provider);
            }
            this.registeredComparison = this.Comparison;
        }
    }
}
