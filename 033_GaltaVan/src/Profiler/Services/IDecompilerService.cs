/*
 * Reports whether source text can be produced, in general or for an assembly path and integer
 * token, and returns or shows that text asynchronously with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Services
{
	public interface IDecompilerService
	{
		bool CanDecompileAny();

		bool CanDecompile(string assemblyPath, int token);

		Task<string> DecompileAsync(string assemblyPath, int token, CancellationToken cancellationToken);

		Task ShowDecompiledAsync(string assemblyPath, int token, CancellationToken cancellationToken);
	}
}
