namespace GaltaVan.Threading
{
    /// <summary>
    /// The weight of an operation in the progress of the operation it is part of, as registered
    /// with OpInfo.RegisterOperationWeights.
    /// </summary>
    public sealed class OperationWeight
    {
        public OperationWeight(OpId opId, double weight)
        {
            this.OpId = opId;
            this.Weight = weight;
        }

        public OpId OpId { get; }

        public double Weight { get; }
    }
}
