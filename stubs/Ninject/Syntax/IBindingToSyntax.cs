// Stand-in for Ninject's binding syntax: ToConstant makes every Get<T> return the same instance.
using System.Collections.Generic;

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        void ToConstant<TImplementation>(TImplementation value) where TImplementation : T;
    }

    internal sealed class BindingBuilder<T> : IBindingToSyntax<T>
    {
        private readonly List<object> targets;

        internal BindingBuilder(List<object> targets)
        {
            this.targets = targets;
        }

        public void ToConstant<TImplementation>(TImplementation value) where TImplementation : T
        {
            targets.Add(value);
        }
    }
}
