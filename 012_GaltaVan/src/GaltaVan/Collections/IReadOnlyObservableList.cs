using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GaltaVan.Collections
{
	/// <summary>
	/// A read-only list that tells of its changes.
	/// </summary>
	public interface IReadOnlyObservableList<T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
	{
	}
}
