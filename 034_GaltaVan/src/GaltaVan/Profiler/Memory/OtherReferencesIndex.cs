namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// The references that are not edges of the heap graph: those the analysers have added to the
    /// comparison's references filter (e.g. a dependency property value seen as a field of its
    /// owner), looked up by the instance they refer to.
    /// </summary>
    public class OtherReferencesIndex
    {
        private readonly ReferencesFilter referencesFilter;

        public OtherReferencesIndex(ReferencesFilter referencesFilter)
        {
            this.referencesFilter = referencesFilter;
        }

        /// <summary>
        /// The number of other references to the instance with the given raw id.
        /// </summary>
        public int GetOtherReferencesCount(uint instanceId)
        {
            return this.referencesFilter.GetAdditionalReferrersCount(new TypeInstanceId(instanceId));
        }
    }
}
