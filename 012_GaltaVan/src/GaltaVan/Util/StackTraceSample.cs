using System;
using System.Diagnostics;

namespace GaltaVan.Util {
	/// <summary>
	/// A stack trace kept as its text lines, one frame a line, innermost first.
	/// </summary>
	public class StackTraceSample {
		private readonly string[] m_stackLines;

		/// <summary>
		/// Traces the stack of the calling method.
		/// </summary>
		public StackTraceSample()
			: this( new StackTrace( 1, true ).ToString(), 0, true ) {
		}

		/// <param name="stackTrace">Stack trace text, one frame a line.</param>
		/// <param name="numLinesToSkip">Number of leading lines to leave out.</param>
		/// <param name="needFileInfo">When false, the " in file:line n" part of each frame is left out.</param>
		public StackTraceSample( string stackTrace, int numLinesToSkip, bool needFileInfo ) {
			string[] lines = stackTrace.Split( new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries );
			int count = Math.Max( 0, lines.Length - numLinesToSkip );
			m_stackLines = new string[ count ];
			for( int i = 0; i < count; i++ ) {
				string line = lines[ i + numLinesToSkip ];
				if( !needFileInfo ) {
					int fileInfo = line.IndexOf( " in ", StringComparison.Ordinal );
					if( fileInfo >= 0 ) {
						line = line.Substring( 0, fileInfo );
					}
				}
				m_stackLines[ i ] = line;
			}
		}

		public string[] StackLines {
			get { return m_stackLines; }
		}

		/// <summary>
		/// Traces the stack of the calling method, leaving out its numStackLinesToSkip innermost frames.
		/// </summary>
		public static StackTraceSample TraceCurrentStack( int numStackLinesToSkip ) {
			return new StackTraceSample( new StackTrace( numStackLinesToSkip + 1, true ).ToString(), 0, true );
		}
	}
}
