// Stand-in for Ninject's ActivationException: thrown by the stand-in StandardKernel when a binding can't be resolved.
using System;

namespace Ninject
{
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }
}
