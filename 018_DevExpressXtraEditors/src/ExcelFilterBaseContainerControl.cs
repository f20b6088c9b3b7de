/*
 * Builds a two-page tab control, with a values page and a custom-filters page, and fills each page
 * with an editor that subclasses configure through the abstract factory and initialization
 * methods. A subclass calls CreateFilterEditForColumn and CreateCustomFiltersForColumn to build
 * the editors for one column and place them into their pages. The filters page is hidden when the
 * column yields no custom filter or the provider disallows filters for the field.
 * SetSelectedTabPage and ClearCore then act on whichever page is selected, and
 * DestroyCreatedExcelFilterEditors disposes both editors.
 */
using DevExpress.Utils.Filtering.Internal;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Filtering;
using DevExpress.XtraEditors.Filtering.Popup;
using DevExpress.XtraEditors.Filtering.Templates;
using DevExpress.XtraTab;
using DevExpress.XtraTab.Registrator;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Filtering;

namespace DevExpress.XtraEditors {
	[ToolboxItem(false)]
	public abstract class ExcelFilterBaseContainerControl : XtraUserControl {
		/// <summary>
		/// Only read by CreateCustomFiltersForColumn, and only when the column yields a non-null
		/// filter; this class never assigns it, so a subclass must set it before that call.
		/// </summary>
		protected ExcelFilteringUIViewModelProvider provider;
		protected FilterUIEditorContainerEdit filterEditForColumn;
		protected CustomUIFiltersContainerEdit customFiltersForColumn;
		IContainer components = null;
		ExcelFilterTabControl filtersTabPane;
		XtraTabPage pageFilters;
		XtraTabPage pageValues;
		protected abstract bool ApplyColumnFilter(out bool valuesFilter);
		protected abstract ICustomUIFilters InitializeCustomUIFiltersValue(object filterColumn);
		protected abstract ICustomUIFilterTemplateProvider CreateCustomTemplateProvider();
		protected abstract ICustomUIFiltersTemplateSelectorContainerProvider CreateCustomTemplateSelectorContainerProvider();
		protected abstract ITemplateProvider CreateValuesTemplateProvider();
		protected abstract IValueViewModel InitializeUIEditorValue(object filterColumn);
		public abstract void Clear();
		protected abstract void ResetCustomUIFiltersValue(object filterColumn);
		protected abstract void ResetUIEditorValue(object filterColumn);
		public ExcelFilterBaseContainerControl()
			: this(null) {
		}
		protected ExcelFilterBaseContainerControl(DevExpress.LookAndFeel.UserLookAndFeel ownerLookAndFeel) {
			if(ownerLookAndFeel != null)
				((DevExpress.LookAndFeel.UserLookAndFeel)LookAndFeel).Assign(ownerLookAndFeel);
			InitializeComponent();
		}
		protected void DestroyCreatedExcelFilterEditors() {
			if(filterEditForColumn != null)
				filterEditForColumn.Dispose();
			if(customFiltersForColumn != null)
				customFiltersForColumn.Dispose();
		}
		/// <summary>
		/// Switches to the values page only when ApplyColumnFilter returns true with valuesFilter
		/// true; in every other case the current selection stays, which after InitializeComponent
		/// is the filters page.
		/// </summary>
		protected void SetSelectedTabPage() {
			bool valuesFilter;
			if(ApplyColumnFilter(out valuesFilter)) {
				if(valuesFilter)
					filtersTabPane.SelectedTabPage = pageValues;
			}
		}
		protected CustomUIFiltersContainerEdit CreateCustomFiltersForColumn(object filterColumn, string fieldName) {
			customFiltersForColumn = new CustomUIFiltersContainerEdit();
			customFiltersForColumn.TemplateProvider = CreateCustomTemplateProvider();
			customFiltersForColumn.TemplateSelectorContainerProvider = CreateCustomTemplateSelectorContainerProvider();
			customFiltersForColumn.Dock = DockStyle.Fill;
			customFiltersForColumn.Properties.AutoHeight = false;
			ICustomUIFilters filter = InitializeCustomUIFiltersValue(filterColumn);
			// The short-circuit means the provider is not consulted when the column has no custom
			// filter, so a null provider is tolerated in that case.
			var allowFilter = filter != null && provider.AllowFilters(fieldName);
			pageFilters.PageVisible = allowFilter;
			if(allowFilter) {
				customFiltersForColumn.EditValue = filter;
				// The caption comes from the filter's localized name, so the filter object must
				// implement ILocalizableUIElement<CustomUIFiltersType> or this cast throws
				// InvalidCastException.
				pageFilters.Text = ((ILocalizableUIElement<CustomUIFiltersType>)filter).Name;
				customFiltersForColumn.Parent = pageFilters;
			}
			// When filters are disallowed, the editor is still created and returned but never
			// parented, so it is not shown on any page.
			return customFiltersForColumn;
		}
		protected FilterUIEditorContainerEdit CreateFilterEditForColumn(object filterColumn) {
			filterEditForColumn = new FilterUIEditorContainerEdit();
			filterEditForColumn.TemplateProvider = CreateValuesTemplateProvider();
			filterEditForColumn.Dock = DockStyle.Fill;
			filterEditForColumn.EditValue = InitializeUIEditorValue(filterColumn);
			pageValues.Text = GetPageValuesText();
			// Unlike the custom-filters editor, the values editor is always parented and its page
			// always stays visible.
			filterEditForColumn.Parent = pageValues;
			filterEditForColumn.Properties.AutoHeight = false;
			return filterEditForColumn;
		}
		static string GetPageValuesText() {
			return FilterUIElementLocalizer.Active.GetLocalizedString(FilterUIElementLocalizerStringId.Values);
		}
		/// <summary>
		/// Resets only the editor behind the selected page; if neither page is selected, nothing is
		/// reset.
		/// </summary>
		protected void ClearCore(object filterColumn) {
			if(filtersTabPane.SelectedTabPage == pageFilters)
				ResetCustomUIFiltersValue(filterColumn);
			else if(filtersTabPane.SelectedTabPage == pageValues)
				ResetUIEditorValue(filterColumn);
		}
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// The values page is added first so it appears as the first tab, yet the filters page
		/// starts selected. The page captions set here are replaced by the Create methods, and the
		/// transition animation is disabled.
		/// </summary>
		private void InitializeComponent() {
			DevExpress.Utils.Animation.PushFadeTransition animationTransition = new DevExpress.Utils.Animation.PushFadeTransition();
			this.filtersTabPane = new DevExpress.XtraEditors.ExcelFilterTabControl();
			this.pageFilters = new DevExpress.XtraTab.XtraTabPage();
			this.pageValues = new DevExpress.XtraTab.XtraTabPage();
			((System.ComponentModel.ISupportInitialize)(this.filtersTabPane)).BeginInit();
			this.filtersTabPane.SuspendLayout();
			this.SuspendLayout();
			this.filtersTabPane.Dock = System.Windows.Forms.DockStyle.Fill;
			this.filtersTabPane.Location = new System.Drawing.Point(0, 0);
			this.filtersTabPane.MinimumSize = new System.Drawing.Size(200, 235);
			this.filtersTabPane.Name = "filtersTabPane";
			this.filtersTabPane.Padding = new System.Windows.Forms.Padding(9);
			this.filtersTabPane.SelectedTabPage = this.pageFilters;
			this.filtersTabPane.Size = new System.Drawing.Size(240, 260);
			this.filtersTabPane.TabIndex = 0;
			this.filtersTabPane.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.pageValues,
            this.pageFilters});
			this.filtersTabPane.Transition.AllowTransition = DevExpress.Utils.DefaultBoolean.False;
			animationTransition.Parameters.FrameCount = 300;
			animationTransition.Parameters.FrameInterval = 10000;
			this.filtersTabPane.Transition.TransitionType = animationTransition;
			this.pageFilters.Name = "pageFilters";
			this.pageFilters.Size = new System.Drawing.Size(236, 227);
			this.pageFilters.Text = "Custom Filters";
			this.pageValues.Name = "pageValues";
			this.pageValues.Size = new System.Drawing.Size(236, 227);
			this.pageValues.Text = "Values";
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.filtersTabPane);
			this.MinimumSize = new System.Drawing.Size(240, 260);
			this.Name = "ExcelFilterContainerControl";
			this.Size = new System.Drawing.Size(240, 260);
			((System.ComponentModel.ISupportInitialize)(this.filtersTabPane)).EndInit();
			this.filtersTabPane.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
