using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Native;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// The store of the process' unmanaged resources, by the id the process gives them. A resource
    /// that the data readers meet before its names are known is added uninitialized.
    /// </summary>
    public partial class ProfiledProcess
    {
        private readonly Dictionary<uint, UnmanagedResource> unmanagedResources = new Dictionary<uint, UnmanagedResource>();

        /// <summary>The resource of the given id; null when the process has no such resource.</summary>
        public UnmanagedResource GetUnmanagedResource(uint resourceId)
        {
            lock (this.unmanagedResources)
            {
                UnmanagedResource resource;
                this.unmanagedResources.TryGetValue(resourceId, out resource);
                return resource;
            }
        }

        /// <summary>
        /// Adds a resource known only by its id; an id already stored gives the stored resource.
        /// </summary>
        public UnmanagedResource AddUnitializedUnmanagedResource(uint resourceId)
        {
            lock (this.unmanagedResources)
            {
                UnmanagedResource resource;
                if (!this.unmanagedResources.TryGetValue(resourceId, out resource))
                {
                    resource = new UnmanagedResource(resourceId);
                    this.unmanagedResources.Add(resourceId, resource);
                }
                return resource;
            }
        }

        private readonly Dictionary<UnmanagedResource, List<UnmanagedModule>> resourceModules = new Dictionary<UnmanagedResource, List<UnmanagedModule>>();

        /// <summary>
        /// The modules that create instances of the resource; empty when none are known.
        /// </summary>
        public UnmanagedModule[] GetResourceModules(UnmanagedResource resource)
        {
            lock (this.resourceModules)
            {
                List<UnmanagedModule> modules;
                return this.resourceModules.TryGetValue(resource, out modules) ? modules.ToArray() : new UnmanagedModule[0];
            }
        }

        internal void AddResourceModule(UnmanagedResource resource, UnmanagedModule module)
        {
            lock (this.resourceModules)
            {
                List<UnmanagedModule> modules;
                if (!this.resourceModules.TryGetValue(resource, out modules))
                    this.resourceModules.Add(resource, modules = new List<UnmanagedModule>());
                if (!modules.Contains(module))
                    modules.Add(module);
            }
        }

        /// <summary>The resource with the given guid, or null.</summary>
        public UnmanagedResource GetResource(System.Guid resourceGuid)
        {
            lock (this.unmanagedResources)
            {
                return this.unmanagedResources.Values.FirstOrDefault(r => r.ResourceGuid == resourceGuid);
            }
        }

        /// <summary>The resource with the given name (as the series keys hold it), or null.</summary>
        public UnmanagedResource GetResource(string resourceName)
        {
            lock (this.unmanagedResources)
            {
                return this.unmanagedResources.Values.FirstOrDefault(r => r.ToString() == resourceName);
            }
        }
    }
}
