namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    /// <summary>
    /// A managed instance that wraps a resource instance, i.e. holds it in one of its fields.
    /// </summary>
    public sealed class WrapperInstance
    {
        private readonly TypeInstanceId typeInstanceId;

        public WrapperInstance(TypeInstanceId typeInstanceId)
        {
            this.typeInstanceId = typeInstanceId;
        }

        public TypeInstanceId TypeInstanceId
        {
            get { return this.typeInstanceId; }
        }
    }
}
