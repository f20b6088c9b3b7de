/*
 * Exception for a failed calculation; the protected SerializationInfo constructor lets the
 * serializable exception be rebuilt on deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GaltaVan.Util.StdMath
{
	[Serializable]
	public class CalculationFailedException : Exception {
		public CalculationFailedException() : base() {}
		public CalculationFailedException(String errorMsg) : base(errorMsg) {}
		protected CalculationFailedException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
