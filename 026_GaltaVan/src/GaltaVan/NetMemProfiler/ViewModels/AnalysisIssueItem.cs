/*
 * Pairs an analysis severity level with the icon that represents it. The Image getter maps each
 * listed AnalysisInfoLevel to the matching WpfResources image.
 */
using System.Windows.Media;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.ViewModels
{
	public class AnalysisIssueItem
	{
		public AnalysisIssueItem()
		{ }

		public AnalysisInfoLevel Level { get; set; }

		public ImageSource Image
		{
			get
			{
				switch( this.Level )
				{
					case AnalysisInfoLevel.IndirectWarning: return WpfResources.IndirectWarning;
					case AnalysisInfoLevel.SeriousWarning: return WpfResources.SeriousWarning;
					case AnalysisInfoLevel.Warning: return WpfResources.Warning;
					case AnalysisInfoLevel.MinorWarning: return WpfResources.MinorWarning;
					case AnalysisInfoLevel.Suggestion: return WpfResources.Suggestion;
					case AnalysisInfoLevel.Information: return WpfResources.Information;
					case AnalysisInfoLevel.IndirectInformation: return WpfResources.IndirectInformation;
					case AnalysisInfoLevel.Pending: return WpfResources.Pending;
				}

				// Any level not listed above, including a value outside the enum, yields no image,
				// so bindings must handle null.
				return null;
			}
		}
	}
}
