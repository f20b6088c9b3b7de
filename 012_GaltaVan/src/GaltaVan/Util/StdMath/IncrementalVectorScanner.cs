namespace GaltaVan.Util.StdMath {
	/// <summary>
	/// Searches a vector sorted in ascending order. Each search starts from the position the previous
	/// one found, so a run of searches for growing values walks the vector only once.
	/// </summary>
	public class IncrementalVectorScanner {
		private IDoubleVector vector;
		private int position = -1;

		/// <summary>
		/// Sets the vector to search; a new vector starts the search from its beginning.
		/// </summary>
		public void setVector(IDoubleVector vector) {
			if (!object.ReferenceEquals(vector, this.vector)) {
				this.vector = vector;
				position = -1;
			}
		}

		/// <summary>
		/// Index of the last element lower than value, or -1 when there is none.
		/// </summary>
		public int findLastLower(double value) {
			int n = vector.Count;
			if (position >= n)
				position = n - 1;
			while (position >= 0 && !(vector[position] < value))
				position--;
			while (position + 1 < n && vector[position + 1] < value)
				position++;
			return position;
		}
	}
}
