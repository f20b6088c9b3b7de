using System.Collections;
using GaltaVan.Util.Parser.ContextFree;

namespace GaltaVan.Util.StdMath.Evaluator.Parser {
	/// <summary>
	/// Expression is an expression tree for storing and handling terms.
	/// It is used by the compiler to create the modified expression tree.
	/// </summary>
	public class Expression {
		ArrayList terms = new ArrayList();

		internal Expression(Term term) {
			terms.Add(new SignedTerm(term));
		}

		public Expression() {
		}

		// we can destructive-add wrt to the children.
		public Expression addTerm(Term term) {
			terms.Add(new SignedTerm(term, false));
			return this;
		}

		public Expression subtractTerm(Term term) {
			terms.Add(new SignedTerm(term, true));
			return this;
		}

		/// <summary>
		/// Walks backwards so that RemoveAt does not skip entries. Every occurrence is removed,
		/// matched by reference identity.
		/// </summary>
		public void removeTerm(Term term) {
			int idx = terms.Count;
			while (--idx >= 0) {
				SignedTerm t = (SignedTerm)terms[idx];
				if (t.term == term) {
					terms.RemoveAt(idx);
				}
			}
		}

		public IEnumerator enumerateTerms() {
			return terms.GetEnumerator();
		}

		/// <summary>
		/// Only the term list is copied. The Term objects are shared with the source, and the
		/// recursive flag has no effect in this code.
		/// </summary>
		public Expression cloneTree(bool recursive) {
			Expression ret = new Expression();
			for (int i=0; i<terms.Count; i++) {
				SignedTerm t = (SignedTerm)terms[i];
				Term tTerm = t.term;
				ret.terms.Add(new SignedTerm(tTerm, t.negative));
			}
			return ret;
		}
	
		public class SignedTerm {
			public Term term;
			public bool negative;

			internal SignedTerm(Term term, bool negative) {
				this.term = term;
				this.negative = negative;
			}

			internal SignedTerm(Term term) : this (term, false) {
			}
		}
	}


	

	/// <summary>
	/// Assignment represents an assignment of an Expression to an identifier.
	/// </summary>
	public class Assignment {
		Identifier target;
		Expression source;

		public Assignment(Identifier target, Expression source) {
			this.target = target;
			this.source = source;
		}

		public Identifier getTarget() {
			return target;
		}

		public Expression getSource() {
			return source;
		}
	}
}
