using System;
namespace k{
	/// <summary> 
	/// IIR is derived directly from Exception, which is used to
	/// report problems with programming contracts.
	/// </summary>
	public class IIR: Exception{
		/// <summary> 
		/// Default constructor
		/// </summary>
		public IIR(): base(){}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">
		/// A string that describes the error.
		/// </param>
		public IIR(string message):base(message){}
	}
}
