using GaltaVan.NetMemProfiler.Core.Serialization;
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Turns the properties of a settings object that carry NmpCoreArgProperty into "/name:value"
    /// command-line switches.
    /// </summary>
    internal static class NmpArgumentsBuilder
    {
        /// <summary>
        /// Appends only the switches whose IsLast equals appendLastArgs, so a call with false and
        /// then one with true puts the IsLast switches at the end. Returns true when any inspected
        /// property is marked IsLast, in either pass.
        /// </summary>
        internal static bool AppendPropertyArgs( object settings, StringBuilder sb, bool appendLastArgs )
        {
            bool hasLastArgs = false;
            // Reflection does not promise property order, so switch order within one pass is not
            // fixed.
            var properties = settings.GetType().GetProperties();
            foreach ( var prop in properties )
            {
                var attrs = prop.GetCustomAttributes( typeof( NmpCoreArgPropertyAttribute ), false );

                foreach ( var o in attrs )
                {
                    var attr = o as NmpCoreArgPropertyAttribute;
                    if ( attr != null && appendLastArgs == attr.IsLast )
                    {
                        // A null property value gives null here and, like an empty string, emits
                        // no switch. Values use ToString: true gives "/dt:True", an enum gives its
                        // member name.
                        var value = prop.GetGetMethod().Invoke( settings, Type.EmptyTypes )?.ToString();

                        if ( !string.IsNullOrEmpty( value ) )
                        {
                            // Switches are separated by single spaces, with nothing before the
                            // first one.
                            if ( sb.Length > 0 )
                                sb.Append( " " );

                            // Quotes wrap the whole switch, not just the value: "my file" for sf
                            // is written as "/sf:my file" inside double quotes.
                            bool quoted = value.Contains( " " );
                            if ( quoted )
                                sb.Append( "\"" );

                            sb.Append( "/" );
                            sb.Append( attr.NmpCoreArg );
                            sb.Append( ":" );
                            sb.Append( value );

                            if ( quoted )
                                sb.Append( "\"" );
                        }
                    }

                    if ( attr.IsLast )
                        hasLastArgs = attr.IsLast;
                }
            }
            return hasLastArgs;
        }
    }

    /// <summary>
    /// Used to specify what NetMemProfiler command-line argument a configuration property corresponds to.
    /// </summary>
    [AttributeUsage( AttributeTargets.Property, AllowMultiple = false )]
    public class NmpCoreArgPropertyAttribute : Attribute
    {
        /// <summary>
        /// nmpCoreArg is the switch name without the leading slash or the trailing colon.
        /// </summary>
        public NmpCoreArgPropertyAttribute( string nmpCoreArg )
        {
            this.NmpCoreArg = nmpCoreArg;
        }

        public string NmpCoreArg { get; set; }

        /// <summary>
        /// Marks a switch for the second pass of AppendPropertyArgs, so it comes after all other
        /// switches.
        /// </summary>
        public bool IsLast { get; set; }
    }

    /// <summary>
    /// Only the DataMember properties travel over the data contract; XmlSerializer writes the
    /// public properties as well.
    /// </summary>
    [DataContract( Name = "Configuration", Namespace = "http://schemas.profiler.example/memprofiler" )]
    [XmlRoot( "Configuration", Namespace = "http://schemas.profiler.example/memprofiler" )]
    public class NmpDataCollectorConfiguration
    {
        /// <summary>
        /// Profiling level used to profile application.
        /// </summary>
        [NmpCoreArgProperty( "pl" )]
        [DefaultValue( null )]
        public ProfilingLevel? ProfilingLevel { get; set; }

        /// <summary>
        /// Left null, no /cr switch is emitted.
        /// </summary>
        [NmpCoreArgProperty( "cr" )]
        [DefaultValue( null )]
        public bool? CollectRealTime { get; set; }

        /// <summary>
        /// Controls whether resources using dispose tracker should be tracked.
        /// </summary>
        [NmpCoreArgProperty( "dt" )]
        [DefaultValue( null )]
        public bool? EnableDisposeTracker { get; set; }

        /// <summary>
        /// Sets how .NET types should be tracked (or not).
        /// </summary>
        [NmpCoreArgProperty( "it" )]
        [DefaultValue( null )]
        public InstanceTracking? InstanceTracking { get; set; }

        /// <summary>
        /// Track heap utilization.
        /// </summary>
        [NmpCoreArgProperty( "hu" )]
        [DefaultValue( null )]
        public bool? TrackHeapUtilization { get; set; }

        /// <summary>
        /// Collect call-stacks for all allocations.
        /// </summary>
        [NmpCoreArgProperty( "callstacks" )]
        [DefaultValue( null )]
        public bool? EnableAllocationCallStacks { get; set; }

        /// <summary>
        /// Disable JIT inlining of managed methods.
        /// </summary>
        [NmpCoreArgProperty( "di" )]
        [DefaultValue( null )]
        public bool? DisableInlining { get; set; }

        /// <summary>
        /// If profiler should listen to CLR resource leak tracking events.
        /// </summary>
        [NmpCoreArgProperty( "rt" )]
        [DefaultValue( null )]
        public bool? EnableResourceTracker { get; set; }

        /// <summary>
        /// Trigger collection of a memory snapshot when memory leak assertion fails.
        /// </summary>
        [NmpCoreArgProperty( "mlc" )]
        [DefaultValue( null )]
        public bool? MemLeakCollectFullSnapshot { get; set; }

        /// <summary>
        /// Halt execution of thread when memory leak assertion fails.
        /// </summary>
        [NmpCoreArgProperty( "mlsu" )]
        [DefaultValue( null )]
        public bool? MemLeakHaltThread { get; set; }

        /// <summary>
        /// Include instance data in profiler messages.
        /// </summary>
        [NmpCoreArgProperty( "iid" )]
        [DefaultValue( null )]
        public bool? IncludeInstanceData { get; set; }

        /// <summary>
        /// Maximum number of snap shots triggered from profiled application.
        /// </summary>
        [NmpCoreArgProperty( "ms" )]
        [DefaultValue( null )]
        public int? MaxTriggeredSnapShots { get; set; }

        /// <summary>
        /// How often an automatic snapshot is collected.
        /// </summary>
        [NmpCoreArgProperty( "ac" )]
        [DefaultValue( null )]
        public int? AutoCollectInterval { get; set; }

        [NmpCoreArgProperty( "ps" )]
        [DefaultValue( null )]
        public bool? TrackPeakMemory { get; set; }

        /// <summary>
        /// Written as a plain integer, e.g. 512 gives "/pst:512"; null omits the switch.
        /// </summary>
        [NmpCoreArgProperty( "pst" )]
        [DefaultValue( null )]
        public int? PeakMemoryThreshold { get; set; }

        /// <summary>
        /// Session end action.
        /// </summary>
        [NmpCoreArgProperty( "se" )]
        [DefaultValue( null )]
        public SessionEndAction? SessionEndAction { get; set; }

        /// <summary>
        /// File name of a session file to load when profiled application is started.
        /// </summary>
        [NmpCoreArgProperty( "sf" )]
        [DefaultValue( null )]
        public String SessionFile { get; set; }

        /// <summary>
        /// Starts as the zero value of SendProfilerSession rather than null, so a new configuration
        /// holds a value for this switch until it is set to null.
        /// </summary>
        [DataMember]
        [NmpCoreArgProperty( "testsession" )]
        [DefaultValue( null )]
        public SendProfilerSession? SendSessionForTestSession { get; set; } = default( SendProfilerSession );

        [DataMember]
        [NmpCoreArgProperty( "testcasesession" )]
        [DefaultValue( null )]
        public SendProfilerSession? SendSessionForTestCase { get; set; } = default( SendProfilerSession );

        /// <summary>
        /// The configuration file used to configure the profiled data collector.
        /// </summary>
        [DataMember]
        [DefaultValue( null )]
        public String ConfigFile { get; set; }

        /// <summary>
        /// The name of the project being profiled.
        /// </summary>
        [DataMember]
        [DefaultValue( null )]
        public String Project { get; set; }
    }
}
