// Information about this assembly is defined by the following attributes. 
// Change them to the values specific to your project.

using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("NetMemProfilerBase")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("GaltaVan Software AB")]
[assembly: AssemblyProduct("NetMemProfiler 5.7.28.0")]
[assembly: AssemblyCopyright("Copyright © GaltaVan Software AB 2013-2022")]
[assembly: AssemblyTrademark("")]
[assembly: Guid("7c4a7e4b-4925-4d47-8e73-af769fb7481a")]

// The assembly version has the format "{Major}.{Minor}.{Build}.{Revision}".
// The form "{Major}.{Minor}.*" will automatically update the build and revision,
// and "{Major}.{Minor}.{Build}.*" will update just the revision.

[assembly: AssemblyVersion("5.7.28")]
[assembly: AssemblyFileVersion("5.7.28")]
