namespace GaltaVan.Collections {
	/// <summary>
	/// Cache of limited capacity that discards the least recently used entries.
	/// </summary>
	public class IndexedLRUCache {
		// Map holding the cached entries
		private readonly LRUMap map;

		/// <summary>
		/// Both indexer paths share this lock.
		/// </summary>
		private object lockObject = new object();

		public IndexedLRUCache(int capacity) {
			this.map = new LRUMap(capacity);
		}

		public object this[object key] {
			get {
				lock (lockObject) {
					return map[key];
				}
			}
			set {
				lock (lockObject) {
					map[key] = value;
				}
			}
		}

		/// <summary>
		/// The removal takes lockObject, like the indexer.
		/// </summary>
		public void Untrack(object key) {
			lock (lockObject) {
				map.Remove(key);
			}
		}
	}
}
