namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A reference added to an instance by the analysers: the id of the field it goes through (see
    /// ProfiledProcess.GetInternalField) and the instance it holds.
    /// </summary>
    public struct AdditionalReference
    {
        private readonly uint internalId;
        private readonly TypeInstanceId referencingInstanceId;

        public AdditionalReference(uint internalId, TypeInstanceId referencingInstanceId)
        {
            this.internalId = internalId;
            this.referencingInstanceId = referencingInstanceId;
        }

        public uint InternalId
        {
            get { return this.internalId; }
        }

        public TypeInstanceId ReferencingInstanceId
        {
            get { return this.referencingInstanceId; }
        }
    }
}
