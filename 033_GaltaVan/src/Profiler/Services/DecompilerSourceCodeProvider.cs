using System.Threading;
using System.Threading.Tasks;

namespace GaltaVan.Profiler.Services
{
	/// <summary>
	/// The source of a method without a source document, given by the decompiler service from the
	/// method's token in its assembly.
	/// </summary>
	public class DecompilerSourceCodeProvider : ISourceCodeProvider
	{
		private readonly IDecompilerService decompilerService;
		private readonly string assemblyPath;
		private readonly int methodToken;

		public DecompilerSourceCodeProvider( IDecompilerService decompilerService, string assemblyPath, int methodToken )
		{
			this.decompilerService = decompilerService;
			this.assemblyPath = assemblyPath;
			this.methodToken = methodToken;
		}

		public async Task<string?> GetSourceCodeAsync( CancellationToken cancellationToken )
		{
			if( !this.decompilerService.CanDecompile( this.assemblyPath, this.methodToken ) )
			{
				this.Error = "The method cannot be decompiled.";
				return null;
			}

			string sourceCode = await this.decompilerService.DecompileAsync( this.assemblyPath, this.methodToken, cancellationToken );
			// A null or empty result is still returned; Error is never cleared, so it keeps the
			// message of the last failure.
			if( string.IsNullOrEmpty( sourceCode ) )
				this.Error = "No decompiled source is available.";
			return sourceCode;
		}

		public Task ShowSource()
		{
			return this.decompilerService.ShowDecompiledAsync( this.assemblyPath, this.methodToken, CancellationToken.None );
		}

		public bool CanShowSource()
		{
			return this.decompilerService.CanDecompile( this.assemblyPath, this.methodToken );
		}

		/// <summary>
		/// Decompiled source has no document.
		/// </summary>
		public string? DocumentPath
		{
			get { return null; }
		}

		public int LineNumber
		{
			get { return 0; }
		}

		public string? Error { get; private set; }

		public string? GetSourceCodeStatusMessage
		{
			get { return "Decompiling..."; }
		}
	}
}
