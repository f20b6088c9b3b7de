/*
 * Routes real-time series lookups to a set of factories gathered by MEF composition, each keyed by
 * its own Id. The constructor loads the imported factories into a dictionary once. Description and
 * availability lookups pick one factory with GetFactory and ask it about each source in list
 * order, returning the first non-null description or true. The listing methods walk every factory
 * instead, concatenating their items or merging their categories by full key. A null source list,
 * an unknown factory id or no matching source yields null or false rather than an exception.
 */
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.Series
{
    public class RealTimeSeriesFactoryManager
    {
        /// <summary>
        /// Assigned by ComposeParts in the constructor and read only there; the constructor still
        /// guards against it being null.
        /// </summary>
        [ImportMany( typeof( RealTimeSeriesFactory ) )]
        private IEnumerable<RealTimeSeriesFactory> registeredFactories;
        /// <summary>
        /// Lookup table used by every per-factory query; holds one entry per factory id.
        /// </summary>
        private readonly Dictionary<RealTimeSeriesFactoryId, RealTimeSeriesFactory> factories = new Dictionary<RealTimeSeriesFactoryId, RealTimeSeriesFactory>();

        internal RealTimeSeriesFactoryManager()
        {
            // Composition must run before the loop below, since it is what assigns
            // registeredFactories.
            GaltaVan.ComponentModel.InstanceFactory.Current.ComposeParts( this );
            if(registeredFactories != null)
            {
                foreach(var factory in registeredFactories)
                {
                    // Dictionary.Add throws ArgumentException when two imported factories report
                    // the same Id, so factory ids must be unique.
                    this.factories.Add( factory.Id, factory );
                }
            }
        }

        public RealTimeSeriesFactory GetFactory( RealTimeSeriesFactoryId factoryId )
        {
            RealTimeSeriesFactory factory;
            // TryGetValue leaves factory null for an unregistered id, so callers get null instead
            // of a KeyNotFoundException.
            this.factories.TryGetValue( factoryId, out factory );
            return factory;
        }

        public async Task<RealTimeItemDescription> GetItemDescriptionAsync( IReadOnlyList<RealTimeSource> availableSources, 
            RealTimeSeriesFactoryId factoryId, string itemKey, NameProvider nameProvider )
        {
            if(availableSources != null)
            {
                var factory = this.GetFactory( factoryId );
                if(factory != null)
                {
                    // Sources are queried one at a time in list order. For sources [A, B], if A
                    // returns null and B returns a description, B's description is returned and
                    // any later sources are not asked.
                    foreach(RealTimeSource source in availableSources)
                    {
                        var description = await factory.GetItemDescriptionAsync( source, itemKey, nameProvider ).WithContext();
                        if(description != null)
                            return description;
                    }
                }
            }

            return null;
        }

        public async Task<RealTimeSeriesDescription> GetSeriesDescriptionAsync( IReadOnlyList<RealTimeSource> availableSources,
            RealTimeSeriesFactoryId factoryId, string seriesKey, NameProvider nameProvider )
        {
            if( availableSources != null )
            {
                var factory = this.GetFactory(factoryId);
                if( factory != null )
                {
                    foreach( RealTimeSource source in availableSources )
                    {
                        // Same first-match search as the item lookup, but it asks the factory for
                        // a series description.
                        var description = await factory.GetSeriesDescriptionAsync( source, seriesKey, nameProvider ).WithContext();
                        if( description != null )
                            return description;
                    }
                }
            }

            return null;
        }

        public async Task<RealTimeGroupDescription> GetGroupDescriptionAsync( IReadOnlyList<RealTimeSource> availableSources,
            RealTimeSeriesFactoryId factoryId, string groupKey, NameProvider nameProvider )
        {
            if( availableSources != null )
            {
                var factory = this.GetFactory(factoryId);
                if( factory != null )
                {
                    foreach( RealTimeSource source in availableSources )
                    {
                        // Same first-match search, asking the factory for a group description.
                        var description = await factory.GetGroupDescriptionAsync( source, groupKey, nameProvider ).WithContext();
                        if( description != null )
                            return description;
                    }
                }
            }

            return null;
        }

        public async Task<RealTimeSeriesDescription> GetSeriesDescriptionAsync( 
            IReadOnlyList<RealTimeSource> availableSources,
            RealTimeSeriesSettings seriesSettings, 
            NameProvider nameProvider )
        {
            // GetDescriptionAsync picks the series or group call from the runtime type of the
            // settings. The as cast turns any result that is not a RealTimeSeriesDescription into
            // null.
            var description = await this.GetDescriptionAsync( availableSources, seriesSettings, nameProvider ).ContextFree();
            return description as RealTimeSeriesDescription;
        }

        public async Task<RealTimeGroupDescription> GetGroupDescriptionAsync( 
            IReadOnlyList<RealTimeSource> availableSources,
            RealTimeSeriesGroup group, 
            NameProvider nameProvider )
        {
            var description = await this.GetDescriptionAsync( availableSources, group, nameProvider ).ContextFree();
            return description as RealTimeGroupDescription;
        }

        public bool IsItemAvailable( IReadOnlyList<RealTimeSource> availableSources, RealTimeItemSettings settings )
        {
            // The settings must not be null, because FactoryId and ItemKey are read from it
            // directly.
            return this.IsItemAvailable( availableSources, settings.FactoryId, settings.ItemKey );
        }

        public bool IsItemAvailable( IReadOnlyList<RealTimeSource> availableSources, RealTimeSeriesFactoryId factoryId, string itemKey )
        {
            if( availableSources != null )
            {
                var factory = this.GetFactory( factoryId );
                if( factory != null )
                {
                    foreach( RealTimeSource source in availableSources )
                    {
                        // This check is synchronous, unlike the description lookups, and it stops
                        // at the first source that reports the item.
                        if(factory.IsItemAvailable( source, itemKey))
                            return true;
                    }
                }
            }

            return false;
        }

        public async Task<RealTimeItemDescription> GetDescriptionAsync( IReadOnlyList<RealTimeSource> availableSources, RealTimeItemSettings settings, NameProvider nameProvider )
        {
            if(availableSources != null )
            {
                var factory = this.GetFactory( settings.FactoryId );
                if( factory != null )
                {
                    foreach( RealTimeSource source in availableSources )
                    {
                        RealTimeItemDescription description = null;
                        // The runtime type of the settings chooses the factory method. Any other
                        // subclass throws NotSupportedException, but only when the factory exists
                        // and there is at least one source; otherwise null is returned without
                        // checking the type.
                        if( settings is RealTimeSeriesSettings )
                        {
                            description = await factory.GetSeriesDescriptionAsync( source, settings.ItemKey, nameProvider ).WithContext();
                        }
                        else if( settings is RealTimeSeriesGroup )
                        {
                            description = await factory.GetGroupDescriptionAsync( source, settings.ItemKey, nameProvider ).WithContext();
                        }
                        else
                        {
                            throw new NotSupportedException( "Unknown RealTimeItemSettings type." );
                        }

                        if( description != null )
                            return description;
                    }
                }
            }

            return null;
        }

        public async Task<RealTimeItemDescription[]> GetAvailableItemsAsync( RealTimeSource realTimeSource,
                RealTimeSeriesFactoryId factoryId, string categoryKey, NameProvider nameProvider,
                CancellationToken cancellationToken )
        {
            List<RealTimeItemDescription> descriptions = new List<RealTimeItemDescription>();

            foreach( var factory in this.factories.Values )
            {
                // RealTimeSeriesFactoryId.Empty means every factory contributes. Any other id
                // keeps only the factory with that id, so an unknown id gives an empty array.
                if( factoryId != RealTimeSeriesFactoryId.Empty && factoryId != factory.Id )
                    continue;

                // Factories are awaited one after another, each receiving the same cancellation
                // token. Their results are appended in the order the dictionary enumerates its
                // values.
                var subset =await factory.GetAvailableItemsAsync( realTimeSource, categoryKey, 
                        nameProvider, cancellationToken );
                
                descriptions.AddRange( subset );
            }

            return descriptions.ToArray();
        }

        public async Task<RealTimeSeriesCategory[]> GetAvailableCategoriesAsync( 
            RealTimeSource realTimeSource,
            CancellationToken cancellationToken )
        {
            // Keyed by FullKey so that a category reported by several factories appears only once.
            var categories = new Dictionary<FullRealTimeItemKey, RealTimeSeriesCategory>();

            foreach( var factory in factories.Values )
            {
                foreach( var category in await factory.GetAvailableCategoriesAsync( realTimeSource, cancellationToken )) 
                {
                    // The first factory to report a given full key wins, and later duplicates are
                    // ignored.
                    if( !categories.ContainsKey( category.FullKey ) )
                        categories.Add( category.FullKey, category );
                }
            }

            return categories.Values.ToArray();
        }
    }
}
