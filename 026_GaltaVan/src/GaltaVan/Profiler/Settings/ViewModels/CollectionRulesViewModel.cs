/*
 * Keeps an editable view of instance data collection rules: a flag to collect instance data, plus
 * optional size limits for strings and arrays. The three fields are the source of truth. A rule
 * collection is built from them on demand and cached in collectionRules, and each setter that
 * changes a field drops that cache and also raises a change for CollectionRules. Assigning
 * CollectionRules goes the other way: InitFromCollectionRules reads the flag and limits out of the
 * given collection, so the collection read back afterwards is a fresh one rebuilt from those
 * values.
 */
using System.Linq;

using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class CollectionRulesViewModel : ObservableBaseWithError
    {
        /// <summary>
        /// Cache of the last built collection; null means the next read of CollectionRules rebuilds
        /// it.
        /// </summary>
        private DataCollectionRuleCollection? collectionRules;
        private bool collectInstanceData;
        /// <summary>
        /// A null limit means no size rule for that kind of object is built, or none was found when
        /// loading.
        /// </summary>
        private long? maxStringSize;
        private long? maxArraySize;

        public CollectionRulesViewModel()
        {
        }

        public bool CollectInstanceData
        {
            get
            {
                return collectInstanceData;
            }
            set
            {
                if (collectInstanceData != value)
                {
                    collectInstanceData = value;
                    collectionRules = null;
                    RaisePropertyChanged(nameof(CollectInstanceData));
                    RaisePropertyChanged(nameof(CollectionRules));
                }
            }
        }

        public DataCollectionRuleCollection CollectionRules
        {
            get
            {
                if (collectionRules == null)
                {
                    collectionRules = CreateCollectionRules();
                }

                return collectionRules;
            }
            set
            {
                // Clearing the cache first makes the next get rebuild from the fields that
                // InitFromCollectionRules sets, instead of handing back the passed collection
                // itself.
                collectionRules = null;
                InitFromCollectionRules(value);
                // InitFromCollectionRules writes the size fields directly, without notifications,
                // so their changes are raised here.
                RaisePropertyChanged(nameof(MaxArraySize));
                RaisePropertyChanged(nameof(MaxStringSize));
                RaisePropertyChanged(nameof(CollectionRules));
            }
        }

        public long? MaxStringSize
        {
            get
            {
                return maxStringSize;
            }
            set
            {
                if (maxStringSize != value)
                {
                    maxStringSize = value;
                    collectionRules = null;
                    RaisePropertyChanged(nameof(MaxStringSize));
                    RaisePropertyChanged(nameof(CollectionRules));
                }
            }
        }

        public long? MaxArraySize
        {
            get
            {
                return maxArraySize;
            }
            set
            {
                if (maxArraySize != value)
                {
                    maxArraySize = value;
                    collectionRules = null;
                    RaisePropertyChanged(nameof(MaxArraySize));
                    RaisePropertyChanged(nameof(CollectionRules));
                }
            }
        }

        protected override void ValidateCore(ModelValidator validator, string changedProperty)
        {
            base.ValidateCore(validator, changedProperty);
            // With a null value both lifted comparisons are false. A value such as 3,000,000,000
            // also fails, since the rule's Size takes an int.
            validator.UpdateError(
                nameof(MaxArraySize),
                MaxArraySize >= 0 && MaxArraySize <= int.MaxValue,
                string.Format(ProfilerCultureInfo.CurrentCulture, "Value must be between 0 and {0:N0}", int.MaxValue));
            validator.UpdateError(
                nameof(MaxStringSize),
                MaxStringSize >= 0 && MaxStringSize <= int.MaxValue,
                string.Format(ProfilerCultureInfo.CurrentCulture, "Value must be between 0 and {0:N0}", int.MaxValue));
        }

        private DataCollectionRuleCollection CreateCollectionRules()
        {
            // Rules are built in this order: a string size rule if MaxStringSize has a value, then
            // an array size rule if MaxArraySize has one, then a Never rule for any class. For
            // example, MaxStringSize 1000 with MaxArraySize null gives two rules: strings
            // AlwaysIfSizeLess 1000, then Any Never.
            DataCollectionRuleCollection rules = new DataCollectionRuleCollection(false);
            rules.CollectInstances = CollectInstanceData;

            if (maxStringSize.HasValue)
            {
                var r = new DataCollectionRule()
                {
                    DataCollection = InstanceDataCollection.AlwaysIfSizeLess,
                    Size = (int)maxStringSize.Value
                };
                r.AddClass(new DataCollectionClass(CollectionClassType.String));
                rules.Add(r);
            }

            if (maxArraySize.HasValue)
            {
                var r = new DataCollectionRule()
                {
                    DataCollection = InstanceDataCollection.AlwaysIfSizeLess,
                    Size = (int)maxArraySize.Value
                };
                r.AddClass(new DataCollectionClass(CollectionClassType.Array));
                rules.Add(r);
            }

            // Don't collect data for remaining classes
            var r2 = new DataCollectionRule()
            {
                DataCollection = InstanceDataCollection.Never,
            };
            r2.AddClass(new DataCollectionClass(CollectionClassType.Any));
            rules.Add(r2);

            return rules;
        }

        public void InitFromCollectionRules(DataCollectionRuleCollection? collectionRules)
        {
            if (collectionRules != null)
            {
                // This goes through the property setter, so a change of the flag also raises its
                // notifications and clears the cache.
                CollectInstanceData = collectionRules.CollectInstances;

                // Picks the one rule whose classes are exactly one String class. A rule with other
                // classes or a null class array does not match, and SingleOrDefault throws if
                // several rules match.
                var stringRule = collectionRules.SingleOrDefault(
                    r =>
                    {
                        var c = r.GetClasses();
                        return c?.Length == 1 && c[0].ClassType == CollectionClassType.String;
                    });

                // If no rule matches, or the matching rule has any setting other than
                // AlwaysIfSizeLess, no string limit is kept.
                if (stringRule?.DataCollection == InstanceDataCollection.AlwaysIfSizeLess)
                {
                    maxStringSize = stringRule.Size;
                }
                else
                {
                    maxStringSize = null;
                }

                var arrayRule = collectionRules.SingleOrDefault(
                    r =>
                    {
                        var c = r.GetClasses();
                        return c?.Length == 1 && c[0].ClassType == CollectionClassType.Array;
                    });


                if (arrayRule?.DataCollection == InstanceDataCollection.AlwaysIfSizeLess)
                {
                    maxArraySize = arrayRule.Size;
                }
                else
                {
                    maxArraySize = null;
                }
            }
            else
            {
                // A null collection resets the page to no instance data and no size limits.
                CollectInstanceData = false;
                maxStringSize = null;
                maxArraySize = null;
            }
        }
    }
}
