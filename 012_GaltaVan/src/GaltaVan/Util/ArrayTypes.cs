/*
 * Declares read-only and growable contracts for indexed collections of doubles and bools. Each
 * element type has an array interface with a read-only indexer, and a vector interface that adds a
 * writable indexer, insertion, removal, bulk copying and capacity. IStringArray stands apart and
 * declares its own Count.
 */
namespace GaltaVan.Util
{
	#region Interfaces

	public interface IPrimitiveArray
	{
		int Count{get;}
	}

	public interface IPrimitiveVector : IPrimitiveArray
	{
		void Clear();
		int Capacity{get;set;}
		void RemoveAt(int index);
	}

	public interface IDoubleArray : IPrimitiveArray
	{
		double this[int index] {get;}
	}

	public interface IDoubleVector : IPrimitiveVector, IDoubleArray
	{
		new int Add(double value);
		void Insert(int index, double value);
		/// <summary>
		/// Redeclared with new so that vectors expose a settable indexer while still satisfying the
		/// read-only indexer of IDoubleArray.
		/// </summary>
		new double this[int index] {get;set;}
		void removeElements(int index, int nRemovedElements);
		double lastElement();
		double firstElement();
		double[] getElementArray();
		
		void Set(IDoubleVector source);
		void Set(double[] array, int start, int length);
		void CopyTo(double[] dest, int index);
		double[] ToArray();
	}

	public interface IBoolArray : IPrimitiveArray
	{
		bool this[int index] {get;}
	}

	public interface IBoolVector : IPrimitiveVector, IBoolArray
	{
		new bool this[int index] {get;set;}
		int Add(bool value);
		void Insert(int index, bool value);
		void removeElements(int index, int nRemovedElements);
		void Set(IBoolVector source);
		void Set(bool[] array, int start, int length);
		void CopyTo(bool[] dest, int index);
		bool[] ToArray();
		bool[] getElementArray();
	}

	public interface IStringArray
	{
		string stringAt(int index);
		int Count{get;}
	}

	#endregion
}
