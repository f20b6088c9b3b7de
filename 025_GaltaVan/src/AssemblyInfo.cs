using System.Reflection;

// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("MemProfilerVsPackage2010")]
[assembly: AssemblyDescription(".Net Memory Profiler - VS 2010 package")]
[assembly: AssemblyCompany("GaltaVan Software AB")]
[assembly: AssemblyProduct("MemProfilerVsPackage2010")]
[assembly: AssemblyCopyright("Copyright © 2007-2013 GaltaVan Software AB")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]


// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision

[assembly: AssemblyVersion("5.5.24.0")]
