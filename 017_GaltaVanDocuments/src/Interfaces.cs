/*
 * Declares the contracts that tie documents to files: a reader builds an IDocument from an
 * AbstractFile, a writer turns a document into a SourceFileInterface, and an output stream
 * provider hands out named streams. A document exposes its file and writer, its dirty, commit,
 * revert and discard state, and add and remove calls for owners.
 */
using System;
using System.IO;

using GaltaVan.Util;
using GaltaVan.IO;

namespace GaltaVan.Documents
{
	public interface IDocument
	{
		#region File

		AbstractFile File { get; }
		/// <summary>
		/// Both MoveTo and SaveAs take the writer to use for the destination file.
		/// </summary>
		void MoveTo(AbstractFile destFile, IDocumentWriter writer);
		void SaveAs(AbstractFile destFile, IDocumentWriter writer);
		string Name { get; }
		string NameWithoutExtension { get; }
		IDocumentWriter Writer { get; }
		SourceFileInterface SourceFileInterface { get;  }
		bool HasQualifiedFile { get; }

		#endregion

		#region Dirty flag and committing

		bool IsDirty { get; }
		bool IsCommitted { get; }
		void Commit();
		bool CanRevert { get; }
		void Revert();
		bool IsDiscarded { get; }
		void Discard();
		#endregion

		#region Document owners

		void AddDocumentOwner();
		void RemoveDocumentOwner();
		bool HasOwner { get; }
		bool IsLastOwner { get; }

		#endregion

		#region Events

		DocumentFileEventHandlerCollection FileChanged	{ get; }

		#endregion
	}

	public interface IDocumentReader
	{
		Type DocumentType { get; }
		string[] DocumentExtensions { get; }
		string[] DocumentDescriptions { get; }

		IDocument ReadDocument(AbstractFile file);
	}

	public interface IDocumentWriter
	{
		SourceFileInterface WriteDocument(IDocument document);
		string Extension { get; }
		string FilesDescription { get; }
		bool CanSaveDocument(IDocument document);
	}

	public interface IOutputStreamProvider
	{
		Stream CreateOutputStream(string streamName);

		/// <summary>
		/// Commit and OutputFailed are the two ways a provider's output can end.
		/// </summary>
		void Commit();
		void OutputFailed();
	}
}
