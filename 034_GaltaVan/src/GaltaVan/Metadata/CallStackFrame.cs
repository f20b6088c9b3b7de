using System;

namespace GaltaVan.Metadata
{
    /// <summary>
    /// One frame of a call stack: the function called and the source line reached in it (zero
    /// when the line is not known).
    /// </summary>
    public class CallStackFrame : ICallStackFrame
    {
        private readonly FunctionBase function;
        private readonly int lineNumber;

        public CallStackFrame(FunctionBase function, int lineNumber)
        {
            this.function = function;
            this.lineNumber = lineNumber;
        }

        public FunctionBase Function
        {
            get { return function; }
        }

        public int LineNumber
        {
            get { return lineNumber; }
        }

        public string ToString(IFormatProvider formatProvider, FunctionStringOptions options, SyntaxLanguage language)
        {
            return function != null ? function.ToString(formatProvider, options, language) : string.Empty;
        }

        public override string ToString()
        {
            return ToString(null, FunctionStringOptions.Default, SyntaxLanguage.Default);
        }
    }
}
