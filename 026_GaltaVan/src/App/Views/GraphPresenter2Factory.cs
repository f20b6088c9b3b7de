/*
 * Keeps static registries of layout and decorator types that can be built with a parameterless
 * constructor. Every presenter creates its own instances of each registered type and links them
 * back to itself. Registration checks for the constructor up front, so the create methods can call
 * it without checking again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace App.Views
{
    public abstract partial class GraphPresenter2
    {
        /// <summary>
        /// Registers a layout factory type.
        /// </summary>
        /// <param name="factoryType">The factory type.</param>
        public static void RegisterLayoutFactory(Type factoryType)
        {
            // Rejects types without a public parameterless constructor at this point, so a bad
            // registration fails here instead of later, when algorithms are created. Registering
            // the same type twice is not rejected and produces two instances.
            ArgumentChecks.ThrowIfNull( factoryType, "factoryType" );

            ConstructorInfo ctor = factoryType.GetConstructor(Type.EmptyTypes);
            if( ctor == null )
                throw new ArgumentException( "Type has no default constructor", "factoryType" );

            layoutFactoryTypes.Add(factoryType);
        }

        /// <summary>
        /// Registers a decorator factory type.
        /// </summary>
        /// <param name="factoryType">The factory type.</param>
        public static void RegisterDecoratorFactory(Type factoryType)
        {
            ArgumentChecks.ThrowIfNull( factoryType, "factoryType" );

            ConstructorInfo ctor = factoryType.GetConstructor(Type.EmptyTypes);
            if( ctor == null )
                throw new ArgumentException( "Type has no default constructor", "factoryType" );

            decoratorFactoryTypes.Add(factoryType);
        }

        /// <summary>
        /// Returns a new array with one new instance per registered type, in registration order.
        /// The cast fails if a registered type is not a LayoutAlgorithm.
        /// </summary>
        public LayoutAlgorithm[] CreateLayoutAlgorithms()
        {
            List<LayoutAlgorithm> factories = new List<LayoutAlgorithm>();

            ConstructorInfo ctor;
            LayoutAlgorithm factory;
            foreach( Type type in layoutFactoryTypes )
            {
                ctor = type.GetConstructor(Type.EmptyTypes);

                factory = (LayoutAlgorithm)ctor.Invoke(null);
                // Each instance is linked to the presenter that created it.
                factory.Presenter = this;
                factories.Add(factory);
            }

            return factories.ToArray();
        }

        /// <summary>
        /// Works the same way for decorators: a fresh instance of each registered type, in order,
        /// with Presenter set to this presenter.
        /// </summary>
        public Decorator[] CreateDecorators()
        {
            List<Decorator> renderers = new List<Decorator>();

            ConstructorInfo ctor;
            Decorator renderer;
            foreach( Type type in decoratorFactoryTypes )
            {
                ctor = type.GetConstructor(Type.EmptyTypes);

                renderer = (Decorator)ctor.Invoke(null);
                renderer.Presenter = this;
                renderers.Add(renderer);
            }

            return renderers.ToArray();
        }
    }
}
