using System;

namespace GaltaVan.Profiler.RealTime.Series
{
    /// <summary>
    /// A performance counter value of an operation counter: the value and the number of samples
    /// (operations) it was taken over, so that averages can weigh it.
    /// </summary>
    public readonly struct OperationValue : IEquatable<OperationValue>
    {
        public OperationValue(double value, int sampleCount)
        {
            this.Value = value;
            this.SampleCount = sampleCount;
        }

        public double Value { get; }

        public int SampleCount { get; }

        public bool Equals(OperationValue other)
        {
            return this.Value.Equals(other.Value) && this.SampleCount == other.SampleCount;
        }
    }
}
