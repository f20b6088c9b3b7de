/*
 * Edits data collection rules as three plain settings: whether instance data is collected, and
 * optional size limits for strings and for arrays. Reading CollectionRules builds a rule
 * collection from these settings and caches it. A setter that changes a setting drops the cache
 * and raises change notices for both the setting and CollectionRules. Assigning CollectionRules
 * works the other way, reading the settings back out of the given collection through
 * InitFromCollectionRules.
 */
using System;
using System.Linq;
using GaltaVan.Mvvm;

using GaltaVan.Diagnostics;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Settings.ViewModels {
    public class CollectionRulesViewModel : GaltaVan.ComponentModel.ObservableBase {

        /// <summary>
        /// Like the size setters, this raises notices only when the value actually changes.
        /// </summary>
        public bool CollectInstanceData {
            get {
                return collectInstanceData;
            }
            set {
                if (collectInstanceData != value) {
                    collectInstanceData = value;
                    this.collectionRules = null;
                    this.RaisePropertyChanged("CollectInstanceData");
                    this.RaisePropertyChanged("CollectionRules");
                }
            }
        }

        /// <summary>
        /// Built on first read, and the same instance is returned until a setting changes or a new
        /// collection is assigned.
        /// </summary>
        public DataCollectionRuleCollection CollectionRules {
            get {
                if (collectionRules == null) {
                    collectionRules = CreateCollectionRules();
                }

                return collectionRules;
            }

            // The assigned collection itself is not kept: the next read rebuilds one from the
            // extracted settings, so only the instance flag and the string and array limits carry
            // over.
            set {
                collectionRules = null;
                this.InitFromCollectionRules(value);

                // InitFromCollectionRules writes the size fields directly without notices, so they
                // are raised here; CollectInstanceData goes through its property, which raises its
                // own.
                this.RaisePropertyChanged("MaxArraySize");
                this.RaisePropertyChanged("MaxStringSize");
                this.RaisePropertyChanged("CollectionRules");
                
            }
        }

        public int? MaxStringSize {
            get {
                return maxStringSize;
            }
            set {
                if (maxStringSize != value) {
                    maxStringSize = value;
                    this.collectionRules = null;
                    this.RaisePropertyChanged("MaxStringSize");
                    this.RaisePropertyChanged("CollectionRules");
                }
            }
        }

        public int? MaxArraySize {
            get {
                return maxArraySize;
            }
            set {
                if (maxArraySize != value) {
                    maxArraySize = value;
                    this.collectionRules = null;
                    this.RaisePropertyChanged("MaxArraySize");
                    this.RaisePropertyChanged("CollectionRules");
                }
            }
        }

        /// <summary>
        /// With MaxStringSize 100 and MaxArraySize null this yields a String rule of
        /// AlwaysIfSizeLess 100, followed by an Any rule of Never.
        /// </summary>
        private DataCollectionRuleCollection CreateCollectionRules() {
            DataCollectionRuleCollection rules = new DataCollectionRuleCollection(false);

            // CollectInstanceData clears the cache when it changes, so the rules follow it.
            rules.CollectInstances = CollectInstanceData;

            if (this.maxStringSize.HasValue) {
                var rule = new DataCollectionRule() { DataCollection = InstanceDataCollection.AlwaysIfSizeLess, Size = maxStringSize.Value };
                rule.AddClass(new DataCollectionClass(CollectionClassType.String));
                rules.Add(rule);
            }

            if (this.maxArraySize.HasValue) {
                var rule = new DataCollectionRule() { DataCollection = InstanceDataCollection.AlwaysIfSizeLess, Size = maxArraySize.Value };
                rule.AddClass(new DataCollectionClass(CollectionClassType.Array));
                rules.Add(rule);
            }

            // The catch-all rule is added after the specific ones and is present even when no
            // limit is set.
            var allRule = new DataCollectionRule() { DataCollection = InstanceDataCollection.Never };
            allRule.AddClass(new DataCollectionClass(CollectionClassType.Any));
            rules.Add(allRule);

            return rules;
        }

        /// <summary>
        /// When called directly, MaxStringSize and MaxArraySize change without change notices; only
        /// CollectInstanceData raises one.
        /// </summary>
        public void InitFromCollectionRules(DataCollectionRuleCollection collectionRules) {
            if (collectionRules != null) {
                this.CollectInstanceData = collectionRules.CollectInstances;

                // Matches only rules with exactly one class, of type String. SingleOrDefault
                // returns null when none match and throws InvalidOperationException when more than
                // one does.
                var stringRule = collectionRules.SingleOrDefault(r => {
                    DataCollectionClass[] classes = r.GetClasses();
                    return classes != null && classes.Length == 1 && classes[0].ClassType == CollectionClassType.String;
                });

                // A string rule with any mode other than AlwaysIfSizeLess is read as no limit.
                if (stringRule != null && stringRule.DataCollection == InstanceDataCollection.AlwaysIfSizeLess)
                    this.maxStringSize = stringRule.Size;
                else
                    this.maxStringSize = null;

                var arrayRule = collectionRules.SingleOrDefault(r => {
                    DataCollectionClass[] classes = r.GetClasses();
                    return classes != null && classes.Length == 1 && classes[0].ClassType == CollectionClassType.Array;
                });

                // Same reading as for strings: only an AlwaysIfSizeLess rule sets a limit.
                if (arrayRule != null && arrayRule.DataCollection == InstanceDataCollection.AlwaysIfSizeLess) {
                    this.maxArraySize = arrayRule.Size;
                } else {
                    this.maxArraySize = null;
                }
                
            }else{
                // A null collection resets every setting: no instance data and no limits.
                this.CollectInstanceData = false;
                this.maxStringSize = null;
                this.maxArraySize = null;
            }

        }

        /// <summary>
        /// Null means CollectionRules must be rebuilt on its next read.
        /// </summary>
        private DataCollectionRuleCollection collectionRules;
        private bool collectInstanceData;
        private int? maxStringSize;
        private int? maxArraySize;
    }
}
