namespace GaltaVan.Profiler
{
    /// <summary>
    /// Struct that identifies a method together with a source code line.
    /// </summary>
    /// <remarks>This struct is intended as a key in maps/dictionaries.</remarks>
    internal struct MethodLineKey : System.IEquatable<MethodLineKey>, IMethodLine
    {
        /// <summary>
        /// Initializes a new instance of the MethodLineKey struct with the specified method Id 
        /// and line Id
        /// </summary>
        /// <param name="id">The ID of the method.</param>
        /// <param name="lineId">Id of the source code line.</param>
        internal MethodLineKey(uint id, CallStackId lineId)
        {
            this.Id = id;
            this.LineId = lineId;
        }

        /// <summary>
        /// Gets a value indicating the ID of the method. 
        /// </summary>
        internal uint Id { get; private set; }

        /// <summary>
        /// Gets a value indicating the ID of the line
        /// </summary>
        internal CallStackId LineId { get; private set; }

        /// <summary>
        /// The interface needs this explicit implementation because the LineId property itself is
        /// internal.
        /// </summary>
        CallStackId IMethodLine.LineId => this.LineId;
        
        #region override/implement methods inherited from System.Object
        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Id is widened to long so adding the line hash cannot overflow, and the unchecked
            // cast keeps only the low 32 bits without throwing. For example, Id 4294967295 plus a
            // line hash of 1 gives 4294967296, which truncates to 0.
            return unchecked((int)((long)this.Id + this.LineId.GetHashCode()));
        }

        /// <inheritdoc/>
        public override bool Equals(object other)
        {
            // A null argument or any other type returns false, so the cast after the type test
            // cannot throw.
            return other is MethodLineKey && this.Equals((MethodLineKey)other);
        }
        #endregion

        #region Implement and overload methods and operators for IEquatable<MethodLineKey>
        /// <inheritdoc/>
        public bool Equals(MethodLineKey other)
        {
            return other.Id == this.Id && other.LineId == this.LineId;
        }
        #endregion
    }
}
