/*
 * Wraps a TypeInstancesFilterDefinition as a displayable item whose text is the definition's Name
 * and whose equality and hash code come from the definition.
 */
namespace SharedPresentation
{
    using System;

    using GaltaVan.Profiler.Memory;


#pragma warning disable 1591    // Ignore missing XML comment warnings

    internal sealed class TypeInstancesFilterItem : IEquatable<TypeInstancesFilterItem>
    {
        private readonly TypeInstancesFilterDefinition filterDef;

        internal TypeInstancesFilterItem(TypeInstancesFilterDefinition filterDef)
        {
            this.filterDef = filterDef;
        }

        internal TypeInstancesFilterDefinition Definition
        {
            get { return this.filterDef; }
        }

        public override string ToString()
        {
            return this.filterDef.Name;
        }

        public bool Equals(TypeInstancesFilterItem other)
        {
            return other != null && this.filterDef.Equals(other.filterDef);
        }

        public override bool Equals(object obj)
        {
            // An object of any other type becomes null through the cast, so the result is false.
            return this.Equals(obj as TypeInstancesFilterItem);
        }

        public override int GetHashCode()
        {
            // Uses the definition's hash so that items equal under Equals also hash alike in
            // dictionaries and sets.
            return this.filterDef.GetHashCode();
        }
    }

#pragma warning restore 1591    // Ignore missing XML comment warnings
}
