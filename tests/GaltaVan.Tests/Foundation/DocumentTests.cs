using System.IO;
using GaltaVan.Documents;
using Xunit;

namespace GaltaVan.Tests.Foundation
{
	public class DocumentTests
	{
		[Fact]
		public void MovedDocumentKeepsItsDataAtTheDestination()
		{
			// The directory is random and is removed in the finally block, with everything under
			// it.
			string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(root, "from"));
			Directory.CreateDirectory(Path.Combine(root, "to"));
			try
			{
				var source = new DiskFile(Path.Combine(root, "from", "a.prfsession"));
				File.WriteAllText(source.FilePath, "session data");
				// The same source object serves as both source arguments of the base constructor.
				var document = new CommittedDocument(source, new DiskSourceFileInterface(source, ".prfsession", "Sessions"));

				var dest = new DiskFile(Path.Combine(root, "to", "a.prfsession"));
				document.MoveTo(dest, null);

				Assert.Equal("session data", File.ReadAllText(dest.FilePath));
				// Moving leaves no file at the old path.
				Assert.False(File.Exists(source.FilePath));
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		private sealed class CommittedDocument : Document
		{
			public CommittedDocument(AbstractFile file, SourceFileInterface source)
				: base(file, source, source, false)
			{
			}
		}
	}
}
