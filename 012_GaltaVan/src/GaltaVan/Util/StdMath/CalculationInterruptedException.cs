using System;

namespace GaltaVan.Util.StdMath
{
  /// <summary>
  /// Exception class for calculations that are interupted due to a User request.
  /// </summary>
  [Serializable]
  public class CalculationInterruptedException : System.Exception
  {
    /// <summary>
    /// Carries no message or inner exception; its type alone signals the interruption.
    /// </summary>
    public CalculationInterruptedException() 
    {}
  } // class CalculationInterruptedException
} // namespace GaltaVan.Util.StdMath
