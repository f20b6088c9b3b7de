// Stand-in for Visual Studio's project system: the unconfigured and configured project that Visual Studio hands in, and the MEF export provider of a configured project's services.
using System;
using System.ComponentModel.Composition.Hosting;
using System.Threading.Tasks;

namespace Microsoft.VisualStudio.ProjectSystem
{
    /// <summary>A project as loaded, before a configuration is chosen.</summary>
    public abstract class UnconfiguredProject
    {
        public abstract Task<ConfiguredProject> GetSuggestedConfiguredProjectAsync();
    }

    /// <summary>A project in one configuration.</summary>
    public abstract class ConfiguredProject
    {
        public abstract ConfiguredProjectServices Services { get; }
    }

    public class ConfiguredProjectServices
    {
        public ConfiguredProjectServices(ExportProvider exportProvider)
        {
            ExportProvider = exportProvider;
        }

        /// <summary>The MEF exports of the configured project's extensions.</summary>
        public ExportProvider ExportProvider { get; }
    }

    /// <summary>Orders exports of one contract; a higher precedence comes first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class OrderAttribute : Attribute
    {
        public OrderAttribute(int orderPrecedence)
        {
            OrderPrecedence = orderPrecedence;
        }

        public int OrderPrecedence { get; }
    }
}

namespace Microsoft.VisualStudio.ProjectSystem.Properties
{
    /// <summary>The browse object of a project-system project, which leads back to the project.</summary>
    public interface IVsBrowseObjectContext
    {
        UnconfiguredProject UnconfiguredProject { get; }
    }
}
