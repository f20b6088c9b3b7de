/*
 * Exposes a StorageRoot container as a SessionSource, reading named entries from it and
 * registering writes on it by entry name. The constructors either load an existing container from
 * a stream or file, or start an empty one and create the target file first when needed. Each write
 * method calls EnsureWriteStreams and then registers a raw stream, a callback, or open/close
 * callbacks on the root under the entry name. Commit saves the root either into the caller's
 * output stream, just once, or through the root's own parameterless Save. NonClosingStream lets a
 * wrapped stream be handed out while its Close does nothing.
 */
using System;
using System.IO;
using System.Linq;

namespace FileStorage
{
    /// <summary>
    /// A stream wrapper that ignores Close, leaving the inner stream open.
    /// </summary>
    internal class NonClosingStream : StreamWrapper
    {
        public NonClosingStream(Stream writeStream)
            : base(writeStream)
        {
        }

        /// <summary>
        /// Overridden with an empty body so that callers closing this wrapper do not close the
        /// stream passed to the constructor.
        /// </summary>
        public override void Close()
        {
            // Do nothing
        }
    }

    /// <summary>
    /// A ContainerStream implementation that writes to an output stream
    /// and returns playback streams from the container file itself
    /// </summary>
	internal partial class FileStorageProvider : SessionSource
	{
		/// <summary>
		/// Open loads the container from inStream and optionally renames it, while Create and
		/// CreateNew start an empty root and keep inStream and readName as the target that Commit
		/// saves to.
		/// </summary>
		public FileStorageProvider(Stream inStream, string readName, FileMode fileMode, StorageOptions transform)
		{
			switch (fileMode)
            {
                case FileMode.Open:
					m_ReadStream = StorageRoot.FromStream(inStream);
					if (!string.IsNullOrEmpty(readName))
					{
						m_ReadStream.Name = readName;
					}
					break;
                case FileMode.Create:
                case FileMode.CreateNew:
					// With no stream but a name, the file is created and closed at once; CreateNew
					// throws if the file already exists, and Create truncates it.
					if (inStream == null && !string.IsNullOrEmpty(readName))
					{
						// Just create the file
						using (FileStream fnew = new FileStream(readName, fileMode, FileAccess.ReadWrite))
						{
							// Do nothing, just use 'using' to automatically
							// close the file when done
						}
					}

					m_ReadStream = new StorageRoot();
					m_RealName = readName;
					// A non-null stream here makes Commit take the save-to-stream path.
					m_RealWriteStream = inStream;
					
					break;
                // Modes such as OpenOrCreate, Append or Truncate are rejected.
                default:
					throw new ArgumentException("mode must be FileMode.Open, FileMode.Create, or FileMode.CreateNew",
												"mode");
            }

			SetTransform(transform);
		}

		public FileStorageProvider(Stream inOutStream, FileMode fileMode, StorageOptions transform)
			: this(inOutStream, null, fileMode, transform)
		{
			
		}

		/// <summary>
		/// For Create and CreateNew the file is created or truncated and the root is tied to that
		/// name, so Commit later calls the root's parameterless Save.
		/// </summary>
		public FileStorageProvider(string name, FileMode fileMode, StorageOptions transform)
		{
			switch (fileMode)
            {
                case FileMode.Open:
					m_ReadStream = StorageRoot.FromFile(name);
					break;
                case FileMode.Create:
                case FileMode.CreateNew:
					// Just create the file
					using (FileStream fnew = new FileStream(name, fileMode, FileAccess.ReadWrite))
					{
						// Do nothing, just use 'using' to automatically
						// close the file when done
					}

					m_ReadStream = new StorageRoot(name);
					break;
                default:
					throw new ArgumentException("mode must be FileMode.Open, FileMode.Create, or FileMode.CreateNew",
												"mode");
            }

			SetTransform(transform);
		}

		public override bool SupportsNamedStreams
		{
			get { return true; }
		}

		public override bool SupportsRandomAccess
		{
			get { return true; }
		}

		/// <summary>
		/// Reports 1 when an entry with this name exists, otherwise 0.
		/// </summary>
		public override int ProbeStream(string name)
		{
			StreamEntry item = m_ReadStream.GetItem(name);
			return (item != null) ? 1 : 0;
		}

		public override Stream OpenStream(string name, int disambiguation)
		{
			// Only disambiguation 0 or below resolves an entry; any positive value yields null.
			if (disambiguation > 0)
				return null;

			EnsureReadStreams();
			StreamEntry item = m_ReadStream.GetItem(name);
			if (item != null)
			{
				Stream itemStream = item.GetStream();
				

				return clonesub(itemStream, 0, true, true);
			}
			else
				return null;
		}

