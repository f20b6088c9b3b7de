/*
 * Declares a simple enumeration contract and an enumerator over integer-keyed dictionary entries.
 */
using System;

namespace GaltaVan.Util
{
	public interface IEnumeration 
	{
		bool hasMoreElements();
		Object nextElement();
	}

	public interface IIntDictionaryEnumerator : System.Collections.IEnumerator
	{
		int Key {get;}
		Object Value {get;}
		IntDictionaryEntry Entry{get;}
	}
}
