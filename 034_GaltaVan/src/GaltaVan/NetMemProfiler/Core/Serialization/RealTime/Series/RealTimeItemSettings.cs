/*
 * Defines the saved layout of a real-time view. A category holds an array of item settings, and
 * each item is either a single series or a group that nests series, a default series and a list of
 * deleted series keys. The classes hold only properties and carry no behaviour. They are marked
 * for both the data contract and XML serializers, so the same object graph can be written with
 * either. Optional values are nullable, so an unset value stays distinct from a real one.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using GaltaVan.Diagnostics;

namespace GaltaVan.NetMemProfiler.Core.Serialization.RealTime.Series
{
    /// <summary>
    /// Every type here shares this namespace, and saved layouts are matched against it, so changing
    /// it stops existing files from loading. The KnownType and XmlInclude attributes let the data
    /// contract and XML serializers rebuild series and group entries held in RealTimeItemSettings arrays. Without
    /// them, those entries fail to deserialize.
    /// </summary>
    [DataContract(Namespace = "http://schemas.profiler.example/memprofiler")]
    [XmlType(Namespace = "http://schemas.profiler.example/memprofiler")]
    [KnownType(typeof(RealTimeSeriesSettings))]
    [KnownType(typeof(RealTimeGroupSettings))]
    [XmlInclude(typeof(RealTimeSeriesSettings))]
    [XmlInclude(typeof(RealTimeGroupSettings))]
    [Serializable]
    public class RealTimeItemSettings
    {
        /// <summary>
        /// XmlSerializer needs an explicit public parameterless constructor to create instances
        /// when reading.
        /// </summary>
        public RealTimeItemSettings()
        {

        }


        [DataMember]
        public String FactoryId { get; set; }
        [DataMember]
        public String SeriesKey { get; set; }
        /// <summary>
        /// XmlSerializer leaves out any property whose value equals its DefaultValue, so unset
        /// optional settings add nothing to the XML, and a null reads back as "no saved value".
        /// </summary>
        [DataMember]
        [DefaultValue(null)]
        public String Color { get; set; }
        [DataMember]
        [DefaultValue(null)]
        public int? ColorIndex { get; set; }
        
        [DataMember]
        [DefaultValue(null)]
        public SeriesPresentationType? PresentationType { get; set; }
        [DataMember]
        [DefaultValue(null)]
        public ValueSeriesPresentationStyle? ValueSeriesPresentationStyle { get; set; }
        [DataMember]
        [DefaultValue(null)]
        public int? AxisOrder { get; set; }

        /// <summary>
        /// Written to XML only when true, since false matches its DefaultValue.
        /// </summary>
        [DataMember]
        [DefaultValue(false)]
        public bool OverrideAccumulationSettings { get; set; }

        [DataMember]
        [DefaultValue(null)]
        public AccumulationSettings AccumulationSettings { get; set; }

        [DataMember]
        [DefaultValue(null)]
        public String DisplayFormat { get; set; }
    }

    [DataContract(Namespace = "http://schemas.profiler.example/memprofiler")]
    [XmlType(Namespace = "http://schemas.profiler.example/memprofiler")]
    [Serializable]
    public class RealTimeSeriesSettings : RealTimeItemSettings
    {

        /// <summary>
        /// The initializer runs only when an object is built through a constructor, which includes
        /// XmlSerializer reads. The data contract serializer creates objects without running
        /// constructors or initializers, so if this member is missing from a data contract file it
        /// reads as false. It has no DefaultValue, so XmlSerializer always writes it.
        /// </summary>
        [DataMember]
        public bool HideIfMatchingSeriesAvailable { get; set; } = true;

        public RealTimeSeriesSettings()
        {

        }

        [DataMember]
        [DefaultValue(null)]
        public bool? IsIncluded {get;set;}
    }

    /// <summary>
    /// Names an item by the pair of factory id and item key. DeletedSeries stores a list of these
    /// pairs.
    /// </summary>
    [DataContract( Namespace = "http://schemas.profiler.example/memprofiler")]
    [XmlType( Namespace = "http://schemas.profiler.example/memprofiler")]
    [Serializable]
    public class FullRealTimeItemKey
    {
        public FullRealTimeItemKey()
        {

        }

        [DataMember]
        public String FactoryId { get; set; }

        [DataMember]
        public String ItemKey { get; set; }
    }

    [DataContract(Namespace = "http://schemas.profiler.example/memprofiler")]
    [XmlType( Namespace = "http://schemas.profiler.example/memprofiler")]
    [Serializable]
    public class RealTimeGroupSettings : RealTimeItemSettings
    {
        public RealTimeGroupSettings()
        {
           
        }

        /// <summary>
        /// Because of XmlElement on the array, XmlSerializer writes each entry as a repeated Series
        /// element directly inside the group, with no wrapping array element.
        /// </summary>
        [DataMember]
        [XmlElement(ElementName = "Series")]
        public RealTimeSeriesSettings[] Series { get; set; }

        [DataMember]
        public RealTimeSeriesSettings DefaultSeries { get; set; }

        [DataMember]
        [DefaultValue(null)]
        public FullRealTimeItemKey[] DeletedSeries { get; set; }

        [DataMember]
        public bool IncludeAllSeries {get;set;}

        [DataMember]
        public bool IsExpanded {get;set;}

        [DataMember]
        [DefaultValue(null)]
        public bool? IsIncluded { get; set; }
    }

    [DataContract( Namespace = "http://schemas.profiler.example/memprofiler")]
    [XmlType( Namespace = "http://schemas.profiler.example/memprofiler")]
    [Serializable]
    public class RealTimeCategorySettings
    {
        public RealTimeCategorySettings()
        {

        }

        /// <summary>
        /// Entries are written as repeated Items elements, and derived entries carry an xsi:type.
        /// Only subclasses named in the base class's XmlInclude list can be read back.
        /// </summary>
        [DataMember]
        [XmlElement(ElementName="Items")]
        public RealTimeItemSettings[] Items { get; set; }

        [DataMember]
        public bool IsExpanded { get; set; }
    }

    [DataContract(Namespace = "http://schemas.profiler.example/memprofiler")]
    [XmlType(Namespace = "http://schemas.profiler.example/memprofiler")]
    [Serializable]
    public class AccumulationSettings
    {
        public AccumulationSettings()
        {
        }

        [DataMember]
        public double AveragingWindow { get; set; }
        [DataMember]
        public double AccumulationInterval { get; set; }
        [DataMember]
        public double RecentDataAccumulationInterval { get; set; }
    }
}
