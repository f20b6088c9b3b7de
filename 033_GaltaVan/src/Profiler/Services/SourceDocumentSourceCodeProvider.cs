using System.IO;
using System.Threading;
using System.Threading.Tasks;

using GaltaVan.NetMemProfiler;

namespace GaltaVan.Profiler.Services
{
	/// <summary>
	/// The source of a function read from its source document; the snapshot navigator shows the
	/// document at the function's line.
	/// </summary>
	public class SourceDocumentSourceCodeProvider : ISourceCodeProvider
	{
		private readonly string documentPath;
		private readonly int lineNumber;
		private readonly ISnapshotNavigator snapshotNavigator;

		public SourceDocumentSourceCodeProvider( string documentPath, int lineNumber, ISnapshotNavigator snapshotNavigator )
		{
			this.documentPath = documentPath;
			this.lineNumber = lineNumber;
			this.snapshotNavigator = snapshotNavigator;
		}

		public Task<string?> GetSourceCodeAsync( CancellationToken cancellationToken )
		{
			// The read runs on the thread pool; the token cancels only a task that has not yet
			// started, not the read itself.
			return Task.Run( () =>
			{
				// A missing file yields null with Error set; other I/O errors from ReadAllText
				// fault the task.
				if( !File.Exists( this.documentPath ) )
				{
					this.Error = "Source file not found: " + this.documentPath;
					return (string?)null;
				}

				return File.ReadAllText( this.documentPath );
			}, cancellationToken );
		}

		public Task ShowSource()
		{
			this.snapshotNavigator.ShowSourceDocument( this.documentPath, this.lineNumber );
			return Task.CompletedTask;
		}

		public bool CanShowSource()
		{
			// A null navigator means the source cannot be shown.
			return this.snapshotNavigator != null && this.snapshotNavigator.CanShowSource;
		}

		public string? DocumentPath
		{
			get { return this.documentPath; }
		}

		public int LineNumber
		{
			get { return this.lineNumber; }
		}

		public string? Error { get; private set; }

		public string? GetSourceCodeStatusMessage
		{
			get { return "Loading source..."; }
		}
	}
}
