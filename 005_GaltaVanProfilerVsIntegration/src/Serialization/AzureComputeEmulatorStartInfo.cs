/*
 * Start settings for profiling under the Azure compute emulator. They extend
 * ProfileProcessStartInfo with project folder, output path, configuration, platform and emulator
 * options. The parameterized constructor fixes ProfilingType to AzureComputeEmulator, which makes
 * the base set AllowedProcesses to All.
 */
using System;
using System.Xml.Serialization;

namespace GaltaVan.Profiler.VsIntegration.Serialization
{
    public class AzureComputeEmulatorStartInfo : ProfileProcessStartInfo
	{
        public AzureComputeEmulatorStartInfo()
        {
        }

        public AzureComputeEmulatorStartInfo(String solutionPath, string projectFolder, string projectName, string projectOutputPath ) :
            base( VsIntegration.Serialization.ProfilingType.AzureComputeEmulator, projectName )
        {
	        // The base constructor ignores name for this profiling type, so solutionPath is put
	        // into ProgramPath here.
	        this.ProgramPath = solutionPath;
            this.ProjectName = projectName;
            this.ProjectFolder = projectFolder;
            ProjectOutputPath = projectOutputPath;
        }

        public string ProjectFolder { get; set; }

        public string ProjectOutputPath { get; set; }

        public string ProjectName { get; set; }

        public string ServiceConfiguration { get; set; }

        public string Configuration { get; set; }

        public string Platform { get; set; }

        public bool UseFullEmulator { get; set; }

        public bool UseIisExpress { get; set; }

        public bool StartStorageEmulator { get; set; }
    }
}
