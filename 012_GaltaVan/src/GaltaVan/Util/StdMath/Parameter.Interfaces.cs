namespace GaltaVan.Util.StdMath {
	public interface Parameter {
	
		double Value { get;}
		
	} // Parameter
	
	/// <summary>
	/// SingleParameterEvaluator offers the same shape as a delegate, so either form can supply the
	/// function.
	/// </summary>
	public interface SingleParameterFunction {
		double evaluate( double x);
	} // SingleParameterFunction
	
	/// <summary>
	/// delegate class removes need to implement 'SingleParameterFunction' interface.
	/// </summary>
	public delegate double SingleParameterEvaluator( double x);
	
} // GaltaVan.Util.StdMath
