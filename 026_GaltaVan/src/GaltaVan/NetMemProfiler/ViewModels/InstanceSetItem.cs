namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// An entry of the instance set picker of the details pages: a type, a filter or a resource.
    /// The picker shows and sorts the entries by their text.
    /// </summary>
    public abstract class InstanceSetItem
    {
        private readonly string text;

        protected InstanceSetItem(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return this.text;
        }
    }
}
