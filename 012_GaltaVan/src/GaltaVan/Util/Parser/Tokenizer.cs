/*
 * A table-driven state machine that splits input into tokens. Each state is a 256-entry row that
 * maps the low byte of a character to the next state. A value of 0 means no transition, since
 * state 0 is the start and added states are numbered from 1. addToken, addState and linkState
 * build the table, and readToken then follows transitions from state 0 as far as they go.
 */
using System;
using System.Text;

namespace GaltaVan.Util.Parser
{	
	public class Tokenizer
	{
		private StringBuilder stringBuffer = new StringBuilder();

		public Tokenizer() {
		}

		/// <summary>
		/// Starts with the single start state, 0, whose row is all zeros.
		/// </summary>
		private int[][] stateTable = new int[][] {new int[256]};

		public void linkState(int fromState,String characterList,int toState) {
			int length = characterList.Length;
			for(int i=0;i<length;i++) {
				int character = (int) characterList[i];
				// Only the low 8 bits select the column, so characters whose low bytes are equal
				// share one transition.
				stateTable[fromState][character & 0xFF] = toState;
			}
		}
	
		/// <summary>
		/// Copies row references into a new outer array, truncating when shrinking; when growing,
		/// the added slots stay null until assigned.
		/// </summary>
		public static int[][] realloc(int[][] vector,int newSize) {
			int[][] tmp = new int[newSize][];
			if (newSize > vector.Length) {
				for (int i=vector.Length;--i>=0;) {
					tmp[i] = vector[i];
				}
			} else {
				for (int i=newSize;--i>=0;) {
					tmp[i] = vector[i];
				}
			}
			return tmp;
		}

		public int addState() {
			// First allocate the new state array
			int newState = stateTable.Length;
			int[] tmpState = new int[256];
        
			// With a table of length 1, newState is 1 and the table grows to length 2, and so on.
			stateTable = realloc(stateTable, newState+1);
         
			stateTable[newState] = tmpState;
        
			return newState;
		}
    
		public int addState(int fromState,String characterList) {
			int newState = addState();
			linkState(fromState,characterList,newState);
			return newState;
		}
    
		public void addToken(String token) {
			int length = token.Length;
			int state = 0;
			for (int i=0;i<length;i++) {
				int character = (int) token[i] & 0xFF;
				int[] row = stateTable[state];
				int next = stateTable[state][character];
				// test if the next state is shared -
				// If so we must add a new state.
				if (next != 0) {
					int sharedState = 0;
					int k=256;
					// Counts how many characters in this row lead to the same state. A state
					// reached by more than one character, such as one made by linkState with a
					// character list, must not be extended by this token.
					while ((--k)>=0) {
						if (row[k] == next) {
							sharedState++;
						}
					}
					// For example, after linkState(0,"abc",s), addToken("a") finds 3 entries
					// pointing to s and gives 'a' its own new state instead.
					if (sharedState!=1) {
						next=0;
					}
				}
				if (next == 0) {
					int newState=addState();
					stateTable[state][character] = newState;
					state = newState;
				} else {
					state = next;
				}
			}
		}
	
		public String readToken(SourceInput input) {
			stringBuffer.Length = 0; // remove old content
        
			int bufChar = input.peekChar();
			int nextState = 0;
			// Consumes characters while a transition exists. There are no accepting states, so the
			// token ends wherever the path runs out, not necessarily at the end of a string added
			// with addToken.
			while((nextState=stateTable[nextState][bufChar & 0xFF])!=0) {
				stringBuffer.Append((char) bufChar);
				try {
					input.readChar();
				} catch (ParseFailedException) {}
				bufChar = input.peekChar();
			}
			// If no transition applied, a peeked 0 yields null; any other character is consumed
			// and returned as a one-character token.
			if (stringBuffer.Length == 0) {
				if (bufChar == 0)
					return null;
			
				stringBuffer.Append((char) bufChar);
				try {
					input.readChar();
				} catch (ParseFailedException) {}
			}
			return stringBuffer.ToString();
		}
	}
}
