/*
 * Builds the grammar for arithmetic expressions once, in the constructor, and turns parsed text
 * into Expression and Assignment objects. Each alternative pairs a list of concept names with a
 * processor. The processor receives one matched object per name, in order, and returns the node
 * for that rule. The expression parser starts at expr, and the assignment parser reuses the same
 * builder with its identifier and expr concepts.
 */
using GaltaVan.Util.Parser.ContextFree;
using System.Text;
using GaltaVan.Util.Parser;

namespace GaltaVan.Util.StdMath.Evaluator.Parser
{
	public class Parser
	{
		private SourceParser sourceParser;
		private SourceParser assignmentParser;

		public Parser()
		{
			// Create a syntax builder
			ContextFreeSyntaxBuilder builder = new ContextFreeSyntaxBuilder();		
			// Create primitive concepts	
			builder.addPrimitiveConcept("rawIdentifier", new IdentifierConcept());
			builder.addPrimitiveConcept("real-number", new DoubleNumber());

			// Create complex concepts
			ComplexConcept identifier = builder.addComplexConcept("identifier");
			// An identifier is a raw identifier plus its trailing primes, so f'' becomes
			// rawIdentifier f with a prime count of 2, and IdentifierProcessor yields the
			// Identifier f''.
			identifier.addMatch(new string[] {"rawIdentifier", "trailingPrimes"}, new IdentifierProcessor());

			ComplexConcept trailingPrimes = builder.addComplexConcept("trailingPrimes");
			trailingPrimes.addMatch(new string[] {"'''", "trailingPrimes"}, new TrailingPrimeProcessor1());
			// The count comes from recursion: the empty alternative yields 0 and each prime adds
			// 1. The empty alternative must stay after the prime alternative, because
			// ComplexConcept.match takes an empty alternative as soon as it reaches it.
			trailingPrimes.addMatch(new string[0], new TrailingPrimeProcessor2());

			ComplexConcept expr = builder.addComplexConcept("expr"); // left-recursive
			// These left-recursive alternatives are skipped when matching starts and are applied
			// while unfolding after a term. So 1 - 2 - 3 subtracts 2 and then 3 from the
			// expression started by 1, and term does the same for * and /.
			expr.addMatch(new string[] {"expr", "'+'", "term"}, new ExprProcessor1());
			expr.addMatch(new string[] {"expr", "'-'", "term"}, new ExprProcessor2());
			expr.addMatch(new string[] {"term"}, new ExprProcessor3());

			ComplexConcept term = builder.addComplexConcept("term"); // left-recursive
			term.addMatch(new string[] {"term", "'*'", "factor"}, new TermProcessor1());
			term.addMatch(new string[] {"term", "'/'", "factor"}, new TermProcessor2());
			term.addMatch(new string[] {"factor"}, new TermProcessor3());
	
			ComplexConcept factor = builder.addComplexConcept("factor");
			// Unary minus recurses on factor, so --x negates twice.
			factor.addMatch(new string[] {"'-'", "factor"}, new FactorProcessor1());
			factor.addMatch(new string[] {"'('", "expr", "')'"}, new FactorProcessor2());
			factor.addMatch(new string[] {"functionOrVariable"}, new FactorProcessor3());
			factor.addMatch(new string[] {"real-number"}, new FactorProcessor4());
		
			ComplexConcept functionOrVariable = builder.addComplexConcept("functionOrVariable");
			functionOrVariable.addMatch(new string[] {"identifier", "perhapsArguments"}, new FunctionOrVariableProcessor());

			ComplexConcept perhapsArguments = builder.addComplexConcept("perhapsArguments");
			perhapsArguments.addMatch(new string[] {"'('", "argumentList", "')'"}, new PerhapsArgumentsProcessor());
			// With no processor the identity processor applies, so a name without parentheses
			// yields an empty object array instead of an ArgumentList. This is why
			// FunctionOrVariableProcessor takes its second argument untyped.
			perhapsArguments.addMatch(new string[0], null);

			ComplexConcept argumentList = builder.addComplexConcept("argumentList");
			// Arguments are collected right to left. For f(a, b, c) the empty tail gives a new
			// ArgumentList, PerhapsMoreArgumentsProcessor1 prepends c and then b, and
			// ArgumentListProcessor prepends a, giving a, b, c.
			argumentList.addMatch(new string[] {"argument", "perhapsMoreArguments"}, new ArgumentListProcessor());
		
			ComplexConcept argument = builder.addComplexConcept("argument");
			argument.addMatch(new string[] {"expr"}, new ArgumentProcessor());
			
			ComplexConcept perhapsMoreArguments = builder.addComplexConcept("perhapsMoreArguments");
			perhapsMoreArguments.addMatch(new string[] {"','", "argument", "perhapsMoreArguments"}, new PerhapsMoreArgumentsProcessor1());
			perhapsMoreArguments.addMatch(new string[0], new PerhapsMoreArgumentsProcessor2());
			
			sourceParser = builder.buildParser(expr);

			ComplexConcept assignment = builder.addComplexConcept("assignment");
			assignment.addMatch(new string[] {"identifier", "'='", "expr"}, new AssignemtProcessor());
			assignmentParser = builder.buildParser(assignment);
		}

