namespace GaltaVan.Metadata.Managed
{
    /// <summary>
    /// How many components an array instance has, and how many of them are in use (non-null or
    /// non-default).
    /// </summary>
    public struct ArrayUsage
    {
        private readonly int componentsCount;
        private readonly int usedComponentsCount;

        public ArrayUsage(int componentsCount, int usedComponentsCount)
        {
            this.componentsCount = componentsCount;
            this.usedComponentsCount = usedComponentsCount;
        }

        public int ComponentsCount
        {
            get { return this.componentsCount; }
        }

        public int UsedComponentsCount
        {
            get { return this.usedComponentsCount; }
        }
    }
}
