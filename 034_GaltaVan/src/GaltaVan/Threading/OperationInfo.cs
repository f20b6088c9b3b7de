namespace GaltaVan.Threading
{
    /// <summary>
    /// Describes a worker operation: the text shown while it runs and whether it may be cancelled.
    /// </summary>
    public class OperationInfo
    {
        public OperationInfo(string description)
            : this(description, true)
        {
        }

        public OperationInfo(string description, bool allowCancel)
        {
            Description = description;
            AllowCancel = allowCancel;
        }

        public string Description { get; }

        public bool AllowCancel { get; }
    }
}
