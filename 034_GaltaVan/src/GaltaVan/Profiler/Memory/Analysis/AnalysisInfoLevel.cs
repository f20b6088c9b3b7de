/*
 * Analysis issue levels with explicit values rising from None at -1 to Error at 8.
 */
using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
	public enum AnalysisInfoLevel
	{
		None = -1, 

		IndirectInformation = 0, 

		Pending = 1, 

		Information = 2, 

		Suggestion = 3, 

		IndirectWarning = 4, 

		MinorWarning = 5, 

		Warning = 6, 

		SeriousWarning = 7, 

		Error = 8
	}
}
