/*
 * Backs the "Add real-time series" flyout: it lists the available categories or series for the
 * current sources and turns the user's pick into new series or group view models. Setting
 * SeriesSources starts a reload, of categories when no category was passed in and of series
 * descriptions otherwise, and choosing a Category also reloads the descriptions. Both loads share
 * seriesUpdateOp, so starting one cancels whichever is still running. Selecting an item builds
 * settings through SummaryViewModel and hands the result to SetSeries; picking a group with a
 * default child selects that child instead.
 */
using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Threading;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;


namespace GaltaVan.Profiler.RealTime.ViewModels
{
	public class AddRealTimeSeriesViewModel : RealTimeSeriesSettingsViewModel
	{
        /// <summary>
        /// Category passed to the constructor; when null, the user must pick one and SeriesSources
        /// loads categories instead of series.
        /// </summary>
        private readonly RealTimeSeriesCategorySettings initialCategory;
        private IReadOnlyList<RealTimeSource> seriesSources;
        private readonly RealTimeSeriesFactoryManager seriesFactoryManager;
        private RealTimeItemDescriptionItem selectedItem;
		/// <summary>
		/// The pending load, shared by both Begin methods; cleared when it finishes only if no
		/// newer load has replaced it.
		/// </summary>
		private AsyncOp seriesUpdateOp;

		public AddRealTimeSeriesViewModel(RealTimeSummaryViewModel realTimeViewModel, 
            RealTimeSeriesFactoryManager seriesFactoryManager,
            RealTimeSeriesCategorySettings category, bool onlyLayout) :
		   base(realTimeViewModel, seriesFactoryManager, category, onlyLayout)
		{
			this.initialCategory = category;
			this.seriesFactoryManager = seriesFactoryManager;
			this.CategorySettings = category;
			// The selector is shown only when no category was supplied.
			this.CategorySelectorVisible = category == null;
        }

		public static AddRealTimeSeriesViewModel Create(RealTimeSummaryViewModel realTimeViewModel, 
            RealTimeSeriesFactoryManager seriesFactoryManager,
            RealTimeSeriesCategorySettings category, bool onlyLayout)
		{
			// Builds the instance through the DevExpress POCO factory, which generates the proxy
			// that makes the virtual properties raise change notifications and call
			// OnCategoryChanged.
			return ViewModelSource.Factory(
				(RealTimeSummaryViewModel vm, RealTimeSeriesFactoryManager sfm, RealTimeSeriesCategorySettings c, bool ol) 
                => new AddRealTimeSeriesViewModel(vm, sfm, c, ol))
				.Invoke(realTimeViewModel, seriesFactoryManager, category, onlyLayout);
		}

		public virtual RealTimeSeriesCategory Category { get; set; }

		public virtual RealTimeSeriesCategorySettings CategorySettings { get; set; }

		public override string Title
		{
			get { return "Add real-time series"; }
		}

		/// <summary>
		/// Runs when Category changes: it rebuilds CategorySettings from the category's factory id,
		/// key and name, or clears it, and then reloads the series list.
		/// </summary>
		protected void OnCategoryChanged()
		{
			if (this.Category != null)
				this.CategorySettings = new RealTimeSeriesCategorySettings(Category.FactoryId, Category.Key, Category.Name);
			else
				this.CategorySettings = null;

			BeginUpdateAvailableSeriesDescriptions();
			// CategorySelected is computed from CategorySettings, so its change has to be raised
			// by hand.
			this.RaisePropertyChanged("CategorySelected");
		}

		public bool CategorySelected => this.CategorySettings != null;

		public bool CategorySelectorVisible { get; }

		public IReadOnlyList<RealTimeSource> SeriesSources
		{
			get => this.seriesSources;
			set
			{
				// Assigning the same list again does not start a reload.
				if (seriesSources != value)
				{
					this.seriesSources = value;
					if (this.initialCategory == null)
					{
						BeginUpdateAvailableCategories();
					}
					else
						BeginUpdateAvailableSeriesDescriptions();
				}
			}
		}

