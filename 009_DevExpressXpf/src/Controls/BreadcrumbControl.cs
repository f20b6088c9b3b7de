/*
 * A breadcrumb navigation control that keeps one selection in several forms: the selected item,
 * the node, the chain of nodes and items, and a separator-joined path string. Any one of them can
 * be set from outside. A BreadcrumbDataController resolves what was set and then rewrites all the
 * others in SyncSelection. Two lockers stop that rewrite from feeding back into the change
 * handlers, and they defer work between BeginInit and EndInit. The template supplies a crumbs
 * list, a path editor and a selected-item image. ActualEditMode switches which of the first two is
 * visible, and the controller's lookups of display text, images, paths and history changes are
 * passed on as routed events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Utils;
using DevExpress.Xpf.Controls.Internal;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Internal;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors.Themes;
using DevExpress.Xpf.Editors.Validation.Native;
using System.Windows.Input;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BreadcrumbDataController = DevExpress.Xpf.Controls.Internal.BreadcrumbDataController;

namespace DevExpress.Xpf.Controls {
	[DXToolboxBrowsable]
	[ToolboxTabName("DX.20.1: Navigation & Layout")]
	[TemplatePart(Name = PART_BreadcrumbItemsControl, Type = typeof(BreadcrumbItemsControl))]
	[TemplatePart(Name = PART_BreadcrumbPathEdit, Type = typeof(BreadcrumbPathEdit))]
	[TemplatePart(Name = PART_BreadcrumbSelectedItemImage, Type = typeof(BreadcrumbSelectedItemImage))]
	public class BreadcrumbControl : Control, IBreadcrumbDataAdapter {
		/// <summary>
		/// Template part names looked up in OnApplyTemplate; they must match the names given in the
		/// TemplatePart attributes and in the control template.
		/// </summary>
		const string PART_BreadcrumbItemsControl = "PART_BreadcrumbItemsControl";
		const string PART_BreadcrumbPathEdit = "PART_BreadcrumbPathEdit";
		const string PART_BreadcrumbSelectedItemImage = "PART_BreadcrumbSelectedItemImage";
		public static readonly DependencyProperty DisplayMemberProperty;
		public static readonly DependencyProperty ImageMemberProperty;
		public static readonly DependencyProperty KeyMemberProperty;
		public static readonly DependencyProperty ParentMemberProperty;
		public static readonly DependencyProperty ChildMemberProperty;
		public static readonly DependencyProperty ChildSelectorProperty;		
		public static readonly DependencyProperty HasChildMemberProperty;
		public static readonly DependencyProperty ItemsSourceProperty;
		public static readonly DependencyProperty SelectedItemProperty;
		/// <summary>
		/// Read-only to callers; only the control writes it, through SelectedNodePropertyKey,
		/// either from the data controller or from Navigate.
		/// </summary>
		public static readonly DependencyProperty SelectedNodeProperty;
		static readonly DependencyPropertyKey SelectedNodePropertyKey;
		public static readonly DependencyProperty SelectedItemsProperty;
		/// <summary>
		/// Rebuilt as a new read-only collection on every SyncSelectedNodes call rather than being
		/// updated in place.
		/// </summary>
		public static readonly DependencyProperty SelectedNodesProperty;
		static readonly DependencyPropertyKey SelectedNodesPropertyKey;
		public static readonly DependencyProperty SelectedItemPathProperty;
		public static readonly DependencyProperty SelectedItemPathSeparatorProperty;
		/// <summary>
		/// Backed by PathEditSourceCollection, which the control creates once in its constructor
		/// and then clears and refills.
		/// </summary>
		public static readonly DependencyProperty PathEditSourceProperty;
		static readonly DependencyPropertyKey PathEditSourcePropertyKey;
		public static readonly DependencyProperty PopupHeightProperty;
		public static readonly DependencyProperty PopupMinHeightProperty;
		public static readonly DependencyProperty PopupMaxHeightProperty;
		public static readonly DependencyProperty PopupWidthProperty;
		public static readonly DependencyProperty PopupMinWidthProperty;
		public static readonly DependencyProperty PopupMaxWidthProperty;
		public static readonly DependencyProperty PathEditPopupHeightProperty;
		public static readonly DependencyProperty PathEditPopupMinHeightProperty;
		public static readonly DependencyProperty PathEditPopupMaxHeightProperty;		
		public static readonly DependencyProperty ItemTemplateProperty;
		public static readonly DependencyProperty ItemTemplateSelectorProperty;
		public static readonly DependencyProperty PathEditItemTemplateProperty;
		public static readonly DependencyProperty PathEditItemTemplateSelectorProperty;
		public static readonly DependencyProperty SelectedItemTemplateProperty;
		public static readonly DependencyProperty SelectedItemTemplateSelectorProperty;
		public static readonly DependencyProperty EditModeProperty;
		/// <summary>
		/// The mode actually shown (items or path); it changes with focus and popup events but only
		/// within what EditMode allows.
		/// </summary>
		public static readonly DependencyProperty ActualEditModeProperty;
		static readonly DependencyPropertyKey ActualEditModePropertyKey;
		public static readonly DependencyProperty ShowBorderProperty;
		public static readonly DependencyProperty ShowItemImagesProperty;
		public static readonly DependencyProperty ShowSelectedItemImageProperty;
		public static readonly DependencyProperty EmptyItemTextProperty;
		public static readonly DependencyProperty AllowSwitchRootNodesProperty;
		public static readonly DependencyProperty AllowFillHistoryProperty;
		/// <summary>
		/// Exposes the data controller's history collection, assigned once at construction.
		/// </summary>
		public static readonly DependencyProperty HistoryNodesProperty;
		static readonly DependencyPropertyKey HistoryNodesPropertyKey;
		#region dependency properties
		public string DisplayMember {
			get { return (string)GetValue(DisplayMemberProperty); }
			set { SetValue(DisplayMemberProperty, value); }
		}
		public string ImageMember {
			get { return (string)GetValue(ImageMemberProperty); }
			set { SetValue(ImageMemberProperty, value); }
		}
		public string KeyMember {
			get { return (string)GetValue(KeyMemberProperty); }
			set { SetValue(KeyMemberProperty, value); }
		}
		public string ParentMember {
			get { return (string)GetValue(ParentMemberProperty); }
			set { SetValue(ParentMemberProperty, value); }
		}
		public string ChildMember {
			get { return (string)GetValue(ChildMemberProperty); }
			set { SetValue(ChildMemberProperty, value); }
		}
		public IChildSelector ChildSelector {
			get { return (IChildSelector)GetValue(ChildSelectorProperty); }
			set { SetValue(ChildSelectorProperty, value); }
		}
		public string HasChildMember {
			get { return (string)GetValue(HasChildMemberProperty); }
			set { SetValue(HasChildMemberProperty, value); }
		}
		public IEnumerable ItemsSource {
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}
		public object SelectedItem {
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}
		public BreadcrumbNode SelectedNode {
			get { return (BreadcrumbNode)GetValue(SelectedNodeProperty); }
			private set { SetValue(SelectedNodePropertyKey, value); }
		}
		public IList SelectedItems {
			get { return (IList)GetValue(SelectedItemsProperty); }
			set { SetValue(SelectedItemsProperty, value); }
		}
		public ReadOnlyObservableCollection<BreadcrumbNode> SelectedNodes {
			get { return (ReadOnlyObservableCollection<BreadcrumbNode>)GetValue(SelectedNodesProperty); }
			private set { SetValue(SelectedNodesPropertyKey, value); }
		}
		public string SelectedItemPath {
			get { return (string)GetValue(SelectedItemPathProperty); }
			set { SetValue(SelectedItemPathProperty, value); }
		}
		public string SelectedItemPathSeparator {
			get { return (string)GetValue(SelectedItemPathSeparatorProperty); }
			set { SetValue(SelectedItemPathSeparatorProperty, value); }
		}
		public ReadOnlyObservableCollection<BreadcrumbPathNode> PathEditSource {
			get { return (ReadOnlyObservableCollection<BreadcrumbPathNode>)GetValue(PathEditSourceProperty); }
			private set { SetValue(PathEditSourcePropertyKey, value); }
		}
		public double PathEditPopupHeight {
			get { return (double)GetValue(PathEditPopupHeightProperty); }
			set { SetValue(PathEditPopupHeightProperty, value); }
		}
		public double PathEditPopupMinHeight {
			get { return (double)GetValue(PathEditPopupMinHeightProperty); }
			set { SetValue(PathEditPopupMinHeightProperty, value); }
		}
		public double PathEditPopupMaxHeight {
			get { return (double)GetValue(PathEditPopupMaxHeightProperty); }
			set { SetValue(PathEditPopupMaxHeightProperty, value); }
		}
		public DataTemplate PathEditItemTemplate {
			get { return (DataTemplate)GetValue(PathEditItemTemplateProperty); }
			set { SetValue(PathEditItemTemplateProperty, value); }
		}
		public DataTemplateSelector PathEditItemTemplateSelector {
			get { return (DataTemplateSelector)GetValue(PathEditItemTemplateSelectorProperty); }
			set { SetValue(PathEditItemTemplateSelectorProperty, value); }
		}
		public DataTemplate SelectedItemTemplate {
			get { return (DataTemplate)GetValue(SelectedItemTemplateProperty); }
			set { SetValue(SelectedItemTemplateProperty, value); }
		}
		public DataTemplateSelector SelectedItemTemplateSelector {
			get { return (DataTemplateSelector)GetValue(SelectedItemTemplateSelectorProperty); }
			set { SetValue(SelectedItemTemplateSelectorProperty, value); }
		}
		public double PopupHeight {
			get { return (double)GetValue(PopupHeightProperty); }
			set { SetValue(PopupHeightProperty, value); }
		}
		public double PopupMinHeight {
			get { return (double)GetValue(PopupMinHeightProperty); }
			set { SetValue(PopupMinHeightProperty, value); }
		}
		public double PopupMaxHeight {
			get { return (double)GetValue(PopupMaxHeightProperty); }
			set { SetValue(PopupMaxHeightProperty, value); }
		}
		public double PopupWidth {
			get { return (double)GetValue(PopupWidthProperty); }
			set { SetValue(PopupWidthProperty, value); }
		}
		public double PopupMinWidth {
			get { return (double)GetValue(PopupMinWidthProperty); }
			set { SetValue(PopupMinWidthProperty, value); }
		}
		public double PopupMaxWidth {
			get { return (double)GetValue(PopupMaxWidthProperty); }
			set { SetValue(PopupMaxWidthProperty, value); }
		}
		public DataTemplate ItemTemplate {
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}
		public DataTemplateSelector ItemTemplateSelector {
			get { return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
			set { SetValue(ItemTemplateSelectorProperty, value); }
		}
		public BreadcrumbEditMode EditMode {
			get { return (BreadcrumbEditMode)GetValue(EditModeProperty); }
			set { SetValue(EditModeProperty, value); }
		}
		public BreadcrumbActualEditMode ActualEditMode {
			get { return (BreadcrumbActualEditMode)GetValue(ActualEditModeProperty); }
			private set { SetValue(ActualEditModePropertyKey, value); }
		}
		public bool ShowBorder {
			get { return (bool)GetValue(ShowBorderProperty); }
			set { SetValue(ShowBorderProperty, value); }
		}
		public bool ShowItemImages {
			get { return (bool)GetValue(ShowItemImagesProperty); }
			set { SetValue(ShowItemImagesProperty, value); }
		}
		public bool? ShowSelectedItemImage {
			get { return (bool?)GetValue(ShowSelectedItemImageProperty); }
			set { SetValue(ShowSelectedItemImageProperty, value); }
		}
		public string EmptyItemText {
			get { return (string)GetValue(EmptyItemTextProperty); }
			set { SetValue(EmptyItemTextProperty, value); }
		}
		public bool AllowSwitchRootNodes {
			get { return (bool)GetValue(AllowSwitchRootNodesProperty); }
			set { SetValue(AllowSwitchRootNodesProperty, value); }
		}
		public bool AllowFillHistory {
			get { return (bool)GetValue(AllowFillHistoryProperty); }
			set { SetValue(AllowFillHistoryProperty, value); }
		}
		public BreadcrumbHistoryNodeCollection HistoryNodes {
			get { return (BreadcrumbHistoryNodeCollection)GetValue(HistoryNodesProperty); }
			private set { SetValue(HistoryNodesPropertyKey, value); }
		}
		#endregion
		#region events
		/// <summary>
		/// All five events use direct routing, so only handlers attached to this control receive
		/// them.
		/// </summary>
		public static readonly RoutedEvent CustomDisplayTextEvent;
		public static readonly RoutedEvent CustomImageEvent;
		public static readonly RoutedEvent QueryPathEvent;
		public static readonly RoutedEvent ActualEditModeChangedEvent;
		public static readonly RoutedEvent HistoryChangingEvent;
		public event EventHandler<BreadcrumbCustomDisplayTextEventArgs> CustomDisplayText {
			add { this.AddHandler(CustomDisplayTextEvent, value); }
			remove { this.RemoveHandler(CustomDisplayTextEvent, value); }
		}
		public event EventHandler<BreadcrumbCustomImageEventArgs> CustomImage {
			add { this.AddHandler(CustomImageEvent, value); }
			remove { this.RemoveHandler(CustomImageEvent, value); }
		}
		public event EventHandler<BreadcrumbQueryPathEventArgs> QueryPath {
			add { this.AddHandler(QueryPathEvent, value); }
			remove { this.RemoveHandler(QueryPathEvent, value); }
		}
		public event EventHandler ActualEditModeChanged {
			add { this.AddHandler(ActualEditModeChangedEvent, value); }
			remove { this.RemoveHandler(ActualEditModeChangedEvent, value); }
		}
		public event EventHandler<BreadcrumbHistoryChangingEventArgs> HistoryChanging {
			add { this.AddHandler(HistoryChangingEvent, value); }
			remove { this.RemoveHandler(HistoryChangingEvent, value); }
		}
		#endregion
		#region property changing handlers
		/// <summary>
		/// A null or empty separator is rejected by keeping the current one. For example, setting
		/// "" while the separator is a single backslash leaves the backslash in place.
		/// </summary>
		string CoerceSelectedItemPathSeparator(string value) {
			return !string.IsNullOrEmpty(value) ? value : SelectedItemPathSeparator;
		}
		/// <summary>
		/// Unless a locked update is running, an item the data controller cannot find is coerced to
		/// null. The local value is still remembered, so RestoreLocalSelection can retry it after
		/// the data changes.
		/// </summary>
		object CoerceSelectedItem(object value) {
			if (SkipCoerceSelection)
				return value;
			return DataController.FindItem(value) != null ? value : null;
		}
		/// <summary>
		/// Works like CoerceSelectedItem: a path the controller cannot resolve becomes null, but
		/// only outside locked updates.
		/// </summary>
		string CoerceSelectedItemPath(string value) {
			if (SkipCoerceSelection)
				return value;
			return DataController.FindPath(value) != null ? value : null;
		}
		/// <summary>
		/// Paths are built from display text, so a stored path that failed to resolve is coerced
		/// again before the selection is rebuilt.
		/// </summary>
		void OnDisplayMemberChanged() {
			RaisePropertyChanged("DisplayMember");
			if(IsSelectionPropertyStored(SelectedItemPathProperty))
				CoerceValue(SelectedItemPathProperty);
			SyncSelection();
		}
		void OnImageMemberChanged() {
			RaisePropertyChanged("ImageMember");
			SyncSelection();
		}
		/// <summary>
		/// A change to the key, parent or child member alters how items are found, so the selection
		/// is restored from whichever value the user set locally.
		/// </summary>
		void OnKeyMemberChanged() {
			RaisePropertyChanged("KeyMember");
			RestoreLocalSelection();
		}
		void OnParentMemberChanged() {
			RaisePropertyChanged("ParentMember");
			RestoreLocalSelection();
		}
		void OnChildMemberChanged() {
			RaisePropertyChanged("ChildMember");
			RestoreLocalSelection();
		}
		void OnChildSelectorChanged() {
			RaisePropertyChanged("ChildMember");
			RestoreLocalSelection();
		}
		void OnHasChildMemberChanged() {
			RaisePropertyChanged("HasChildMember");
			SyncSelection();
		}
		/// <summary>
		/// A null ItemsSource gives the controller a null Source. Re-resolving the user's own
		/// selection comes afterwards, because it depends on the new data.
		/// </summary>
		void OnItemsSourceChanged() {
			DataController.Source = ItemsSource?.Cast<object>();
			RestoreLocalSelection();
		}
		/// <summary>
		/// If a locally set selection property was coerced away, that property is coerced again
		/// against the new data. Otherwise the whole selection is resynchronised from the
		/// controller, through DoOrPostpone on SetSelectionLocker.
		/// </summary>
		void RestoreLocalSelection() {
			DependencyProperty localSelectionProperty = GetLocalSelectionProperty();
			if(localSelectionProperty != null) {
				CoerceValue(localSelectionProperty);
				return;
			}
			SetSelectionLocker.DoOrPostpone(GetSyncronizationSelectionAction());
		}
		/// <summary>
		/// The first stored property in GetSelectionProperties wins: SelectedItems, then
		/// SelectedItemPath, then SelectedItem.
		/// </summary>
		DependencyProperty GetLocalSelectionProperty() {
			return GetSelectionProperties().FirstOrDefault(property => IsSelectionPropertyStored(property));
		}
		DependencyProperty[] GetSelectionProperties() {
			return new DependencyProperty[] { SelectedItemsProperty, SelectedItemPathProperty, SelectedItemProperty };
		}
		/// <summary>
		/// True when a local value exists but differs from the effective value, which is what
		/// coercion leaves behind. For example, setting SelectedItem to X when the controller
		/// cannot find X gives a local value of X and an effective value of null, so this returns
		/// true.
		/// </summary>
		bool IsSelectionPropertyStored(DependencyProperty property) {
			object localValue = ReadLocalValue(property);
			return !object.Equals(localValue, DependencyProperty.UnsetValue) && !object.Equals(localValue, GetValue(property));
		}
		/// <summary>
		/// Each outside selection setter follows the same pattern: wrap a controller call in a
		/// set-selection action and hand it to SetSelectionLocker.
		/// </summary>
		void OnSelectedItemChanged() {
			SetSelectionLocker.DoOrPostpone(GetSetSelectionAction(() => DataController.SelectItem(SelectedItem)));
		}
		/// <summary>
		/// Fires both for user navigation and for SyncSelectedNode. In the second case
		/// UpdateDataSelectionLocker is held, so UpdateDataSelection does nothing and there is no
		/// loop.
		/// </summary>
		void OnSelectedNodeChanged() {
			UpdateDataSelection(() => DataController.SelectNode(SelectedNode, BreadcrumbHistoryChangingReason.SelectNode));
		}
		/// <summary>
		/// The old list's ListChanged handler is detached before the new one is attached. Edits
		/// made in place to a list exposing IBindingList then reselect through
		/// OnSelectedItemsListChanged.
		/// </summary>
		void OnSelectedItemsChanged() {
			DetachSelectedItemsChanged();
			SetSelectionLocker.DoOrPostpone(GetSetSelectionAction(() => DataController.SelectItems(SelectedItems?.Cast<object>())));
			SelectedItemsList = BreadcrumbDataController.ExtractListSource(SelectedItems);
			AttachSelectedItemsChanged();
		}
		void DetachSelectedItemsChanged() {
			if(SelectedItemsList != null)
				SelectedItemsList.ListChanged -= OnSelectedItemsListChanged;
		}
		void AttachSelectedItemsChanged() {
			if(SelectedItemsList != null)
				SelectedItemsList.ListChanged += OnSelectedItemsListChanged;
		}
		void OnSelectedItemsListChanged(object sender, ListChangedEventArgs e) {
			SetSelectionLocker.DoOrPostpone(GetSetSelectionAction(() => DataController.SelectItems(SelectedItems?.Cast<object>())));
		}
		void OnSelectedItemPathChanged() {
			SetSelectionLocker.DoOrPostpone(GetSetSelectionAction(() => DataController.SelectPath(SelectedItemPath)));
		}
		/// <summary>
		/// The controller gets the new separator first. With a selection present, the path text is
		/// then rebuilt with that separator under UpdateDataSelectionLocker, so the path change
		/// does not go back into a new selection.
		/// </summary>
		void OnSelectedItemPathSeparatorChanged() {
			DataController.PathSeparator = SelectedItemPathSeparator;
			if(SelectedItem == null)
				return;
			UpdateDataSelectionLocker.DoLockedAction(() => {
				SelectedItemPath = BreadcrumbDataController.GetPath(SelectedNode, SelectedItemPathSeparator);
				UpdatePathEdit();
			});
		}
		/// <summary>
		/// Both leaves ActualEditMode free to follow focus; a single fixed mode is forced at once.
		/// </summary>
		void OnEditModeChanged() {
			if(EditMode == BreadcrumbEditMode.Both)
				return;
			SetActualEditMode((BreadcrumbActualEditMode)EditMode);
		}
		/// <summary>
		/// UpdateEditModeState reads PartBreadcrumbPathEdit.EditCore, so visibility is applied only
		/// after OnEditCoreAssigned has set IsEditCoreAssigned.
		/// </summary>
		void OnActualEditModeChanged() {
			RaiseEvent(new RoutedEventArgs(ActualEditModeChangedEvent, this));
			if(IsEditCoreAssigned)
				UpdateEditModeState();
		}
		void OnEmptyItemTextChanged() {
			DataController.EmptySelectionText = EmptyItemText;
			SyncSelection();
		}
		void OnShowSelectedItemImageChanged() {
			UpdateSelectedItemImageIsVisible();
		}
		void OnAllowSwitchRootNodesChanged() {
			UpdatePredefinedItemsSource();
		}
		void OnAllowFillHistoryChanged() {
			DataController.AllowFillHistory = AllowFillHistory;
		}
		#endregion
		#region children
		BreadcrumbItemsControl PartBreadcrumbItemsControl { get; set; }
		BreadcrumbSelectedItemImage PartBreadcrumbSelectedItemImage { get; set; }
		BreadcrumbPathEdit PartBreadcrumbPathEdit { get; set; }
		#endregion
		#region container
		BreadcrumbDataController DataController { get; set; }
		IBindingList SelectedItemsList { get; set; }
		#endregion
		#region path edit
		/// <summary>
		/// Writable list behind the read-only PathEditSource: suggestion nodes for the path editor,
		/// plus history nodes when the default button is clicked.
		/// </summary>
		DXObservableCollection<BreadcrumbPathNode> PathEditSourceCollection { get; }
		/// <summary>
		/// Held while the control writes the editor text itself, so that OnPathEditTextChanged and
		/// the suggestion fill can tell those writes apart from typing.
		/// </summary>
		Locker UpdatePathEditLocker { get; }
		#endregion
		#region edit mode
		bool IsEditCoreAssigned { get; set; }
		#endregion
		#region selection
		/// <summary>
		/// Held during SyncSelection, the constructor sync, separator rewrites and BeginInit, so
		/// selection change handlers do not re-enter the data controller.
		/// </summary>
		Locker UpdateDataSelectionLocker { get; }
		BreadcrumbLocker SetSelectionLocker { get; }
		/// <summary>
		/// While either locker is locked, coercion passes values through unchecked, because they
		/// come from the controller or from deferred initialisation.
		/// </summary>
		bool SkipCoerceSelection {
			get { return UpdateDataSelectionLocker.IsLocked || SetSelectionLocker.IsLocked; }
		}
		#endregion
		/// <summary>
		/// Registers every dependency property with its default value, its change handler and, for
		/// the selection properties and the separator, a coercion callback. IsTabStop defaults to
		/// false, EditMode to Both, and ActualEditMode to Items.
		/// </summary>
		static BreadcrumbControl() {
			DependencyPropertyRegistrator<BreadcrumbControl>.New()
				.OverrideDefaultStyleKey()
				.OverrideMetadata(IsTabStopProperty, false)
				.Register(d => d.EditMode, out EditModeProperty, BreadcrumbEditMode.Both, d => d.OnEditModeChanged())
				.Register(d => d.ShowBorder, out ShowBorderProperty, true)
				.Register(d => d.ShowItemImages, out ShowItemImagesProperty, true)
				.Register(d => d.ShowSelectedItemImage, out ShowSelectedItemImageProperty, default(bool?), d => d.OnShowSelectedItemImageChanged())
				.Register(d => d.ItemsSource, out ItemsSourceProperty, default(IEnumerable), d => d.OnItemsSourceChanged())
				.Register(d => d.PathEditItemTemplate, out PathEditItemTemplateProperty, default(DataTemplate))
				.Register(d => d.PathEditItemTemplateSelector, out PathEditItemTemplateSelectorProperty, default(DataTemplateSelector))
				.Register(d => d.ItemTemplate, out ItemTemplateProperty, default(DataTemplate))
				.Register(d => d.ItemTemplateSelector, out ItemTemplateSelectorProperty, default(DataTemplateSelector))
				.Register(d => d.SelectedItemTemplate, out SelectedItemTemplateProperty, default(DataTemplate))
				.Register(d => d.SelectedItemTemplateSelector, out SelectedItemTemplateSelectorProperty, default(DataTemplateSelector))
				.Register(d => d.PopupHeight, out PopupHeightProperty, double.NaN)
				.Register(d => d.PopupMinHeight, out PopupMinHeightProperty, 0d)
				.Register(d => d.PopupMaxHeight, out PopupMaxHeightProperty, double.PositiveInfinity)
				.Register(d => d.PopupWidth, out PopupWidthProperty, 200d)
				.Register(d => d.PopupMinWidth, out PopupMinWidthProperty, 0d)
				.Register(d => d.PopupMaxWidth, out PopupMaxWidthProperty, double.PositiveInfinity)
				.Register(d => d.PathEditPopupHeight, out PathEditPopupHeightProperty, double.NaN)
				.Register(d => d.PathEditPopupMinHeight, out PathEditPopupMinHeightProperty, 35d)
				.Register(d => d.PathEditPopupMaxHeight, out PathEditPopupMaxHeightProperty, double.PositiveInfinity)
				.Register(x => x.KeyMember, out KeyMemberProperty, (string) null, d => d.OnKeyMemberChanged())
				.Register(x => x.ParentMember, out ParentMemberProperty, (string) null, d => d.OnParentMemberChanged())
				.Register(x => x.ChildSelector, out ChildSelectorProperty, (IChildSelector) null,
					d => d.OnChildSelectorChanged())
				.Register(x => x.ChildMember, out ChildMemberProperty, (string) null, d => d.OnChildMemberChanged())
				.Register(x => x.ImageMember, out ImageMemberProperty, (string) null, d => d.OnImageMemberChanged())
				.Register(x => x.DisplayMember, out DisplayMemberProperty, (string) null, d => d.OnDisplayMemberChanged())
				.Register(x => x.HasChildMember, out HasChildMemberProperty, (string) null, d => d.OnHasChildMemberChanged())
				.Register(x => x.SelectedItem, out SelectedItemProperty, (object) null, d => d.OnSelectedItemChanged(),
					(d, value) => d.CoerceSelectedItem(value))
				.Register(x => x.SelectedItemPath, out SelectedItemPathProperty, (string) null, d => d.OnSelectedItemPathChanged(),
					(d, value) => d.CoerceSelectedItemPath(value))
				.Register(x => x.SelectedItemPathSeparator, out SelectedItemPathSeparatorProperty, "\\", d => d.OnSelectedItemPathSeparatorChanged(), (d, value) => d.CoerceSelectedItemPathSeparator(value))
				.Register(x => x.SelectedItems, out SelectedItemsProperty, (IList) null,
					d => d.OnSelectedItemsChanged())
				.Register(x => x.EmptyItemText, out EmptyItemTextProperty, (string) null, d => d.OnEmptyItemTextChanged())
				.Register(x => x.AllowSwitchRootNodes, out AllowSwitchRootNodesProperty, true,
					d => d.OnAllowSwitchRootNodesChanged())
				.Register(d => d.AllowFillHistory, out AllowFillHistoryProperty, true,
					d => d.OnAllowFillHistoryChanged())
				.RegisterReadOnly(x => x.SelectedNode, out SelectedNodePropertyKey, out SelectedNodeProperty, default(BreadcrumbNode), d => d.OnSelectedNodeChanged())
				.RegisterReadOnly(x => x.SelectedNodes, out SelectedNodesPropertyKey, out SelectedNodesProperty,
					default(ReadOnlyObservableCollection<BreadcrumbNode>))
				.RegisterReadOnly(d => d.ActualEditMode, out ActualEditModePropertyKey, out ActualEditModeProperty, BreadcrumbActualEditMode.Items, d => d.OnActualEditModeChanged())
				.RegisterReadOnly(d => d.PathEditSource, out PathEditSourcePropertyKey, out PathEditSourceProperty, default(ReadOnlyObservableCollection<BreadcrumbPathNode>))
				.RegisterReadOnly(d => d.HistoryNodes, out HistoryNodesPropertyKey, out HistoryNodesProperty, default(BreadcrumbHistoryNodeCollection));
			CustomDisplayTextEvent = EventManager.RegisterRoutedEvent("CustomDisplayText", RoutingStrategy.Direct, typeof(EventHandler<BreadcrumbCustomDisplayTextEventArgs>), typeof(BreadcrumbControl));
			CustomImageEvent = EventManager.RegisterRoutedEvent("CustomImage", RoutingStrategy.Direct, typeof(EventHandler<BreadcrumbCustomImageEventArgs>), typeof(BreadcrumbControl));
			QueryPathEvent = EventManager.RegisterRoutedEvent("QueryPath", RoutingStrategy.Direct, typeof(EventHandler<BreadcrumbQueryPathEventArgs>), typeof(BreadcrumbControl));
			ActualEditModeChangedEvent = EventManager.RegisterRoutedEvent("ActualEditModeChanged", RoutingStrategy.Direct, typeof(EventHandler), typeof(BreadcrumbControl));
			HistoryChangingEvent = EventManager.RegisterRoutedEvent("HistoryChanging", RoutingStrategy.Direct, typeof(EventHandler<BreadcrumbHistoryChangingEventArgs>), typeof(BreadcrumbControl));
		}
		/// <summary>
		/// The data controller is created before anything else because the lockers, the handlers
		/// and the initial sync all use it. The first SelectedNode and SelectedNodes are copied
		/// under UpdateDataSelectionLocker, so OnSelectedNodeChanged does not push them back.
		/// </summary>
		public BreadcrumbControl() {
			DataController = CreateDataController();
			DataController.HistoryChanging += OnDataControllerHistoryChanging;
			UpdatePathEditLocker = new Locker();
			UpdateDataSelectionLocker = new Locker();
			SetSelectionLocker = new BreadcrumbLocker();
			PathEditSourceCollection = new DXObservableCollection<BreadcrumbPathNode>();
			SetValue(PathEditSourcePropertyKey, new ReadOnlyObservableCollection<BreadcrumbPathNode>(PathEditSourceCollection));
			// Item clicks bubble up from the crumbs in the template and are handled here once,
			// instead of on each item.
			this.AddHandler(BreadcrumbItem.ItemClickEvent, new RoutedEventHandler(OnItemClick));
			UpdateDataSelectionLocker.DoLockedAction(() => {
				SyncSelectedNode();
				SyncSelectedNodes();
			});
			HistoryNodes = DataController.HistoryNodes;
		}
		/// <summary>
		/// Reads the separator and the history flag while they still hold their default values,
		/// because this runs from the constructor.
		/// </summary>
		protected virtual BreadcrumbDataController CreateDataController() {
			return new BreadcrumbDataController(this, SelectedItemPathSeparator, AllowFillHistory);
		}
		/// <summary>
		/// Relays the controller's history change as a routed event, then copies Cancel back so a
		/// handler on this control can veto the change.
		/// </summary>
		void OnDataControllerHistoryChanging(object sender, BreadcrumbDataController.HistoryChangingEventArgs e) {
			BreadcrumbHistoryChangingEventArgs breadcrumbArgs = new BreadcrumbHistoryChangingEventArgs(this, e.Node, e.Reason);
			RaiseEvent(breadcrumbArgs);
			e.Cancel = breadcrumbArgs.Cancel;
		}
		/// <summary>
		/// Handlers are detached from the previous template parts before the parts are looked up
		/// again, so a re-templated control does not keep old subscriptions. Image visibility and
		/// root switching are refreshed for the new parts.
		/// </summary>
		public override void OnApplyTemplate() {
			UnsubscribeEvents();
			base.OnApplyTemplate();
			PartBreadcrumbItemsControl = GetTemplateChild(PART_BreadcrumbItemsControl) as BreadcrumbItemsControl;
			PartBreadcrumbPathEdit = GetTemplateChild(PART_BreadcrumbPathEdit) as BreadcrumbPathEdit;
			PartBreadcrumbSelectedItemImage = GetTemplateChild(PART_BreadcrumbSelectedItemImage) as BreadcrumbSelectedItemImage;
			UpdateSelectedItemImageIsVisible();
			UpdatePredefinedItemsSource();
			SubscribeEvents();
		}
		void UnsubscribeEvents() {
			PartBreadcrumbPathEdit.Do(x => {
				x.QuerySubmitted -= OnQuerySubmitted;
				x.TextChanged -= OnPathEditTextChanged;
				x.IsKeyboardFocusWithinChanged -= OnPathEditFocusChanged;
				x.PopupOpened -= OnPathEditPopupOpened;
				x.EditCoreAssigned -= OnEditCoreAssigned;
				x.PopupClosed -= OnPopupClosed;
				x.DefaultButtonClick -= OnDefaultButtonClick;
			});
			PartBreadcrumbSelectedItemImage.Do(x => x.Click -= OnSelectedItemImageClick);
		}
		void SubscribeEvents() {
			PartBreadcrumbPathEdit.Do(x => {
				x.QuerySubmitted += OnQuerySubmitted;
				x.TextChanged += OnPathEditTextChanged;
				x.IsKeyboardFocusWithinChanged += OnPathEditFocusChanged;
				x.PopupOpened += OnPathEditPopupOpened;
				x.EditCoreAssigned += OnEditCoreAssigned;
				x.PopupClosed += OnPopupClosed;
				x.DefaultButtonClick += OnDefaultButtonClick;
			});
			PartBreadcrumbSelectedItemImage.Do(x => x.Click += OnSelectedItemImageClick);
		}
		/// <summary>
		/// Shows the navigation history in the path editor's list by appending each history node;
		/// OnPopupClosed empties the list again.
		/// </summary>
		void OnDefaultButtonClick(object sender, RoutedEventArgs e) {
			HistoryNodes.ForEach(x => PathEditSourceCollection.Add(x));
		}
		void OnPopupClosed(object sender, ClosePopupEventArgs e) {
			PathEditSourceCollection.Clear();
		}
		void OnEditCoreAssigned(object sender, RoutedEventArgs e) {
			IsEditCoreAssigned = true;
			UpdateEditModeState();
		}
		/// <summary>
		/// Suggestions are refreshed only while the path editor has keyboard focus, meaning the
		/// query came from typing.
		/// </summary>
		void OnQuerySubmitted(object sender, AutoSuggestEditQuerySubmittedEventArgs e) {
			if(IsSubmittedOnTextInput())
				UpdatePathEditSource(e.Text);
		}
		bool IsSubmittedOnTextInput() {
			return PartBreadcrumbPathEdit.IsKeyboardFocusWithin;
		}
		/// <summary>
		/// Text changes made while UpdatePathEditLocker is held come from UpdatePathEdit, not from
		/// the user, and are ignored.
		/// </summary>
		void OnPathEditTextChanged(object sender, AutoSuggestEditTextChangedEventArgs e) {
			UpdatePathEditLocker.DoIfNotLocked(() => PathEditTextChangedHandler(e.Text));
		}
		/// <summary>
		/// Unchanged text just returns focus. Text that resolves to no node resets the editor to
		/// the current path. Text that does resolve selects that node with the SelectPath reason,
		/// resyncs every selection form and moves focus off the editor.
		/// </summary>
		void PathEditTextChangedHandler(string text) {
			if(BreadcrumbDataController.CompareString(text, SelectedItemPath)) {
				UpdateFocus();
				return;
			}
			BreadcrumbNode node = DataController.FindPath(text);
			if(node == null) {
				UpdatePathEdit();
				return;
			}
			DataController.SelectNode(node, BreadcrumbHistoryChangingReason.SelectPath);
			SyncSelection();
			UpdateFocus();
		}
		/// <summary>
		/// Moving focus from the editor to the control lets OnPathEditFocusChanged switch the view
		/// back to Items.
		/// </summary>
		void UpdateFocus() {
			if(PartBreadcrumbPathEdit.IsKeyboardFocusWithin)
				Focus();
		}
		void OnPathEditFocusChanged(object sender, DependencyPropertyChangedEventArgs e) {
			SetActualEditMode((bool)e.NewValue ? BreadcrumbActualEditMode.Path : BreadcrumbActualEditMode.Items);
		}
		void OnPathEditPopupOpened(object sender, RoutedEventArgs e) {
			SetActualEditMode(BreadcrumbActualEditMode.Path);
		}
		/// <summary>
		/// Skipped when nothing changes or when EditMode allows neither this mode nor Both. The
		/// casts compare the two enums by numeric value, so their members must line up.
		/// </summary>
		void SetActualEditMode(BreadcrumbActualEditMode mode) {
			if(ActualEditMode == mode || (EditMode != (BreadcrumbEditMode)mode && EditMode != BreadcrumbEditMode.Both))
				return;
			ActualEditMode = mode;
		}
		/// <summary>
		/// Shows exactly one of the path editor core and the crumbs list. In Path mode the editor
		/// gets focus with all its text selected; in Items mode the editor text is reset if it no
		/// longer matches SelectedItemPath.
		/// </summary>
		void UpdateEditModeState() {
			PartBreadcrumbPathEdit.EditCore.Visibility = MatchEditMode(Visibility.Hidden, Visibility.Visible);
			PartBreadcrumbItemsControl.Visibility = MatchEditMode(Visibility.Visible, Visibility.Hidden);
			if(ActualEditMode == BreadcrumbActualEditMode.Path) {
				PartBreadcrumbPathEdit.Focus();
				PartBreadcrumbPathEdit.SelectAll();
				return;
			}
			if(!IsEditTextSynchronized())
				UpdatePathEdit();
		}
		bool IsEditTextSynchronized() {
			return BreadcrumbDataController.CompareString(SelectedItemPath, PartBreadcrumbPathEdit.EditText);
		}
		/// <summary>
		/// Picks the first value for Items and the second for Path; any other ActualEditMode value
		/// throws.
		/// </summary>
		T MatchEditMode<T>(T crumbsValue, T pathValue) {
			switch(ActualEditMode) {
				case BreadcrumbActualEditMode.Items:
					return crumbsValue;
				case BreadcrumbActualEditMode.Path:
					return pathValue;
				default:
					throw new InvalidOperationException("ActualEditMode property value " + ActualEditMode.ToString());
			}
		}
		void OnSelectedItemImageClick(object sender, RoutedEventArgs e) {
			OnSelectedItemImageClick();
		}
		protected virtual void OnSelectedItemImageClick() {
			SetActualEditMode(BreadcrumbActualEditMode.Path);
		}
		/// <summary>
		/// The click's original source must implement IBreadcrumbItem, because the cast is
		/// unchecked; the event is marked handled so it stops here.
		/// </summary>
		void OnItemClick(object sender, RoutedEventArgs e) {
			e.Handled = true;
			Navigate(((IBreadcrumbItem)e.OriginalSource).BreadcrumbNode);
		}
		/// <summary>
		/// Setting SelectedNode runs OnSelectedNodeChanged, which selects through the controller
		/// with the SelectNode reason and then resyncs.
		/// </summary>
		protected virtual void Navigate(BreadcrumbNode node) {
			SelectedNode = node;
		}
		public void ClearHistory() {
			DataController.ClearHistory();
		}
		/// <summary>
		/// After reloading, the selection is resynchronised, or left pending if initialisation is
		/// in progress.
		/// </summary>
		public void RefreshData() {
			DataController.RefreshData();
			SetSelectionLocker.DoOrPostpone(GetSyncronizationSelectionAction());
		}
		public void BeginDataInit() {
			BeginInit();
		}
		public void EndDataInit() {
			EndInit();
		}
		/// <summary>
		/// Both lockers stay locked until EndInit, so coercion is skipped and selection actions go
		/// through DoOrPostpone while properties are set in any order.
		/// </summary>
		public override void BeginInit() {
			base.BeginInit();
			DataController.BeginDataInit();
			UpdateDataSelectionLocker.Lock();
			SetSelectionLocker.Lock();
		}
		/// <summary>
		/// The controller finishes its own initialisation before the lockers are released, so
		/// pending selection actions run against complete data.
		/// </summary>
		public override void EndInit() {
			base.EndInit();
			DataController.EndDataInit();
			UpdateDataSelectionLocker.Unlock();
			SetSelectionLocker.Unlock();
		}
		/// <summary>
		/// Actions carry a name, which lets SetSelectionLocker tell a selection change apart from a
		/// plain resynchronisation.
		/// </summary>
		BreadcrumbLockerAction GetSetSelectionAction(Action updateDataControllerAction) {
			return new BreadcrumbLockerAction(() => UpdateDataSelection(updateDataControllerAction), BreadcrumbLockerActionName.SetSelection);
		}
		BreadcrumbLockerAction GetSyncronizationSelectionAction() {
			return new BreadcrumbLockerAction(() => SyncSelection(), BreadcrumbLockerActionName.SynchronizeSelection);
		}
		/// <summary>
		/// The guard lets a selection request through only when no sync is already running; it then
		/// applies the request and rewrites every other selection form.
		/// </summary>
		void UpdateDataSelection(Action updateDataControllerAction) {
			UpdateDataSelectionLocker.DoIfNotLocked(() => {
				updateDataControllerAction();
				SyncSelection();
			});
		}
		/// <summary>
		/// Order matters: the node is read from the controller first, and every later step derives
		/// from it. The path text is set before the editor and its suggestions are updated from it.
		/// </summary>
		void SyncSelection() {
			UpdateDataSelectionLocker.DoLockedActionIfNotLocked(() => {
				SyncSelectedNode();
				SyncSelectedItem();
				SyncSelectedNodes();
				SyncSelectedItems();
				SyncSelectedItemPath();
				UpdatePathEdit();
				UpdateSelectedItemImageIsVisible();
				UpdatePredefinedItemsSource();
			});
		}
		void SyncSelectedNode() {
			SetValue(SelectedNodePropertyKey, DataController.SelectedNode);
		}
		/// <summary>
		/// Uses reference comparison and writes with SetCurrentValue, so a binding on SelectedItem
		/// survives.
		/// </summary>
		void SyncSelectedItem() {
			if(SelectedItem != DataController.SelectedNode.Item)
				SetCurrentValue(SelectedItemProperty, DataController.SelectedNode.Item);
		}
		void SyncSelectedNodes() {
			SetValue(SelectedNodesPropertyKey, BreadcrumbDataController.GetNodesPath(DataController.SelectedNode).ToReadOnlyObservableCollection());
		}
		/// <summary>
		/// A null list is replaced by a new ObservableCollection, then filled in place with the
		/// item of each node on the path to the selection. It is left empty when the selection is
		/// empty.
		/// </summary>
		void SyncSelectedItems() {
			if(SelectedItems == null)
				SetCurrentValue(SelectedItemsProperty, new ObservableCollection<object>());
			SelectedItems.Clear();
			if(DataController.IsEmptySelection)
				return;
			foreach(BreadcrumbNode node in BreadcrumbDataController.GetNodesPath(DataController.SelectedNode))
				SelectedItems.Add(node.Item);
		}
		/// <summary>
		/// An empty selection gives a null path. The property is written only when the text
		/// actually differs, which avoids needless change notifications.
		/// </summary>
		void SyncSelectedItemPath() {
			string path = DataController.IsEmptySelection ? null : BreadcrumbDataController.GetPath(DataController.SelectedNode, SelectedItemPathSeparator);
			if(!BreadcrumbDataController.CompareString(SelectedItemPath, path))
				SetCurrentValue(SelectedItemPathProperty, path);
		}
		/// <summary>
		/// The editor text is written under UpdatePathEditLocker, so OnPathEditTextChanged ignores
		/// the write and any error shown in the editor is cleared.
		/// </summary>
		void UpdatePathEdit() {
			if(PartBreadcrumbPathEdit == null)
				return;
			UpdatePathEditLocker.DoLockedAction(() => {
				PartBreadcrumbPathEdit.Text = SelectedItemPath;
				PartBreadcrumbPathEdit.ClearError();
				UpdatePathEditSource(SelectedItemPath);
			});
		}
		/// <summary>
		/// The list is always cleared. It is refilled from DataController.Navigate only through
		/// DoIfNotLocked on the same locker that UpdatePathEdit holds while calling this.
		/// </summary>
		void UpdatePathEditSource(string path) {
			PathEditSourceCollection.Clear();
			UpdatePathEditLocker.DoIfNotLocked(() => UpdatePathEditSourceCore(path));
		}
		void UpdatePathEditSourceCore(string path) {
			DataController.Navigate(path).ForEach(node => PathEditSourceCollection.Add(node));
		}
		/// <summary>
		/// An explicit ShowSelectedItemImage wins. When it is null, the image shows only if the
		/// selected node has one: null with an image gives Visible, and null without one gives
		/// Collapsed.
		/// </summary>
		void UpdateSelectedItemImageIsVisible() {
			if(PartBreadcrumbSelectedItemImage == null)
				return;
			bool isImageVisible = ShowSelectedItemImage ?? SelectedNode.Image != null;
			PartBreadcrumbSelectedItemImage.Visibility = isImageVisible ? Visibility.Visible : Visibility.Collapsed;
		}
		/// <summary>
		/// The root-switching list appears only when allowed and when something is selected; its
		/// entries are always the root node's children.
		/// </summary>
		void UpdatePredefinedItemsSource() {
			if(PartBreadcrumbItemsControl == null)
				return;
			PartBreadcrumbItemsControl.ShowPredefinedItemsSource = AllowSwitchRootNodes && !DataController.IsEmptySelection;
			PartBreadcrumbItemsControl.PredefinedItemsSource = DataController.RootNode.ChildNodes;
		}
		/// <summary>
		/// Marking both right-button preview events handled keeps those presses from reaching
		/// handlers further along the route.
		/// </summary>
		protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e) {
			base.OnPreviewMouseRightButtonUp(e);
			e.Handled = true;
		}
		protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) {
			base.OnPreviewMouseRightButtonDown(e);
			e.Handled = true;
		}
		/// <summary>
		/// The adapter's PropertyChanged is wired to the private event, so only the member-name
		/// change handlers can raise it.
		/// </summary>
		event PropertyChangedEventHandler IBreadcrumbDataAdapter.PropertyChanged {
			add { PropertyChanged += value; }
			remove { PropertyChanged -= value; }
		}
		event PropertyChangedEventHandler PropertyChanged;
		void RaisePropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		/// <summary>
		/// The data controller, built with this control as its adapter, asks for display text.
		/// Handlers fill in the event arguments and whatever they leave in DisplayText is returned.
		/// </summary>
		string IBreadcrumbDataAdapter.GetCustomDisplayText(object item) {
			BreadcrumbCustomDisplayTextEventArgs e = new BreadcrumbCustomDisplayTextEventArgs(this, item);
			RaiseEvent(e);
			return e.DisplayText;
		}
		ImageSource IBreadcrumbDataAdapter.GetCustomImage(object item) {
			BreadcrumbCustomImageEventArgs e = new BreadcrumbCustomImageEventArgs(this, item);
			RaiseEvent(e);
			return e.Image;
		}
		/// <summary>
		/// Passes the path segments and the current separator to QueryPath handlers and returns the
		/// breadcrumbs they supply.
		/// </summary>
		IEnumerable<object> IBreadcrumbDataAdapter.QueryPath(IEnumerable<string> path) {
			BreadcrumbQueryPathEventArgs pathArgs = new BreadcrumbQueryPathEventArgs(this, path, SelectedItemPathSeparator);
			RaiseEvent(pathArgs);
			return pathArgs.Breadcrumbs;
		}
	}
}
