using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// Id of a buffer.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.example/memprofiler")]
    public struct BufferId : IEquatable<BufferId>
    {
        /// <summary>
        /// Special Id for unknown buffer.
        /// </summary>
        public static BufferId Empty;

        /// <summary>
        /// The only serialized state. The default value of 0 is what Empty holds.
        /// </summary>
        [DataMember]
        private readonly int id;

        /// <summary>
        /// Initializes a new instance of the <see cref="BufferId"/> struct.
        /// </summary>
        /// <param name="id">Id of buffer.</param>
        public BufferId(int id)
        {
            this.id = id;
        }

        public static bool operator ==(BufferId x, BufferId y)
        {
            return x.id == y.id;
        }

        public static bool operator !=(BufferId x, BufferId y)
        {
            return x.id != y.id;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Boxed values of any other type, and null, compare unequal.
            return obj is BufferId && ((BufferId)obj).id == this.id;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash is the id itself, so values that compare equal always hash alike.
            return id;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Digits are grouped by the current culture, so in en-US 1234567 is shown as
            // "#1,234,567".
            return "#" + id.ToString("N0", NumberFormatInfo.CurrentInfo);
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Always uses "N0". Only the provider's digit grouping takes effect.
            return "#" + id.ToString("N0", formatProvider);
        }

        /// <inheritdoc />
        bool IEquatable<BufferId>.Equals(BufferId other)
        {
            return id == other.id;
        }

        /// <summary>
        /// Returns the id value.
        /// </summary>
        public int ToValue()
        {
            return id;
        }
    }
}
