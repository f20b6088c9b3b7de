namespace GaltaVan.Util.Parser {
	internal class JavaStyleTokenizer : Tokenizer {

		#region Public Constructors

		public JavaStyleTokenizer() {
			int idState;
			int defaultState=0;

			// Detect alphabetic-alpha-numerical strings.
			// defaultState -(alphas)-> 1 
			// state 1 loops with alphas/numerics.
			idState = addState(defaultState, alphas);
			// Identifiers start with a letter or underscore, then may continue with letters,
			// digits, underscores and dots.
			this.linkState(idState, this.alphas+this.numerics, idState);

			// Detect hexadecimal strings.
			// defaultState -(0)->      0 -(x)-*> 1 -(hexaNumerics)-*> 1 
			int firstZeroState = addState(defaultState, "0");
			int hexaDecState = addState(firstZeroState, "x");
			int hexaNumericState = addState(hexaDecState, this.hexaNumerics);
			// state 1 loops with hexaNumerics.
			this.linkState(hexaNumericState, this.hexaNumerics, hexaNumericState);

			// Detect decimal strings. (Also known as integers in Java).
			// defaultState -(123456789)-*> 2 -(numericsCont)-*> 2            => Java Integers 
			// defaultState          -(0)-*>              1 -(numericsCont)-*> => Simple Java Integer (0)
			// defaultState          -(.)-> 5 -(numericsCont)-> 2            => continued Java Float
			int integerPartState     = addState(defaultState,"123456789");
			this.linkState(integerPartState,this.numericsCont,integerPartState);
			// Digits after a leading 0 continue as an ordinary integer, so "007" reads as one
			// token.
			this.linkState(firstZeroState,numericsCont,integerPartState);
			int floatPointPartState  = addState(defaultState,".");
			// A leading dot followed by digits merges into the same state as integers, so ".5"
			// reads as a number.
			this.linkState(floatPointPartState,this.numericsCont,integerPartState);

			// Detect floating point strings with exponential part
			// 2 -(eE)-*> 3 -(+-)->  4 -(numerics)-*> 4
			//                      └*->numerics-*> 4
			int expState     = addState(integerPartState,"eE");
			// A sign is only accepted straight after e or E, so "1e+5" and "1e5" both form one
			// token.
			int signExpState = addState(expState,"+-");
			int expNumsState = addState(expState,this.numerics);
			this.linkState(signExpState,this.numerics,expNumsState);
			this.linkState(expNumsState,this.numerics,expNumsState);
			
			// Detect singles
			// defaultState -(singles)->
			addState(defaultState,this.singles);

			// Add key tokens.
			for( int i=0;i<this.keyTokens.Length; i++ ) {
				// Multi-character operators are registered as whole tokens so that "<<=" is not
				// split into parts.
				this.addToken(this.keyTokens[i]);
			}
		}
		#endregion

		#region Private member variables
		private string alphas="abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ_";
		private string numerics="0123456789.";
		private string numericsCont="0123456789.";
		private string hexaNumerics="0123456789abcdefABCDEF";
		private string singles="(){}[];\"\'";
		private string [] keyTokens=new string [] { "/**","/*","//","*/","+=","-=","*=","/=","<<=",">>=",
													  "!=","==","&&","||"};
		#endregion

	}
}
