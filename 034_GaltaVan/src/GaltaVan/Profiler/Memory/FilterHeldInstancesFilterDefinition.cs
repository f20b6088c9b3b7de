using System;
using System.Collections.Generic;
using System.Globalization;

using GaltaVan.Threading;

namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The instances held by the instances that another filter includes: those that only they
    /// keep alive, themselves included.
    /// </summary>
    public class FilterHeldInstancesFilterDefinition : TypeInstancesFilterDefinition
    {
        private readonly TypeInstancesFilterDefinition heldByDefinition;

        /// <summary>
        /// Keeps the other filter's definition, not the filter, so the holders can be found again
        /// in whatever comparison this is applied to.
        /// </summary>
        public FilterHeldInstancesFilterDefinition(ITypeInstancesFilter filter)
            : base(string.Format(CultureInfo.CurrentCulture, "Instances held by {0}", filter.Definition.Name))
        {
            this.heldByDefinition = filter.Definition;
        }

        /// <summary>
        /// The held instances are found in the comparison that the filter is created for.
        /// </summary>
        public override bool IsSessionSpecific
        {
            get { return true; }
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            ITypeInstancesFilter heldByFilter = this.heldByDefinition.CreateFilter(comparison, opInfo);
            var holders = new List<TypeInstanceId>();
            // The inner definition may yield no filter, for example when its assembly is not
            // loaded. Then there are no holders, and the held set is computed from an empty list.
            if (heldByFilter != null)
            {
                // Every instance of the primary snapshot is tested, so creating this filter costs
                // a full pass over the snapshot plus the held-bytes calculation.
                foreach (TypeInstance instance in comparison.PrimarySnapshot.Instances.Instances)
                {
                    if (heldByFilter.IsInstanceIncluded(instance.InstanceId, instance.ManagedType, instance.CallStack, ProfilerComparison.GetGeneration(instance)))
                        holders.Add(instance.InstanceId);
                }
            }

            var instances = comparison.CreateInstanceSet();
            try
            {
                // This blocks until the calculation finishes. Wait wraps failures in
                // AggregateException, which is passed through GetTaskException before being
                // rethrown.
                comparison.CalculateHeldBytesAsync(holders, instances, opInfo).Wait();
            }
            catch (Exception e)
            {
                throw GaltaVan.Diagnostics.ExceptionManager.GetTaskException(e);
            }

            return new ProfilerComparison.HeldInstancesFilter(this, instances);
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {
            return object.Equals(((FilterHeldInstancesFilterDefinition)other).heldByDefinition, this.heldByDefinition);
        }

        protected override int GetHashCodeNoBase()
        {
            // Equal definitions wrap equal inner definitions, so this hash agrees with
            // EqualsNoBase.
            return this.heldByDefinition.GetHashCode();
        }
    }
}
