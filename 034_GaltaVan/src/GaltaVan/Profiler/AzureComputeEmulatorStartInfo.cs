using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Start info of a cloud service project run in the Azure compute emulator.
    /// </summary>
    public class AzureComputeEmulatorStartInfo : ProfileProcessStartInfo
    {
        /// <summary>
        /// The project name goes both to the base and to ProjectName.
        /// </summary>
        public AzureComputeEmulatorStartInfo(string projectName)
            : base(ProfilingType.AzureComputeEmulator, projectName)
        {
            this.ProjectName = projectName;
        }

        public AzureComputeEmulatorStartInfo(string solutionPath, string projectFolder, string projectName, string projectOutputPath)
            : this(projectName)
        {
            this.SolutionPath = solutionPath;
            this.ProjectFolder = projectFolder;
            this.ProjectOutputPath = projectOutputPath;
        }

        public string SolutionPath { get; set; }

        public string ProjectName { get; set; }

        public string ProjectFolder { get; set; }

        public string ProjectOutputPath { get; set; }

        public string ServiceConfiguration { get; set; }

        public string Configuration { get; set; }

        public string Platform { get; set; }

        public bool UseFullEmulator { get; set; }

        public bool UseIisExpress { get; set; }

        public bool StartStorageEmulator { get; set; }

        public override ProfileProcessStartInfo Clone()
        {
            // ProjectName satisfies the constructor; Assign then copies the base state and every
            // property, so the clone matches the source.
            var clone = new AzureComputeEmulatorStartInfo(this.ProjectName);
            clone.Assign(this);
            return clone;
        }

        /// <summary>
        /// Throws for any other start-info type. Returns true if any value differed.
        /// </summary>
        public override bool Assign(ProfileProcessStartInfo other)
        {
            if (!(other is AzureComputeEmulatorStartInfo azureInfo))
                throw new InvalidOperationException("Can only assign an AzureComputeEmulatorStartInfo to AzureComputeEmulatorStartInfo.");

            // The base result is kept with |= so that a change only in base state still reports
            // true.
            bool isChanged = base.Assign(other);
            // All ten properties must be compared before they are overwritten below, or isChanged
            // would always be false. A new property has to be added both here and to the copy
            // list.
            isChanged |= this.SolutionPath != azureInfo.SolutionPath || this.ProjectName != azureInfo.ProjectName
                || this.ProjectFolder != azureInfo.ProjectFolder || this.ProjectOutputPath != azureInfo.ProjectOutputPath
                || this.ServiceConfiguration != azureInfo.ServiceConfiguration || this.Configuration != azureInfo.Configuration
                || this.Platform != azureInfo.Platform || this.UseFullEmulator != azureInfo.UseFullEmulator
                || this.UseIisExpress != azureInfo.UseIisExpress || this.StartStorageEmulator != azureInfo.StartStorageEmulator;
            this.SolutionPath = azureInfo.SolutionPath;
            this.ProjectName = azureInfo.ProjectName;
            this.ProjectFolder = azureInfo.ProjectFolder;
            this.ProjectOutputPath = azureInfo.ProjectOutputPath;
            this.ServiceConfiguration = azureInfo.ServiceConfiguration;
            this.Configuration = azureInfo.Configuration;
            this.Platform = azureInfo.Platform;
            this.UseFullEmulator = azureInfo.UseFullEmulator;
            this.UseIisExpress = azureInfo.UseIisExpress;
            this.StartStorageEmulator = azureInfo.StartStorageEmulator;
            return isChanged;
        }
    }
}
