/*
 * Declares a class whose only member is an empty public constructor.
 */
using GaltaVan.Util;

using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
	public class IntIntHashtable
	{
        public IntIntHashtable()
		{
		}
	}
}
