using System;
using GaltaVan.Util;
using GaltaVan.Util.Parser.ContextFree;

namespace GaltaVan.Util.Parser.ContextFree {
	/// <summary>
	/// The concept for double valued numbers.
	/// Legal syntax is 1.2e6, 1.2e+3, 1.2e-6
	/// strange: 1.e-1, 12e-2
	/// </summary>
	public class DoubleNumber : PrimitiveConcept {

    protected internal override object match (string headerToken, SourceInput input) {
      // First check wether this is a number
      // Note: needs to be extended for other forms than decimal form.
      char c = headerToken[0];
      // The first character must be a digit, so forms like ".5" or "-1" are never accepted here.
      // An empty token would throw before reaching this check.
      if ("0123456789".IndexOf(c) < 0)
        return null;
      try {
        // Parsing uses the invariant culture. The token is consumed only after a successful parse,
        // and a failed parse returns null with the input left unchanged.
        double d = double.Parse(headerToken, System.Globalization.CultureInfo.InvariantCulture);
        CDouble result = new CDouble(d);
        input.readToken();
        return result;
      } catch (Exception) {
        return null;
      }
    }
	}
}
