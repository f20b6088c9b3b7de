using System;
using System.Collections;
using System.Collections.Generic;
using GaltaVan.Collections;

namespace T
{
  /// <summary>
  /// A list of items that efficiently handles optimizes storage of zero or one item, and delegates to a list or array when there are more items.
  /// </summary>
  /// <typeparam name="T">
  /// The type of the items.
  /// </typeparam>
  /// <design>The main purpose of this class is to reduce the overhead of having a list or array of one item.</design>
	internal struct CompactList<T> : IList<T>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CompactList{T}"/> class.
		/// </summary>
		/// <param name="collection">The collection used to initialize this instance of the <see cref="CompactList{T}"/> class. </param>
		public CompactList(ICollection<T> collection)
		{
			// A null collection gives an empty list, the same state as default(CompactList<T>).
			if (collection != null)
			{
				// A single item is stored unboxed in storage itself, so no array is allocated for
				// it; a null item is boxed in an array, because null storage means empty.
				if (collection.Count == 1)
				{
					storage = null;
					IEnumerator<T> enumerator = collection.GetEnumerator();
					enumerator.MoveNext();
					T item = enumerator.Current;
					storage = item != null ? (object)item : new T[] { item };
				}
				else
				{
					// Zero items and two or more items both go through CollectionHelpers.r; its
					// result must be a List<T> or T[] for the other members to recognise it.
					storage = CollectionHelpers.r(collection);
				}
			}
			else
			{
				storage = null;
			}
		}

    /// <summary>
		/// Returns an <see cref="IList{T}"/> view of this instance.
		/// </summary>
		public IList<T> AsList
		{
			get
			{
				// Checked before the single-item case, so a stored list or array is returned as is
				// and writes to it change this instance.
				IList<T> list = storage as IList<T>;
				if (list != null)
				{
					return list;
				}
				if (storage != null)
				{
					// A single item is wrapped in a fresh one-element array, so writes to the
					// returned list do not reach this instance.
					return new T[]
					{
						(T)storage
					};
				}
				return ArrayUtilities<T>.Empty;
			}
		}

		/// <summary>
		/// Finds the index of the specified value. 
		/// </summary>
		/// <param name="value">The value.</param>
		public int IndexOf(T value)
		{
			if (storage == null)
			{
				return -1;
			}
			List<T> list = storage as List<T>;
			if (list != null)
			{
				return list.IndexOf(value);
			}
			T[] array = storage as T[];
      if (array != null)
      {
        return Array.IndexOf(array, value);
      }
      // Reached only when storage holds the single item directly, which then sits at index 0.
      if (!Comparer.Equals((T)storage, value))
      {
        return -1;
      }
			return 0;
		}

		/// <summary>
		/// Insertion is never supported; null items get their own message only to report the cause.
		/// </summary>
		public void Insert(int index, T item)
		{
      if ((object)item == null)
      {
        throw new NotSupportedException("Cannot add null items");
      }

      throw new NotSupportedException();
		}

    /// <summary>
    /// Removes the element at the specified index.
    /// </summary>
    /// <param name="index">The index of the element to remove.</param>
    public void RemoveAt(int index)
    {
      if (storage != null)
      {
        List<T> list = storage as List<T>;
        if (list != null)
        {
          list.RemoveAt(index);
          return;
        }
        T[] array = storage as T[];
        if (array != null)
        {
          // CollectionHelpers.O may replace the array, so the result is written back to storage.
          CollectionHelpers.O(ref array, index);
          storage = array;
          return;
        }
        // With a single item, only index 0 removes it; any other index is ignored without an
        // exception.
        if (index == 0)
        {
          storage = null;
        }
      }
    }

