/*
 * Attribute for classes that holds one string, set once in the constructor and exposed read-only
 * as SerializationName.
 */
using System;

namespace GaltaVan.Internal.IO
{
	[AttributeUsage( AttributeTargets.Class )]
	public class SerializationNameAttribute : Attribute
	{
		private string serializationName;

		public SerializationNameAttribute(string serializationName)
		{
			this.serializationName = serializationName;
		}

		public string SerializationName => this.serializationName;
	}
}
