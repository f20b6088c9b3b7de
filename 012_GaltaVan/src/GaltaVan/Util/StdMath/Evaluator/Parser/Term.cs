/*
 * Records a product as an ordered list of factors, each tagged OP_MUL or OP_DIV, built up by
 * chained multiply and divide calls and read back in insertion order through enumerateFactors.
 */
using System.Collections;

namespace GaltaVan.Util.StdMath.Evaluator.Parser {
	public class Term {

		private ArrayList factors = new ArrayList();

		public const int OP_MUL = 0;
		public const int OP_DIV = 1;

		internal Term(Factor factor) {
			this.factors.Add(new OperatingFactor(factor));
		}

		public Term() {
		}

		/// <summary>
		/// Returns this so calls chain: new Term(a), then multiply by b, then divide by c, stores a
		/// and b tagged OP_MUL and c tagged OP_DIV.
		/// </summary>
		public Term multiplyByFactor(Factor factor) {
			this.factors.Add(new OperatingFactor(factor,OP_MUL));
			return this;
		}

		public Term divideByFactor(Factor factor) {
			// If no factors have been specified, we implicitly
			// assume that the divisor is multiplied by one
			if ( this.factors.Count == 0 ) {
				this.factors.Add(new Factor(new CDouble(1)));
			}
			this.factors.Add(new OperatingFactor(factor,OP_DIV));
			return this;
		}

		public System.Collections.IEnumerator enumerateFactors() {
			return this.factors.GetEnumerator();
		}

		public class OperatingFactor {

			public int operation;
			public Factor factor;

			internal OperatingFactor(Factor factor, int operation) {
				this.operation=operation;
				this.factor=factor;
			}

			internal OperatingFactor(Factor factor) : this(factor,OP_MUL) {
			}
		}
	}


}
