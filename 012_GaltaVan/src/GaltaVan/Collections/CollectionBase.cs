using System;
using System.Collections;
using System.Collections.Generic;

namespace GaltaVan.Collections
{
	/// <summary>
	/// Base of strongly typed collections, the generic counterpart of System.Collections.CollectionBase:
	/// subclasses hear of each change through the On...Complete methods.
	/// </summary>
	[Serializable]
	public abstract class CollectionBase<T> : IList<T>, IList
	{
		private readonly List<T> list = new List<T>();

		protected List<T> InnerList
		{
			get { return list; }
		}

		public int Count
		{
			get { return list.Count; }
		}

		public T this[int index]
		{
			get { return list[index]; }
			set
			{
				T oldValue = list[index];
				list[index] = value;
				OnSetComplete(index, oldValue, value);
			}
		}

		public void Add(T item)
		{
			Insert(list.Count, item);
		}

		public void Insert(int index, T item)
		{
			list.Insert(index, item);
			OnInsertComplete(index, item);
		}

		public bool Remove(T item)
		{
			int index = list.IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			T item = list[index];
			list.RemoveAt(index);
			OnRemoveComplete(index, item);
		}

		public void Clear()
		{
			list.Clear();
			OnClearComplete();
		}

		public bool Contains(T item)
		{
			return list.Contains(item);
		}

		public int IndexOf(T item)
		{
			return list.IndexOf(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			list.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return list.GetEnumerator();
		}

		protected virtual void OnClearComplete() {}
		protected virtual void OnInsertComplete(int index, T value) {}
		protected virtual void OnRemoveComplete(int index, T value) {}
		protected virtual void OnSetComplete(int index, T oldValue, T newValue) {}

		bool ICollection<T>.IsReadOnly { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		bool IList.IsFixedSize { get { return false; } }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return ((ICollection)list).SyncRoot; } }

		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (T)value; }
		}

		int IList.Add(object value)
		{
			Add((T)value);
			return list.Count - 1;
		}

		void IList.Insert(int index, object value)
		{
			Insert(index, (T)value);
		}

		void IList.Remove(object value)
		{
			if (value is T)
				Remove((T)value);
		}

		bool IList.Contains(object value)
		{
			return value is T && Contains((T)value);
		}

		int IList.IndexOf(object value)
		{
			return value is T ? IndexOf((T)value) : -1;
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)list).CopyTo(array, index);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
}