		private class IdentifierProcessor : Processor
		{
			public object process(object[] objects)
			{
				// objects[1] is the prime count built by the trailingPrimes processors.
				return new Identifier(objects[0].ToString() + makePrimeString(((CInteger) objects[1]).intValue()));
			}
		}

		private class TrailingPrimeProcessor1 : Processor
		{
			public object process(object[] objects)
			{
				return new CInteger(((CInteger) objects[1]).intValue() + 1);
			}
		}

		private class TrailingPrimeProcessor2 : Processor
		{
			public object process(object[] objects)
			{
				return new CInteger(0);
			}
		}

		private class ExprProcessor1 : Processor
		{
			public object process(object[] objects)
			{
				((Expression) objects[0]).addTerm((Term) objects[2]);
				// The Expression in objects[0] is changed in place by adding the term, and that
				// same object is returned; objects[1] is the '+' token.
				return objects[0];
			}
		}

		private class ExprProcessor2 : Processor
		{
			public object process(object[] objects)
			{
				((Expression) objects[0]).subtractTerm((Term) objects[2]);
				return objects[0];
			}
		}

		private class ExprProcessor3 : Processor
		{
			public object process(object[] objects)
			{
				return new Expression((Term) objects[0]);
			}
		}

		private class TermProcessor1 : Processor
		{
			public object process(object[] objects)
			{
				return ((Term) objects[0]).multiplyByFactor((Factor) objects[2]);
			}
		}

		private class TermProcessor2 : Processor
		{
			public object process(object[] objects)
			{
				return ((Term) objects[0]).divideByFactor((Factor) objects[2]);
			}
		}

		private class TermProcessor3 : Processor
		{
			public object process(object[] objects)
			{
				return new Term((Factor) objects[0]);
			}
		}		

		private class FactorProcessor1 : Processor
		{
			public object process(object[] objects)
			{
				return ((Factor) objects[1]).negate();
			}
		}

		private class FactorProcessor2 : Processor
		{
			public object process(object[] objects)
			{
				// objects[0] and objects[2] are the parentheses, so only the inner Expression is
				// kept.
				return new Factor((Expression) objects[1]);
			}
		}

		private class FactorProcessor3 : Processor
		{
			public object process(object[] objects)
			{
				return new Factor((FunctionOrVariable) objects[0]);
			}
		}

		private class FactorProcessor4 : Processor
		{
			public object process(object[] objects)
			{
				return new Factor((CDouble) objects[0]);
			}
		}
		
		private class FunctionOrVariableProcessor : Processor
		{
			public object process(object[] objects)
			{
				// objects[1] is either an ArgumentList or, for a plain variable, the empty array
				// from the identity processor.
				return new FunctionOrVariable((Identifier) objects[0], objects[1]);
			}
		}

		private class PerhapsArgumentsProcessor : Processor
		{
			public object process(object[] objects)
			{
				return (ArgumentList) objects[1];
			}
		}

		private class ArgumentListProcessor : Processor
		{
			public object process(object[] objects)
			{
				return ((ArgumentList) objects[1]).prependArgument((Argument) objects[0]);
			}
		}			
		
		private class ArgumentProcessor : Processor
		{
			public object process(object[] objects)
			{
				return new Argument((Expression) objects[0]);
			}
		}				

		private class PerhapsMoreArgumentsProcessor1 : Processor
		{
			public object process(object[] objects)
			{
				return ((ArgumentList) objects[2]).prependArgument((Argument) objects[1]);
			}
		}

		private class PerhapsMoreArgumentsProcessor2 : Processor
		{
			public object process(object[] objects)
			{
				return new ArgumentList();
			}
		}

		private class AssignemtProcessor : Processor
		{
			public object process(object[] objects)
			{
				return new Assignment((Identifier) objects[0], (Expression) objects[2]);
			}
		}
	
		private static string makePrimeString(int nPrimes)
		{
			// makePrimeString(2) returns a string of two apostrophes; zero or a negative count
			// gives an empty string.
			if (nPrimes == 0)
			{
				return "";
			}
			StringBuilder buf = new StringBuilder();
			for (int i = 0; i < nPrimes; i++)
			{
				buf.Append('\'');
			}
			
			return buf.ToString();
		}

		public Expression parseExpression(string str)
		{
			StringSourceInput sourceInput = new StringSourceInput(str);
			object result = sourceParser.parse(sourceInput);
			
			// The cast relies on the top-level result coming from the expr processors, each of
			// which returns an Expression.
			return (Expression) result;
		}
		
		public Assignment parseAssignment(string str)
		{
			StringSourceInput sourceInput = new StringSourceInput(str);
			object result = assignmentParser.parse(sourceInput);
			
			return (Assignment) result;
		}
	}
}