		/// <summary>
		/// Copies the entry into a uniquely named temp file that is deleted when closed, then
		/// rewinds it so the caller reads from offset 0.
		/// </summary>
		public override Stream OpenTempCopy(string name)
		{
			EnsureReadStreams();

			StreamEntry item = m_ReadStream.GetItem(name);

			if (item != null)
			{
				string tempName = Path.GetTempPath();
				tempName += Path.GetRandomFileName();
				Stream tempFile = new FileStream(tempName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);

				try
				{
					item.Copy(tempFile);
					tempFile.Seek(0,SeekOrigin.Begin);
				}
				catch
				{
					// Disposing on a failed copy also deletes the temp file before the exception
					// is rethrown.
					tempFile.Dispose();
					throw;
				}
				return tempFile;
				
			}
			else
				return null;
		}

		/// <summary>
		/// Unlike OpenStream, this skips EnsureReadStreams and returns the entry's write stream
		/// directly.
		/// </summary>
		public override Stream OpenRawStream(string name)
		{
			StreamEntry item = m_ReadStream.GetItem(name);
			if (item != null)
			{
				Stream itemStream = item.GetWriteStream();
				return itemStream;
			}
			else
				return null;
		}

		public override void WriteWithCallback(string name, StreamCallback transform)
		{
			Guard.NotNullOrEmpty(name, "streamName");
			Guard.NotNull(transform, "callback");

			EnsureWriteStreams();

		    // The entry name the handler receives is dropped, so the callback only sees the
		    // stream.
		    m_ReadStream.SetTransform(name, new StreamWriteHandler((n, s) => transform(s)));
		}

		public override void WriteWithOpenClose(string name, HeaderWriter openCallback, StreamCloseCallback closeCallback)
		{
			Guard.NotNullOrEmpty(name, "streamName");
			Guard.NotNull(openCallback, "openCallback");
			Guard.NotNull(closeCallback, "closeCallback");

			EnsureWriteStreams();

			m_ReadStream.SetStreamTransforms(name, 
				(n) => openCallback(), 
				(n, s) => closeCallback(s));
		}

		public override void WriteWithOpenCallback(string name, HeaderWriter openCallback)
		{
			Guard.NotNullOrEmpty(name, "streamName");
			Guard.NotNull(openCallback, "openCallback");

			EnsureWriteStreams();

            // The close side of this registration is TransformCloseCallback, which closes the
            // stream.
            m_ReadStream.SetStreamTransforms(name, 
				(n) => openCallback(), 
				TransformCloseCallback);
		}

		public override void WriteStream(string name, Stream rawStream)
		{
			Guard.NotNullOrEmpty(name, "streamName");
			Guard.NotNull(rawStream, "stream");

			EnsureWriteStreams();

			m_ReadStream.SetStream(name, rawStream);
		}

		public override void WriteWithWriter(string name, BinaryWriterCallback callback)
		{
			Guard.NotNullOrEmpty(name, "streamName");
			Guard.NotNull(callback, "callback");

            EnsureWriteStreams();

            m_ReadStream.SetTransform(name, new StreamWriteHandler((n, s) =>
                {
					// The writer is created over the entry stream for each call and is never
					// disposed here, so it does not close that stream.
					BinaryWriter writer =
						new BinaryWriter(s);
                    
					callback(writer);
				}));

		}
        
		public override void Commit()
		{
			if (m_RealWriteStream != null)
			{
				// A second Commit on the stream path throws, because the output stream has already
				// been written.
				if (m_wasCommitted)
					throw new InvalidOperationException("Write stream can only be committed once.");
				m_wasCommitted = true;
                
				m_ReadStream.Save(m_RealWriteStream);

				// Perform the renaming, so we can continue to use the container
				if (!string.IsNullOrEmpty(m_RealName))
				{
					// Restoring the remembered name lets the container keep being used under the
					// target name after the save.
					m_ReadStream.Name = m_RealName;
				}
			}
			else
			{
				m_ReadStream.Save();
			}
		}

		/// <summary>
		/// Names that have no entry are ignored and nothing is deleted.
		/// </summary>
		public override void DeleteStream(string name)
		{
			EnsureWriteStreams();

            StreamEntry item = m_ReadStream.GetItem(name);
            if (item != null)
				m_ReadStream.DeleteItem(item);
            
		}

		public override bool StreamExists(string name)
		{
			return m_ReadStream.GetItem(name) != null;
		}

		public override void CopyFrom(SessionSource src, string filter, string altName)
		{
			EnsureWriteStreams();

            // The entry is stored under altName, its contents are opened from src using filter,
            // and TransferCloseCallback closes that source stream.
            m_ReadStream.SetStreamTransforms(altName, (n) => src.OpenStream(filter), TransferCloseCallback);

		}

		private static void TransformCloseCallback(string n, Stream s)
		{
			s.Close();
		}

		private static void TransferCloseCallback(string n, Stream s)
		{
			s.Close();
		}

		/// <summary>
		/// The base class is disposed first, then the root container.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			m_ReadStream.Dispose();
		}
	}
}
