using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;

namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// Creates the program's shared instances and composes its MEF parts (the exports of the
    /// program's assemblies).
    /// </summary>
    public abstract class InstanceFactory
    {
        private static readonly object currentLock = new object();
        private static InstanceFactory current;

        private CompositionContainer container;

        /// <summary>
        /// The process-wide factory, created on first use over this assembly.
        /// </summary>
        public static InstanceFactory Current
        {
            get
            {
                lock (currentLock)
                {
                    if (current == null)
                        current = new NInjectInstanceFactory(new[] { typeof(InstanceFactory).Assembly });
                    return current;
                }
            }
        }

        public abstract T Get<T>();

        public abstract IEnumerable<T> GetAll<T>();

        public abstract void Bind<T>(T instance);

        /// <summary>
        /// Fills the imports of <paramref name="part"/> from the exports of the factory's assemblies.
        /// </summary>
        public void ComposeParts(object part)
        {
            this.container.ComposeParts(part);
        }

        /// <summary>
        /// Returns all exported values of type <typeparamref name="T"/>.
        /// </summary>
        public IReadOnlyList<T> GetList<T>()
        {
            return this.container.GetExportedValues<T>().ToList();
        }

        protected void InitContainer(IEnumerable<Assembly> assemblies)
        {
            var catalog = new AggregateCatalog(assemblies.Select(a => new AssemblyCatalog(a)));
            this.container = new CompositionContainer(catalog);
        }
    }
}