		/// <summary>
		/// Gets or sets the item at the specified index.
		/// </summary>
		public T this[int index]
		{
			get
			{
				if (storage != null)
				{
					List<T> list = storage as List<T>;
					if (list != null)
					{
						return list[index];
					}
					T[] array = storage as T[];
					if (array != null)
					{
						return array[index];
					}
					if (index == 0)
					{
						return (T)storage;
					}
				}
				throw new ArgumentOutOfRangeException("index");
			}
			set
			{
				if (storage != null)
				{
					List<T> list = storage as List<T>;
					if (list != null)
					{
						list[index] = value;
						return;
					}
					else
					{
						T[] array = storage as T[];
						if (array != null)
						{
							array[index] = value;
							return;
						}
            else if (index == 0)
            {
              // Assigning replaces the single item. A null value is kept in a one-element array,
              // because null storage means empty.
              storage = value != null ? (object)value : new T[] { value };
              return;
            }
					}
				}
				throw new ArgumentOutOfRangeException("index");
			}
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="item">The item.</param>
    public void Add(T item)
    {
      // Null cannot be held as a single item, because null storage means empty; a lone null is
      // kept in a one-element array.
      if (storage == null)
      {
        if ((object)item != null)
        {
          storage = item;
          return;
        }

        storage = new T[] { item };
        return;
      }

      List<T> list = storage as List<T>;
      if (list != null)
      {
        list.Add(item);
        return;
      }

      T[] array = storage as T[];
      if (array != null)
      {
        // Small arrays grow by copying; from four items on, the list switches to List<T>. For
        // example, adding a 5th item to a 4-item array creates a List<T>.
        if (array.Length >= 4)
        {
          List<T> list2 = new List<T>(array);
          list2.Add(item);
          storage = list2;
          return;
        }
        // CollectionHelpers.H returns a new array, so this replaces storage rather than changing
        // it in place.
        storage = CollectionHelpers.H(array, item);
        return;
      }

      // Going from one item to two always produces an array, even when the new item is null.
      storage = new T[]
      {
        (T)storage,
        item
      };
    }

		/// <summary>
		/// Returns a new list containing the items of this list followed by the specified item.
		/// </summary>
		/// <param name="item">The item to append.</param>
		public CompactList<T> WithAppended(T item)
		{
			if (storage == null)
			{
				if ((object)item != null)
				{
					return new CompactList<T>
					{
						storage = item
					};
				}
				return new CompactList<T>
				{
					storage = new T[]
          {
            item
          }
				};
			}

      List<T> list = storage as List<T>;
      if (list != null)
      {
        // The list is copied so that the original CompactList keeps its own contents.
        List<T> list2 = new List<T>(list);
        list2.Add(item);
        return new CompactList<T>
        {
          storage = list2
        };
      }
      T[] array = storage as T[];
      if (array != null)
      {
        if (array.Length >= 4)
        {
          List<T> list3 = new List<T>(array);
          list3.Add(item);
          return new CompactList<T>
          {
            storage = list3
          };
        }
        return new CompactList<T>
        {
          storage = CollectionHelpers.H<T>(array, item)
        };
      }
      return new CompactList<T>
      {
        storage = new T[]
        {
          (T)storage,
          item
        }
      };
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			storage = null;
		}

    /// <summary>
		/// Determines whether the specified value exists.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns><c>true</c> if the specified value contained; otherwise, <c>false</c>.</returns>
		public bool Contains(T value)
		{
      if (storage != null)
      {
        List<T> list = storage as List<T>;
        if (list != null)
        {
          return list.Contains(value);
        }
        T[] array = storage as T[];
        if (array != null)
        {
          return Array.IndexOf<T>(array, value) >= 0;
        }
        // Single-item storage compares with the default equality comparer, matching how List<T>
        // and Array.IndexOf compare.
        return Comparer.Equals((T)storage, value);
      }
      return false;
		}

		/// <summary>
		/// Copies elements of the collection to the specified array.
		/// </summary>
		/// <param name="array">The destination array.</param>
		/// <param name="arrayIndex">The target index of the first element.</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			if (storage != null)
			{
				List<T> list = storage as List<T>;
				if (list != null)
				{
					list.CopyTo(array, arrayIndex);
					return;
				}
				T[] array2 = storage as T[];
				if (array2 != null)
				{
					Array.Copy(array2, 0, array, arrayIndex, array2.Length);
					return;
				}
				// Single item: the caller must supply room at arrayIndex, or the array indexer
				// throws.
				array[arrayIndex] = (T)storage;
			}
		}

		/// <summary>
		/// Returns the number of elements in the collection.
		/// </summary>
    /// <value>The number of elements.</value>
		public int Count
		{
			get
			{
				if (storage == null)
				{
					return 0;
				}
				List<T> list = storage as List<T>;
				if (list != null)
				{
					return list.Count;
				}
				T[] array = storage as T[];
				if (array != null)
				{
					return array.Length;
				}
				return 1;
			}
		}

		/// <summary>
		/// Returns always <c>false</c>.
		/// </summary>
		/// <value><c>false</c>.</value>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}
    
		/// <summary>
		/// Removes the first occurrence of the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		public bool Remove(T item)
		{
			if (storage != null)
			{
				List<T> list = storage as List<T>;
				if (list != null)
				{
					return list.Remove(item);
				}
				T[] array = storage as T[];
				if (array != null)
				{
					// CollectionHelpers.A may replace the array, so the result is written back to
					// storage.
					bool result = CollectionHelpers.A(ref array, item);
					storage = array;
					return result;
				}
				// A null item can never match here, because a lone null is always kept in an
				// array.
				if (Comparer.Equals((T)storage, item))
				{
					storage = null;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds the specified sequence to this item.
		/// </summary>
    /// <param name="items">The sequence.</param>
		public void AddRange(IEnumerable<T> items)
		{
			// Items are added one at a time, so storage may change shape several times, for
			// example single item, then array, then List<T>.
			foreach (T current in items)
			{
				this.Add(current);
			}
		}
    
		/// <summary>
		/// Returns and enumerator that iterates over this collection.
		/// </summary>
		/// <returns>The enumerator</returns>
    public IEnumerator<T> GetEnumerator()
    {
      if (storage == null)
      {
        return ((IList<T>)ArrayUtilities<T>.Empty).GetEnumerator();
      }

      List<T> list = storage as List<T>;
      if (list != null)
      {
        return list.GetEnumerator();
      }
      T[] array = storage as T[];
      if (array != null)
      {
        return ((IList<T>)array).GetEnumerator();
      }

      // A struct enumerator avoids allocating an array for the single-item case; it is boxed when
      // returned as IEnumerator<T>.
      return new SingleItemEnumerator((T)storage);
    }

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// state is -1 before the first MoveNext, 0 on the item, and 1 is never used; after the
		/// item, MoveNext returns false but Current still returns the item.
		/// </summary>
		private struct SingleItemEnumerator : IEnumerator<T>, IDisposable, IEnumerator
		{
			internal SingleItemEnumerator(T item)
			{
				this.item = item;
				state = -1;
			}

			public T Current
			{
				get
				{
					if (state != 0)
					{
						throw new InvalidOperationException();
					}
					return item;
				}
			}
      public void Dispose()
      {
      }
			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}

			public bool MoveNext()
			{
				if (state == -1)
				{
					state = 0;
					return true;
				}
				return false;
			}
			public void Reset()
			{
				state = -1;
			}

			private T item;

			private int state;
		}

		public static readonly CompactList<T> Empty2 = default(CompactList<T>);

		private static readonly EqualityComparer<T> Comparer = EqualityComparer<T>.Default;

		/// <summary>
		/// Holds null when empty, a T for one non-null item, or a T[] or List&lt;T&gt; otherwise.
		/// </summary>
		private object storage;
	}
}
