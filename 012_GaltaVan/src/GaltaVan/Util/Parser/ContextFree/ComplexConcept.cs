/*
 * Matches one grammar concept by trying its alternatives in order. Each alternative is a list of
 * concept names, and the processor stored at the same index turns the matched objects into the
 * result. Alternatives that begin with this concept itself are skipped at first and applied by
 * unfoldImmediateRecursions after each completed match, so left recursion folds from the left.
 * Once an alternative has begun matching, a later failure throws instead of trying the next
 * alternative.
 */
using System;
using System.Collections;
using System.Reflection;

namespace GaltaVan.Util.Parser.ContextFree
{
	public class ComplexConcept : Concept
	{
		internal ContextFreeSyntaxBuilder builder;
		/// <summary>
		/// Kept parallel to processors: entry i here is a string array of concept names, and entry
		/// i of processors builds the result for it.
		/// </summary>
		internal ArrayList matches = new ArrayList();
		internal ArrayList processors = new ArrayList();

		internal ComplexConcept(ContextFreeSyntaxBuilder builder)
		{
			this.builder = builder;
		}
	
		internal object buildRepresentative(object[] matchedObjects, Type representativeClass)
		{
			try
			{
				ConstructorInfo representativeConstructor = representativeClass.GetConstructor(new Type[] {matchedObjects.GetType()});
				if (representativeConstructor == null)
				{
					return null;
				}
				object representative = representativeConstructor.Invoke(new object[] {matchedObjects});
			
				return representative;
			}
			catch (Exception e)
			{
				Unexpected.exception(e);
			}
			throw new ParseFailedException("Internal error: Representative couldn't be built");
		}
	
		private object satisfyRemainder(int index, object[] previousMatches, SourceInput input)
		{
			object result;
			string[] buildRuleNames = (string[]) this.matches[index];

			// Positions the caller already matched are copied in first: one for a normal start,
			// two after a left-recursive step. Matching then resumes after them.
			object[] thisMatches = new object[buildRuleNames.Length];
			int i;
			for (i = 0; i < previousMatches.Length; i++)
			{
				thisMatches[i] = previousMatches[i];
			}

			// Go through rules.. 
			for (; i < buildRuleNames.Length; i++)
			{
				string headerToken = input.peekToken();
				string nextMatchedConceptName = buildRuleNames[i];
				Concept nextMatchedConcept = builder.getConcept(nextMatchedConceptName);
				object objMatched = nextMatchedConcept.match(headerToken, input);
				if (objMatched == null)
				{
					throw new ParseFailedException("Write line and column and stuff here");
				}
				thisMatches[i] = objMatched;
			}

			Processor processor = (Processor) this.processors[index];		
			result = processor.process(thisMatches);

			// The processed result may itself be the left operand of a left-recursive alternative,
			// so unfolding runs after every completed match; for 1-2-3 the expression for 1 first
			// takes -2 and then -3.
			return unfoldImmediateRecursions(result, input);
		}

		private object unfoldImmediateRecursions(object firstMatch, SourceInput input)
		{
			string headerToken = input.peekToken();
			int n = this.matches.Count;
			for (int i = 0; i < n; i++)
			{
				string[] buildRuleNames = (string[]) this.matches[i];
				if (buildRuleNames.Length == 0)
				{
					continue;
				}
				Concept c = builder.getConcept(buildRuleNames[0]);
				// Only alternatives of the form this, X, ... are unfolded. X is tried against the
				// next token, and on success the first two positions are already filled.
				if ((c == this) && (buildRuleNames.Length > 1))
				{
					Concept afterLeftRec = builder.getConcept(buildRuleNames[1]);			
					object match = afterLeftRec.match(headerToken, input);
					if (match != null)
					{
						return this.satisfyRemainder(i, new object[] {firstMatch, match}, input);
					}
				}
			} 
		
			return firstMatch;
		}
	
		protected internal override object match(string headerToken, SourceInput input)
		{	
			int n = matches.Count;
			for (int i = 0; i < n; i++)
			{
				string[] buildRuleNames = (string[]) matches[i];
				// An empty alternative wins as soon as it is reached, so it must be listed after
				// the alternatives that consume input.
				if (buildRuleNames.Length == 0)
				{
					// epsilon production.
					return satisfyRemainder(i, new object[0], input);
				}
		
				Concept c = builder.getConcept(buildRuleNames[0]);
				// Left-recursive alternatives are left to unfolding. At end of input, where the
				// token is null, only an empty alternative can match.
				if (c != this && headerToken != null)
				{
					object match = c.match(headerToken, input);
					if (match != null)
					{	
						return satisfyRemainder(i, new object[] {match}, input);
					}
				}
			}
		
			return null; // Could not match to anything
		}

		public void addMatch(string[] match, Processor processor)
		{
			if (processor == null)
			{
				processor = new IdentityProcessor();		
			}
			matches.Add(MemUtilities.copy((object[]) match));
			processors.Add(processor);
		}

		private static Random random = new Random();
	
		private class IdentityProcessor : Processor
		{
			public object process(object[] matchedObjects)
			{
				return matchedObjects;
			}
		}
	}
}
