// Stand-in for Ninject's StandardKernel: a small working container with the calls the project makes (Bind<T>().ToConstant, Get<T>, GetAll<T>).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ninject
{
    public class StandardKernel
    {
        private readonly Dictionary<Type, List<object>> bindings = new Dictionary<Type, List<object>>();

        public Syntax.IBindingToSyntax<T> Bind<T>()
        {
            List<object> list;
            if (!bindings.TryGetValue(typeof(T), out list))
            {
                list = new List<object>();
                bindings.Add(typeof(T), list);
            }
            return new Syntax.BindingBuilder<T>(list);
        }

        /// <summary>Returns the one bound instance; like Ninject, fails when none or several are bound.</summary>
        public T Get<T>()
        {
            List<object> list;
            if (!bindings.TryGetValue(typeof(T), out list) || list.Count == 0)
                throw new ActivationException("No matching bindings are available for " + typeof(T).FullName + ".");
            if (list.Count > 1)
                throw new ActivationException("More than one matching bindings are available for " + typeof(T).FullName + ".");
            return (T)list[0];
        }

        public IEnumerable<T> GetAll<T>()
        {
            List<object> list;
            if (!bindings.TryGetValue(typeof(T), out list))
                return Enumerable.Empty<T>();
            return list.Cast<T>().ToList();
        }
    }
}
