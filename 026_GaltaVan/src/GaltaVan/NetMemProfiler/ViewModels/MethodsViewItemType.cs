namespace GaltaVan.NetMemProfiler.ViewModels
{
    public enum MethodsViewItemType
    {
        Module,
        Assembly,
        Namespace,
        System,
        Type,
        Function,
        CalledFunction,
        CalledFunctions,
        CallerFunction,
        CallerFunctions,
        /// <summary>
        /// 32768 is 1 &lt;&lt; 15, which keeps Pending far from the ordinary kinds numbered 0 to 9
        /// so it can't clash with them.
        /// </summary>
        Pending = 32768,
        /// <summary>
        /// Marks a row whose call stacks were cut off; masked off before the kind is looked at.
        /// </summary>
        MissingFrames = 65536
    }
}
