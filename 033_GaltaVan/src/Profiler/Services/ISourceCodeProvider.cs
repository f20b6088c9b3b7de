/*
 * Gives a document path and line, returns source text asynchronously, can show it, and exposes
 * error and status messages as nullable strings.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Services
{
	public interface ISourceCodeProvider
	{
		Task<string?> GetSourceCodeAsync( CancellationToken cancellationToken );

		Task ShowSource();

		bool CanShowSource();

		string? DocumentPath { get; }

		int LineNumber { get; }

		string? Error { get; }

		string? GetSourceCodeStatusMessage { get; }
	}
}
