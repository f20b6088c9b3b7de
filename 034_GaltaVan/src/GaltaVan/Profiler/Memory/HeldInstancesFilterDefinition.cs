/*
 * Describes a filter for the instances held by one object, identified by its TypeInstanceId, and
 * builds the matching HeldInstancesFilter on demand. Only the id is stored and persisted. The held
 * set is computed in CreateFilter by the comparison, which blocks until the asynchronous
 * calculation finishes. Display names include the instance's type whenever the instance can be
 * resolved.
 */
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Threading;
using System;
using System.Diagnostics;
using System.Globalization;

namespace GaltaVan.Profiler.Memory
{
    public class HeldInstancesFilterDefinition : TypeInstancesFilterDefinition
    {
        private TypeInstanceId m_instanceId;

        public HeldInstancesFilterDefinition(
            ProfilerComparison comparison,
            TypeInstanceId instanceId)
            : base(GetDisplayName(comparison, instanceId))
        {
            this.m_instanceId = instanceId;            
        }

        /// <summary>
        /// Used by the comparison-based constructor, where the id may not resolve. In that case the
        /// type name is left out and the text is just "Instances held by" followed by the id.
        /// </summary>
        static string GetDisplayName(ProfilerComparison comparison, TypeInstanceId instanceId)
        {
            var typeInstance = comparison.GetTypeInstance(instanceId);

            if(typeInstance != null)
            {
                var name = typeInstance.ManagedType.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInInternalTypeNames);

                return string.Format(CultureInfo.CurrentCulture, "Instances held by {0} ({1})", instanceId, name);
            } else
            {
                return string.Format(CultureInfo.CurrentCulture, "Instances held by {0}", instanceId);
            }
        }

        public HeldInstancesFilterDefinition(
            TypeInstance instance)
            : base(GetDisplayName(instance))
        {
            this.m_instanceId = instance.InstanceId;
        }

        /// <summary>
        /// The instance is passed in directly, so its type is always available and the name always
        /// includes it.
        /// </summary>
        static string GetDisplayName(TypeInstance typeInstance)
        {
            var name = typeInstance.ManagedType.ToString(SyntaxLanguage.CSharp, TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments | TypeNameOptions.UseBuiltInInternalTypeNames);

            return string.Format(CultureInfo.CurrentCulture, "Instances held by {0} ({1})", typeInstance.InstanceId, name);
        }

        internal HeldInstancesFilterDefinition(Serialization.HierarchicalReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Returns true because the definition rests on a single instance id.
        /// </summary>
        public override Boolean IsSessionSpecific
        {
            get
            {
                return true;
            }
        }

        public override ITypeInstancesFilter CreateFilter(ProfilerComparison comparison, OpInfoToken opInfo)
        {
            // A new set is created for each call and handed to CalculateHeldBytesAsync, then
            // wrapped by the filter.
            var instances = comparison.CreateInstanceSet();
            var typeInstance = comparison.GetTypeInstance(this.m_instanceId);
            
            if(typeInstance != null)
            {
                try
                {
                    // Wait blocks the calling thread until the calculation ends. A failure
                    // surfaces as an AggregateException, which is passed to
                    // ExceptionManager.GetTaskException, and the exception it returns is thrown.
                    comparison.CalculateHeldBytesAsync(typeInstance.InstanceId, instances,opInfo).Wait();
                }
                catch (Exception e)
                {
                    throw GaltaVan.Diagnostics.ExceptionManager.GetTaskException(e);
                }

                // Built without a Hash128, so this filter's AppendInstancesHash returns false.
                return new ProfilerComparison.HeldInstancesFilter(this, instances);

            }

            // An id that no longer resolves in this comparison yields null rather than an empty
            // filter.
            return null;
        }

        protected override bool EqualsNoBase(TypeInstancesFilterDefinition other)
        {

            return ((HeldInstancesFilterDefinition)other).m_instanceId == this.m_instanceId;
        }

        
        protected override int GetHashCodeNoBase()
        {
            return this.m_instanceId.GetHashCode();
        }

        public override Boolean IsPersistable
        {
            get
            {
                return true;
            }
        }

        [DebuggerNonUserCode]
        internal override void ReadCore(Serialization.HierarchicalReader reader)
        {
            // The id is written as an int and cast back to uint here. In an unchecked context the
            // bits survive the round trip: for example, 0x80000000 is stored as -2147483648 and
            // read back as 0x80000000.
            this.m_instanceId = new TypeInstanceId((uint)reader.ReadInt("InstanceId"));
        }

        [DebuggerNonUserCode]
        internal override void WriteCore(Serialization.HierarchicalWriter writer)
        {
            writer.Write("InstanceId", (int)this.m_instanceId.ToValue());
        }
    }
}