		public RealTimeItemDescriptionItem SelectedItem
		{
			get => selectedItem;
			set
			{
				if (selectedItem != value)
				{
					selectedItem = value;
					if (selectedItem != null)
					{
						SeriesPresentationType presentationType = selectedItem.IconInfo.PresentationType;
						ValueSeriesPresentationStyle presentationStyle = selectedItem.IconInfo.ValueSeriesPresentationStyle;
						// A group item with a default child is replaced by that child. The nested
						// assignment raises "SelectedItem" itself, so the return skips a second
						// notification.
						if (selectedItem.Value is RealTimeGroupDescription groupDescr)
						{
							var existingGroupItem = selectedItem.ChildItems.FirstOrDefault(c => c.IsDefault);
							if (existingGroupItem != null)
							{
								SelectedItem = existingGroupItem;
								return;
							}
							else
							{
								RealTimeSeriesGroup groupSettings = this.SummaryViewModel.CreateNewGroupSettings(groupDescr, presentationType, presentationStyle);
								RealTimeGroupViewModel newGroup = RealTimeGroupViewModel.Create(groupDescr, groupSettings, CategorySettings);
								SetSeries(new[] { newGroup });
							}
						}
						else
						{
							RealTimeSeriesDescription seriesDescr = selectedItem.Value as RealTimeSeriesDescription;
							RealTimeSeriesSettings seriesSettings = this.SummaryViewModel.CreateNewSeriesSettings(seriesDescr, null, presentationType, presentationStyle);
							RealTimeSeriesViewModel newSeries = RealTimeSeriesViewModel.Create(seriesDescr, seriesSettings, CategorySettings);

							// A series that belongs to a group is wrapped in a new group view
							// model whose settings contain the series settings, and the two are
							// linked both ways.
							if(seriesDescr.Group != null)
							{
								RealTimeSeriesGroup groupSettings = this.SummaryViewModel.CreateNewGroupSettings(seriesDescr.Group, presentationType, presentationStyle);
								groupSettings.AddSeries(seriesSettings);
								RealTimeGroupViewModel newGroup = RealTimeGroupViewModel.Create(seriesDescr.Group, 
									groupSettings, CategorySettings);
								newGroup.ChildItems.Add(newSeries);
								newSeries.Group = newGroup;
							}

							SetSeries(new[] { newSeries });

						}
					}
					this.RaisePropertyChanged("SelectedItem");
				}
			}
		}

		/// <summary>
		/// On a SelectedItem change the title, the color and the list of offered series types are
		/// refreshed; the types are updated only while an item is selected.
		/// </summary>
		protected override void RaisePropertyChanged(PropertyType propertyType, [CallerMemberName]string memberName = "")
		{
			base.RaisePropertyChanged(propertyType, memberName);
			switch (memberName)
			{
				case "SelectedItem":
					this.UpdateProperty("Title");
                    this.UpdateProperty("Color");
					UpdateAvailableSeriesTypes(this.SelectedItem != null);
                    break;

			}
		}

		private void BeginUpdateAvailableCategories()
		{
			// Cancels the previous load before replacing it, so a slow earlier load cannot
			// overwrite the newer result.
			seriesUpdateOp?.Cancel();
			seriesUpdateOp = null;
			var opInfo = new OpInfo();
			AsyncOp op = seriesUpdateOp = 
					new AsyncOp(UpdateAvailableCategoriesAsync(opInfo.CancellationToken), 
					opInfo);
            op.GetResult(res =>
            {
                // The reference check stops a load that finishes late from clearing a newer op.
                if (op == this.seriesUpdateOp)
                    this.seriesUpdateOp = null;
            });
        }

		/// <summary>
		/// Sources are queried one at a time. Categories are de-duplicated by Name, so the first
		/// source that reports a name wins: if two sources both report "CPU", only the first
		/// source's category is kept.
		/// </summary>
		async Task UpdateAvailableCategoriesAsync(CancellationToken cancellationToken)
		{
			if (this.seriesSources != null)
			{
				var allCategories = new List<RealTimeSeriesCategory>();

				HashSet<string> categoryNames = new HashSet<string>();
				foreach (var source in this.seriesSources)
				{
					var availableCategories = await this.seriesFactoryManager.GetAvailableCategoriesAsync(source, cancellationToken);
					foreach (var c in availableCategories)
					{
						if(categoryNames.Add(c.Name))
						{ 
							allCategories.Add(c);
						}
					}
				}

				// A cancelled load stops here without assigning AvailableCategories.
				cancellationToken.ThrowIfCancellationRequested();
				AvailableCategories = allCategories.Select(c => new CategoryItem(c)).ToArray();
			}
			else
				this.AvailableCategories = Collections.ArrayUtilities<CategoryItem>.Empty;
		}

