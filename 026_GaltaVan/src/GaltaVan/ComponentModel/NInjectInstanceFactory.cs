/*
 * Implements InstanceFactory on top of a Ninject StandardKernel. Every Get, GetAll and Bind call
 * is forwarded to that single kernel. The kernel is created and passed through InitContainer with
 * the given assemblies during construction.
 */
using Ninject;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.ServiceModel;

namespace GaltaVan.ComponentModel
{
    class NInjectInstanceFactory : InstanceFactory
    {
        private readonly Ninject.StandardKernel kernel;

        internal NInjectInstanceFactory(IEnumerable<Assembly> assemblies)
        {
            this.kernel = new StandardKernel();
            this.InitContainer(assemblies);
        }

        public override T Get<T>()
        {
            return this.kernel.Get<T>();
        }

        public override IEnumerable<T> GetAll<T>()
        {
            return this.kernel.GetAll<T>();
        }

        /// <summary>
        /// The binding is a constant, so every later Get&lt;T&gt; returns this same instance.
        /// </summary>
        public override void Bind<T>(T instance)
        {
            this.kernel.Bind<T>().ToConstant<T>(instance);
        }
    }


}
