namespace GraphPresentation {
    using System;
    using System.Collections.Generic;

    partial class GraphPresenterBase {
        #region Factory support
        /// <summary>
        /// Registers a layout type.
        /// </summary>
        /// <param name="factoryType">The layout type.</param>
        /// <remarks>The type must have a public default constructor.
        /// Once registered, an instance of the type is created by <see cref="CreateLayouts"/>.</remarks>
        public static void RegisterLayoutType(Type factoryType)
        {
            // A type without a public parameterless constructor is rejected here, so that
            // CreateLayouts can always construct it later.
            Guard.i(factoryType, "factoryType");
            System.Reflection.ConstructorInfo constructor = factoryType.GetConstructor(Type.EmptyTypes);
            if (constructor == null)
                throw new ArgumentException("Type has no default constructor", "factoryType");
            // The registry is static and shared by every presenter; registering the same type
            // twice is not prevented here.
            OutputInputStateFactories.i(factoryType);
        }

        /// <summary>
        /// Registers a display type.
        /// </summary>
        /// <param name="factoryType">The display type.</param>
        /// <remarks>The type must have a public default constructor.
        /// Once registered, an instance of the type is created by <see cref="CreateDisplays"/>.</remarks>
        public static void RegisterDisplayType(Type factoryType)
        {
            Guard.i(factoryType, "factoryType");
            System.Reflection.ConstructorInfo constructor = factoryType.GetConstructor(Type.EmptyTypes);
            if (constructor == null)
                throw new ArgumentException("Type has no default constructor", "factoryType");
            SummaryFactories.i(factoryType);
        }

        /// <summary>
        /// Creates an instance of each registered layout type.
        /// </summary>
        /// <returns>The created instances, attached to this presenter.</returns>
        public SM[] CreateLayouts()
        {
            // Each call makes new instances, so two presenters never share a layout object.
            List<SM> Instances = new List<SM>();
            foreach (Type FactoryType in OutputInputStateFactories)
            {
                System.Reflection.ConstructorInfo Constructor = FactoryType.GetConstructor(Type.EmptyTypes);
                SM TypeInstance = (SM)Constructor.Invoke(null);
                // The new instance is attached to this presenter before the caller can use it.
                TypeInstance.r = this;
                Instances.Add(TypeInstance);
            }

            // With nothing registered, the result is an empty array rather than null.
            return Instances.ToArray();
        }

        /// <summary>
        /// Creates an instance of each registered display type.
        /// </summary>
        /// <returns>The created instances, attached to this presenter.</returns>
        public St[] CreateDisplays()
        {
            List<St> Instances = new List<St>();
            // Same rules as CreateLayouts, but over the registered display types.
            foreach (Type FactoryType in SummaryFactories)
            {
                System.Reflection.ConstructorInfo Constructor = FactoryType.GetConstructor(Type.EmptyTypes);
                St TypeInstance = (St)Constructor.Invoke(null);
                TypeInstance.r = this;
                Instances.Add(TypeInstance);
            }

            return Instances.ToArray(); 
        }
        #endregion
    }
}