		private void BeginUpdateAvailableSeriesDescriptions()
		{
			seriesUpdateOp?.Cancel();
			seriesUpdateOp = null;
			var opInfo = new OpInfo();
			AsyncOp op = seriesUpdateOp =
					new AsyncOp(UpdateAvailableSeriesDescriptionsAsync(opInfo.CancellationToken),
					opInfo);
            op.GetResult(res =>
			{
				if (op == this.seriesUpdateOp)
					this.seriesUpdateOp = null;
			});
		}

		/// <summary>
		/// Builds a flat list of groups and series for the chosen category across all sources.
		/// requestedItems is keyed by FullItemKey, so an item reported by several sources appears
		/// only once, and a group's series are attached to it as children.
		/// </summary>
		async Task UpdateAvailableSeriesDescriptionsAsync(CancellationToken cancellationToken)
		{
			if (this.SeriesSources != null)
			{
				List<RealTimeItemDescriptionItem> allItems = new List<RealTimeItemDescriptionItem>();
				Dictionary<FullRealTimeItemKey, RealTimeItemDescriptionItem> requestedItems = new Dictionary<FullRealTimeItemKey, RealTimeItemDescriptionItem>();
				RealTimeSeriesFactoryId factoryId = RealTimeSeriesFactoryId.Empty;
				string categoryKey = null;

                // CategorySettings takes precedence over Category. If neither is set, categoryKey
                // stays null, nothing is queried and the list ends up empty.
                if (this.CategorySettings != null)
                {
					factoryId = this.CategorySettings.FactoryId;
					categoryKey = this.CategorySettings.CategoryKey;
                    
                }
				else if (Category != null)
                {
					factoryId = this.Category.FactoryId;
					categoryKey = this.Category.Key;
				}

				if (categoryKey != null)
				{
					foreach (var source in this.SeriesSources)
					{
						var availableItems = await this.seriesFactoryManager.GetAvailableItemsAsync(source, factoryId, categoryKey, NameProvider, cancellationToken);
						cancellationToken.ThrowIfCancellationRequested();
						
						foreach (var item in availableItems)
						{
							if (item is RealTimeGroupDescription groupDescr)
							{
								SeriesPresentationType presentationType = 0;
								ValueSeriesPresentationStyle valueSeriesPresentationStyle = 0;
								Color groupColor;

								// A group seen for the first time gets its look from the current
								// group settings, if any. A presentation type of 0 falls back to
								// the description's defaults, and a style of 0 falls back to the
								// common default for that type.
								if (!requestedItems.TryGetValue(groupDescr.FullItemKey, out RealTimeItemDescriptionItem groupItem))
								{
									var group = this.GetCurrentGroup(groupDescr);
									if (group != null)
									{
										presentationType = group.PresentationType;
										valueSeriesPresentationStyle = group.ValueSeriesPresentationStyle;
									}

									if (presentationType == 0)
									{
										presentationType = groupDescr.DefaultPresentationType;
										valueSeriesPresentationStyle = groupDescr.DefaultPresentationStyle;
									}
									if (valueSeriesPresentationStyle == 0)
									{
										valueSeriesPresentationStyle = RealTimeSeriesCommon.GetDefaultStyle(presentationType, groupDescr);
									}

									// The color index comes from the current group, then the
									// description's default, and only then from a newly allocated
									// index. For example, a group with no settings and a null
									// DefaultColorIndex gets GetNewColorIndex. A missing palette
									// yields UnknownColor.
									int? colorIndex = group?.ColorIndex ?? groupDescr.DefaultColorIndex;
									if (!colorIndex.HasValue)
										colorIndex = this.SummaryViewModel.GetNewColorIndex(groupDescr);

									groupColor = this.PaletteProvider.GetPalette(groupDescr.ColorPaletteKey)?.GetColor(colorIndex.Value) ?? UnknownColor;

									groupItem = new RealTimeItemDescriptionItem(new RealTimeSeriesIconInfo(presentationType, valueSeriesPresentationStyle, groupColor),
										 groupDescr, this.GetItemTitle);
									allItems.Add(groupItem);
									requestedItems.Add(groupDescr.FullItemKey, groupItem);
								}
								else
								{
									// A group already added from an earlier source reuses the
									// stored icon so its series inherit the same look.
									groupColor = groupItem.IconInfo.Color;
									presentationType = groupItem.IconInfo.PresentationType;
									valueSeriesPresentationStyle = groupItem.IconInfo.ValueSeriesPresentationStyle;
								}

								var groupedSeriesDescrs = groupDescr.Factory.GetAvailableGroupSeries(source, groupDescr, NameProvider);
								cancellationToken.ThrowIfCancellationRequested();

								bool hasDefault = false;
								RealTimeItemDescriptionItem defaultItem = null;

								foreach (RealTimeSeriesDescription seriesDescr in groupedSeriesDescrs)
								{
									if (!requestedItems.TryGetValue(seriesDescr.FullItemKey, out RealTimeItemDescriptionItem seriesItem))
									{
										// A child keeps the group's presentation type only if that
										// type is valid for the child's value type, and the
										// group's style only if it suits the child's continuous
										// and discrete data; otherwise the child uses its own
										// defaults.
										SeriesPresentationType seriesPresentationType = seriesDescr.DefaultPresentationType;
										if (RealTimeSeriesCommon.IsValidPresentationType(seriesDescr.ValueType, presentationType))
											seriesPresentationType = presentationType;

										ValueSeriesPresentationStyle presentationStyle;
										if (RealTimeSeriesCommon.IsValidPresentationStyles(seriesPresentationType,
											seriesDescr.HasContinuousData, seriesDescr.HasDiscreteData, valueSeriesPresentationStyle))
											presentationStyle = valueSeriesPresentationStyle;
										else
											presentationStyle = RealTimeSeriesCommon.GetDefaultStyle(seriesPresentationType, seriesDescr);

										int colorIndex = this.SummaryViewModel.GetNewColorIndex(seriesDescr);
										// The group may derive a palette from its color; otherwise
										// the series' own palette key is used.
										var palette = groupDescr.GetColorPalette(groupColor) ?? PaletteProvider.GetPalette(seriesDescr.ColorPaletteKey);
										var seriesColor = palette?.GetColor(colorIndex) ?? UnknownColor;

										seriesItem = new RealTimeItemDescriptionItem(
											new RealTimeSeriesIconInfo(seriesPresentationType, presentationStyle, seriesColor),
											seriesDescr, GetItemTitle);
										groupItem.AddChild(seriesItem);
										allItems.Add(seriesItem);
										requestedItems.Add(seriesDescr.FullItemKey, seriesItem);

										// Tracks the group's default child; a second default in
										// the same group clears defaultItem.
										if(seriesDescr.IsDefault)
										{
											if (!hasDefault)
											{
												hasDefault = true;
												defaultItem = seriesItem;
											}
											else
											{
												defaultItem = null;
											}
										}
									}

									// The flag set here is what SelectedItem uses to redirect a
									// click on the group to this child.
									if (defaultItem != null)
										defaultItem.IsDefault = true;

								}
							}
							else
							{
								// Anything that is not a group description is cast to a series
								// description, and a failed cast throws.
								var seriesDescr = (RealTimeSeriesDescription)item;
								if (!requestedItems.TryGetValue(seriesDescr.FullItemKey, out RealTimeItemDescriptionItem seriesItem))
								{
									SeriesPresentationType seriesPresentationType = seriesDescr.DefaultPresentationType;
									int colorIndex = this.SummaryViewModel.GetNewColorIndex(seriesDescr);
									Color seriesColor = this.PaletteProvider.GetPalette(seriesDescr.ColorPaletteKey)?.GetColor(colorIndex) ?? UnknownColor;
									var iconInfo = new RealTimeSeriesIconInfo(seriesPresentationType, seriesDescr.DefaultPresentationStyle, seriesColor);
									seriesItem = new RealTimeItemDescriptionItem(iconInfo, seriesDescr, this.GetItemTitle);
									allItems.Add(new RealTimeItemDescriptionItem(iconInfo, seriesDescr, this.GetItemTitle));
									requestedItems.Add(seriesDescr.FullItemKey, seriesItem);
								}
							}
						}
					}
				}

				// The list is published only after every source has been queried.
				AvailableSeriesDescriptions = allItems.ToArray();
			}
			else
            {
				this.AvailableSeriesDescriptions = Collections.ArrayUtilities<RealTimeItemDescriptionItem>.Empty;
			}

		}
	}
}
