namespace GaltaVan.Profiler.Memory
{
    /// <summary>
    /// A value of a static field in a snapshot (see ProfilerComparison.GetStaticFieldValues): the
    /// TypeInstanceId of the instance it references, or of the boxed value of a value type field.
    /// </summary>
    public struct StaticFieldValue
    {
        private readonly object value;

        internal StaticFieldValue(object value)
        {
            this.value = value;
        }

        public object Value
        {
            get { return this.value; }
        }
    }
}
