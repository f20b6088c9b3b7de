using System.Collections.Generic;
using System.Linq;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Ignores an issue for instances of the named types. With all instantiations, a generic
    /// type matches whatever its type arguments.
    /// </summary>
    public class TypesIssueCriteria : IssueCriteria
    {
        private string[] types;
        private bool includeAllInstantiations;

        public TypesIssueCriteria(ICollection<TypeName> types, bool includeAllInstantiations)
        {
            this.includeAllInstantiations = includeAllInstantiations;
            // With all instantiations, generic arguments are left out of the name. Two
            // instantiations of one generic type then give the same name, which Distinct stores
            // once.
            this.types = types.Select(t => GetTypeName(t, includeAllInstantiations)).Distinct().ToArray();
        }

        internal TypesIssueCriteria(HierarchicalReader reader)
            : base(reader)
        {
        }

        internal static string GetTypeName(TypeName type, bool includeAllInstantiations)
        {
            // Without all instantiations the name includes generic arguments, so two
            // instantiations of one generic type give different names and each must be listed.
            return type.ToString(SyntaxLanguage.CSharp, includeAllInstantiations
                ? TypeNameOptions.IncludeNamespaceAndName
                : TypeNameOptions.IncludeNamespaceAndName | TypeNameOptions.IncludeGenericArguments);
        }

        public override ICriteriaEvaluator CreateCriteriaEvaluator(ProfilerComparison comparison)
        {
            return new Evaluator(this);
        }

        internal override void WriteCore(HierarchicalWriter writer)
        {
            writer.WriteStringArrayElement(this.types, "Types", "Type");
            // Written after Types, and ReadCore reads it in that order.
            writer.Write("IncludeAllInstantiations", this.includeAllInstantiations);
        }

        internal override void ReadCore(HierarchicalReader reader)
        {
            this.types = reader.ReadStringArray("Types", "Type");
            // The project file's form leaves a false flag out (DefaultValue(false)).
            this.includeAllInstantiations = reader.IsStartElement("IncludeAllInstantiations") && reader.ReadBoolean("IncludeAllInstantiations");
        }

        public override string ToString()
        {
            return "Types: " + string.Join(", ", this.types);
        }

        private sealed class Evaluator : ICriteriaEvaluator
        {
            private readonly HashSet<string> types;
            private readonly bool includeAllInstantiations;

            public Evaluator(TypesIssueCriteria criteria)
            {
                // Stored names and issue names are both built by GetTypeName with the same flag,
                // so they compare in one form.
                this.types = new HashSet<string>(criteria.types);
                this.includeAllInstantiations = criteria.includeAllInstantiations;
            }

            public bool IsFast => true;

            public bool IsCriteriaMet(IssueSource issueSource)
            {
                // Issues without a type never match.
                return issueSource.Type != null && this.types.Contains(GetTypeName(issueSource.Type.TypeName, this.includeAllInstantiations));
            }
        }
    }
}
