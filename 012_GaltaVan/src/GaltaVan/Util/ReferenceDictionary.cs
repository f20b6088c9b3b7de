/*
 * Builds a Dictionary for class-typed keys whose comparer is one static ReferenceComparer, shared
 * per closed generic type.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GaltaVan.Util
{
	public class ReferenceDictionary<TKey, TValue> : Dictionary<TKey, TValue>
		where TKey : class
	{
		static ReferenceComparer<TKey> s_equalityComparer = 
			new ReferenceComparer<TKey>();
  
		public ReferenceDictionary() :
			base(s_equalityComparer)
		{}
	 }
}
