namespace GaltaVan.Profiler.Memory.ResourceTracker
{
    /// <summary>
    /// Short-hand class for providing access to resource / type instance details.
    /// All properties are forwared to the underlying instance and all are read-only.
    /// </summary>
    public class StdResourceInstance : ResourceInstanceBase
    {
        internal StdResourceInstance(RawCache cache, bool ignoreUnknownInstances, int callstackIndex, RawResourceInstance instance) :
            base(cache, callstackIndex, instance)
        {
            // Checks the associated instance against the resource manager only when unknown
            // instances are to be ignored.
            if (ignoreUnknownInstances)
            {
                this.ValidateAssociatedInstance(cache.ResourceManager);
            }
        }

        internal override void Write(System.IO.BinaryWriter writer)
        {
            base.Write(writer);

            // Size is written only when positive, so a reader must know from elsewhere whether a
            // size follows.
            if (Size > 0)
                writer.Write(Size);
        }
    }
}
